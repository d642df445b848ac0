/*
 * Maps the counters JSON of a soldering tool: accumulated times per state (work, sleep, charge, no
 * tool, low battery, error) and event counts, plus the raw text. Every value is an int, so a key
 * missing from the JSON leaves that counter at zero.
 */
using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging
{

    public class BluetoothSolderCounters
    {

        [JsonProperty("workTime")]
        public int WorkTime { get; set; }

        [JsonProperty("sleepTime")]
        public int SleepTime { get; set; }

        [JsonProperty("chargeTime")]
        public int ChargeTime { get; set; }

        [JsonProperty("noToolTime")]
        public int NoToolTime { get; set; }

        [JsonProperty("lowBatTime")]
        public int LowBatTime { get; set; }

        [JsonProperty("errorTime")]
        public int ErrorTime { get; set; }

        [JsonProperty("numSleeps")]
        public int NumSleeps { get; set; }

        [JsonProperty("numCharges")]
        public int NumCharges { get; set; }

        [JsonProperty("numTools")]
        public int NumTools { get; set; }

        [JsonProperty("numLowBat")]
        public int NumLowBat { get; set; }

        [JsonProperty("numErrors")]
        public int NumErrors { get; set; }

        /// <summary>
        /// Unparsed source text, kept alongside the parsed counters.
        /// </summary>
        [JsonProperty("raw")]
        public string Raw { get; set; }

    }
}
