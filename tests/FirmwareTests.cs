/*
 * Drives the app client's firmware messages through a Page and checks what comes back: listing
 * stored .hex.b16 files, updating a simulated station from one, refusing a path outside the
 * storage folder or a truncated file, downloading and unpacking the newest firmware from an FTP
 * server, and the encoder's reading of raw records. Firmware files are built in three steps:
 * Records makes the raw records, Encode adds a length to each, and Store writes the result into
 * this test's storage folder, which the client is then pointed at through StoragePath.
 */
using MILEVIA.AppCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MILEVIA.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and never
        /// sees another test's stored files.
        /// </summary>
        private readonly string storage = Directory.CreateDirectory(Path.Combine(TestSetup.Home, "storage-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The records of a .hex.b16 file: hardware, software, then data records for the bootloader.
        /// </summary>
        private static List<byte[]> Records(string hardware, string software, int data)
        {
            // Each header is a one-letter tag and its text padded to 16 characters, so 17 bytes;
            // for example "BT2-HW01" becomes "W" followed by "BT2-HW01" and eight spaces.
            var records = new List<byte[]>
            {
                Encoding.Default.GetBytes("W" + hardware.PadRight(16)),
                Encoding.Default.GetBytes("V" + software.PadRight(16))
            };
            // Each data record is "X", a four-digit hex index and 16 fixed characters, so 21
            // bytes; for example i = 10 gives "X000A0123456789ABCDEF".
            records.AddRange(Enumerable.Range(0, data).Select(i => Encoding.Default.GetBytes("X" + i.ToString("X4") + "0123456789ABCDEF")));
            return records;
        }

        /// <summary>
        /// Writes each record as a little-endian ushort length and then its bytes. For example, a
        /// 17-byte header becomes 0x11 0x00 followed by 17 bytes, 19 in all, and Records(..., 1)
        /// encodes to 19 + 19 + 23 = 61 bytes.
        /// </summary>
        private static byte[] Encode(List<byte[]> records)
        {
            var bytes = new MemoryStream();
            var writer = new BinaryWriter(bytes);
            foreach (var record in records)
            {
                writer.Write((ushort)record.Length);
                writer.Write(record);
            }
            return bytes.ToArray();
        }

        private string Store(string name, List<byte[]> records)
        {
            var path = Path.Combine(storage, name + ".hex.b16");
            File.WriteAllBytes(path, Encode(records));
            return path;
        }

        [Fact]
        public async Task StoredFirmwareFilesAreListedWithTheirVersions()
        {
            // The test expects the listing to drop notes.txt, show each name without ".hex.b16",
            // and give the header texts without their padding.
            Store("bt2-2.0.0", Records("BT2-HW01", "2.0.0", 3));
            Store("bt3-0.9", Records("BT3-HW02", "0.9", 1));
            File.WriteAllText(Path.Combine(storage, "notes.txt"), "not firmware");
            using var page = new Page();
            page.Client.StoragePath = storage;

            Assert.True(await page.Send("BTDEVICE_GET_FIRMWARE_FILES"));
            // Sorted by name because the test does not assume any listing order.
            var files = (await page.WaitFor("FIRMWARE_FILES")).OrderBy(f => (string)f["name"]).ToList();
            Assert.Equal(new[] { "bt2-2.0.0", "bt3-0.9" }, files.Select(f => (string)f["name"]));
            Assert.Equal(Path.Combine(storage, "bt2-2.0.0.hex.b16"), (string)files[0]["path"]);
            Assert.Equal("BT2-HW01", (string)files[0]["hardware"]);
            Assert.Equal("2.0.0", (string)files[0]["software"]);
            Assert.Equal("BT3-HW02", (string)files[1]["hardware"]);
            // Each file is closed once read.
            File.Open((string)files[0]["path"], FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public async Task AStoredFileUpdatesTheStation()
        {
            var station = StationTests.NewStation();
            // Written with the station's own hardware text; two headers and four data records make
            // six commands.
            var path = Store("update", Records(station.Hardware, "2.0.0", 4));
            using var page = await StationTests.Connected(station);
            page.Client.StoragePath = storage;

            // Only messages after this mark count, so the connection's earlier messages don't
            // disturb the expected order.
            int mark = page.Mark();
            Assert.True(await page.Send("UPDATE_FIRMWARE_REQUEST", station.Id.ToString(), path));
            Assert.NotNull(await page.WaitFor("UPDATED", from: mark, seconds: 30));
            // Bluetooth data and connection status messages can arrive between the update steps,
            // so they are left out before the order is compared.
            var steps = page.Types(mark).Where(t => t != "BLUETOOTH_DATA" && t != "BLUETOOTH_CONNECTION_STATUS").ToList();
            Assert.Equal(new[] { "UNPACK_FIRMWARE_LOADING", "FIRMWARE_UNPACKED", "CHECKING_FIRMWARE_LOADING", "INTEGRITY_CHECKED", "UPDATING" }, steps.Take(5));
            Assert.Equal(Enumerable.Repeat("FIRMWARE_PROGRESS", 7).Append("UPDATED"), steps.Skip(5));
            Assert.NotNull(await page.WaitFor("FIRMWARE_PROGRESS", check: p => (int)p[0]["current"] == 6 && (int)p[0]["total"] == 6, from: mark));

            // After the update, the station's own data has to report the new software version.
            Assert.NotNull(await page.WaitFor("BLUETOOTH_DATA", station.Id.ToString(), p => (string)p[0]["softwareVersion"] == "2.0.0", mark));
            Assert.Equal("2.0.0", station.Software);
        }

        [Fact]
        public async Task AFileOutsideTheStorageOrTruncatedIsNotSent()
        {
            var station = StationTests.NewStation();
            var outside = Path.Combine(TestSetup.Home, "outside-" + Guid.NewGuid().ToString("N") + ".hex.b16");
            File.WriteAllBytes(outside, Encode(Records(station.Hardware, "2.0.0", 2)));
            var whole = Encode(Records(station.Hardware, "2.0.0", 2));
            var truncated = Path.Combine(storage, "truncated.hex.b16");
            // Cutting 3 bytes leaves the last data record shorter than its length prefix says.
            File.WriteAllBytes(truncated, whole.Take(whole.Length - 3).ToArray());
            using var page = await StationTests.Connected(station);
            page.Client.StoragePath = storage;

            int mark = page.Mark();
            // The ".." leads out of the storage folder to a file beside it. The request must end
            // in UPDATE_ERROR, and no unpacking may start within two seconds.
            Assert.True(await page.Send("UPDATE_FIRMWARE_REQUEST", station.Id.ToString(), Path.Combine(storage, "..", Path.GetFileName(outside))));
            Assert.NotNull(await page.WaitFor("UPDATE_ERROR", from: mark));
            Assert.Null(await page.WaitFor("UNPACK_FIRMWARE_LOADING", from: mark, seconds: 2));

            int truncatedMark = page.Mark();
            Assert.True(await page.Send("UPDATE_FIRMWARE_REQUEST", station.Id.ToString(), truncated));
            // The truncated file does get as far as the integrity check, which then fails.
            Assert.NotNull(await page.WaitFor("CHECKING_FIRMWARE_LOADING", from: mark));
            Assert.NotNull(await page.WaitFor("UPDATE_ERROR", from: truncatedMark));
            // Waits so that any late step messages would be in the list before their absence is
            // asserted.
            await Task.Delay(500);
            Assert.DoesNotContain("INTEGRITY_CHECKED", page.Types(mark));
            Assert.DoesNotContain("UPDATING", page.Types(mark));
            Assert.DoesNotContain("<R>", station.Received);
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so the FTP server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task TheOnlineSearchDownloadsAndUnpacksTheNewestFirmware()
        {
            var served = Directory.CreateDirectory(Path.Combine(storage, "server")).FullName;
            File.WriteAllText(Path.Combine(served, "firmware.json"),
                "{\"model\":\"BT2\",\"hardware\":\"BT2-HW01\",\"software\":\"2.1.0\",\"name\":\"BT2 2.1.0\",\"file\":\"bt2-2.1.0.zip\",\"date\":\"2026-11-30T00:00:00\"}");
            using (var zip = ZipFile.Open(Path.Combine(served, "bt2-2.1.0.zip"), ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("bt2-2.1.0.hex.b16").Open())
            {
                entry.Write(Encode(Records("BT2-HW01", "2.1.0", 5)));
            }
            int port = FreePort();
            // Standard error is redirected and read asynchronously, so the server's output never
            // mixes into the test output.
            using var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {port} -d {served}") { RedirectStandardError = true });
            server.BeginErrorReadLine();
            try
            {
                // Tries to connect up to 100 times, 100 ms apart, which gives the server about ten
                // seconds to start listening.
                for (int i = 0; i < 100; i++)
                {
                    try { new TcpClient("127.0.0.1", port).Dispose(); break; }
                    catch (SocketException) { await Task.Delay(100); }
                }
                Environment.SetEnvironmentVariable("FIRMWARE_SERVER", $"ftp://127.0.0.1:{port}/");
                using var page = new Page();

                Assert.True(await page.Send("FIRMWARE_UPDATE_REQUEST"));
                Assert.NotNull(await page.WaitFor("FIRMWARE_SEARCH_LOADING"));
                var result = (await page.WaitFor("FIRMWARE_UPDATE_RESULT"))[0];
                Assert.Equal("BT2", (string)result["model"]);
                Assert.Equal("BT2-HW01", (string)result["hw"]);
                Assert.Equal("2.1.0", (string)result["newVersion"]);
                Assert.Equal("BT2 2.1.0", (string)result["name"]);
                Assert.Equal("bt2-2.1.0.zip", (string)result["file"]);
                Assert.Equal("30/11/2026", (string)result["date"]);
                // The client's reader holds the unpacked firmware; the record at index 1 is the
                // software header, so it must read "V2.1.0" once its padding is trimmed.
                var commands = new FirmwareEncoderH16(page.Client.reader).GetCommands();
                Assert.Equal(7, commands.Count);
                Assert.Equal("V2.1.0", Encoding.Default.GetString(commands[1]).Trim());

                // Without the description file the next search must fail with UPDATE_ERROR.
                File.Delete(Path.Combine(served, "firmware.json"));
                int mark = page.Mark();
                Assert.True(await page.Send("FIRMWARE_UPDATE_REQUEST"));
                Assert.NotNull(await page.WaitFor("UPDATE_ERROR", from: mark));
            }
            finally
            {
                // Cleared and the server killed even when an assertion fails, so later tests don't
                // reach a server that is gone.
                Environment.SetEnvironmentVariable("FIRMWARE_SERVER", null);
                server.Kill();
            }
        }

        [Fact]
        public async Task FirmwareInfoAndOpenFileAnswerAsWritten()
        {
            using var page = new Page();

            // Neither answer needs a station or a picked file, so the expected values are fixed.
            Assert.True(await page.Send("BTDEVICE_GET_FIRMWARE_INFO"));
            Assert.Equal("9996653", (string)(await page.WaitFor("BTDEVICE_FIRMWARE_INFO"))[0]["version"]);
            Assert.True(await page.Send("OPEN_FIRMWARE_FILE_REQUEST"));
            var file = (await page.WaitFor("FIRMWARE_UPDATE_RESULT"))[0];
            Assert.Equal("FILE", (string)file["file"]);
            Assert.Equal("UNKNOWN", (string)file["newVersion"]);
        }

        [Fact]
        public void GetCommandsReadsNothingFromAnEmptyStreamAndRefusesATruncatedOne()
        {
            // An empty stream yields no commands, not an exception.
            Assert.Empty(new FirmwareEncoderH16(new BinaryReader(new MemoryStream())).GetCommands());

            var whole = Encode(Records("BT2-HW01", "2.0.0", 1));
            Assert.Equal(3, new FirmwareEncoderH16(new BinaryReader(new MemoryStream(whole))).GetCommands().Count);
            // Dropping the last byte leaves the final 23-byte data record one byte short of its
            // length.
            Assert.Throws<EndOfStreamException>(() => new FirmwareEncoderH16(new BinaryReader(new MemoryStream(whole, 0, whole.Length - 1))).GetCommands());
            // The first record and half of the next one's length.
            Assert.Throws<EndOfStreamException>(() => new FirmwareEncoderH16(new BinaryReader(new MemoryStream(whole, 0, 20))).GetCommands());
        }
    }
}
