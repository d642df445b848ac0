/*
 * Fetches firmware from an FTP folder: SearchFirmwareUpdates downloads firmware.json and
 * deserializes it to FirmwareInfo. LoadFirmwareUpdate downloads a named zip and returns its
 * .hex.b16 entry as a reader. Both go through Download, which reads a whole file into memory with
 * one FTP request. Each request is made relative to the folder fixed in the constructor. Nothing
 * is cached, so every call downloads again.
 */
using MILEVIA.AppCore.Messaging;
using MILEVIA.AppCore.Utils;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace MILEVIA.AppCore
{
    /// <summary>
    /// Firmware from an FTP folder holding firmware.json and the zip archives it names. The folder
    /// is the setting FIRMWARE_SERVER, an ftp:// URL.
    /// </summary>
    public class FTPFirmwareProvider : IFirmwareProvider
    {
        private readonly Uri folder;

        public FTPFirmwareProvider()
        {
            var url = Environment.GetEnvironmentVariable("FIRMWARE_SERVER") ?? "ftp://localhost:2121/";
            folder = new Uri(url.EndsWith("/") ? url : url + "/");
        }

        public FirmwareInfo SearchFirmwareUpdates()
        {
            var json = new StreamReader(new MemoryStream(Download("firmware.json"))).ReadToEnd();
            return Common.FromJson<FirmwareInfo>(json);
        }

        public BinaryReader LoadFirmwareUpdate(string file)
        {
            using (var archive = new ZipArchive(new MemoryStream(Download(file)), ZipArchiveMode.Read))
            {
                // First throws when no entry name ends in .hex.b16 in any letter case; if several
                // do, the first in archive order is used.
                var entry = archive.Entries.First(e => e.Name.EndsWith(".hex.b16", StringComparison.OrdinalIgnoreCase));
                // The entry is copied into memory because its stream is tied to the archive, which
                // the using disposes before the caller reads.
                var unpacked = new MemoryStream();
                using (var stream = entry.Open())
                {
                    stream.CopyTo(unpacked);
                }
                // Rewound after the copy, or the reader would start at the end of the data.
                unpacked.Position = 0;
                return new BinaryReader(unpacked);
            }
        }

        private byte[] Download(string name)
        {
#pragma warning disable SYSLIB0014 // FtpWebRequest is .NET's own FTP client
            var request = (FtpWebRequest)WebRequest.Create(new Uri(folder, name));
#pragma warning restore SYSLIB0014
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.UseBinary = true;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
