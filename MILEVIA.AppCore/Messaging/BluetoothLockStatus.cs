/*
 * JSON result of a lock request: a success flag and a recovery string, held in public fields.
 */
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging {
    public class BluetoothLockStatus {

        [JsonProperty("success")]
        public bool Success;

        [JsonProperty("recovery")]
        public string Recovery;

    }
}
