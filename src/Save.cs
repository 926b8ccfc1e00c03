/*
 * Data classes that Newtonsoft.Json maps to and from the resource's JSON files. PlayerJson and
 * ShopJson wrap their lists under the top-level keys "player" and "shops", while Traffic is read
 * and written as a bare object. Each JsonProperty attribute fixes the JSON key, whatever the C#
 * member is called.
 */
using CitizenFX.Core;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace server
{
    public class PlayerJson
    {
        [JsonProperty("player")]
        public List<PlayerData> playerData { get; set; }
    }

    public class PlayerData
    {
        [JsonProperty("identifier")]
        public string identifier { get; set; }

        [JsonProperty("admin")]
        public bool admin { get; set; }

        [JsonProperty("money")]
        public float money { get; set; }

        /// <summary>
        /// AddPlayer never sets this, so records created on the server keep it null until a file
        /// supplies a list.
        /// </summary>
        [JsonProperty("vehicles")]
        public List<OwnedVehicles> vehicles { get; set; }
    }

    /// <summary>
    /// There are no JsonProperty attributes here, so the JSON keys are the member names exactly as
    /// written, with their mixed casing.
    /// </summary>
    public class OwnedVehicles
    {
        public Vehicle vehicle;

        public bool engineFailure { get; set; }
        public bool ignitionFailure { get; set; }
        public bool engineBroken { get; set; }
        public float EngineHealth { get; set; }
        public float BodyHealth { get; set; }
        public float fuelAmount { get; set; }
        public float OilAmount { get; set; }

        public int[] wheelsBroken { get; set; }
    }

    public class ShopJson
    {
        [JsonProperty("shops")]
        public List<Shop> shops { get; set; }
    }

    public class Shop
    {
        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("position")]
        public Vector3 position { get; set; }

        // Spawn Position If shop can spawn cars. If not than it should be Vector3.Zero
        [JsonProperty("spawn")]
        public Vector3 SpawnPosition { get; set; }

    }

    public class Traffic
    {
        [JsonProperty("TrafficMultiplier")]
        public float TrafficMultiplier { get; set; }

        [JsonProperty("PedDensity")]
        public float PedDensity { get; set; }

        [JsonProperty("RandomVehicles")]
        public float RandomVehicles { get; set; }

        [JsonProperty("ParkedVehicles")]
        public float ParkedVehicles { get; set; }

        [JsonProperty("Trains")]
        public bool Trains { get; set; }

        [JsonProperty("Boats")]
        public bool Boats { get; set; }

        /// <summary>
        /// Files must use this exact key spelling for the value to load.
        /// </summary>
        [JsonProperty("CarbageTrucks")]
        public bool CarbageTrucks { get; set; }
    }
}
