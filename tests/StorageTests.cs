/*
 * Tests the app's database layer through the static Database class, checking that rows are
 * replaced per key, that sessions keep and lose their samples along with them, and that a reset
 * empties the store. xUnit creates the test class once per test, so the AppClient made in its
 * constructor runs before every test; Samples builds the sample arrays that the session tests
 * store. Each test uses a fresh GUID as the station id, so its rows do not mix with those of other
 * tests.
 */
using MILEVIA.AppCore;
using MILEVIA.AppDataStore;
using MILEVIA.AppDataStore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Db = MILEVIA.AppCore.Storage.Database;

namespace MILEVIA.Tests
{
    public class StorageTests
    {
        public StorageTests()
        {
            // The program creates the database through its AppClient.
            new AppClient(new List<string>());
        }

        private static ISolderingDataItem[] Samples(string uuid, params int[] powers)
        {
            // Each sample gets the given power, a real temperature of 300 plus that power and the
            // current UTC time, so Samples(uuid, 10, 20) gives temperatures 310 and 320.
            return powers.Select(p => (ISolderingDataItem)new SolderingDataItem { Uuid = uuid, Power = p, RealTemperature = 300 + p, Date = DateTime.UtcNow }).ToArray();
        }

        [Fact]
        public async Task CartridgesAndGraphSettingsAreReplacedPerKey()
        {
            var uuid = Guid.NewGuid().ToString();
            await Db.StoreStationCartidge(uuid, 1, "T245", 10);
            // A second store for the same station, port and tip replaces the value, so 10 becomes
            // 20 and the port keeps one row.
            await Db.StoreStationCartidge(uuid, 1, "T245", 20);
            // A different port is a separate key and keeps its own value.
            await Db.StoreStationCartidge(uuid, 2, "T245", 30);

            Assert.Equal(20, (await Db.GetStationCartidge(uuid, 1, "T245")).Cartidge);
            Assert.Equal(30, (await Db.GetStationCartidge(uuid, 2, "T245")).Cartidge);
            Assert.Single(await MILEVIADatabase.cartidgeRepo.Get<int>(c => c.Uuid == uuid && c.Port == 1));

            await Db.StoreGraphSettings(uuid, 1, "C", 450, 100, 100, 0);
            // Graph settings are keyed by station and port alone, so this store replaces the C
            // scale settings with the F ones.
            await Db.StoreGraphSettings(uuid, 1, "F", 800, 200, 90, 10);
            var settings = await Db.GetGraphSettings(uuid, 1);
            Assert.Equal("F", settings.TempScale);
            Assert.Equal(800, settings.MaxTemp);
            Assert.Single(await MILEVIADatabase.graphSettingsRepo.Get<int>(g => g.Uuid == uuid));
            // A port with no stored settings reads as null.
            Assert.Null(await Db.GetGraphSettings(uuid, 2));
        }

        [Fact]
        public async Task SessionsOfTheThreeKindsKeepTheirSamples()
        {
            var uuid = Guid.NewGuid().ToString();

            // The trailing arguments are passed as they stand; the id returned is positive when a
            // session is created.
            int soldering = await Db.CreateSolderingSessionOrMasterReference(uuid, Samples(uuid, 10, 20, 30), 1, 2);
            Assert.True(soldering > 0);
            Assert.Equal(new[] { 10, 20, 30 }, (await Db.GetAllTemperatureDataItemsBySessionId(soldering)).Select(i => i.Power));
            // Each kind of session gets a default name with its own prefix: SOLD_ for soldering,
            // REF_ for master references and REC_ for recordings.
            Assert.StartsWith("SOLD_", (await Db.GetSolderingSessionById(soldering)).Name);
            Assert.Single(await Db.GetAllTemperatureSessionItemsByUUID(uuid));

            // Passing true as the last argument stores the samples as a master reference, not as a
            // soldering session.
            int master = await Db.CreateSolderingSessionOrMasterReference(uuid, Samples(uuid, 40, 50), 1, 0, true);
            Assert.True(master > 0);
            Assert.Equal(2, (await Db.GetAllMasterReferenceTemperatureDataItemsByMasterSessionId(master)).Count);
            var reference = await Db.GetSolderingSessionMasterReferenceById(master);
            Assert.StartsWith("REF_", reference.Name);
            reference.Name = "renamed";
            // The update returns the id of the reference it changed.
            Assert.Equal(master, await Db.UpdateSolderingSessionMasterReference(reference));
            Assert.Equal("renamed", (await Db.GetAllMasterReferenceSolderingSessionItemsByUUID(uuid)).Single().Name);

            int recording = await Db.CreateRecordingSession(uuid, Samples(uuid, 60, 70, 80, 90), 2);
            Assert.True(recording > 0);
            Assert.Equal(new[] { 60, 70, 80, 90 }, (await Db.GetAllRecordingTemperatureDataItemsByRecordingSessionId(recording)).Select(i => i.Power));
            Assert.StartsWith("REC_", (await Db.GetAllRecordingSessionItemsByUUID(uuid)).Single().Name);
            // Reading the samples of several recordings at once gives the four samples of the
            // single recording.
            Assert.Equal(4, (await Db.GetAllRecordingDataItemsBySessionIdMultiple(new List<int> { recording })).Count);
        }

