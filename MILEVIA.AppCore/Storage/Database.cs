/*
 * Stores station settings and sample sessions through two storage layers. Cartridge and graph
 * settings go through the repositories on MILEVIADatabase, while sessions, samples and known
 * Bluetooth devices go through the per-type MILEVIAWorkDatabase<T>.Database instances. Settings
 * are kept one row per key: every matching row is deleted before the new row is inserted. A
 * session is written as one header row. The value returned by the header save is then copied into
 * each sample's RelatedId, so the samples can later be read and deleted by that foreign key.
 */
using MILEVIA.AppDataStore;
using MILEVIA.AppDataStore.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using MILEVIA.AppCore.Utils;

namespace MILEVIA.AppCore.Storage
{
    /// <summary>
    /// A static class with no fields: every method awaits the store directly, and nothing here
    /// locks or orders overlapping calls for the same key.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Replaces the cartridge for one (uuid, port, tool) key. Every matching row is deleted,
        /// the deletes are awaited together, then one new row is inserted. Returns 0 once the
        /// insert completes; a failing repository call shows up as an exception from the awaited
        /// task, not in the result.
        /// </summary>
        public static async Task<int> StoreStationCartidge(string uuid, int port, string toolname, ushort cartidge)
        {
            // Read as a list so that every row matching the key is removed, however many there
            // are.
            List<StationCartidge> existingCartidge = await MILEVIADatabase.cartidgeRepo.Get<List<StationCartidge>>(c => c.Uuid.Equals(uuid) && c.Port == port && c.Tool.Equals(toolname));
            List<Task> deleteExistingCartidge = new List<Task>();
            foreach (StationCartidge cart in existingCartidge)
            {
                deleteExistingCartidge.Add(MILEVIADatabase.cartidgeRepo.Delete(cart));
            }
            // The insert waits for all deletes, so when no other call overlaps, the key ends with
            // a single row.
            await Task.WhenAll(deleteExistingCartidge);

            StationCartidge data = new StationCartidge()
            {
                Uuid = uuid,
                Port = port,
                Tool = toolname,
                Cartidge = cartidge
            };
            Console.WriteLine("Inserting cartridge to db");
            await MILEVIADatabase.cartidgeRepo.Insert(data);
            return 0;
        }

        /// <summary>
        /// Reads by the same three-part key that StoreStationCartidge writes. Which row comes back,
        /// and what is returned when none matches, is decided by cartidgeRepo.Get.
        /// </summary>
        public static async Task<StationCartidge> GetStationCartidge(string uuid, int port, string toolname)
        {
            return await MILEVIADatabase.cartidgeRepo.Get(c => c.Uuid.Equals(uuid) && c.Port == port && c.Tool.Equals(toolname));
        }

        /// <summary>
        /// Same replace pattern as StoreStationCartidge, but keyed by uuid and port only. A new
        /// call for that pair removes the earlier scale and limits, whatever they were. Returns 0
        /// after the insert.
        /// </summary>
        public static async Task<int> StoreGraphSettings(string uuid, int port,string tempScale, int maxTemp, int minTemp, int maxPower, int minPower)
        {
            List <GraphSettings> existingGraphSettings = await MILEVIADatabase.graphSettingsRepo.Get<List<GraphSettings>>( c => c.Uuid.Equals(uuid) && c.Port == port);
            List<Task> deleteExistingGraphSettings = new List<Task>();
            foreach (GraphSettings gSettings in existingGraphSettings)
            {
                deleteExistingGraphSettings.Add(MILEVIADatabase.graphSettingsRepo.Delete(gSettings));
            }
            await Task.WhenAll(deleteExistingGraphSettings);

            GraphSettings data = new GraphSettings()
            {
                Uuid = uuid,
                Port = port,
                TempScale = tempScale,
                MaxTemp = maxTemp,
                MinTemp = minTemp,
                MaxPower = maxPower,
                MinPower = minPower
            };
            Console.WriteLine("GraphSettings Inserting graph setting to db" + data.MinTemp);
            await MILEVIADatabase.graphSettingsRepo.Insert(data);
            Console.WriteLine("GraphSettings Inserted graph setting to db" + data.MinTemp);
            return 0;
        }

