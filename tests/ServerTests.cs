/*
 * Each test drives server.Server through its handler methods in a new temporary folder that serves
 * as the resource folder. It then checks two things: the client events the stub prints to Console,
 * and the JSON files left in that folder. The constructor moves the process into the folder and
 * captures Console.Out, and Dispose undoes both, so the tests share process-wide state and must
 * not overlap. Each test writes its input files before creating a Server, and several create new
 * Server objects to show that data read back comes from disk.
 */
using CitizenFX.Core;
using Newtonsoft.Json.Linq;
using server;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace tests
{
    // One class, so the tests run one at a time: each moves the process into its own resource folder and reads Console.
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each test instance its own folder, so files written by one test never
        /// reach another.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "resource-" + Guid.NewGuid());
        readonly string oldFolder = Directory.GetCurrentDirectory();
        readonly TextWriter oldOut = Console.Out;
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// The tests expect alice to match the saved record whose identifier is "abc", taken from
        /// her license identifier.
        /// </summary>
        readonly Player alice = new Player("alice", "discord:1", "license:abc");

        public ServerTests()
        {
            Directory.CreateDirectory(folder);
            // The folder must exist before the process can move into it.
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(oldOut);
            // Leave the folder before deleting it, because a process's current directory can't be
            // deleted on every platform.
            Directory.SetCurrentDirectory(oldFolder);
            Directory.Delete(folder, true);
        }

        static void SavePlayer(float money, bool admin)
        {
            // The save.json shape is {"player":[{"identifier":"abc","admin":…,"money":…}]}, one
            // record that alice matches.
            File.WriteAllText("save.json", new JObject { ["player"] = new JArray(new JObject { ["identifier"] = "abc", ["admin"] = admin, ["money"] = money }) }.ToString());
        }

        static JToken Saved(string file)
        {
            return JToken.Parse(File.ReadAllText(file));
        }

        [Fact]
        public void StartLoadsTrafficAndKnownPlayer()
        {
            // The expected message lists these seven values in the file's field order.
            File.WriteAllText("traffic.json", "{\"TrafficMultiplier\":0.2,\"PedDensity\":0.3,\"RandomVehicles\":0.4,\"ParkedVehicles\":0.6,\"Trains\":false,\"Boats\":true,\"CarbageTrucks\":false}");
            SavePlayer(700, true);
            Server server = new Server();

            // Passing false sends the reply to alice alone, while the default call in
            // GetTrafficMakesAndSavesDefaults goes to all.
            server.GetTraffic(alice, false);
            server.LoadPlayerData(alice);

            Assert.Contains("-> alice: Client:GetTraffic 0.2 0.3 0.4 0.6 False True False", output.ToString());
            Assert.Contains("-> alice: Client:LoadData 700 True", output.ToString());
        }

        [Fact]
        public void NewPlayerGetsStartingMoneyAndIsSaved()
        {
            new Server().LoadPlayerData(alice);

            // A player with no record gets 5000 money, is not an admin, and is written to
            // save.json at once.
            Assert.Contains("-> alice: Client:LoadData 5000 False", output.ToString());
            JToken saved = Saved("save.json")["player"][0];
            Assert.Equal(5000f, (float)saved["money"]);
            Assert.Equal("abc", (string)saved["identifier"]);
        }

        [Fact]
        public void AddMoneyAddsAndSavesButNotText()
        {
            SavePlayer(700, false);
            Server server = new Server();

            // The amount arrives as text: 700 + "250" gives 950, while "lots" fails to convert, so
            // no LoadData is sent.
            server.AddMoney(alice, "250");
            Assert.Contains("-> alice: Client:LoadData 950 False", output.ToString());
            output.GetStringBuilder().Clear();
            server.AddMoney(alice, "lots");
            Assert.DoesNotContain("Client:LoadData", output.ToString());
            Assert.Contains("can't convert amount", output.ToString());

            // Within the 3 s after a save: kept in memory, saved when the wait ends.
            server.AddMoney(alice, "100");
            output.GetStringBuilder().Clear();
            server.LoadPlayerData(alice);
            Assert.Contains("-> alice: Client:LoadData 1050 False", output.ToString());
            Thread.Sleep(4000);
            Assert.Equal(1050f, (float)Saved("save.json")["player"][0]["money"]);
        }

        [Fact]
        public void RemoveMoneyShortSaveLoadsAfterRestart()
        {
            new Server().LoadPlayerData(alice);
            // Each Server is new, so the third can only read 100 from save.json: 5000 starting
            // money minus 4900.
            new Server().RemoveMoney(alice, "4900");
            output.GetStringBuilder().Clear();
            new Server().LoadPlayerData(alice);

            Assert.Contains("-> alice: Client:LoadData 100 False", output.ToString());
        }

        [Fact]
        public void AddShopAddsKnownTypesAndSetsSpawnNearby()
        {
            SavePlayer(0, true);
            Server server = new Server();

            // Admin alice adds repairshop at 10,20,30 and cardealer at 500,20,30. The bank call
            // adds nothing because bank isn't among the saved types, and neither does bob, who has
            // no record. The spawn at 15,20,30 lies 5 units from repairshop and 490 from
            // cardealer, so only repairshop gets spawn X 15.
            server.AddShop(alice, "repairshop", new Vector3(10, 20, 30));
            server.AddShop(alice, "cardealer", new Vector3(500, 20, 30));
            server.AddShop(alice, "bank", new Vector3(10, 20, 30));
            server.AddShop(new Player("bob", "license:bob"), "cardealer", new Vector3(10, 20, 30));
            server.AddShop(alice, "spawn", new Vector3(15, 20, 30));

            // Removing "\r" lets the "\n" match on any line ending. This broadcast has no spawn,
            // and the one after it carries 15,20,30.
            Assert.Contains("-> all: Client:GetShops repairshop 10,20,30\n", output.ToString().Replace("\r", ""));
            Assert.Contains("-> all: Client:GetShops repairshop 10,20,30 15,20,30", output.ToString());
            Assert.DoesNotContain("GetShops cardealer", output.ToString());
            JToken shops = Saved("saveShops.json")["shops"];
            Assert.Equal(new[] { "repairshop", "cardealer" }, shops.Select(s => (string)s["type"]));
            Assert.Equal(15f, (float)shops[0]["spawn"]["X"]);
            Assert.Equal(0f, (float)shops[1]["spawn"]["X"]);
        }

        [Fact]
        public void GetShopsSendsToPlayerWithSpawnOrToAll()
        {
            File.WriteAllText("saveShops.json", "{\"shops\":[{\"type\":\"cardealer\",\"position\":{\"X\":1.0,\"Y\":2.0,\"Z\":3.0},\"spawn\":{\"X\":4.0,\"Y\":5.0,\"Z\":6.0}}]}");
            Server server = new Server();

            // Without the flag the reply goes to alice with the spawn; with true it goes to all
            // without it.
            server.GetShops(alice);
            server.GetShops(alice, true);

            Assert.Contains("-> alice: Client:GetShops cardealer 1,2,3 4,5,6", output.ToString());
            Assert.Contains("-> all: Client:GetShops cardealer 1,2,3\n", output.ToString().Replace("\r", ""));
        }

        [Fact]
        public void GetTrafficMakesAndSavesDefaults()
        {
            new Server().GetTraffic(alice);

            Assert.Contains("-> all: Client:GetTraffic 1 1 1 1 True True True", output.ToString());
            JToken saved = Saved("traffic.json");
            Assert.Equal(1f, (float)saved["PedDensity"]);
            Assert.True((bool)saved["CarbageTrucks"]);
        }

        [Fact]
        public void SetTrafficIsSentAfterRestart()
        {
            // The copied file is replaced by alice's values, and bob's all-ones call, made with no
            // record, leaves them in place.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "traffic.json"), "traffic.json");
            SavePlayer(0, true);

            new Server().SetTraffic(alice, 0.5f, 0.25f, 0.75f, 2, false, true, false);
            new Server().SetTraffic(new Player("bob", "license:bob"), 1, 1, 1, 1, true, true, true);
            new Server().GetTraffic(alice, false);

            Assert.Contains("-> alice: Client:GetTraffic 0.5 0.25 0.75 2 False True False", output.ToString());
        }
    }
}
