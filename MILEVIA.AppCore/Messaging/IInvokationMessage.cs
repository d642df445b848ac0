/*
 * Contract for messages passed to the web page: type name, payload as a string, and device guid.
 */
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{
    public interface IInvokationMessage
    {
        [JsonProperty("type")]
        string Type { get; set; }

        [JsonProperty("payload")]
        string Payload { get; set; }

        [JsonProperty("guid")]
        string Guid { get; set; }
    }
}
