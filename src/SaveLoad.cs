/*
 * Reads and writes the resource's JSON files with Newtonsoft.Json. The three loaders follow one
 * pattern: combine the folder and file name, read the whole file as text if it exists, and
 * deserialize it. Each logs failures instead of throwing and returns a fallback value. SaveData
 * serializes any object over the file and then, after a fixed delay, runs a callback so the caller
 * knows the write has finished.
 */
using CitizenFX.Core;
using CitizenFX.Core.Native;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using static CitizenFX.Core.Native.API;
using System.IO;

namespace server
{
    class SaveLoad : BaseScript
    {
        /// <summary>
        /// Returns an empty list when the file is missing or its text cannot be turned into a
        /// ShopJson. It returns null when a parse yields an object with no "shops" key, and also on
        /// any failure caught by the outer handler. Server calls this on every shop request rather
        /// than caching the result.
        /// </summary>
        public List<Shop> LoadShopData(string path, string file)
        {

            ShopJson data = new ShopJson();
            List<Shop> shopData = new List<Shop>();
            try
            {

                string fullpath = Path.Combine(path, file);
                // Stays empty when the file is missing or the read fails. A null or failed parse
                // then makes data.shops throw inside the inner try, so the empty list is returned.
                string sJSON = "";
                if (File.Exists(fullpath))
                {
                    Debug.WriteLine("LoadData: file found from: " + fullpath);
                    try
                    {
                        using (FileStream stream = new FileStream(fullpath, FileMode.Open))
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                sJSON = reader.ReadToEnd();
                            }
                        }
                    }
                    catch
                    {
                        Debug.WriteLine("GetSavedData: failed to read file" + file);
                    }
                }
                try
                {
                    data = JsonConvert.DeserializeObject<ShopJson>(sJSON);
                    shopData = data.shops;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("LoadData: Can't convert json file to ShopJson.");
                    Debug.WriteLine(e.ToString());
                }

                return shopData;
            }
            catch
            {
                Debug.WriteLine("LoadData: Failed to read saved data.");
                return null;
            }

        }

        /// <summary>
        /// Unlike the other loaders, this returns the deserialized object without dereferencing it,
        /// so empty text can come back as null, which GetTraffic checks. A parse exception instead
        /// returns the fresh Traffic, with every number 0 and every flag false.
        /// </summary>
        public Traffic LoadTrafficData(string path, string file)
        {

            Traffic data = new Traffic();
            try
            {

                string fullpath = Path.Combine(path, file);
                string sJSON = "";
                if (File.Exists(fullpath))
                {
                    Debug.WriteLine("LoadData: file found from: " + fullpath);
                    try
                    {
                        using (FileStream stream = new FileStream(fullpath, FileMode.Open))
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                sJSON = reader.ReadToEnd();
                            }
                        }
                    }
                    catch
                    {
                        Debug.WriteLine("GetSavedData: failed to read file" + file);
                    }
                }
                try
                {
                    data = JsonConvert.DeserializeObject<Traffic>(sJSON);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("LoadData: Can't convert json file to ShopJson.");
                    Debug.WriteLine(e.ToString());
                }

                return data;
            }
            catch
            {
                Debug.WriteLine("LoadData: Failed to read saved data.");
                return null;
            }

        }

        /// <summary>
        /// Same flow as LoadShopData, but the outer handler returns an empty list instead of null,
        /// and the file's whole text is logged before parsing.
        /// </summary>
        public List<PlayerData> LoadPlayerData(string path, string file)
        {

            PlayerJson data = new PlayerJson();
            List<PlayerData> playerData = new List<PlayerData>();
            try
            {

                string fullpath = Path.Combine(path, file);
                string sJSON = "";
                if (File.Exists(fullpath))
                {
                    Debug.WriteLine("LoadData: file found from: " + fullpath);
                    try
                    {
                        using (FileStream stream = new FileStream(fullpath, FileMode.Open))
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                sJSON = reader.ReadToEnd();
                            }
                        }
                    }
                    catch
                    {
                        Debug.WriteLine("GetSavedData: failed to read file" + file);
                    }
                }
                Debug.WriteLine("LoadData: Reading data: " + sJSON);
                try
                {
                    data = JsonConvert.DeserializeObject<PlayerJson>(sJSON);
                    playerData = data.playerData;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("LoadData: Can't convert json file to playerJson.");
                    Debug.WriteLine(e.ToString());
                }

                return playerData;
            }
            catch
            {
                Debug.WriteLine("LoadData: Failed to read saved data.");
                return new List<PlayerData>();
            }

        }

        /// <summary>
        /// The write runs synchronously before the first await, so the file on disk is already
        /// current when control returns to the caller; only the callback is deferred. Because the
        /// method is async void, callers cannot await it, and if serialization or the write throws,
        /// the callback is never reached.
        /// </summary>
        public async void SaveData(string path, string file, object data, Action callback)
        {
            string fullpath = Path.Combine(path, file);

            // Convert object to JSON string
            string dataToSave = JsonConvert.SerializeObject(data, Formatting.None);

            // Create and open a file stream
            using (FileStream stream = new FileStream(fullpath, FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                // Create a stream writer to convert text to a data stream
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // write JSON string to the StreamWriter
                    writer.Write(dataToSave);
                }
            }
            // Wait 3 sec to ensure that the file is saved.
            await Delay(3000);
            // Server passes SaveDataDone here to reopen its save gate.
            callback();
        }
    }
}
