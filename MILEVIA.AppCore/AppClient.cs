/*
 * Bridges a web page and Bluetooth soldering stations: ProcessMessage turns a JSON command from
 * the page into an InvokationMessage, and ExecuteCommand dispatches it by its Type string to scan,
 * connect, select, configure or update a device, or to list files under StoragePath. Every answer
 * goes back through OnEventListener, whether it is a direct reply or an event forwarded from a
 * BluetoothSolderManager or the Bluetooth manager; OnEventListener wraps it in StationEventArgs
 * and raises EventListener. Connected devices live in connectedSolders and are found by guid.
 * ConnectBluetooth attaches the per-device handlers and DisconnectBluetooth detaches them.
 * Firmware searches and updates run on background tasks, and their failures reach the page through
 * OnUpdateError.
 */
using MILEVIA.AppCore.Events;
using MILEVIA.AppCore.Messaging;
using MILEVIA.AppCore.Utils;
using MILEVIA.AppDataStore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MILEVIA.AppCore
{
    public class AppClient
    {
        /// <summary>
        /// Managers that were added by ConnectBluetooth and not yet removed. GetSolderFromId
        /// returns the first entry whose guid matches, so each guid is expected to appear at most
        /// once; ConnectBluetooth keeps that by returning early for a known guid.
        /// </summary>
        public List<BluetoothSolderManager> connectedSolders { get; private set; }
        /// <summary>
        /// The one device that gets a full Connect in emulated mode. Outside emulated mode,
        /// ConnectBluetooth and SelectBluetoothDevice never set it.
        /// </summary>
        public BluetoothSolderManager selectedSolder = null;
        /// <summary>
        /// Set once from the constructor's emulatedMode argument. It decides whether connecting and
        /// selecting follow the single-selected-device path.
        /// </summary>
        private bool EMULATEDBT = false;

        protected const int DEFAULT_TEMPERATURE_POLLING_DELAY_MILLISECONDS = 10;

        protected const bool SearchBootMode = false;

        //lets create some indefinite lifetime objects that can service our client
        protected StationResponseMultipleFactory<IEventNotification> eventMessageFactory;
        /// <summary>
        /// Builds the BTDEVICE_FIRMWARE_INFO reply.
        /// </summary>
        protected StationResponseMultipleFactoryBluetooth<FirmwareInfoMessage> firmwareResponseMessage;
        /// <summary>
        /// Builds FIRMWARE_UPDATE_RESULT replies, both for the remote search and for the file-open
        /// request.
        /// </summary>
        protected StationResponseMultipleFactoryBluetooth<FirmwareUpdateInfoMessage> firmwareUpdateMessage;
        /// <summary>
        /// Builds the status-only replies whose payload is null, such as the firmware progress
        /// steps, INIT_TEMP_UNIT_F and UPDATE_ERROR.
        /// </summary>
        protected StationResponseMultipleFactoryBluetooth<StationMessage> stationResponseFactory;

        /// <summary>
        /// Invoked without a null check on APP_INIT, so it must be assigned before the page sends
        /// that command.
        /// </summary>
        public Action InitAction;
        /// <summary>
        /// The folder scanned for firmware and PDF files, and the boundary that ResolveStorageFile
        /// enforces. When it is null or empty, the current directory is used as the boundary
        /// instead.
        /// </summary>
        public string StoragePath;
        /// <summary>
        /// Holds the firmware stream loaded by the last FIRMWARE_UPDATE_REQUEST; the previous
        /// reader is disposed before it is replaced.
        /// </summary>
        public BinaryReader reader;

        /// <summary>
        /// Stays null when the client is built with initBluetooth false, and then the scan methods
        /// throw NullReferenceException.
        /// </summary>
        protected IBluetoothManager btManager;
        private IDisposable currentStationTemperatureSubscription;
        private MILEVIADatabase database;

        /// <summary>
        /// These four callbacks hand values to the host. Each one is invoked with ?. so leaving it
        /// unset is harmless.
        /// </summary>
        public Action<string> LastConnectedDevice { get; set; }
        public Action<string> LastDisconnectedDevice { get; set; }
        public Action<string> TempUnit { get; set; }
        public Action<string> OpenFile { get; set; }
        /// <summary>
        /// Only the value "F" has an effect: on APP_INIT it sends INIT_TEMP_UNIT_F. Any other value
        /// sends nothing.
        /// </summary>
        public string TemperatureUnit = "C";

        /// <summary>
        /// LastConnectedDevices is passed unchanged to the Bluetooth manager. Station info events
        /// from that manager are forwarded without a guid.
        /// </summary>
        public AppClient(List<string> LastConnectedDevices = null, bool initBluetooth = true, bool emulatedMode = false)
        {
            // The collections and factories are created before Bluetooth is set up, so they exist
            // even when initBluetooth is false.
            connectedSolders = new List<BluetoothSolderManager>();
            database = new MILEVIADatabase();
            //lets create some indefinite lifetime objects that can service our client
            eventMessageFactory = new StationResponseMultipleFactory<IEventNotification>();
            firmwareResponseMessage = new StationResponseMultipleFactoryBluetooth<FirmwareInfoMessage>();
            firmwareUpdateMessage = new StationResponseMultipleFactoryBluetooth<FirmwareUpdateInfoMessage>();
            stationResponseFactory = new StationResponseMultipleFactoryBluetooth<StationMessage>();
            EMULATEDBT = emulatedMode;
            System.Console.WriteLine("EMULATED" + EMULATEDBT.ToString());
            if (initBluetooth)
            {
                // The manager comes from GetInstance rather than a constructor, and the handler is
                // subscribed right after it is obtained.
                btManager = BluetoothManager2.GetInstance();
                btManager.StationInfoEvent += BtManager_StationInfoEvent;
                btManager.LastConnectedDevices = LastConnectedDevices;
            }
        }

        public void TestObserver()
        {
        }

        /// <summary>
        /// Releases the temperature subscription if one is set, then removes every delegate still
        /// attached to EventListener.
        /// </summary>
        ~AppClient()
        {
            this.currentStationTemperatureSubscription?.Dispose();

            if (this.EventListener != null)
            {
                // GetInvocationList returns a snapshot array, so removing each delegate while
                // looping over it is allowed. Each delegate is cast back to
                // EventHandler<StationEventArgs> because -= needs that type.
                foreach (Delegate d in this.EventListener.GetInvocationList())
                {
                    this.EventListener -= (EventHandler<StationEventArgs>)d;
                }
            }
        }

        private void BtManager_StationInfoEvent(object sender, IStationResponse<StationMessage> e)
        {
            System.Console.WriteLine("BTEVENT");
            this.OnEventListener(e);
        }

        private void BtManager_StationDataEvent(object sender, IStationResponse<IBTMessage> e)
        {
            // Every per-device handler casts sender to BluetoothSolderManager so it can stamp that
            // device's guid on the message. A sender of any other type would throw
            // InvalidCastException.
            var bluetoothSolder = (BluetoothSolderManager)sender;
            this.OnEventListener(e, bluetoothSolder.guid);
        }

        private void BtSolderingManager_StationDataEvent(object sender, IStationResponse<BluetoothSolderStatus> e)
        {
            var bluetoothSolder = (BluetoothSolderManager)sender;
            this.OnEventListener(e, bluetoothSolder.guid);
        }

        private void BtSolderingManager_StationDataEventCounters(object sender, IStationResponse<BluetoothSolderCounters> e)
        {
            var bluetoothSolder = (BluetoothSolderManager)sender;
            this.OnEventListener(e, bluetoothSolder.guid);
        }

        private void BtSolderingManager_StationConnectionEvent(object sender, IStationResponse<BluetoothConnectionStatus> e)
        {
            var bluetoothSolder = (BluetoothSolderManager)sender;
            this.OnEventListener(e, bluetoothSolder.guid);
        }

        /// <summary>
        /// Gives every outbound message one shape: Source and Category are formatted with "g", and
        /// Message comes from GetInvokationMessage. When guid is given, it overwrites the message's
        /// Guid so the page can tell which device spoke. If nobody listens to EventListener, the
        /// message is dropped.
        /// </summary>
        private void OnEventListener<T>(IStationResponse<T> stationResponse, string guid = null)
        {
            var localEvent = new StationEventArgs()
            {
                Source = stationResponse.Source.ToString("g"),
                Category = stationResponse.Category.ToString("g"),
                Message = stationResponse.GetInvokationMessage()
            };
            if (guid != null) localEvent.Message.Guid = guid;
            this.EventListener?.Invoke(this, localEvent);
        }

        /**
         * Public methods
         */

        public event EventHandler<StationEventArgs> EventListener;

        //Bluetooth
        public void StartSearchBluetoohDevices()
        {
            this.btManager.StartScan();
        }

        public void StopSearchBluetoothDevices()
        {
            this.btManager.StopScan();
        }

        public BluetoothSolderManager GetSolderFromId(string guid)
        {
            // Returns null for an unknown guid. Callers either return early on null or, inside
            // ExecuteCommand, throw a NullReferenceException that is caught there.
            return this.connectedSolders.FirstOrDefault(s => s.guid == guid);
        }

        /// <summary>
        /// Does nothing for a guid already in connectedSolders. Otherwise it wires all seven
        /// handlers, adds the manager to the list before connecting, and removes it again if the
        /// attempt reports false.
        /// </summary>
        public void ConnectBluetooth(string guid)
        {
            var value = this.GetSolderFromId(guid);
            if (value != null) return;
            var solder = new BluetoothSolderManager(this.btManager, guid);
            var result = false;
            solder.SolderDataEvent += this.BtSolderingManager_StationDataEvent;
            solder.SolderCountersEvent += this.BtSolderingManager_StationDataEventCounters;
            solder.SolderConnectionDataEvent += this.BtSolderingManager_StationConnectionEvent;
            solder.SolderLockStatus += this.CurrentSolder_SolderLockStatus;
            solder.FirmwareProgressEvent += this.CurrentSolder_FirmwareProgressEvent;
            solder.SolderRecovery += this.CurrentSolder_SolderRecovery;
            solder.ajustmentEvent += this.CurrentSolder_AjustmentEvent;
            this.connectedSolders.Add(solder);
            // In emulated mode only the first device gets a real Connect and becomes
            // selectedSolder. Every later device just gets SayHello and counts as connected
            // without Connect.
            if (EMULATEDBT)
            {
                if (this.selectedSolder == null)
                {
                    this.selectedSolder = solder;
                    result = solder.Connect();
                    if (!result)
                    {
                        // If the first device fails to connect, the selection is cleared so the
                        // next device that connects can become selected.
                        this.selectedSolder = null;
                    }
                }
                else
                {
                    solder.SayHello();
                    result = true;
                }
            }
            else
            {
                result = solder.Connect();
            }
            // Only the list entry is undone on failure; the handlers subscribed above are not
            // detached here.
            if (!result)
            {
                this.connectedSolders.Remove(solder);
            }
        }

        /// <summary>
        /// An unknown guid gets a temporary manager that is never added to connectedSolders, so it
        /// can identify a device that is not connected. A known guid uses its existing connection
        /// through ConnectedIdentify.
        /// </summary>
        private void IdentifyBluetoothDevice(string guid)
        {
            System.Console.WriteLine("IDENTIFY");
            var solder = this.GetSolderFromId(guid);
            if (solder == null)
            {
                solder = new BluetoothSolderManager(this.btManager, guid);
                solder.Identify();
            }
            else
            {
                solder.ConnectedIdentify();
            }
        }

        /// <summary>
        /// Acts only in emulated mode and is a no-op otherwise. It returns for an unknown guid or
        /// for the device that is already selected. Otherwise it disconnects the old selection,
        /// which stays in connectedSolders, then marks the new one autoconnect and connects it.
        /// </summary>
        private void SelectBluetoothDevice(string guid)
        {
            if (EMULATEDBT)
            {
                System.Console.WriteLine("******* TRY SELECTED " + guid);
                var device = GetSolderFromId(guid);
                if (device == null) return;
                if (this.selectedSolder != null)
                {
                    if (guid == this.selectedSolder.guid) return;
                    this.selectedSolder.Disconnect();
                }
                this.selectedSolder = device;
                System.Console.WriteLine("** SELECTED " + guid);
                device.autoconnect = true;
                device.Connect();
            }
        }

        private void CurrentSolder_SolderRecovery(object sender, IStationResponse<ToolInfo> e)
        {
            var bluetoothSolder = (BluetoothSolderManager)sender;
            this.OnEventListener(e, bluetoothSolder.guid);
        }

        /// <summary>
        /// Firmware progress and lock status events are forwarded without a guid, unlike the other
        /// per-device events.
        /// </summary>
        private void CurrentSolder_FirmwareProgressEvent(object sender, IStationResponse<FirmwareUpdateProgress> e)
        {
            this.OnEventListener(e);
        }

        private void CurrentSolder_AjustmentEvent(object sender, IStationResponse<int> e)
        {
            var bluetoothSolder = (BluetoothSolderManager)sender;
            this.OnEventListener(e, bluetoothSolder.guid);
        }

        private void CurrentSolder_SolderLockStatus(object sender, IStationResponse<BluetoothLockStatus> e)
        {
            this.OnEventListener(e);
        }

        /// <summary>
        /// In emulated mode the selection is cleared first, even when the guid turns out not to be
        /// in the list.
        /// </summary>
        public void DisconnectBluetooth(string guid)
        {
            if (EMULATEDBT)
            {
                System.Console.WriteLine("******* TRY DISCONNECT " + guid);
                if (this.selectedSolder != null && guid == this.selectedSolder.guid)
                {
                    System.Console.WriteLine("DISCONNECTED " + guid);
                    this.selectedSolder = null;
                }
            }

            var solder = this.GetSolderFromId(guid);
            if (solder == null) return;
            //Remove event handlers
            solder.SolderDataEvent -= this.BtSolderingManager_StationDataEvent;
            solder.SolderCountersEvent -= this.BtSolderingManager_StationDataEventCounters;
            solder.SolderConnectionDataEvent -= this.BtSolderingManager_StationConnectionEvent;
            solder.SolderLockStatus -= this.CurrentSolder_SolderLockStatus;
            solder.FirmwareProgressEvent -= this.CurrentSolder_FirmwareProgressEvent;
            solder.SolderRecovery -= this.CurrentSolder_SolderRecovery;
            solder.ajustmentEvent -= this.CurrentSolder_AjustmentEvent;
            this.connectedSolders.Remove(solder);
            solder.Disconnect();
        }

        public void DisconnectBluetoothAll()
        {
            // ToList iterates over a copy, because DisconnectBluetooth removes entries from
            // connectedSolders and changing a List<T> during foreach throws
            // InvalidOperationException.
            foreach (var solder in this.connectedSolders.ToList())
            {
                DisconnectBluetooth(solder.guid);
            }
        }

        /// <summary>
        /// Always replies with FIRMWARE_FILES, sending an empty array when StoragePath does not
        /// exist or holds no matching files.
        /// </summary>
        public void GetFirmwareFiles()
        {
            var files = new List<FirmwareFile>();
            if (Directory.Exists(this.StoragePath))
            {
                var filesPath = Directory.GetFiles(this.StoragePath, "*.hex.b16");
                // Select is lazy, so each file is opened and decoded while AddRange runs. An
                // exception from any one file ends the whole call and no reply is sent.
                files.AddRange(filesPath.Select((p) => {
                    using var fr = new BinaryReader(System.IO.File.OpenRead(p));
                    var fe = new FirmwareEncoderH16(fr);
                    var commands = fe.GetCommands();
                    // The first decoded command carries the hardware text and the second the
                    // software text. Characters 1 through 16 are taken and trimmed, so a command
                    // shorter than 17 characters throws ArgumentOutOfRangeException.
                    var hw = Encoding.Default.GetString(commands[0]).Substring(1, 16).Trim();
                    var sw = Encoding.Default.GetString(commands[1]).Substring(1, 16).Trim();

                    return new FirmwareFile()
                    {
                        Name = Path.GetFileName(p).Replace(".hex.b16",""),
                        Path = p,
                        Hardware = hw,
                        Software = sw
                    };
                }));
            }

            var messageResponse = new StationResponseMultipleFactoryBluetooth<FirmwareFile>().GetObject(StationOutboundOperations.FIRMWARE_FILES, files.ToArray(), StationResponseStatus.OK);
            OnEventListener(messageResponse);
        }

        /// <summary>
        /// Works like GetFirmwareFiles but opens nothing: each PDF is described only by its name
        /// without ".pdf" and its path, and the reply is PDF_FILES.
        /// </summary>
        public void GetPDFFiles()
        {
            var files = new List<MILEVIA.AppCore.Messaging.File>();
            if (Directory.Exists(this.StoragePath))
            {
                var filesPath = Directory.GetFiles(this.StoragePath, "*.pdf");
                files.AddRange(filesPath.Select((p) => new MILEVIA.AppCore.Messaging.File()
                {
                    Name = Path.GetFileName(p).Replace(".pdf", ""),
                    Path = p
                }));
            }

            var messageResponse = new StationResponseMultipleFactoryBluetooth<MILEVIA.AppCore.Messaging.File>().GetObject(StationOutboundOperations.PDF_FILES, files.ToArray(), StationResponseStatus.OK);
            OnEventListener(messageResponse);
        }

        public void OpenPDFFile(string path)
        {
            // The path is checked against the storage folder before the host sees it. OpenFile has
            // no null check and must be set before this is called.
            this.OpenFile.Invoke(this.ResolveStorageFile(path));
        }

        /// <summary>
        /// Rejects any path that does not fully resolve to a location inside the storage folder. A
        /// relative path resolves against the current directory, not StoragePath.
        /// </summary>
        private string ResolveStorageFile(string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(this.StoragePath) ? "." : this.StoragePath);
            // The trailing separator stops a sibling folder from matching as a prefix. With base
            // "/data/store", the path "/data/storeX/a.pdf" would pass a plain prefix test but
            // fails against "/data/store/".
            basePath = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments, so "/data/store/../x.pdf" becomes "/data/x.pdf"
            // and is rejected. The check is ordinal, so it is also case-sensitive.
            var fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException("File is outside the storage folder.");
            }
            return fullPath;
        }

        /// <summary>
        /// Returns silently for an unknown guid. The hardware version is awaited before the
        /// software version, and both are sent in one TOOL_INFO reply stamped with the device's
        /// guid.
        /// </summary>
        public async Task GetToolInfo(string guid)
        {
            var solder = this.GetSolderFromId(guid);
            if (solder == null) return;
            var hw = await solder.GetHardwareVersion();
            var sw = await solder.GetSoftwareVersion();
            var messageResponse = new StationResponseMultipleFactoryBluetooth<ToolInfo>().GetObject(StationOutboundOperations.TOOL_INFO, new ToolInfo[] { new ToolInfo { Hardware = hw, Software = sw} }, StationResponseStatus.OK);
            OnEventListener(messageResponse, guid);
        }

        /// <summary>
        /// A firmware search or update that failed in its background task tells the page so.
        /// </summary>
        private void OnUpdateError(Task task)
        {
            // Runs only for faulted tasks, so task.Exception is set. It is an AggregateException,
            // and only its first inner exception's message is logged.
            System.Console.WriteLine("UPDATE ERROR: " + task.Exception.InnerException.Message);
            var response = this.stationResponseFactory.GetObject(StationOutboundOperations.UPDATE_ERROR, null, StationResponseStatus.ERROR);
            this.OnEventListener(response);
        }

        /// <summary>
        /// Returns false only when this method itself throws. That covers a null solder for a
        /// device command, or a payload int.Parse or bool.Parse rejects. An unknown Type falls
        /// through the switch and returns true. Work started with Task.Run finishes after this
        /// returns, so its errors never change the result.
        /// </summary>
        private async Task<bool> ExecuteCommand(IInvokationMessage webMessage)
        {
            var result = true;
            try
            {
                System.Console.WriteLine("TYPE" + webMessage.Type);
                // Password and lock payloads are masked in the log as "***"; every other payload
                // is written as received.
                var hidePayload = webMessage.Type == "BTDEVICE_SET_PASSWORD" || webMessage.Type == "BTDEVICE_SET_DEVICE_LOCKED" || webMessage.Type == "BTDEVICE_SET_DEVICE_UNLOCKED";
                System.Console.WriteLine("PAYLOAD" + (hidePayload ? "***" : webMessage.Payload));
                var solder = GetSolderFromId(webMessage.Guid);
                switch (webMessage.Type)
                {
                    case "APP_INIT":
                        // The unit event is raised before InitAction runs, so the page already
                        // knows the unit during whatever InitAction triggers.
                        if (this.TemperatureUnit == "F")
                        {
                            this.OnEventListener(this.stationResponseFactory.GetObject(StationOutboundOperations.INIT_TEMP_UNIT_F, null, StationResponseStatus.OK));
                        }
                        this.InitAction();
                        break;
                    case "START_SCAN":
                        this.StartSearchBluetoohDevices();
                        break;
                    case "STOP_SCAN":
                        this.StopSearchBluetoothDevices();
                        break;
                    case "CONNECT_BTDEVICE":
                        // The host callback runs before the connection is tried, so the guid is
                        // reported even if the connection fails. Scanning stops before connecting.
                        this.LastConnectedDevice?.Invoke(webMessage.Guid);
                        this.StopSearchBluetoothDevices();
                        this.ConnectBluetooth(webMessage.Guid);
                        break;
                    case "DISCONNECT_BTDEVICE":
                        this.LastDisconnectedDevice?.Invoke(webMessage.Guid);
                        this.DisconnectBluetooth(webMessage.Guid);
                        break;
                    case "BTSELECT_DEVICE":
                        this.SelectBluetoothDevice(webMessage.Guid);
                        break;
                    case "BTDEVICE_IDENTIFY":
                        this.IdentifyBluetoothDevice(webMessage.Guid);
                        break;
                    case "BTDEVICE_COUNTERS":
                        solder.GetCounters();
                        break;
                    case "BTDEVICE_SET_TEMP":
                        // For device commands the payload is parsed as it is passed on. For
                        // example, "350" becomes 350, while "abc" throws FormatException and makes
                        // the method return false.
                        solder.SetTemperature(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_SENSIBILITY":
                        solder.SetSensibility(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_SLEEP_TIME":
                        solder.SetSleepTime(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_HIBERNATION_TIME":
                        solder.SetHibernationTime(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_DEVICE_LOCKED":
                        solder.SetDeviceLocked(webMessage.Payload, true);
                        break;
                    case "BTDEVICE_SET_DEVICE_UNLOCKED":
                        solder.SetDeviceLocked(webMessage.Payload, false);
                        break;
                    case "BTDEVICE_SET_PASSWORD":
                        solder.SetPassword(webMessage.Payload);
                        break;
                    case "BTDEVICE_SET_NAME":
                        solder.SetName(webMessage.Payload);
                        break;
                    case "BTDEVICE_SET_SLEEP_ENABLED":
                        solder.SetSleepPowerEnabled(bool.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_SLEEP_TEMPERATURE":
                        solder.SetSleepTemperature(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_MAX_TEMPERATURE":
                        solder.SetMaxTemperature(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_MIN_TEMPERATURE":
                        solder.SetMinTemperature(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_LIGHTS_MODE":
                        solder.SetLightsMode(bool.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_BRIGHTNESS":
                        solder.SetBrightness(int.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_SET_TOOLPOWERENABLED":
                        solder.SetToolPowerEnabled(bool.Parse(webMessage.Payload));
                        break;
                    case "BTDEVICE_GET_FIRMWARE_FILES":
                        this.GetFirmwareFiles();
                        break;
                    case "BTDEVICE_GET_PDF_FILES":
                        this.GetPDFFiles();
                        break;
                    case "BTDEVICE_OPEN_PDF_FILE":
                        this.OpenPDFFile(webMessage.Payload);
                        break;
                    case "TOOL_INFO_REQUEST":
                        await this.GetToolInfo(webMessage.Guid);
                        break;
                    case "BTDEVICE_AJUSTMENT_REQUEST":
                        solder.GetAjustment();
                        break;
                    case "BTDEVICE_SET_AJUSTMENT":
                        solder.SetAjustment(int.Parse(webMessage.Payload));
                        break;

                    case "BTDEVICE_GET_FIRMWARE_INFO":
                      
                        // Replies with a fixed version string without asking the device.
                        var infoList = new List<FirmwareInfoMessage>();
                        infoList.Add(new FirmwareInfoMessage() { Version = "9996653" });

                        var infoResponse = this.firmwareResponseMessage.GetObject(StationOutboundOperations.BTDEVICE_FIRMWARE_INFO, infoList.ToArray(), StationResponseStatus.OK);
                        this.OnEventListener(infoResponse);
                        break;
                    case "BTDEVICE_SET_TEMP_UNIT":
                        this.TempUnit?.Invoke(webMessage.Payload);                      
                        break;
                    case "FIRMWARE_UPDATE_REQUEST":

                        // Runs on a worker thread and is not awaited, so the command returns true
                        // at once. The update info is fetched before FIRMWARE_SEARCH_LOADING is
                        // sent, and FIRMWARE_UPDATE_RESULT follows after a one-second delay.
                        var searchTask = Task.Run(async () =>
                        {

                            var ftpProvider = new FTPFirmwareProvider();
                            var updateManager = new UpdateManager(ftpProvider);
                            var firmwareInfo = updateManager.GetFirmwareUpdatesInfo();

                            var messageResponse = this.stationResponseFactory.GetObject(StationOutboundOperations.FIRMWARE_SEARCH_LOADING, null, StationResponseStatus.OK);
                            this.OnEventListener(messageResponse);

                            await Task.Delay(1000);
                            var firmwareInfoList = new List<FirmwareUpdateInfoMessage>();
                            firmwareInfoList.Add(new FirmwareUpdateInfoMessage() { 
                                model = firmwareInfo.Model, 
                                hw = firmwareInfo.Hardware,
                                newVersion = firmwareInfo.Software, 
                                name = firmwareInfo.Name, 
                                file = firmwareInfo.File, 
                                date = firmwareInfo.Date.ToString("dd'/'MM'/'yyyy") });

                            this.reader?.Dispose();
                            this.reader = ftpProvider.LoadFirmwareUpdate(firmwareInfo.File);

                            var response = this.firmwareUpdateMessage.GetObject(StationOutboundOperations.FIRMWARE_UPDATE_RESULT, firmwareInfoList.ToArray(), StationResponseStatus.OK);
                            this.OnEventListener(response);
                        });
                        searchTask.ContinueWith(this.OnUpdateError, TaskContinuationOptions.OnlyOnFaulted);

                        break;
                    case "UPDATE_FIRMWARE_REQUEST":
                        // A device update needs a connected device. For an unknown guid it returns
                        // true and starts nothing.
                        if (solder == null) return true;
                        var updateTask = Task.Run(async () =>
                        {
                            // The payload is a file path and must resolve inside the storage
                            // folder. The reader is disposed when the task ends, whether it
                            // succeeds or fails.
                            using var fr = new BinaryReader(System.IO.File.OpenRead(this.ResolveStorageFile(webMessage.Payload)));
                            var hw = await solder.GetHardwareVersion();


                            //Unpacking firmware file
                            this.OnEventListener(this.stationResponseFactory.GetObject(StationOutboundOperations.UNPACK_FIRMWARE_LOADING, null, StationResponseStatus.OK));

                            var fe = new FirmwareEncoderH16(fr);

                            this.OnEventListener(this.stationResponseFactory.GetObject(StationOutboundOperations.FIRMWARE_UNPACKED, null, StationResponseStatus.OK));


                            this.OnEventListener(this.stationResponseFactory.GetObject(StationOutboundOperations.CHECKING_FIRMWARE_LOADING, null, StationResponseStatus.OK));

                            var commands = fe.GetCommands();

                            this.OnEventListener(this.stationResponseFactory.GetObject(StationOutboundOperations.INTEGRITY_CHECKED, null, StationResponseStatus.OK));

                            this.OnEventListener(this.stationResponseFactory.GetObject(StationOutboundOperations.UPDATING, null, StationResponseStatus.OK));

                            // The device is put into bootloader mode before the decoded commands
                            // are sent.
                            await solder.PutDeviceInBootloaderMode();
                            await solder.SendCommands(commands);

                            this.OnEventListener(this.stationResponseFactory.GetObject(StationOutboundOperations.UPDATED, null, StationResponseStatus.OK));
                        });
                        updateTask.ContinueWith(this.OnUpdateError, TaskContinuationOptions.OnlyOnFaulted);

                        break;

                    case "OPEN_FIRMWARE_FILE_REQUEST":

                        // Answers with one FIRMWARE_UPDATE_RESULT entry whose fields are fixed
                        // strings, without reading any file.
                        var fileList = new List<FirmwareUpdateInfoMessage>();

                        fileList.Add(new FirmwareUpdateInfoMessage()
                        {
                            model = "UNKNOWN",
                            hw = "UNKNOWN",
                            newVersion = "UNKNOWN",
                            name = "FILE",
                            file = "FILE",
                            date = "UNKNOWN"
                        });

                        this.OnEventListener(firmwareUpdateMessage.GetObject(StationOutboundOperations.FIRMWARE_UPDATE_RESULT, fileList.ToArray(), StationResponseStatus.OK));
                        break;

                }
            }
            catch (Exception e)
            {
                result = false;
                System.Console.WriteLine("EXCEPTION EXECUTE COMMAND: "+ e.Message);
            }
            return result;
        }

        //Funcion del API que procesa los mensajes que envia la Web a app
        public async Task<bool> ProcessMessage(string jsonStringInvokationMessageFromWeb)
        {
            // Deserialization runs outside ExecuteCommand's try block, so anything it throws
            // reaches the caller instead of becoming false.
            var webMessage = Common.FromJson<InvokationMessage>(jsonStringInvokationMessageFromWeb);
            return await ExecuteCommand(webMessage);
        }
    }
}
