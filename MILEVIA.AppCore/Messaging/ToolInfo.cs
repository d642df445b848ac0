using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging {
    /// <summary>
    /// Tool hardware and software versions
    /// </summary>
    public class ToolInfo {
        [JsonProperty("hardware")]
        public string Hardware { get; set; }

        [JsonProperty("software")]
        public string Software { get; set; }
    }
}
