/*
 * Holds the fields of firmware.json that FTPFirmwareProvider deserializes; each property maps to
 * the lowercase JSON key named in its JsonProperty attribute.
 */
using Newtonsoft.Json;
using System;

namespace MILEVIA.AppCore.Messaging
{
    /// <summary>
    /// The newest firmware a provider offers, as firmware.json describes it.
    /// </summary>
    public class FirmwareInfo
    {
        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("hardware")]
        public string Hardware { get; set; }

        [JsonProperty("software")]
        public string Software { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("file")]
        public string File { get; set; }

        /// <summary>
        /// A missing date key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("date")]
        public DateTime Date { get; set; }
    }
}