        /// <summary>
        /// Reads graph settings by the uuid and port key used by StoreGraphSettings.
        /// </summary>
        public static async Task<GraphSettings> GetGraphSettings(string uuid, int port)
        {
            return await MILEVIADatabase.graphSettingsRepo.Get(c => c.Uuid.Equals(uuid) && c.Port == port);
        }

        #region Soldering DataBase
        
        /// <summary>
        /// Creates a recording session: one RecordingSessionItem header plus one RecordingDataItem
        /// per sample. Returns the header's id only when the header and every sample were counted
        /// as written, otherwise 0.
        /// </summary>
        public static async Task<int> CreateRecordingSession(string stationUUID,ISolderingDataItem[] items, int port, int portSpeed = 0)
        {
            // An empty station uuid, null items or zero items return 0 before anything is written.
            if (string.IsNullOrEmpty(stationUUID) || items == null || items.Length == 0)
            {
                Console.WriteLine("soldering abort create soldering session");
                return 0;
            }

            //We add +1 since we use that record as a header for the group of temperature records            
            int totalRegistersToBeCreated = 1 + items.Length;
            int sessionId = 0;            
            int itemsInserted = 0;
            //soldering session info
            sessionId = await StoreRecordingSessionItem(stationUUID, port, portSpeed);
            if (sessionId > 0)
            {
                //We iterate all temperatures to set the same databaseId
                Parallel.ForEach(items, (item) =>
                {
                    // Writes into the caller's own items, so they keep the session id after the
                    // call. Each item is set by one iteration only, so no two iterations write the
                    // same object.
                    item.RelatedId = sessionId;
                });

                // Each sample is copied into a RecordingDataItem so it lands in the recording
                // sample table. Id and RelatedId are taken from the input, with RelatedId already
                // set to the session id.
                var selectedItems = items
                .Select(arg => 
                new RecordingDataItem()
                {
                    Id = arg.Id,
                    RelatedId = arg.RelatedId,
                    Uuid = arg.Uuid,
                    Date = arg.Date,
                    Power = arg.Power,
                    RealTemperature = arg.RealTemperature,
                    RealTemperatureUTI = arg.RealTemperatureUTI,
                    SelectedTemperature = arg.SelectedTemperature,
                }).ToArray();
                //Registers
                itemsInserted = await StoreAllRecordingDataItems(stationUUID, selectedItems, true);
            }
            // The header counts as one extra row only when it was saved. Example: header id 12
            // with 50 samples reported gives 51. A failed header leaves sessionId and
            // itemsInserted at 0, giving 0.
            var totalRegistersCreated = itemsInserted + (sessionId == 0 ? 0 : 1);
            // This read runs even when sessionId is 0, and then queries samples whose foreign key
            // is 0. The check below only logs; it never changes the return value.
            var testRead = await GetAllRecordingTemperatureDataItemsByRecordingSessionId(sessionId);
            // The loop stops at the shorter list, and matching by index lines up only if the read
            // returns samples in the order they were given.
            for (int i = 0; i< items.Length && i < testRead.Count; i++)
            {
                if (items[i].Power != testRead[i].Power)
                {
                    Console.WriteLine("ERROR IN " + i);
                }
            }
            // Example: 50 items need 51 rows. A reported 51 returns the id, 12. A reported 50
            // returns 0, even though the header was already saved.
            return totalRegistersCreated == totalRegistersToBeCreated ? sessionId : 0;
        }

