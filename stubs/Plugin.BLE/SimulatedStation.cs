// Stand-in for the soldering stations behind Plugin.BLE (devices, not rebuilt): each answers the
// app's commands as ../shared/STATION.md describes. The stations in range come from the setting
// BLE_STATIONS; tests add and move stations with SimulatedStations.Add and SimulatedStation.InRange.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.BLE.Simulation
{
    public static class SimulatedStations
    {
        private static readonly Guid[][] Services =
        {
            new[] { Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e"), Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e"), Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e") },
            new[] { Guid.Parse("2bbe5a4a-b9df-11ea-b3de-0242ac130004"), Guid.Parse("2bbe5f90-b9df-11ea-b3de-0242ac130004"), Guid.Parse("2bbe5c8e-b9df-11ea-b3de-0242ac130004") }
        };

        private static readonly List<SimulatedStation> stations = new List<SimulatedStation>();

        internal static event Action<SimulatedStation> LeftRange;

        /// <summary>
        /// BLE_STATIONS: entries "name|model", or "name|model|bootloader" for a station that starts
        /// in its bootloader, separated by ';'.
        /// </summary>
        static SimulatedStations()
        {
            var setting = Environment.GetEnvironmentVariable("BLE_STATIONS") ?? "Station 1|BT2;Station 2|BT2";
            foreach (var entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('|');
                var station = Add(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "");
                station.InBootloader = parts.Length > 2 && parts[2].Trim() == "bootloader";
            }
        }

        public static IReadOnlyList<SimulatedStation> All
        {
            get { lock (stations) return stations.ToList(); }
        }

        /// <summary>
        /// A new station in range. Its id comes from its name, so it stays the same from one start to
        /// the next; stations alternate between the two services, the first on 6e400001.
        /// </summary>
        public static SimulatedStation Add(string name, string model)
        {
            var id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name)));
            lock (stations)
            {
                var service = Services[stations.Count % 2];
                var station = new SimulatedStation(id, name, model, service[0], service[1], service[2]);
                stations.Add(station);
                return station;
            }
        }

        public static SimulatedStation Find(Guid id)
        {
            lock (stations) return stations.FirstOrDefault(s => s.Id == id);
        }

        internal static void OnLeftRange(SimulatedStation station)
        {
            LeftRange?.Invoke(station);
        }
    }

    public class SimulatedStation
    {
        private static readonly byte[] Ack = Encoding.Default.GetBytes("S0");
        private static readonly byte[] Zero = Encoding.Default.GetBytes("Z00");

        private readonly List<string> received = new List<string>();
        // Status fields 1..19 (field 0 is Software): battery, temperature, status, power, selected
        // temperature, sensibility, sleep time, time to sleep, shutdown time, time to shutdown,
        // internal temperature, password required, sleep enabled, sleep temperature, lights mode,
        // brightness, max and min temperature, connection lost info.
        private readonly int[] fields = { 0, 760, 350, 5, 10, 350, 5, 36, 0, 0, 0, 30, 0, 1, 200, 1, 50, 450, 200, 0 };
        private readonly int[] counters = { 3600, 600, 1200, 120, 30, 0, 12, 5, 3, 1, 0 };
        private bool inRange = true;
        private string pin = "0000";
        private int ajustment;
        private bool recordsCame;
        private string newVersion;

        public Guid Id { get; }
        public string Name { get; private set; }
        public string Model { get; }
        public string Hardware { get; set; } = "BT2-HW01";
        public string Software { get; set; } = "1.0.0";
        public string RecoveryCode { get; set; } = "4711";
        public bool InBootloader { get; set; }
        internal Guid ServiceId { get; }
        internal Guid WriteCharacteristicId { get; }
        internal Guid NotifyCharacteristicId { get; }

        internal SimulatedStation(Guid id, string name, string model, Guid service, Guid write, Guid notify)
        {
            Id = id;
            Name = name;
            Model = model;
            ServiceId = service;
            WriteCharacteristicId = write;
            NotifyCharacteristicId = notify;
        }

        /// <summary>
        /// A station taken out of range drops its connection until it is back.
        /// </summary>
        public bool InRange
        {
            get { return inRange; }
            set
            {
                inRange = value;
                if (!value) SimulatedStations.OnLeftRange(this);
            }
        }

        /// <summary>
        /// Every write the station received, as text, oldest first.
        /// </summary>
        public IReadOnlyList<string> Received
        {
            get { lock (received) return received.ToList(); }
        }

        internal IEnumerable<byte[]> NotificationsEnabled()
        {
            lock (received)
            {
                return InBootloader ? new[] { Announcement('W', Hardware) } : new byte[0][];
            }
        }

        internal IEnumerable<byte[]> Receive(byte[] bytes)
        {
            string text = Encoding.Default.GetString(bytes);
            lock (received)
            {
                received.Add(text);
                bool framed = text.Length >= 2 && text[0] == '<' && text[text.Length - 1] == '>';
                if (InBootloader)
                {
                    return Bootloader(bytes, text, framed);
                }
                return framed ? Command(text[1], text.Substring(2, text.Length - 3)) : new byte[0][];
            }
        }

        private IEnumerable<byte[]> Command(char command, string argument)
        {
            switch (command)
            {
                case 'E': return new[] { Status() };
                case 'V': return new[] { Reply("V", Software) };
                case 'W': return new[] { Reply("W", Hardware) };
                case 'C': return new[] { Reply("C", counters.Select(c => c.ToString()).ToArray()) };
                case 'm': return new[] { Reply("m", ajustment.ToString()) };
                case 'n': ajustment = int.Parse(argument); return new[] { Ack };
                case 'T': fields[2] = fields[5] = int.Parse(argument); break;
                case 'I': fields[17] = int.Parse(argument); break;
                case 'X': fields[18] = int.Parse(argument); break;
                case 'K': fields[16] = int.Parse(argument); break;
                case 'S': fields[6] = int.Parse(argument); break;
                case 'J': fields[15] = int.Parse(argument); break;
                case 'D': fields[7] = int.Parse(argument); break;
                case 'H': fields[9] = fields[10] = int.Parse(argument) * 240; break;
                case 'F': fields[13] = int.Parse(argument); return new[] { Ack };
                case 'G': fields[14] = int.Parse(argument); return new[] { Ack };
                case 'M':
                case 'L':
                case 'U': return new[] { Ack };
                case 'N': Name = argument; return new[] { Ack };
                case 'A':
                case 'P':
                    if (argument != pin) return new[] { Reply("A", RecoveryCode) };
                    fields[12] = command == 'A' ? 1 : 0;
                    return new[] { Ack };
                case 'Q': pin = argument; return new[] { Reply("Q", pin) };
                case 'R':
                    InBootloader = true;
                    recordsCame = false;
                    newVersion = null;
                    return new[] { Announcement('W', Hardware), Announcement('V', Software) };
            }
            return new byte[0][];
        }

        private IEnumerable<byte[]> Bootloader(byte[] bytes, string text, bool framed)
        {
            if (text == "S") return new byte[0][];
            if (framed)
            {
                if (text == "<R>") return new[] { Announcement('W', Hardware), Announcement('V', Software) };
                if (text == "<E>" && recordsCame)
                {
                    InBootloader = false;
                    Software = newVersion ?? Software;
                    return new[] { Status() };
                }
                return new byte[0][];
            }
            recordsCame = true;
            if (bytes[0] == 'V')
            {
                newVersion = text.Substring(1, Math.Min(16, text.Length - 1)).Trim();
            }
            return new[] { Ack, Zero };
        }

        private byte[] Status()
        {
            return Reply(Software, fields.Skip(1).Select(f => f.ToString()).ToArray());
        }

        private static byte[] Reply(string first, params string[] rest)
        {
            var text = new StringBuilder(first).Append(';');
            foreach (var field in rest) text.Append(field).Append(';');
            return Encoding.Default.GetBytes(text.Append('\r').ToString());
        }

        private static byte[] Announcement(char lead, string value)
        {
            return Encoding.Default.GetBytes(lead + value.PadRight(16).Substring(0, 16) + "\r");
        }
    }
}
