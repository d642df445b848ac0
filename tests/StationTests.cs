/*
 * Tests the soldering-station side of the app against simulated Bluetooth stations. Most tests
 * create a station with NewStation, open a Page, send it named messages and wait for the page's
 * replies, checking their JSON payloads and the commands the station received. Page.Mark takes a
 * position in the page's reply stream, and a WaitFor given that position looks only at replies
 * after it, so an earlier matching reply is not taken for the one a step expects. Two nested
 * classes reach into BluetoothSolderManager directly: one parses status text, the other stands in
 * for a radio whose disconnects always fail.
 */
using MILEVIA.AppCore;
using MILEVIA.AppCore.Messaging;
using Newtonsoft.Json.Linq;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MILEVIA.Tests
{
    public class StationTests
    {
        /// <summary>
        /// Reaches the manager's own status parser.
        /// </summary>
        private class StatusParser : BluetoothSolderManager
        {
            /// <summary>
            /// Both constructor arguments are null because Parse only calls ParseStatus and uses
            /// neither a radio nor a station id.
            /// </summary>
            public StatusParser() : base(null, null)
            {
            }

            public BluetoothSolderStatus Parse(string text)
            {
                // The text becomes bytes because ParseStatus takes the raw bytes of a status as
                // they arrive.
                return ParseStatus(Encoding.Default.GetBytes(text));
            }
        }

        /// <summary>
        /// A radio on which every disconnect fails, as when the device is already gone.
        /// </summary>
        private class FailingDisconnects : IBluetoothManager
        {
            /// <summary>
            /// Counts the Disconnect calls; Interlocked is used because the calls may finish on
            /// different threads after their delays.
            /// </summary>
            public int Disconnects;
            public event EventHandler<IStationResponse<StationMessage>> StationInfoEvent { add { } remove { } }
            public event EventHandler<IStationResponse<IBTMessage>> StationDataEvent { add { } remove { } }
            public List<string> LastConnectedDevices { set { } }
            public Task StartScan() => Task.CompletedTask;
            public Task StopScan() => Task.CompletedTask;
            public Task<IDevice> Connect(string guid) => throw new NotSupportedException();
            public Task Connect(IDevice device) => throw new NotSupportedException();
            public Task DisconnectAll() => Task.CompletedTask;

            public async Task Disconnect(string guid)
            {
                // The delay makes the call complete asynchronously, so the exception surfaces
                // through the awaited task and not as a synchronous throw.
                await Task.Delay(10);
                Interlocked.Increment(ref Disconnects);
                throw new InvalidOperationException("Device not connected");
            }
        }

        /// <summary>
        /// The random eight-character suffix keeps station names unique across tests that register
        /// stations in the same shared SimulatedStations.
        /// </summary>
        internal static SimulatedStation NewStation(string model = "BT2")
        {
            return SimulatedStations.Add("Station " + Guid.NewGuid().ToString("N").Substring(0, 8), model);
        }

        private static string Id(SimulatedStation station)
        {
            return station.Id.ToString();
        }

        /// <summary>
        /// The payload is an array whose first element carries the status; these tests wait for 2
        /// once connected, -1 when a connected station is lost, and -2 when a connection fails.
        /// </summary>
        private static bool ConnectionStatus(JToken payload, int status)
        {
            return (int)payload[0]["status"] == status;
        }

        /// <summary>
        /// A page with one station connected, as CONNECT_BTDEVICE connects it.
        /// </summary>
        internal static async Task<Page> Connected(SimulatedStation station, bool handheld = false)
        {
            var page = new Page(handheld);
            Assert.True(await page.Send("CONNECT_BTDEVICE", Id(station)));
            // Send returning true only means the message was accepted, so this waits for status 2
            // before handing back the page.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_CONNECTION_STATUS", Id(station), p => ConnectionStatus(p, 2)));
            return page;
        }

        [Fact]
        public async Task ScanListsTheStationsInRangeAndStops()
        {
            // The station whose id is passed to the Page as a saved device is the one expected to
            // carry autoconnect, and its BT9 model must appear in the listing.
            var saved = NewStation("BT9");
            var other = NewStation();
            var away = NewStation();
            away.InRange = false;
            using var page = new Page(false, Id(saved));

            Assert.True(await page.Send("START_SCAN"));
            // A scan first publishes an empty device list, then BLUETOOTH_SCANNING, then lists
            // that grow as stations are found.
            Assert.Equal(new JArray(), await page.WaitFor("BLUETOOTH_DEVICES"));
            Assert.NotNull(await page.WaitFor("BLUETOOTH_SCANNING"));
            // Waits for a list that contains the saved station, because earlier lists may not have
            // found it yet.
            var devices = (JArray)await page.WaitFor("BLUETOOTH_DEVICES", check: p => p.Any(d => (string)d["uuid"] == Id(saved)));
            var found = devices.First(d => (string)d["uuid"] == Id(saved));
            Assert.Equal(saved.Name, (string)found["name"]);
            Assert.Equal("BT9", (string)found["model"]);
            Assert.True((bool)found["autoconnect"]);
            Assert.False((bool)devices.First(d => (string)d["uuid"] == Id(other))["autoconnect"]);
            Assert.DoesNotContain(devices, d => (string)d["uuid"] == Id(away));
            // Each uuid appears once even though the list is republished as the scan goes on.
            Assert.Equal(devices.Count, devices.Select(d => (string)d["uuid"]).Distinct().Count());

            int mark = page.Mark();
            Assert.True(await page.Send("STOP_SCAN"));
            // Waiting from the mark keeps this from matching a BLUETOOTH_STOPPED published before
            // STOP_SCAN was sent.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_STOPPED", from: mark));

            // The app's scans last 50 s; a short one on the same radio shows what its timeout gives
            // the page, and to a listener after a BluetoothApi that nobody listens to.
            mark = page.Mark();
            new BluetoothApi();
            var api = new BluetoothApi();
            var timedOut = new TaskCompletionSource<bool>();
            api.ScanTimeoutElapsed += (sender, e) => timedOut.TrySetResult(true);
            // A 200 ms scan in place of the app's 50 s lets its timeout fire within the test.
            await api.StartScan(200);
            Assert.NotNull(await page.WaitFor("BLUETOOTH_STOPPED", from: mark));
            // WaitAsync bounds the wait at 5 s, so a timeout event that never fires throws instead
            // of hanging the test.
            Assert.True(await timedOut.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task ConnectGivesTheStatusAndDisconnectStopsIt()
        {
            var station = NewStation();
            string guid = Id(station);
            var saved = new List<string>();
            using var page = new Page();
            // The client hooks record connected and disconnected ids in a plain list, standing in
            // for the app's store of last connected devices.
            page.Client.LastConnectedDevice = saved.Add;
            page.Client.LastDisconnectedDevice = d => saved.Remove(d);

            Assert.True(await page.Send("CONNECT_BTDEVICE", guid));
            // Checked right after Send returns, so the id has to be recorded before
            // CONNECT_BTDEVICE completes.
            Assert.Equal(new[] { guid }, saved);
            Assert.NotNull(await page.WaitFor("BLUETOOTH_CONNECTION_STATUS", guid, p => ConnectionStatus(p, 2)));
            var status = (await page.WaitFor("BLUETOOTH_DATA", guid))[0];
            Assert.Equal("1.0.0", (string)status["softwareVersion"]);
            Assert.Equal(760, (int)status["batteryVoltage"]);
            Assert.Equal(350, (int)status["temperature"]);
            Assert.Equal(9, (int)status["sleepTime"]);
            Assert.Equal(450, (int)status["maxTemperature"]);
            Assert.True((bool)status["minTemperatureEnabled"]);
            // (760 - 660) * 5 / 160 + 19 = 22.125, at 10 % power.
            Assert.Equal(2.2, (double)status["energy"]);
            Assert.Equal(1.4, (double)status["energyLowPower"]);

            Assert.True(await page.Send("DISCONNECT_BTDEVICE", guid));
            // DISCONNECT_BTDEVICE removes the id through the disconnect hook before Send returns.
            Assert.Empty(saved);
            // The pause lets any status already in flight arrive before the mark, so the next wait
            // tests only that no further status comes within a second.
            await Task.Delay(600);
            int mark = page.Mark();
            Assert.Null(await page.WaitFor("BLUETOOTH_DATA", guid, from: mark, seconds: 1));
        }

        [Fact]
        public async Task BluetoothApiRaisesDeviceConnectedAndTheDataOfEitherService()
        {
            // Consecutive stations advertise the two services in turn.
            var first = NewStation();
            var second = NewStation();
            first.Hardware = "HW-A";
            second.Hardware = "HW-B";
            // Both stations are put in their bootloader, and each is expected to announce its
            // hardware name in a text that starts with W followed by that name.
            first.InBootloader = second.InBootloader = true;
            var api = new BluetoothApi();
            var connected = new List<Guid>();
            var data = new List<string>();
            api.DeviceConnected += (sender, device) => connected.Add(device.Id);
            api.ReceivedData += (sender, text) => { lock (data) data.Add(text); };

            await api.Connect(Id(first));
            await api.Connect(Id(second));
            // Other live BluetoothApi objects on the shared adapter may start the updates again,
            // so an announcement can come twice: wait for both stations' own.
            bool Both() { lock (data) return data.Any(d => d.StartsWith("WHW-A")) && data.Any(d => d.StartsWith("WHW-B")); }
            // Polls for up to 100 × 20 ms = 2 s rather than failing on the first look, since the
            // announcements arrive asynchronously.
            for (int i = 0; i < 100 && !Both(); i++) await Task.Delay(20);
            // DeviceConnected is raised once per connect, in the order the connects were awaited.
            Assert.Equal(new[] { first.Id, second.Id }, connected);
            lock (data)
            {
                Assert.Contains(data, d => d.StartsWith("WHW-A"));
                Assert.Contains(data, d => d.StartsWith("WHW-B"));
            }
            // The stations are disconnected so this test leaves no live connection on the shared
            // adapter.
            await api.Disconnect(Id(first));
            await api.Disconnect(Id(second));
        }

        [Fact]
        public async Task AStationOutOfRangeGivesMinusTwoAfterItsTwoTries()
        {
            var station = NewStation();
            station.InRange = false;
            using var page = new Page();

            Assert.True(await page.Send("CONNECT_BTDEVICE", Id(station)));
            // The one-second bound gives the two connection attempts time to fail and report -2.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_CONNECTION_STATUS", Id(station), p => ConnectionStatus(p, -2), seconds: 1));
            // A station that never connected leaves no solder manager behind for its id.
            Assert.Null(page.Client.GetSolderFromId(Id(station)));
        }

        [Fact]
        public async Task ALostStationGivesMinusOneAndIsConnectedWhenBack()
        {
            var station = NewStation();
            using var page = await Connected(station);
            Assert.NotNull(await page.WaitFor("BLUETOOTH_DATA", Id(station)));
            // A drop within 3 s of the connection is not announced.
            await Task.Delay(1500);

            int mark = page.Mark();
            station.InRange = false;
            // Taking the mark before the station goes out of range keeps an older status from
            // matching; the same mark serves the reconnect wait, since status 2 can only follow
            // the -1.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_CONNECTION_STATUS", Id(station), p => ConnectionStatus(p, -1), mark));
            station.InRange = true;
            Assert.NotNull(await page.WaitFor("BLUETOOTH_CONNECTION_STATUS", Id(station), p => ConnectionStatus(p, 2), mark));
            // A fresh mark makes the wait need a status sent after reconnection, not one from
            // before the drop.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_DATA", Id(station), from: page.Mark()));
        }

        [Fact]
        public async Task AFailingDisconnectIsTriedAFewTimesOnly()
        {
            var radio = new FailingDisconnects();
            // The manager gets the failing radio and a random id; Disconnect is not awaited, so
            // the retries run in the background during the delay below.
            new BluetoothSolderManager(radio, Guid.NewGuid().ToString()).Disconnect();
            await Task.Delay(500);
            // Six calls within 500 ms, each taking at least 10 ms, shows the retries stop at a
            // fixed count rather than going on.
            Assert.Equal(6, radio.Disconnects);
        }

        [Fact]
        public async Task HandheldModeKeepsOneStationLive()
        {
            var first = NewStation();
            var second = NewStation();
            using var page = await Connected(first, handheld: true);

            Assert.True(await page.Send("CONNECT_BTDEVICE", Id(second)));
            // In handheld mode a second connected station reports only a placeholder status, with
            // raw null, until it is selected.
            var hello = (await page.WaitFor("BLUETOOTH_DATA", Id(second)))[0];
            Assert.Null((string)hello["raw"]);
            // Nothing is sent to the unselected station.
            Assert.Empty(second.Received);

            Assert.True(await page.Send("BTSELECT_DEVICE", Id(second)));
            Assert.NotNull(await page.WaitFor("BLUETOOTH_CONNECTION_STATUS", Id(second), p => ConnectionStatus(p, 2)));
            // Waits for a status with a raw value, since placeholders with null raw can still be
            // queued ahead of it.
            Assert.Equal("1.0.0", (string)(await page.WaitFor("BLUETOOTH_DATA", Id(second), p => p[0]["raw"].Type != JTokenType.Null))[0]["softwareVersion"]);
            await Task.Delay(600);
            int mark = page.Mark();
            // After selecting the second station, the first one stops reporting, leaving a single
            // live station.
            Assert.Null(await page.WaitFor("BLUETOOTH_DATA", Id(first), from: mark, seconds: 1));
        }

        [Fact]
        public async Task IdentifyReachesConnectedAndUnconnectedStations()
        {
            var connected = NewStation();
            var unconnected = NewStation();
            using var page = await Connected(connected);

            Assert.True(await page.Send("BTDEVICE_IDENTIFY", Id(connected)));
            Assert.True(await page.Send("BTDEVICE_IDENTIFY", Id(unconnected)));
            // Polls for up to 100 × 50 ms = 5 s until both stations have received the identify
            // command.
            for (int i = 0; i < 100 && !(connected.Received.Contains("<U>") && unconnected.Received.Contains("<U>")); i++) await Task.Delay(50);
            Assert.Contains("<U>", connected.Received);
            Assert.Contains("<U>", unconnected.Received);
        }

        [Fact]
        public async Task SettingsShowInTheNextStatusAndTheNameInTheNextScan()
        {
            var station = NewStation();
            string guid = Id(station);
            using var page = await Connected(station);
            var settings = new Dictionary<string, string>
            {
                ["BTDEVICE_SET_TEMP"] = "380",
                ["BTDEVICE_SET_MAX_TEMPERATURE"] = "480",
                ["BTDEVICE_SET_MIN_TEMPERATURE"] = "180",
                ["BTDEVICE_SET_SENSIBILITY"] = "7",
                ["BTDEVICE_SET_SLEEP_TIME"] = "10",
                ["BTDEVICE_SET_HIBERNATION_TIME"] = "2",
                ["BTDEVICE_SET_SLEEP_ENABLED"] = "false",
                ["BTDEVICE_SET_SLEEP_TEMPERATURE"] = "150",
                ["BTDEVICE_SET_LIGHTS_MODE"] = "false",
                ["BTDEVICE_SET_BRIGHTNESS"] = "80",
                ["BTDEVICE_SET_TOOLPOWERENABLED"] = "false",
                ["BTDEVICE_SET_NAME"] = "Bench " + guid.Substring(0, 8)
            };
            // The setters confirm against the last status, so one has come before they are sent.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_DATA", guid));
            int mark = page.Mark();
            foreach (var setting in settings)
            {
                // Each setter is accepted; the values are only checked once a later status shows
                // them.
                Assert.True(await page.Send(setting.Key, guid, setting.Value));
            }

            // Booleans sent as false are expected back as 0, and BTDEVICE_SET_TOOLPOWERENABLED and
            // the name are left out because the status is not checked for them.
            var expected = new Dictionary<string, int>
            {
                ["temperature"] = 380, ["selectedTemperature"] = 380, ["maxTemperature"] = 480, ["minTemperature"] = 180,
                ["sensibility"] = 7, ["sleepTime"] = 10, ["shutdownTime"] = 2, ["timeToShutdown"] = 480,
                ["sleepEnabled"] = 0, ["sleepTemperature"] = 150, ["lightsMode"] = 0, ["brightness"] = 80
            };
            // Waits from the mark for one status that shows every expected value at once, because
            // the setters take effect at different times.
            var status = await page.WaitFor("BLUETOOTH_DATA", guid, p => expected.All(e => (int)p[0][e.Key] == e.Value), mark);
            Assert.NotNull(status);
            Assert.Contains("<L>", station.Received);
            // Once the status shows the new sleep time, its command is no longer resent.
            await Task.Delay(1000);
            // The count of this command is taken after the status has already shown the new sleep
            // time, so a count that stays the same over the next 1.5 s shows the command is no
            // longer resent.
            int sleepCommands = station.Received.Count(r => r == "<D40>");
            Assert.NotEqual(0, sleepCommands);
            await Task.Delay(1500);
            Assert.Equal(sleepCommands, station.Received.Count(r => r == "<D40>"));

            mark = page.Mark();
            Assert.True(await page.Send("START_SCAN"));
            // A new name only shows in a device listing from a scan started after it was set, so
            // the wait starts at the mark.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_DEVICES", check: p => p.Any(d => (string)d["uuid"] == guid && (string)d["name"] == settings["BTDEVICE_SET_NAME"]), from: mark));
            await page.Send("STOP_SCAN");
        }

        [Fact]
        public async Task LockAndUnlockNeedTheRightPin()
        {
            var station = NewStation();
            string guid = Id(station);
            using var page = await Connected(station);

            int mark = page.Mark();
            // Locking with 0000 succeeds, with no recovery code in the reply.
            Assert.True(await page.Send("BTDEVICE_SET_DEVICE_LOCKED", guid, "0000"));
            var locked = (await page.WaitFor("BLUETOOTH_LOCK", from: mark))[0];
            Assert.True((bool)locked["success"]);
            Assert.Equal(JTokenType.Null, locked["recovery"].Type);
            // The lock is expected to show up in a later status as passwordRequired 1.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_DATA", guid, p => (int)p[0]["passwordRequired"] == 1, mark));

            mark = page.Mark();
            Assert.True(await page.Send("BTDEVICE_SET_DEVICE_UNLOCKED", guid, "9999"));
            var refused = (await page.WaitFor("BLUETOOTH_LOCK", from: mark))[0];
            Assert.False((bool)refused["success"]);
            // A wrong PIN fails, and the reply carries the station's recovery code.
            Assert.Equal(station.RecoveryCode, (string)refused["recovery"]);

            Assert.True(await page.Send("BTDEVICE_SET_PASSWORD", guid, "1234"));
            // Waits until the station has received the new password command, so the unlock below
            // does not race it.
            for (int i = 0; i < 100 && !station.Received.Contains("<Q1234>"); i++) await Task.Delay(50);
            mark = page.Mark();
            Assert.True(await page.Send("BTDEVICE_SET_DEVICE_UNLOCKED", guid, "1234"));
            // The new PIN unlocks the station, and a later status shows passwordRequired 0.
            Assert.True((bool)(await page.WaitFor("BLUETOOTH_LOCK", from: mark))[0]["success"]);
            Assert.NotNull(await page.WaitFor("BLUETOOTH_DATA", guid, p => (int)p[0]["passwordRequired"] == 0, mark));
        }

        [Fact]
        public async Task CountersAreRead()
        {
            var station = NewStation();
            using var page = await Connected(station);

            Assert.True(await page.Send("BTDEVICE_COUNTERS", Id(station)));
            var counters = (await page.WaitFor("BLUETOOTH_COUNTERS", Id(station)))[0];
            // These counter values are the simulated station's own.
            Assert.Equal(3600, (int)counters["workTime"]);
            Assert.Equal(1200, (int)counters["chargeTime"]);
            Assert.Equal(12, (int)counters["numSleeps"]);
            Assert.Equal(0, (int)counters["numErrors"]);
        }

        [Fact]
        public async Task AdjustmentIsAskedAndSet()
        {
            var station = NewStation();
            string guid = Id(station);
            using var page = await Connected(station);

            Assert.True(await page.Send("BTDEVICE_AJUSTMENT_REQUEST", guid));
            // A fresh station reports an adjustment of 0.
            Assert.Equal(0, (int)(await page.WaitFor("SET_AJUSTMENT", guid))[0]);
            Assert.True(await page.Send("BTDEVICE_SET_AJUSTMENT", guid, "-5"));
            // Setting -5 is echoed in a SET_AJUSTMENT, and a later request from the mark reads the
            // same value back from the station.
            Assert.NotNull(await page.WaitFor("SET_AJUSTMENT", guid, p => (int)p[0] == -5));
            int mark = page.Mark();
            Assert.True(await page.Send("BTDEVICE_AJUSTMENT_REQUEST", guid));
            Assert.Equal(-5, (int)(await page.WaitFor("SET_AJUSTMENT", guid, from: mark))[0]);
        }

        [Fact]
        public async Task ToolInfoGivesHardwareAndSoftware()
        {
            var station = NewStation();
            using var page = await Connected(station);

            Assert.True(await page.Send("TOOL_INFO_REQUEST", Id(station)));
            var info = (await page.WaitFor("TOOL_INFO", Id(station)))[0];
            // BT2-HW01 and 1.0.0 are the hardware and software that a default BT2 simulated
            // station reports.
            Assert.Equal("BT2-HW01", (string)info["hardware"]);
            Assert.Equal("1.0.0", (string)info["software"]);
        }

        [Fact]
        public async Task AStationInItsBootloaderNeedsRecovery()
        {
            var station = NewStation();
            station.InBootloader = true;
            using var page = new Page();

            Assert.True(await page.Send("CONNECT_BTDEVICE", Id(station)));
            // Connecting to a station in its bootloader gives NEEDS_RECOVERY with its hardware
            // name, not a connection status.
            Assert.Equal("BT2-HW01", (string)(await page.WaitFor("NEEDS_RECOVERY", Id(station)))[0]["hardware"]);
            // The station is expected to receive the S command during that connection attempt.
            Assert.Contains("S", station.Received);
        }

        [Fact]
        public async Task AMessageForAStationNotConnectedChangesNothing()
        {
            var station = NewStation();
            using var page = new Page();

            // Setters and counter requests for a station with no connection are refused, with Send
            // returning false.
            Assert.False(await page.Send("BTDEVICE_SET_TEMP", Id(station), "300"));
            Assert.False(await page.Send("BTDEVICE_COUNTERS", Id(station)));
            // The tool info request is accepted, yet it gives no TOOL_INFO within a second and
            // sends the station nothing.
            Assert.True(await page.Send("TOOL_INFO_REQUEST", Id(station)));
            Assert.Null(await page.WaitFor("TOOL_INFO", Id(station), seconds: 1));
            Assert.Empty(station.Received);
        }

        [Fact]
        public void AStatusWithoutItsLaterFieldsGetsTheDefaultLimits()
        {
            var parser = new StatusParser();
            // The early fields are shared by every case, which differ only in how many later
            // fields follow them.
            const string early = "1.2.0;820;350;5;100;350;5;36;0;480;470;30;1;1;200;1;50;";

            // With all three later fields, max and min temperature are both enabled and read as
            // 480 and 180, and ConnectionLostInfo reads 3.
            var full = parser.Parse(early + "480;180;3;\r");
            Assert.Equal(9, full.SleepTime);
            Assert.Equal(2, full.ShutdownTime);
            Assert.Equal(470, full.TimeToShutdown);
            Assert.Equal(1, full.PasswordRequired);
            Assert.True(full.MaxTemperatureEnabled && full.MinTemperatureEnabled);
            Assert.Equal(480, full.MaxTemperature);
            Assert.Equal(180, full.MinTemperature);
            Assert.Equal(3, full.ConnectionLostInfo);
            // At full battery and power the energies reach their ceilings.
            Assert.Equal(24, full.Energy);
            Assert.Equal(15, full.EnergyLowPower);

            // With only the max temperature field, min temperature stays disabled at its default
            // of 200.
            var withMax = parser.Parse(early + "480;\r");
            Assert.True(withMax.MaxTemperatureEnabled);
            Assert.Equal(480, withMax.MaxTemperature);
            Assert.False(withMax.MinTemperatureEnabled);
            Assert.Equal(200, withMax.MinTemperature);

            // With none of the later fields, max temperature is disabled at its default of 450 and
            // ConnectionLostInfo is 0.
            var oldest = parser.Parse(early + "\r");
            Assert.False(oldest.MaxTemperatureEnabled);
            Assert.Equal(450, oldest.MaxTemperature);
            Assert.Equal(0, oldest.ConnectionLostInfo);

            // Assert.Throws checks the exact type, so a status with only four fields must throw a
            // plain Exception, not a subclass.
            Assert.Throws<Exception>(() => parser.Parse("1.2.0;820;350;5;\r"));
        }
    }
}
