/*
 * Notification sent to the page, with every property given a default; unset text properties
 * serialize as empty strings instead of null.
 */
using MILEVIA.AppCore.Utils;
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{
    public class EventNotification : IEventNotification
    {

        [JsonProperty("uuid")]
        public string UUID { get; set; } = "";

        /// <summary>
        /// An instance whose Kind is never set reports itself as an error.
        /// </summary>
        [JsonProperty("kind")]
        public string Kind { get; set; } = "error";

        [JsonProperty("message")]
        public string Message { get; set; } = "";

        [JsonProperty("code")]
        public string Code { get; set; } = "";

        [JsonProperty("source")]
        public string Source { get; set; } = "";
    }
}
