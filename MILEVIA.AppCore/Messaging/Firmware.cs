/*
 * Data shapes for firmware handling: files for a hardware and software pair, version info, an
 * available update entry and transfer progress, each mapped to fixed JSON keys.
 */
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{
    /// <summary>
    /// Firmware file
    /// </summary>
    public class FirmwareFile
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("hardware")]
        public string Hardware { get; set; }

        [JsonProperty("software")]
        public string Software { get; set; }
    }

    public class FirmwareInfoMessage
    {
        [JsonProperty("version")]
        public string Version { get; set; }
    }

    public class FirmwareUpdateInfoMessage
    {
        /// <summary>
        /// Property names are lowercase, but the JSON keys come from the attributes, so renaming a
        /// property leaves the wire format unchanged.
        /// </summary>
        [JsonProperty("model")]
        public string model { get; set; }

        [JsonProperty("hw")]
        public string hw { get; set; }

        [JsonProperty("newVersion")]
        public string newVersion { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("file")]
        public string file { get; set; }

        [JsonProperty("date")]
        public string date { get; set; }
    }


    public class FirmwareUpdateProgress
    {

        /// <summary>
        /// Public fields rather than properties, still mapped by the attributes; Current 25 with
        /// Total 100 is a quarter of the way through.
        /// </summary>
        [JsonProperty("current")]
        public int Current;

        [JsonProperty("total")]
        public int Total;

    }
}
