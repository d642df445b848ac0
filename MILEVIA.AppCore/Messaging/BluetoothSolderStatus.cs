using Newtonsoft.Json;

namespace MILEVIA.AppCore.Messaging {
    /// <summary>
    /// Full status snapshot of a station or iron. Every field is bound by its JsonProperty name, so
    /// a key missing from the JSON leaves the default of zero, false or null.
    /// </summary>
    public class BluetoothSolderStatus {

        [JsonProperty("softwareVersion")]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Plain int, so a value that does not fit in 32 bits fails deserialization.
        /// </summary>
        [JsonProperty("timeStamp")]
        public int TimeStamp { get; set; }

        [JsonProperty("batteryVoltage")]
        public int BatteryVoltage { get; set; }

        [JsonProperty("temperature")]
        public int Temperature { get; set; }
        /*
         * 0 = Sleep
         * 1 = Cold
         * 2 = Unstable
         * 3 = Warming
         * 4 = Cooling
         * 5 = Ready
         * 6 = NoTool
         * 7 = Error
         * 8 = LowPower
         * 9 = Locked
         * 10 = CalibrationOffset
         * 11 = CalibrationGain
         * 12 = Updating
         * 13 = AlternativeReady
        */
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("powerLevel")]
        public int PowerLevel { get; set; }

        [JsonProperty("selectedTemperature")]
        public int SelectedTemperature { get; set; }

        [JsonProperty("sensibility")]
        public int Sensibility { get; set; }

        /*
         * SLEEP TIME (sec) (0-> fast) (9-> default) (99 -> slow)
        */
        [JsonProperty("sleepTime")]
        public int SleepTime { get; set; }

        /*
        * TIMETOSLEEP (sec) (0-> sleep window out) (42-> fast) (1-> slow)
        */
        [JsonProperty("timeToSleep")]
        public int TimeToSleep { get; set; }

        /*
         * Minutes to turn off the station even if your iron has not been used
         * SHUTDOWNTIME (0 = never turn off / if values between 1-9, the station will not work)
        */
        [JsonProperty("shutdownTime")]
        public int ShutdownTime { get; set; }

        /*
        * TIMETOSHUTDOWN (time remaining to shut down)
        * TIMETOSHUTDOWN must be less than SHUTDOWNTIME (SHUTDOWNTIME = 120, TIMETOSHUTDOWN = 100)
        */
        [JsonProperty("timeToShutdown")]
        public int TimeToShutdown { get; set; }

        /*
         * The tip temperature can be inaccurate due to the internal PWM
        */
        [JsonProperty("internalTemperature")]
        public int InternalTemperature { get; set; }

        /*
         * 0 = no se requiere PIN
         * 1 = se requiere PIN
        */
        [JsonProperty("passwordRequired")]
        public int PasswordRequired { get; set; }

        /*
         * 0 = sleep disabled
         * 1 = sleep enabled
        */
        [JsonProperty("sleepEnabled")]
        public int SleepEnabled { get; set; }

        /*
         * Value between maxTemperature y minTemperature
        */
        [JsonProperty("sleepTemperature")]
        public int SleepTemperature { get; set; }

        /*
         * 0 -> Always off
         * 1 -> Always on
         * 2 -> off on Sleep
         * 3 -> Pulsed when Sleep and Flashing
        */
        [JsonProperty("lightsMode")]
        public int LightsMode { get; set; }

        /// <summary>
        /// No range is enforced here; any int that arrives is accepted.
        /// </summary>
        [JsonProperty("brightness")]
        public int Brightness { get; set; }

        [JsonProperty("maxTemperature")]
        public int MaxTemperature { get; set; }

        /// <summary>
        /// Each limit is paired with a flag, and the limit value is only meaningful when that flag
        /// is true.
        /// </summary>
        [JsonProperty("maxTemperatureEnabled")]
        public bool MaxTemperatureEnabled { get; set; }

        [JsonProperty("minTemperature")]
        public int MinTemperature { get; set; }

        [JsonProperty("minTemperatureEnabled")]
        public bool MinTemperatureEnabled { get; set; }

        /*
         * Energy consumed by smoothstation during its connection duration
        */
        [JsonProperty("energy")]
        public double Energy { get; set; }

        /*
         * Energy consumed by smoothstation during its connection duration in low power mode
        */
        [JsonProperty("energyLowPower")]
        public double EnergyLowPower { get; set; }

        /*
         * Raw value for debugging
        */
        [JsonProperty("raw")]
        public string Raw { get; set; }


        /* Valor mínimo 0 (GENERIC_ERROR) y máximo 10 (DEVICE_DATA_ERROR), para saber más habría q consultar el enum ConnectionLostInfo.h */
        [JsonProperty("connectionLostInfo")]
        public int ConnectionLostInfo { get; set; }


    }
}
