using MILEVIA.AppCore.Utils;
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{
    /// <summary>
    /// Envelope sent to the web page: Type is the operation name and Payload is a JSON string that
    /// the page parses a second time.
    /// </summary>
    public class InvokationMessage : IInvokationMessage
    {
		[JsonProperty("type")]
		public string Type { get; set; }

		//param: string data = raw data from solting iron, packaged with json
		[JsonProperty("payload")]
		public string Payload { get; set; }

		//param: string guid = the id of the device we are calling this function for 
		[JsonProperty("guid")]
        public string Guid { get; set; }


    }
}
