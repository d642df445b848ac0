/*
 * Shared vocabulary between the app and its web page: enums tagging a response with category,
 * source, outbound operation and status, and the string commands the page can send in.
 * StationResponseMultiple turns an outbound operation into its name for the message type, so enum
 * names form part of the message format.
 */
namespace MILEVIA.AppCore.Messaging
{

    public enum StationOperationCategory
    {
        /// <summary>
        /// Later members count up from zero, so CONNECTIONS is 3; an unset category reads as
        /// GENERAL.
        /// </summary>
        GENERAL = 0,
        DATA,
        INFO,
        CONNECTIONS,
    }

    public enum StationOperationSource
    {
        /// <summary>
        /// Zero, the default, means no source was recorded; both response factories pass this
        /// value.
        /// </summary>
        NOT_AVAILABLE = 0,
        JBCAPI,
        APPCLIENT_CORE,
        APPCLIENT_STATION
    }


    /// <summary>
    /// Incoming command names as string constants; each value equals its constant name except the
    /// master reference update.
    /// </summary>
    public static class StationInboundOperations
    {
        public const string APP_INIT = "APP_INIT";
        public const string START_SCAN = "START_SCAN";
        public const string STOP_SCAN = "STOP_SCAN";
        public const string BLUETOOTH_GET_KNOWN_DEVICES = "BLUETOOTH_GET_KNOWN_DEVICES";
        public const string CONNECT_BTDEVICE = "CONNECT_BTDEVICE";
        public const string DISCONNECT_BTDEVICE = "DISCONNECT_BTDEVICE";
        public const string CONNECT_DEVICE = "CONNECT_DEVICE";
        public const string DISCONNECT_DEVICE = "DISCONNECT_DEVICE";
        public const string DEVICE_SETTEMP = "DEVICE_SETTEMP";
        public const string DEVICE_GET_ALL_SETTINGS = "DEVICE_GET_ALL_SETTINGS";
        public const string DEVICE_SET_GENERAL_SETTINGS = "DEVICE_SET_GENERAL_SETTINGS";
        public const string DEVICE_SET_PIN_SETTINGS = "DEVICE_SET_PIN_SETTINGS";
        public const string DEVICE_SET_TOOL_PORT_CARTRIDGE = "DEVICE_SET_TOOL_PORT_CARTRIDGE";
        public const string DEVICE_SET_TOOL_TEMP_LEVELS_SETTINGS = "DEVICE_SET_TOOL_TEMP_LEVELS_SETTINGS";
        public const string DEVICE_SET_TOOL_TEMP_LEVEL_TEMPERATURE = "DEVICE_SET_TOOL_TEMP_LEVEL_TEMPERATURE";
        public const string DEVICE_SET_TOOL_SLEEP_HIBERNATION_SETTINGS = "DEVICE_SET_TOOL_SLEEP_HIBERNATION_SETTINGS";
        public const string DEVICE_SET_TOOL_PERIPHERAL_SETTINGS = "DEVICE_SET_TOOL_PERIPHERAL_SETTINGS";
        public const string DEVICE_SET_TOOL_GRAPH_SETTINGS = "DEVICE_SET_TOOL_GRAPH_SETTINGS";
        public const string DEVICE_SET_ROBOT_SETTINGS = "DEVICE_SET_ROBOT_SETTINGS";
        public const string DEVICE_SET_SELECTED_PORT = "DEVICE_SET_SELECTED_PORT";
        public const string DEVICE_SET_WORKING_MODE = "DEVICE_SET_WORKING_MODE";
        public const string DEVICE_GET_COUNTERS = "DEVICE_GET_COUNTERS";
        public const string DEVICE_RESET_PARTIAL_COUNTERS = "DEVICE_RESET_PARTIAL_COUNTERS";
        public const string RESET_STATION = "RESET_STATION";
        