        [Fact]
        public async Task SessionsAreDeletedWithTheirSamples()
        {
            var uuid = Guid.NewGuid().ToString();
            int soldering = await Db.CreateSolderingSessionOrMasterReference(uuid, Samples(uuid, 1, 2), 1);
            // Deleting by id reports one session removed, and again 0 once it is gone.
            Assert.Equal(1, await Db.DeleteTemperatureSessionItemById(soldering));
            Assert.Null(await Db.GetSolderingSessionById(soldering));
            // After a delete, the sample query gives null, not an empty list.
            Assert.Null(await Db.GetAllTemperatureDataItemsBySessionId(soldering));
            // An unknown id deletes nothing.
            Assert.Equal(0, await Db.DeleteTemperatureSessionItemById(soldering));

            // The samples are gone by the time each delete returns.
            var many = Enumerable.Range(1, 50).ToArray();
            soldering = await Db.CreateSolderingSessionOrMasterReference(uuid, Samples(uuid, many), 1);
            Assert.True(await Db.DeleteSolderingSession(soldering));
            Assert.Null(await Db.GetSolderingSessionById(soldering));
            Assert.Null(await Db.GetAllTemperatureDataItemsBySessionId(soldering));

            int recording = await Db.CreateRecordingSession(uuid, Samples(uuid, many), 1);
            Assert.True(await Db.DeleteRecordingSession(recording));
            // With its only recording deleted, the station's recording list reads as null.
            Assert.Null(await Db.GetAllRecordingSessionItemsByUUID(uuid));
            Assert.Null(await Db.GetAllRecordingTemperatureDataItemsByRecordingSessionId(recording));

            int master = await Db.CreateSolderingSessionOrMasterReference(uuid, Samples(uuid, many), 1, 0, true);
            Assert.True(await Db.DeleteSolderingMasterReferenceSession(master));
            Assert.Null(await Db.GetSolderingSessionMasterReferenceById(master));
            Assert.Null(await Db.GetAllMasterReferenceTemperatureDataItemsByMasterSessionId(master));
        }

        [Fact]
        public async Task ASessionWithoutStationOrSamplesIsNotCreated()
        {
            // A session without a station id, or without any samples, is not created and gives 0
            // in place of an id.
            Assert.Equal(0, await Db.CreateSolderingSessionOrMasterReference("", Samples("x", 1), 1));
            Assert.Equal(0, await Db.CreateRecordingSession("station", new ISolderingDataItem[0], 1));
        }

        [Fact]
        public async Task KnownDevicesAreStoredAndResetEmptiesTheStore()
        {
            var uuid = Guid.NewGuid().ToString();
            int id = await Db.StoreBluetoothKnownDevice(uuid, "Station");
            var device = await Db.GetStoredBluetoothKnownDevice(id);
            Assert.Equal("Station", device.Name);
            Assert.Contains(await Db.GetStoredBluetoothKnownDevices(), d => d.Uuid == uuid);
            await Db.CreateSolderingSessionOrMasterReference(uuid, Samples(uuid, 5, 6), 1);

            // At least the device, the session and its two samples go.
            Assert.True(await Db.ResetDatabase() >= 4);
            Assert.Empty(await Db.GetStoredBluetoothKnownDevices());
            Assert.Empty(await Db.GetAllTemperatureSessionItems());
        }
    }
}
