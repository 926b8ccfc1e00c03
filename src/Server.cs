/*
 * Keeps player money and admin flags in memory, persists them to save.json, and relays shop and
 * traffic settings between their JSON files and clients through network events. Players are
 * matched to records by the part after "license:" in their identifiers. Player saves pass through
 * a gate: ReadyToSave is cleared when a write starts and set again by SaveDataDone after
 * SaveLoad's delay. A change made in the meantime only sets SavePending, so one more save follows.
 * Shop and traffic writes report to the same callback.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static CitizenFX.Core.Native.API;


namespace server
{
    public class Server : BaseScript
    {
        SaveLoad saveload = new SaveLoad();

        string playerFile = "save.json";
        string shopFile = "saveShops.json";
        string TrafficFile = "traffic.json";
        /// <summary>
        /// Set in the constructor to the resource's folder, so every JSON file sits in that folder.
        /// </summary>
        string path = "";
        /// <summary>
        /// Serves both as the balance stored for a new record and as the value sent to that client,
        /// so the two match.
        /// </summary>
        float startingMoney = 5000;

        /// <summary>
        /// Can become null when the traffic loader returns null; GetTraffic and SetTraffic replace
        /// a null with a new object.
        /// </summary>
        Traffic traffic = new Traffic();
        List<PlayerData> playerDatas = new List<PlayerData>();

        /// <summary>
        /// False means a player save is running. SavePending then records that the list changed
        /// meanwhile, so one follow-up save is queued however many changes arrive.
        /// </summary>
        bool ReadyToSave = true;
        bool SavePending = false;
        /// <summary>
        /// Traffic and players are loaded once here; shops are never cached.
        /// </summary>
        public Server()
        {
            path = GetResourcePath(GetCurrentResourceName());
            traffic = saveload.LoadTrafficData(path, TrafficFile);
            playerDatas = saveload.LoadPlayerData(path, playerFile);
        }

        /// <summary>
        /// Example: a save starts and clears ReadyToSave, then two AddMoney events arrive during
        /// the 3 second wait and only set SavePending. When this runs, the gate reopens and closes
        /// again at once for one more save. That save serializes the list as it is now, so it
        /// includes both changes.
        /// </summary>
        public void SaveDataDone()
        {
            ReadyToSave = true;

            if (SavePending)
            {
                // Save changes that came while waiting.
                SavePending = false;
                ReadyToSave = false;
                SavePlayerData();
            }
        }

        /// <summary>
        /// Hands over the live list itself and leaves the gate alone, so callers must clear
        /// ReadyToSave before calling.
        /// </summary>
        public void SavePlayerData()
        {
            PlayerJson data = new PlayerJson();
            data.playerData = playerDatas;

            saveload.SaveData(path, playerFile, data, SaveDataDone);
        }

        [EventHandler("Server:GetData")]
        public void LoadPlayerData([FromSource] Player player)
        {
            // While a save is pending, memory holds changes that are not yet on disk, and
            // reloading would drop them. Otherwise the last write already happened synchronously,
            // so the file matches memory.
            if (!SavePending)
            {
                playerDatas = saveload.LoadPlayerData(path, playerFile);
            }
            bool playerFound = false;

            try
            {
                foreach (PlayerData p in playerDatas)
                {

                    // Every matching record sends an event, so duplicate records for one
                    // identifier send the client one event each.
                    if (p.identifier == GetPlayerIdentifier(player))
                    {
                        // Player data exist.
                        TriggerClientEvent(player, "Client:LoadData", p.money, p.admin);
                        playerFound = true;
                    }
                }

            } catch
            {
                Debug.WriteLine("LoadPlayerData: error while parsing data list");
            }

            if (!playerFound)
            {

                // New player, create new data

                AddPlayer(player);

                // Send new player data.

                TriggerClientEvent(player, "Client:LoadData", startingMoney, false);

            }

            // A save runs on every data request, even when the player already existed and nothing
            // changed.
            if (ReadyToSave)
            {
                ReadyToSave = false;
                SavePlayerData();
            } else
            {
                SavePending = true;
            }

        }

        // Will create new data list. note do not save this.
        public void AddPlayer(Player player)
        {
            PlayerData p = new PlayerData();

            p.identifier = GetPlayerIdentifier(player);
            p.money = startingMoney;
            p.admin = false;

            // The record joins the shared list at once, so the save that the caller triggers
            // writes it out.
            playerDatas.Add(p);
            Debug.WriteLine("Creating new data for player " + player.Name);
        }

        /// <summary>
        /// Returns the text after the first colon of the last identifier that contains "license:",
        /// e.g. "license:abc123" gives "abc123". A player with no such identifier gets an empty
        /// string, which matches any stored record whose identifier is also empty.
        /// </summary>
        private string GetPlayerIdentifier(Player player)
        {
            string identifier = "";

            player.Identifiers.ToList().ForEach(i =>
            {
                if (i.Contains("license:"))
                {
                    string[] divided = i.Split(':');
                    identifier = divided[1];
                }
            });

            return identifier;

        }

        /// <summary>
        /// True only if a record with this player's identifier has admin set. New records are never
        /// admins, so the flag has to come from the file.
        /// </summary>
        private bool IsAdmin(Player player)
        {
            return playerDatas.Any(p => p.identifier == GetPlayerIdentifier(player) && p.admin);
        }

        [EventHandler("Server:AddMoney")]
        public void AddMoney([FromSource] Player player, string amount)
        {
            Debug.WriteLine("Player " + player.Name + " money change amount: " + amount);
            try
            {
                // The amount is parsed with the server's current culture. Non-numeric text throws
                // and is caught below, and the save still runs. A negative amount lowers the
                // balance, e.g. 5000 plus "-250" gives 4750.
                float change = Convert.ToSingle(amount);

                foreach (PlayerData p in playerDatas)
                {
                    if (p.identifier == GetPlayerIdentifier(player))
                    {
                        p.money = p.money + change;     // create new money value
                        TriggerClientEvent(player, "Client:LoadData", p.money, p.admin); // Give client new receipt value
                    }
                }
            } catch
            {
                Debug.WriteLine("EditMoney: can't convert amount to single");
            }


            if (ReadyToSave)
            {
                ReadyToSave = false;
                SavePlayerData();
            } else
            {
                SavePending = true;
            }

        }

        [EventHandler("Server:RemoveMoney")]
        public void RemoveMoney([FromSource] Player player, string amount)
        {
            Debug.WriteLine("Player " + player.Name + " money change amount: " + amount);
            try
            {
                float change = Convert.ToSingle(amount);

                foreach (PlayerData p in playerDatas)
                {
                    if (p.identifier == GetPlayerIdentifier(player))
                    {
                        // The result is not clamped at zero, e.g. 300 minus 500 stores -200 and
                        // sends it to the client.
                        p.money = p.money - change;     // create new money value
                        TriggerClientEvent(player, "Client:LoadData", p.money, p.admin); // Give client new receipt value
                    }
                }
            }
            catch
            {
                Debug.WriteLine("EditMoney: can't convert amount to single");
            }

            if (ReadyToSave)
            {
                ReadyToSave = false;
                SavePlayerData();
            } else
            {
                SavePending = true;
            }

        }

        [EventHandler("Server:AddShop")]
        public void AddShop([FromSource] Player player, string type, Vector3 position)
        {
            if (!IsAdmin(player))
            {
                return;
            }

            // Supported shop types

            List<string> supportedType = new List<string>() { "repairshop", "cardealer" };
            List<Shop> data = new List<Shop>();
            try
            {
                data = saveload.LoadShopData(path, shopFile);
            } catch
            {
                Debug.WriteLine("AddShop: " + shopFile + " not found or it was empty");
            }

            // Types outside this list, other than "spawn", are ignored without saving.
            if (supportedType.Contains(type))
            {
                Shop s = new Shop();

                s.type = type;
                s.position = position;

                data.Add(s);

                ShopJson json = new ShopJson();
                json.shops = data;

                saveload.SaveData(path, shopFile, json, SaveDataDone);

                // A newly built shop still has SpawnPosition at Vector3.Zero, so only a repairshop
                // is broadcast here. A cardealer first reaches clients when a "spawn" event gives
                // it a spawn point.
                if (s.SpawnPosition != Vector3.Zero || s.type == "repairshop") // if repairshop, trigger even if SpawnPosition is null
                {
                    TriggerClientEvent("Client:GetShops", type, position);
                }
            }
            else if (type == "spawn")
            {
                // Every shop closer than 100 units gets this position as its spawn point. For
                // example, a shop at the origin is within reach of a spawn at (30,40,0), distance
                // 50, but not of one at (60,80,0), since distance 100 is not less than 100.
                List<Shop> originalData = saveload.LoadShopData(path, shopFile);

                // Find shops near spawnposition to be saved
                List<Shop> closeShops = new List<Shop>();

                foreach (Shop s in originalData)
                {
                    if (Vector3.Distance(s.position,position) < 100f)
                    {
                        s.SpawnPosition = position;
                        closeShops.Add(s);
                    }
                }

                ShopJson json = new ShopJson();
                json.shops = originalData;

                // The whole list is saved, unchanged shops included, and then each changed shop is
                // sent to all clients with its spawn point.
                saveload.SaveData(path, shopFile, json, SaveDataDone);

                foreach (Shop s in closeShops)
                {
                    TriggerClientEvent("Client:GetShops", s.type, s.position, s.SpawnPosition);
                }

            }


        }

        [EventHandler("Server:GetShops")]
        public void GetShops([FromSource]Player player, bool triggerforall = false)
        {

            // Send shops to sync with the player.

            List<Shop> data = saveload.LoadShopData(path, shopFile);
            foreach (Shop shop in data)
            {
                // The broadcast sends only type and position, while the single-player event also
                // carries the spawn point.
                if (triggerforall)
                {
                    TriggerClientEvent("Client:GetShops", shop.type, shop.position);
                } else
                {
                    TriggerClientEvent(player, "Client:GetShops", shop.type, shop.position, shop.SpawnPosition);
                }
            }

        }

        [EventHandler("Server:GetTraffic")]
        public void GetTraffic([FromSource] Player player, bool shareforall = true)
        {
            if (traffic == null)
            {
                // If traffic type is null
                traffic = saveload.LoadTrafficData(path, TrafficFile);

                // If the reload also gives null, defaults of 1 for every number and true for every
                // flag are stored and written to the file.
                if (traffic == null)
                {
                    // If traffic file is empty
                    traffic = new Traffic();

                    traffic.Boats = true;
                    traffic.CarbageTrucks = true;
                    traffic.ParkedVehicles = 1;
                    traffic.PedDensity = 1;
                    traffic.RandomVehicles = 1;
                    traffic.TrafficMultiplier = 1;
                    traffic.Trains = true;

                    saveload.SaveData(path, TrafficFile, traffic, SaveDataDone);
                }
            }


            // shareforall defaults to true, so every client receives the settings unless false is
            // passed.
            if (shareforall)
            {
                TriggerClientEvent("Client:GetTraffic", traffic.TrafficMultiplier, traffic.PedDensity, traffic.RandomVehicles, traffic.ParkedVehicles, traffic.Trains, traffic.Boats, traffic.CarbageTrucks);
            } else
            {
                TriggerClientEvent(player, "Client:GetTraffic", traffic.TrafficMultiplier, traffic.PedDensity, traffic.RandomVehicles, traffic.ParkedVehicles, traffic.Trains, traffic.Boats, traffic.CarbageTrucks);
            }
        }

        [EventHandler("Server:SetTraffic")]
        public void SetTraffic([FromSource] Player player, float TrafficMultiplier, float PedDensity, float RandomVehicles, float ParkedVehicles, bool Trains, bool Boats, bool CarbageTrucks)
        {
            if (!IsAdmin(player))
            {
                return;
            }

            if (traffic == null)
            {
                // If traffic file is missing
                traffic = new Traffic();
            }

            traffic.Boats = Boats;
            traffic.CarbageTrucks = CarbageTrucks;
            traffic.ParkedVehicles = ParkedVehicles;
            traffic.PedDensity = PedDensity;
            traffic.RandomVehicles = RandomVehicles;
            traffic.TrafficMultiplier = TrafficMultiplier;
            traffic.Trains = Trains;

            // The new settings are kept in memory and saved but not sent; clients get them on
            // their next Server:GetTraffic.
            saveload.SaveData(path, TrafficFile, traffic, SaveDataDone);

        }

    }
}