        /// <summary>
        /// Session commands: reading, recording, master references and deletion of soldering and
        /// recording sessions.
        /// </summary>
        public const string DEVICE_GET_ONE_SOLDERING_SESSION = "DEVICE_GET_ONE_SOLDERING_SESSION";
        public const string DEVICE_GET_ALL_SOLDERING_SESSIONS = "DEVICE_GET_ALL_SOLDERING_SESSIONS";
        public const string DEVICE_GET_ALL_RECORDING_SESSIONS = "DEVICE_GET_ALL_RECORDING_SESSIONS";
        public const string DEVICE_START_RECORDING_SOLDERING_SESSION = "DEVICE_START_RECORDING_SOLDERING_SESSION";
        public const string DEVICE_STOP_RECORDING_SOLDERING_SESSION = "DEVICE_STOP_RECORDING_SOLDERING_SESSION";
        public const string DEVICE_START_RECORDING_SESSION = "DEVICE_START_RECORDING_SESSION";
        public const string DEVICE_STOP_RECORDING_SESSION = "DEVICE_STOP_RECORDING_SESSION";
        public const string DEVICE_SAVE_LAST_SOLDERING_SESSION_AS_MASTER_REFERENCE = "DEVICE_SAVE_LAST_SOLDERING_SESSION_AS_MASTER_REFERENCE";
        /// <summary>
        /// Its value is DEVICE_UPDATE_SOLDERING_SESSION, not the constant's name, so code matching
        /// incoming strings must use the value.
        /// </summary>
        public const string DEVICE_UPDATE_SOLDERING_SESSION_MASTER_REFERENCE = "DEVICE_UPDATE_SOLDERING_SESSION";
        public const string DEVICE_GET_ALL_SOLDERING_MASTER_REFERENCE_SESSIONS = "DEVICE_GET_ALL_SOLDERING_MASTER_REFERENCE_SESSIONS";
        public const string DEVICE_DELETE_SOLDERING_SESSION = "DEVICE_DELETE_SOLDERING_SESSION";
        public const string DEVICE_DELETE_RECORDING_SESSION = "DEVICE_DELETE_RECORDING_SESSION";
        public const string DEVICE_DELETE_SOLDERING_MASTER_REFERENCE_SESSION = "DEVICE_DELETE_SOLDERING_MASTER_REFERENCE_SESSION";
       

    }

    /// <summary>
    /// Implicit numbering runs from UNKNOWN = 0 to SET_AJUSTMENT = 30; inserting a member in the
    /// middle shifts every later number, and renaming one changes the type string sent to the page.
    /// </summary>
    public enum StationOutboundOperations
    {
        /// <summary>
        /// Default operation of a response built without one.
        /// </summary>
        UNKNOWN = 0,
        CONNECTED_STATION,
        DISCONNECTED_STATION,
        CONNECTED_STATIONS_LIST_UPDATED,
        BLUETOOTH_DEVICES,
        BLUETOOTH_SCANNING,
        BLUETOOTH_STOPPED,
        BLUETOOTH_DATA,
        BLUETOOTH_CONNECTION_STATUS,
        BTDEVICE_FIRMWARE_INFO,
        FIRMWARE_UPDATE_RESULT,
        FIRMWARE_SEARCH_LOADING,
        UPDATE_FIRMWARE_REQUEST,
        FIRMWARE_UNPACKED,
        CHECKING_FIRMWARE_LOADING,
        INTEGRITY_CHECKED,
        DOWNLOADING_FIRMWARE,
        FIRMWARE_DOWNLOADED,
        UPDATING,
        UPDATED,
        UNPACK_FIRMWARE_LOADING,
        BLUETOOTH_COUNTERS,
        BLUETOOTH_LOCK,
        FIRMWARE_PROGRESS,
        FIRMWARE_FILES,
        UPDATE_ERROR,
        TOOL_INFO,
        PDF_FILES,
        NEEDS_RECOVERY,
        INIT_TEMP_UNIT_F,
        SET_AJUSTMENT,

        /// <summary>
        /// Explicit values set apart from the sequence, so adding members before them leaves 777,
        /// 888 and 999 unchanged.
        /// </summary>
        NOTIFICATION = 777,
        ACK = 888,
        TEST= 999

    }

    public enum StationResponseStatus
    {
        /// <summary>
        /// ERROR is zero, so default(StationResponseStatus) means error; response constructors
        /// default to OK explicitly.
        /// </summary>
        ERROR = 0,
        OK = 1
    }
}