        /// <summary>
        /// Same flow as CreateRecordingSession, with the flag choosing the tables. False writes a
        /// SolderingSessionItem header named with a SOLD_ prefix and SolderingDataItem samples.
        /// True writes a MasterSolderingSessionItem header named with a REF_ prefix and
        /// MasterSolderingDataItem samples.
        /// </summary>
        public static async Task<int> CreateSolderingSessionOrMasterReference(string stationUUID, ISolderingDataItem[] items, int port, int portSpeed = 0, bool saveAsMasterReference = false)
        {
            if (string.IsNullOrEmpty(stationUUID) || items == null || items.Length == 0)
            {
                Console.WriteLine("soldering abort create soldering session");
                return 0;
            }

            //We add +1 since we use that record as a header for the group of temperature records            
            int totalRegistersToBeCreated = 1 + items.Length;
            int sessionId = 0;
            int itemsInserted = 0;
            //soldering session info
            sessionId = await StoreTemperatureSessionItem(stationUUID, port, portSpeed, saveAsMasterReference);

            Console.WriteLine("soldering post store temperature session");

            if (sessionId > 0)
            {
                //We iterate all temperatures to set the same databaseId
                Parallel.ForEach(items, (item) =>
                {
                    item.RelatedId = sessionId;
                });

                // The same flag picked the header table, so the samples always go to the sample
                // table matching their header.
                if (!saveAsMasterReference)
                {
                    var selectedItems = items
                    .Select(arg => new SolderingDataItem()
                    {
                        Id = arg.Id,
                        RelatedId = arg.RelatedId,
                        Uuid = arg.Uuid,
                        Date = arg.Date,
                        Power = arg.Power,
                        RealTemperature = arg.RealTemperature,
                        RealTemperatureUTI = arg.RealTemperatureUTI,
                        SelectedTemperature = arg.SelectedTemperature,
                    }).ToArray();
                    //Registers
                    itemsInserted = await StoreAllTemperatureDataItems(stationUUID, selectedItems, true);
                }
                else
                {
                    var selectedItems = items
                    .Select(arg => new MasterSolderingDataItem()
                    {
                        Id = arg.Id,
                        RelatedId = arg.RelatedId,
                        Uuid = arg.Uuid,
                        Date = arg.Date,
                        Power = arg.Power,
                        RealTemperature = arg.RealTemperature,
                        RealTemperatureUTI = arg.RealTemperatureUTI,
                        SelectedTemperature = arg.SelectedTemperature,
                    }).ToArray();
                    //Registers
                    itemsInserted = await StoreAllTemperatureDataItemsForMasterReference(stationUUID, selectedItems, true);
                }
            }
            // Example: 200 samples reported plus a saved header give 201, which is compared with
            // totalRegistersToBeCreated of 201.
            var totalRegistersCreated = itemsInserted + (sessionId == 0 ? 0 : 1);
            // The samples are read back from the table they were saved in, the master reference
            // sample table or the soldering sample table, and compared by Power position by position.
            IReadOnlyList<ISolderingDataItem> testRead = saveAsMasterReference
                ? await GetAllMasterReferenceTemperatureDataItemsByMasterSessionId(sessionId)
                : await GetAllTemperatureDataItemsBySessionId(sessionId);
            // A mismatch logs only the index; the samples stay as stored.
            for (int i = 0; i < items.Length && i < testRead.Count; i++)
            {
                if (items[i].Power != testRead[i].Power)
                {
                    Console.WriteLine("ERROR IN " + i);
                }
            }
            // A 0 here can follow a header that was saved, so 0 alone does not mean the store is
            // unchanged.
            return totalRegistersCreated == totalRegistersToBeCreated ? sessionId : 0;
        }


