/*
 * JSON shape of a Bluetooth device (uuid, name); marking it Obsolete with true makes any use a
 * compile error.
 */
using MILEVIA.AppCore.Utils;
using Newtonsoft.Json;
using System;

namespace MILEVIA.AppCore.Messaging {

    [Obsolete("BTDevice is deprecated, please use Station instead.", true)]
    public class BTDevice : IBTDevice
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
