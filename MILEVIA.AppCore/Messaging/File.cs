using MILEVIA.AppCore.Utils;
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{
    /// <summary>
    /// Solder File Class, generic file system File
    /// </summary>
    public class File
    {
        /// <summary>
        /// Path and Name are kept separately; nothing here joins or validates them.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