        /// <summary>
        /// Looks a soldering header up by its primary key.
        /// </summary>
        public static async Task<SolderingSessionItem> GetSolderingSessionById(int sessionId)
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.GetItemAsync(sessionId);
        }

        /// <summary>
        /// Looks a master-reference header up by its primary key.
        /// </summary>
        public static async Task<MasterSolderingSessionItem> GetSolderingSessionMasterReferenceById(int masterReferenceSessionId)
        {
            return await AppDataStore.MILEVIAWorkDatabase<MasterSolderingSessionItem>.Database.GetItemAsync(masterReferenceSessionId);
        }

        /// <summary>
        /// Writes an edited master-reference header back and returns whatever UpdateItemAsync
        /// reports.
        /// </summary>
        public static async Task<int> UpdateSolderingSessionMasterReference(MasterSolderingSessionItem session)
        {
            return await AppDataStore.MILEVIAWorkDatabase<MasterSolderingSessionItem>.Database.UpdateItemAsync(session);
        }

        /// <summary>
        /// Soldering headers for one station. orderByDescending is passed on, and
        /// GetItemsAsyncByUUID decides the sort key.
        /// </summary>
        public static async Task<List<SolderingSessionItem>> GetAllTemperatureSessionItemsByUUID(string stationUUID, bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.GetItemsAsyncByUUID(stationUUID, orderByDescending);
        }

        /// <summary>
        /// Recording headers for one station, with the ordering flag passed on.
        /// </summary>
        public static async Task<List<RecordingSessionItem>> GetAllRecordingSessionItemsByUUID(string stationUUID, bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<RecordingSessionItem>.Database.GetItemsAsyncByUUID(stationUUID, orderByDescending);
        }
        
        /// <summary>
        /// Recording headers for every station.
        /// </summary>
        public static async Task<List<RecordingSessionItem>> GetAllRecordingSessionItems(bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<RecordingSessionItem>.Database.GetItemsAsync(orderByDescending);
        }

        /// <summary>
        /// Soldering headers for every station.
        /// </summary>
        public static async Task<List<SolderingSessionItem>> GetAllTemperatureSessionItems(bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.GetItemsAsync(orderByDescending);
        }

        /// <summary>
        /// Master-reference headers for one station.
        /// </summary>
        public static async Task<List<MasterSolderingSessionItem>> GetAllMasterReferenceSolderingSessionItemsByUUID(string stationUUID, bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<MasterSolderingSessionItem>.Database.GetItemsAsyncByUUID(stationUUID, orderByDescending);
        }

        /// <summary>
        /// Samples whose foreign key equals sessionId, read with ordering false.
        /// CreateSolderingSessionOrMasterReference and DeleteSolderingSession both rely on this
        /// read.
        /// </summary>
        public static async Task<List<SolderingDataItem>> GetAllTemperatureDataItemsBySessionId(int sessionId)
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingDataItem>.Database.GetItemsAsyncByForeignKey(sessionId, false);
        }

        /// <summary>
        /// Recording samples for one session, read the same way. CreateRecordingSession's check and
        /// DeleteRecordingSession use it.
        /// </summary>
        public static async Task<List<RecordingDataItem>> GetAllRecordingTemperatureDataItemsByRecordingSessionId(int recordingSessionId)
        {
            return await AppDataStore.MILEVIAWorkDatabase<RecordingDataItem>.Database.GetItemsAsyncByForeignKey(recordingSessionId, false);
        }

        /// <summary>
        /// Master-reference samples for one header, used by the master-reference save check and
        /// delete.
        /// </summary>
        public static async Task<List<MasterSolderingDataItem>> GetAllMasterReferenceTemperatureDataItemsByMasterSessionId(int masterReferenceSessionId)
        {
            return await AppDataStore.MILEVIAWorkDatabase<MasterSolderingDataItem>.Database.GetItemsAsyncByForeignKey(masterReferenceSessionId, false);
        }

        /// <summary>
        /// Passes the whole id list in one call to the foreign-key overload that takes a
        /// List&lt;int&gt;, rather than querying once per session.
        /// </summary>
        public static async Task<List<SolderingDataItem>> GetAllTemperatureDataItemsBySessionIdMultiple(List<int> sessionIds, bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingDataItem>.Database.GetItemsAsyncByForeignKey(sessionIds, orderByDescending);
        }

        /// <summary>
        /// Recording samples for several sessions in one call.
        /// </summary>
        public static async Task<List<RecordingDataItem>> GetAllRecordingDataItemsBySessionIdMultiple(List<int> sessionIds, bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<RecordingDataItem>.Database.GetItemsAsyncByForeignKey(sessionIds, orderByDescending);
        }

        /// <summary>
        /// Master-reference samples for several headers in one call.
        /// </summary>
        public static async Task<List<MasterSolderingDataItem>> GetAllMasterReferenceSolderingDataItemsByMasterSessionIdMultiple(List<int> sessionIds, bool orderByDescending = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<MasterSolderingDataItem>.Database.GetItemsAsyncByForeignKey(sessionIds, orderByDescending);
        }

        /// <summary>
        /// Deletes a soldering header by id, then every SolderingDataItem whose foreign key
        /// matches. Samples are removed only when the header delete reported at least one row, so
        /// samples under an id with no header stay. Returns the header row count.
        /// </summary>
        public static async Task<int> DeleteTemperatureSessionItemById(int id)
        {
            //Session Item, by database id
            int rowsDeleted = await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.DeleteItemAsyncById(id);

            if (rowsDeleted > 0)
            {
                //Delete all the session temperatures by relatedId
                await AppDataStore.MILEVIAWorkDatabase<SolderingDataItem>.Database.DeleteByForeignKey(id);
            }

            return rowsDeleted;
        }

        #region Private API
        //Database
        private static async Task<int> StoreRecordingSessionItem(string stationUUID, int port, int portSpeed = 0)
        {
            //Session Item
            string prefix = "REC_";

            // Stays 0 if the save throws, and callers read 0 as no session.
            int res = 0;
            //Save Session
            RecordingSessionItem sessionItem = new RecordingSessionItem()
            {
                Date = DateTime.UtcNow,
                Uuid = stationUUID,
                RelatedId = 0,
                Name = prefix + Common.GetTimestamp().ToString(),
                PortSpeed = portSpeed,
                Port = port,
            };

            try
            {
                // CreateRecordingSession uses the value SaveItemAsync returns as the session id
                // and as every sample's RelatedId; it must be positive for samples to be written.
                res = await AppDataStore.MILEVIAWorkDatabase<RecordingSessionItem>.Database.SaveItemAsync(sessionItem);
            }

            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller learns of the failure only
                // through the 0 result.
                Console.WriteLine("Session save error: " + ex.Message);
            }

            return res;
        }

        /// <summary>
        /// The four-parameter overload writes soldering or master-reference headers, named with a
        /// SOLD_ or REF_ prefix, with the same body as StoreTemperatureSessionItem. Only calls that
        /// pass the bool argument reach it.
        /// </summary>
        private static async Task<int> StoreRecordingSessionItem(string stationUUID, int port, int portSpeed = 0, bool saveAsMasterReference = false)
        {
            //Session Item
            string prefix = saveAsMasterReference ? "REF_" : "SOLD_";

            int res = 0;

            if (!saveAsMasterReference)
            {
                //Save Session
                SolderingSessionItem sessionItem = new SolderingSessionItem()
                {
                    Date = DateTime.UtcNow,
                    Uuid = stationUUID,
                    RelatedId = 0,
                    Name = prefix + Common.GetTimestamp().ToString(),
                    PortSpeed = portSpeed,
                    Port = port,
                };

                try
                {
                    res = await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.SaveItemAsync(sessionItem);
                }

                catch (Exception ex)
                {
                    Console.WriteLine("Session save error: " + ex.Message);
                }
            }
            else
            {
                MasterSolderingSessionItem sessionItem = new MasterSolderingSessionItem()
                {
                    Date = DateTime.UtcNow,
                    Uuid = stationUUID,
                    RelatedId = 0,
                    Name = prefix + Common.GetTimestamp().ToString(),
                    PortSpeed = portSpeed,
                    Port = port,
                };

                try
                {
                    res = await AppDataStore.MILEVIAWorkDatabase<MasterSolderingSessionItem>.Database.SaveItemAsync(sessionItem);
                }

                catch(Exception ex)
                {
                    Console.WriteLine("Session save error: " + ex.Message);
                }
            }
            
            return res;
        }

        /// <summary>
        /// Writes a header into the soldering or master-reference table, as the flag chooses. The
        /// name is the prefix followed by Common.GetTimestamp's millisecond count, so two headers
        /// made within the same millisecond get the same name. RelatedId is 0 on the header; the
        /// samples carry the header's id in that field.
        /// </summary>
        private static async Task<int> StoreTemperatureSessionItem(string stationUUID, int port, int portSpeed = 0, bool saveAsMasterReference = false)
        {
            //Session Item
            string prefix = saveAsMasterReference ? "REF_" : "SOLD_";
            
            int res = 0;

            // Each branch builds its own item type, because the generic store is chosen by type
            // and each type maps to its own table.
            if (!saveAsMasterReference)
            {
                //Save Session
                SolderingSessionItem sessionItem = new SolderingSessionItem()
                {
                    Date = DateTime.UtcNow,
                    Uuid = stationUUID,
                    RelatedId = 0,
                    Name = prefix + Common.GetTimestamp().ToString(),
                    PortSpeed = portSpeed,
                    Port = port,
                };

                try
                {
                    // Returns whatever SaveItemAsync reports, or 0 if it threw.
                    res = await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.SaveItemAsync(sessionItem);
                }

                catch (Exception ex)
                {
                    Console.WriteLine("Session save error: " + ex.Message);
                }
            }
            else
            {
                MasterSolderingSessionItem sessionItem = new MasterSolderingSessionItem()
                {
                    Date = DateTime.UtcNow,
                    Uuid = stationUUID,
                    RelatedId = 0,
                    Name = prefix + Common.GetTimestamp().ToString(),
                    PortSpeed = portSpeed,
                    Port = port,
                };

                try
                {
                    res = await AppDataStore.MILEVIAWorkDatabase<MasterSolderingSessionItem>.Database.SaveItemAsync(sessionItem);
                }

                catch(Exception ex)
                {
                    Console.WriteLine("Session save error: " + ex.Message);
                }
            }

            return res;
        }

        /// <summary>
        /// Saves all samples in one SaveAllItemsAsync call with withTransaction passed on. The
        /// count returned is what the Create methods compare against items.Length.
        /// </summary>
        private static async Task<int> StoreAllTemperatureDataItems(string stationUUID, SolderingDataItem[] items, bool withTransaction = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingDataItem>.Database.SaveAllItemsAsync(items, withTransaction);
        }

        /// <summary>
        /// Recording-sample counterpart; its count feeds CreateRecordingSession.
        /// </summary>
        private static async Task<int> StoreAllRecordingDataItems(string stationUUID, RecordingDataItem[] items, bool withTransaction = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<RecordingDataItem>.Database.SaveAllItemsAsync(items, withTransaction);
        }

        /// <summary>
        /// Master-reference counterpart; its count feeds the master branch of
        /// CreateSolderingSessionOrMasterReference.
        /// </summary>
        private static async Task<int> StoreAllTemperatureDataItemsForMasterReference(string stationUUID, MasterSolderingDataItem[] items, bool withTransaction = false)
        {
            return await AppDataStore.MILEVIAWorkDatabase<MasterSolderingDataItem>.Database.SaveAllItemsAsync(items, withTransaction);
        }

        /// <summary>
        /// Empties the soldering header table; called from ResetDatabase.
        /// </summary>
        private static async Task<int> DeleteAllTemperatureSessionItems()
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.DeleteAllItemsAsync();
        }

        /// <summary>
        /// Empties the soldering sample table; called from ResetDatabase.
        /// </summary>
        private static async Task<int> DeleteAllTemperatureDataItems()
        {
            return await AppDataStore.MILEVIAWorkDatabase<SolderingDataItem>.Database.DeleteAllItemsAsync();
        }

        /// <summary>
        /// Always returns true, whatever was deleted. The sample deletes run together and are all
        /// awaited before the header is deleted, so a failed one faults the returned task.
        /// </summary>
        public static async Task<bool> DeleteSolderingSession(int sessionId)
        {
            // Samples are found through the session's foreign key, then removed one at a time by
            // Id, not through DeleteByForeignKey as DeleteTemperatureSessionItemById does.
            var items = await GetAllTemperatureDataItemsBySessionId(sessionId);
            var itemIds = items.AsParallel().AsOrdered().Select(item => item.Id).ToList();

            //Delete entries
            await Task.WhenAll(itemIds.Select(async item =>
            {
                await AppDataStore.MILEVIAWorkDatabase<SolderingDataItem>.Database.DeleteItemAsyncById(item);
            }));


            //Delete session
            await AppDataStore.MILEVIAWorkDatabase<SolderingSessionItem>.Database.DeleteItemAsyncById(sessionId);
            return true;
        }

        /// <summary>
        /// Recording counterpart of DeleteSolderingSession, with the same awaited sample deletes
        /// and an unconditional true result.
        /// </summary>
        public static async Task<bool> DeleteRecordingSession(int sessionId)
        {
            // Recording samples are found by the recording session id and then deleted one at a
            // time by Id.
            var items = await GetAllRecordingTemperatureDataItemsByRecordingSessionId(sessionId);
            var itemIds = items.AsParallel().AsOrdered().Select(item => item.Id).ToList();

            //Delete entries
            await Task.WhenAll(itemIds.Select(async item =>
            {
                await AppDataStore.MILEVIAWorkDatabase<RecordingDataItem>.Database.DeleteItemAsyncById(item);
            }));


            //Delete session
            await AppDataStore.MILEVIAWorkDatabase<RecordingSessionItem>.Database.DeleteItemAsyncById(sessionId);
            return true;
        }

        /// <summary>
        /// Master-reference counterpart of DeleteSolderingSession. The sample deletes start
        /// together and are all awaited before the header is deleted, and it returns true whatever
        /// number of rows was removed.
        /// </summary>
        public static async Task<bool> DeleteSolderingMasterReferenceSession(int sessionId)
        {
            var items = await GetAllMasterReferenceTemperatureDataItemsByMasterSessionId(sessionId);
            var itemIds = items.AsParallel().AsOrdered().Select(item => item.Id).ToList();

            //Delete entries
            await Task.WhenAll(itemIds.Select(async item =>
            {
                await AppDataStore.MILEVIAWorkDatabase<MasterSolderingDataItem>.Database.DeleteItemAsyncById(item);
            }));


            //Delete session
            await AppDataStore.MILEVIAWorkDatabase<MasterSolderingSessionItem>.Database.DeleteItemAsyncById(sessionId);
            return true;
        }

        #endregion

        #endregion

        #region BluetoothKnownDevices DataBase

        /// <summary>
        /// Saves a new device row with the given uuid and name, and returns SaveItemAsync's result.
        /// </summary>
        public static async Task<int> StoreBluetoothKnownDevice(string uuid, string deviceName = "")
        {
            var device = new BluetoothKnownDevice()
            {
                Uuid = uuid,
                Name = deviceName
            };

            var existingItem = await AppDataStore.MILEVIAWorkDatabase<BluetoothKnownDevice>.Database.GetItemAsyncByUUID(uuid);

            return await AppDataStore.MILEVIAWorkDatabase<BluetoothKnownDevice>.Database.SaveItemAsync(device);
        }

        /// <summary>
        /// Every stored device, read with ordering false.
        /// </summary>
        public static async Task<List<BluetoothKnownDevice>> GetStoredBluetoothKnownDevices()
        {
            return await AppDataStore.MILEVIAWorkDatabase<BluetoothKnownDevice>.Database.GetItemsAsync(false);
        }

        /// <summary>
        /// Looks a device up by its primary key, not by its uuid.
        /// </summary>
        public static async Task<BluetoothKnownDevice> GetStoredBluetoothKnownDevice(int id)
        {
            return await AppDataStore.MILEVIAWorkDatabase<BluetoothKnownDevice>.Database.GetItemAsync(id);
        }

        /// <summary>
        /// Empties the known-device table; called from ResetDatabase.
        /// </summary>
        private static async Task<int> DeleteAllBluetoothKnowDevices()
        {
            return await AppDataStore.MILEVIAWorkDatabase<BluetoothKnownDevice>.Database.DeleteAllItemsAsync();
        }


        #endregion

        /// <summary>
        /// Sums the counts from three table wipes, run one after another: soldering headers,
        /// soldering samples, known devices. No delete is issued here for recording,
        /// master-reference, cartridge or graph-settings data.
        /// </summary>
        public static async Task<int> ResetDatabase()
        {
            int result = 0;
            result += await DeleteAllTemperatureSessionItems();
            result += await DeleteAllTemperatureDataItems();
            result += await DeleteAllBluetoothKnowDevices();
            return result;
        }
    }

}
