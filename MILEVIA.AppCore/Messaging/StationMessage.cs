/*
 * Describes a station found by a scan as JSON; Json.NET maps each property to the lowercase key
 * its attribute names.
 */
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{
    /// <summary>
    /// A station found by a scan.
    /// </summary>
    public class StationMessage
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("autoconnect")]
        public bool Autoconnect { get; set; }
    }
}
