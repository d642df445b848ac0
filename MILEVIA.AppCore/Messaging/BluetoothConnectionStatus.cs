/*
 * Holds a station's connection status as an integer read from the JSON key status.
 */
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{
    public class BluetoothConnectionStatus
    {
        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
