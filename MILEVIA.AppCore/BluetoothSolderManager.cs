using MILEVIA.AppCore.Messaging;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MILEVIA.AppCore
{
    /// <summary>
    /// Main class for bluetooth device managements commands methos, events
    /// </summary>
    public class BluetoothSolderManager : IDisposable
    {
        // Server services and characteristics
        #region Services y Properties 

        protected static readonly string SSP_BLE_DATA_IN = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        protected static readonly string SSP_BLE_DATA_OUT = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        protected static readonly string SSP_BLE = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";

        protected static readonly string SSP_BLE2 = "2bbe5a4a-b9df-11ea-b3de-0242ac130004";
        protected static readonly string SSP_BLE_DATA_IN2 = "2bbe5c8e-b9df-11ea-b3de-0242ac130004";
        protected static readonly string SSP_BLE_DATA_OUT2 = "2bbe5f90-b9df-11ea-b3de-0242ac130004";


        private IDevice device;
        private ICharacteristic readCharacteristic;
        private ICharacteristic writeCharacteristic;
        private const int DEFAULT_BUFFERSIZE = 40960;
        private ReadWriteBuffer buffer;
        private CancellationTokenSource cancellationTokenSource;
        private CancellationTokenSource sleepTimeTokenSource;
        private CancellationTokenSource hibernationTimeTokenSource;
        private CancellationTokenSource temperatureTokenSource;
        private CancellationTokenSource maxTemperatureTokenSource;
        private CancellationTokenSource minTemperatureTokenSource;
        private CancellationTokenSource setAjustmentTokenSource;
        private CancellationTokenSource sensibilityTokenSource;
        private CancellationTokenSource lightsModeTokenSource;
        private CancellationTokenSource brightnessTokenSource;
        private CancellationTokenSource identityTokenSource;
        #endregion
        #region Events
        /// <summary>
        /// Solder data event
        /// </summary>
        public event EventHandler<IStationResponse<BluetoothSolderStatus>> SolderDataEvent;
        /// <summary>
        /// Solder connection event
        /// </summary>
        public event EventHandler<IStationResponse<BluetoothConnectionStatus>> SolderConnectionDataEvent;
        /// <summary>
        /// Solder counters event
        /// </summary>
        public event EventHandler<IStationResponse<BluetoothSolderCounters>> SolderCountersEvent;
        /// <summary>
        /// Solder lock status event
        /// </summary>
        public event EventHandler<IStationResponse<BluetoothLockStatus>> SolderLockStatus;
        /// <summary>
        /// Firmware update status event
        /// </summary>
        public event EventHandler<IStationResponse<FirmwareUpdateProgress>> FirmwareProgressEvent;
        /// <summary>
        /// Solder recovery event
        /// </summary>
        public event EventHandler<IStationResponse<ToolInfo>> SolderRecovery;
        /// <summary>
        /// On ajustment event
        /// </summary>
        public event EventHandler<IStationResponse<int>> ajustmentEvent;
        #endregion
        #region Properties

        // Solder ajustment done flag
        private bool zero = false;
        // Solder tool channel counters received flag
        private bool counters = false;
        // Solder tool ajustment received flag
        private bool ajustment = false;
        // Solder identity operation done flag
        private bool identity = false;
        // New password flag
        private bool newPassword = false;
        // Is updating

        private bool isUploading = false;

        private string badPassword = null;

        // Hardware version detected
        private string HardwareVersion = null;
        // Software version retrieved
        private string SoftwareVersion = null;
        // Status received delegate flag
        private bool statusReceived = false;

        #endregion


        // Output response handling factories
        protected StationResponseMultipleFactoryBluetooth<BluetoothSolderStatus> dataResponseFactory = new StationResponseMultipleFactoryBluetooth<BluetoothSolderStatus>();
        protected StationResponseMultipleFactoryBluetooth<BluetoothSolderCounters> countersResponseFactory;
        protected StationResponseMultipleFactoryBluetooth<BluetoothConnectionStatus> connectionResponseFactory;
        protected StationResponseMultipleFactoryBluetooth<BluetoothLockStatus> lockResponseFactory;
        protected StationResponseMultipleFactoryBluetooth<FirmwareUpdateProgress> firmwareProgressFactory;
        protected StationResponseMultipleFactoryBluetooth<int> ajustmentFactory;


        private IBluetoothManager bluetoothManager;

        public string guid;

        private int numPackets = 0;
        private bool isCharging = false;
        private int lastBatteryLevel = -1;
        private int limitBatteryLevel = -1;
        private bool newACK = false;
        private bool hasHardwareVersion = false;
        private bool hasSoftwareVersion = false;
        public bool autoconnect = true;

        private int numRetries = 5;

        private DateTime lastConnection = DateTime.Now;

       

        BluetoothSolderStatus status = null;

        private enum responseDataType
        {
            NONE = 0,
            ACK = 1,
            STATUS = 2,
            BOOTLOADERH = 3,
            BOOTLOADERS = 4,
            COUNTERS = 5,
            ZERO = 6,
            NEWPASSWORD = 7,
            BADPASSWORD = 8,
            AJUSTMENT = 9
        }

        /// <summary>
        /// Manager constructor
        /// </summary>
        /// <param name="bluetoothManager">Bluetooth device manager</param>
        /// <param name="guid">GUID of the device</param>
        public BluetoothSolderManager(IBluetoothManager bluetoothManager, string guid)
        {
            this.bluetoothManager = bluetoothManager;
            this.guid = guid;
        }

        /// <summary>
        /// Connect to the device
        /// </summary>
        public void ConnectSingle()
        {
            // Per-connection state is reset and factories and buffer are rebuilt, so a reconnect
            // starts with no stale bytes or counts.
            numPackets = 0;
            lastBatteryLevel = -1;
            statusReceived = false;
            dataResponseFactory = new StationResponseMultipleFactoryBluetooth<BluetoothSolderStatus>();
            connectionResponseFactory = new StationResponseMultipleFactoryBluetooth<BluetoothConnectionStatus>();
            countersResponseFactory = new StationResponseMultipleFactoryBluetooth<BluetoothSolderCounters>();
            lockResponseFactory = new StationResponseMultipleFactoryBluetooth<BluetoothLockStatus>();
            firmwareProgressFactory = new StationResponseMultipleFactoryBluetooth<FirmwareUpdateProgress>();
            ajustmentFactory = new StationResponseMultipleFactoryBluetooth<int>();
            this.buffer = new ReadWriteBuffer(DEFAULT_BUFFERSIZE);
            
            // Blocks on the async connect; a failure surfaces as an exception caught by
            // ConnectTask.
            this.SetDevice(this.bluetoothManager.Connect(guid).Result);
        }

        /// <summary>
        /// Connect to the device task (auto-retry logic)
        /// </summary>
        /// <param name="ignoreRetries">Ignores retry logic if enabled</param>
        /// <returns>TRUE if connection succeded FALSE otherwise</returns>
        public bool ConnectTask(bool ignoreRetries = false)
        {
            while (true)
            {
                Console.WriteLine("Ignore retries: " + ignoreRetries.ToString() + " Retries: " + numRetries.ToString());
                if (autoconnect == false)
                {
                    return false;
                }

                // Status -2 tells listeners that the retry budget is used up; when ignoreRetries is
                // true there is no limit, so a device that never connects keeps this trying.
                if (!ignoreRetries && numRetries == 0)
                {
                    this.OnSolderConnectionStatus(new BluetoothConnectionStatus() { Status = -2 });
                    return false;
                }

                try
                {
                    this.ConnectSingle();
                } 
                catch (Exception)
                {
                    if (!ignoreRetries)
                    {
                        // Each failure costs one retry and tries again, so Connect allows at most
                        // two attempts before reporting -2.
                        numRetries--;
                    }
                    continue;
                }
                return true;
            }
        }

        /// <summary>
        /// Connect with default parameters
        /// </summary>
        /// <returns>TRUE if device connects FALSE otherwise</returns>
        public bool Connect()
        {
            // Resets the budget on every explicit connect; reconnects from the polling loop pass
            // ignoreRetries and do not use it.
            numRetries = 2;
            return this.ConnectTask();
        }

        /// <summary>
        /// Just send an status event
        /// </summary>
        public void SayHello()
        {
            this.OnSolderStatus(new BluetoothSolderStatus());
        }

        /// <summary>
        /// Disconnect bluetooth solder
        /// </summary>
        public async void Disconnect(int retries = 5)
        {
            try
            {
                // Clearing autoconnect stops ConnectTask and makes a subscription in progress
                // disconnect instead of polling.
                this.autoconnect = false;
                if (cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Cancel();
                }
                await this.bluetoothManager.Disconnect(this.guid);
            }
            catch(Exception)
            {
                // A failure retries the whole disconnect, at most five more times.
                if (retries > 0)
                {
                    this.Disconnect(retries - 1);
                }
            }
        }


        /// <summary>
        /// Calculate device energy based on power level and battery voltage level
        /// </summary>
        /// <param name="batteryLevel">Battery voltage level</param>
        /// <param name="power">Power level</param>
        /// <returns>Device energy as double with one digit of precision</returns>
        protected double getEnergy(double batteryLevel, double power)
        {
            // Energy rises linearly with battery level from the value at 660 and scales with power
            // percent, clamped to 0..24. Example: level 820, power 50 gives ((160 * 5 / 160) + 19)
            // * 0.5 = 12.0.
            double consume = (((batteryLevel - 660) * 5.0 / 160) + 19) * power / 100.0;
            if (consume < 0) consume = 0;
            return Math.Round(Math.Min(consume, 24),1);
        }

        /// <summary>
        /// Calculate device energy in low power mode
        /// </summary>
        /// <param name="batteryLevel">Battery voltage level</param>
        /// <param name="power">Power level</param>
        /// <returns>Device energy as double with one digit of precision</returns>
        protected double getEnergyLowPower(double batteryLevel, double power)
        {
            // Same slope as getEnergy but offset 11 and clamped to 0..15. Example: level 820,
            // power 50 gives (5 + 11) * 0.5 = 8.0.
            double consume = (((batteryLevel - 660) * 5.0 / 160) + 11) * power / 100.0;
            if (consume < 0) consume = 0;
            return Math.Round(Math.Min(consume, 15),1);
        }

        /// <summary>
        /// Get filtered battery level
        /// </summary>
        /// <param name="batteryLevel">Battery level measured</param>
        /// <param name="status">Device status, uses this to determine power mode</param>
        /// <returns>Filtered battery level</returns>
        protected int getFilteredBatteryLevel(int batteryLevel, int status)
        {
            // The status argument is ignored; the measured level is returned unchanged.
            return batteryLevel;
        }

        /// <summary>
        /// Parse generic string response
        /// </summary>
        /// <param name="bytes">Buffer received</param>
        /// <returns>Parsed string</returns>
        protected string ParseAsString(Byte[] bytes)
        {
            string stringified = Encoding.Default.GetString(bytes);
            // Fields are ';'-separated with empty entries dropped; field 0 is the reply tag and
            // field 1 the value.
            string[] response = stringified.Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (response.Length < 2)
            {
                throw new Exception("Invalid data");
            }
            return response[1];
        }

        /// <summary>
        /// Parse bootloader hardware string response
        /// </summary>
        /// <param name="bytes">Buffer received</param>
        /// <returns>Parsed hardware string</returns>
        protected string ParseAsBootloaderString(Byte[] bytes)
        {
            string stringified = Encoding.Default.GetString(bytes);
            // Takes 16 characters after the lead byte; a reply shorter than 17 characters makes
            // Substring throw.
            return stringified.Substring(1, 16).Trim();
        }

        /// <summary>
        /// Parse ajustment option
        /// </summary>
        /// <param name="bytes">Response buffer received</param>
        /// <returns>Ajustment value</returns>
        protected int ParseAjustment(Byte[] bytes)
        {
            string stringified = Encoding.Default.GetString(bytes);
            Console.WriteLine(stringified);
            string[] response = stringified.Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (response.Length < 2)
            {
                Console.WriteLine(stringified);
                throw new Exception("Invalid data");
            }
            // Little shortcut just to return or continue with safety
            Func<int, int> parser = (int id) => { return Int32.Parse(response[id]); };
            return parser(1);
        }

        /// <summary>
        /// Parse status counters
        /// </summary>
        /// <param name="bytes">Response buffer received</param>
        /// <returns>Status object</returns>
        protected BluetoothSolderCounters ParseCounters(Byte[] bytes)
        {
            string stringified = Encoding.Default.GetString(bytes);
            Console.WriteLine(stringified);
            string[] response = stringified.Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // Counters need 12 fields: tag plus eleven integers; unlike status, any non-integer
            // field throws.
            if (response.Length < 12)
            {
                Console.WriteLine(stringified);
                throw new Exception("Invalid data");
            }

            // Little shortcut just to return or continue with safety
            Func<int, int> parser = (int id) => { return Int32.Parse(response[id]); };

            
            return new BluetoothSolderCounters() { 
                WorkTime = parser(1),
                SleepTime = parser(2),
                ChargeTime = parser(3),
                NoToolTime = parser(4),
                LowBatTime = parser(5),
                ErrorTime = parser(6),
                NumSleeps = parser(7),
                NumCharges = parser(8),
                NumTools = parser(9),
                NumLowBat = parser(10),
                NumErrors = parser(11),
                Raw = stringified
            };
        }

        /// <summary>
        /// Parse status package
        /// </summary>
        /// <param name="bytes">Response buffer received</param>
        /// <returns>Status object</returns>
        protected BluetoothSolderStatus ParseStatus(Byte[] bytes)
        {
            string stringified = Encoding.Default.GetString(bytes);
            string[] response = stringified.Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if (response.Length < 12)
            {
                throw new Exception("Invalid data");
            }

            // Little shortcut just to return or continue with safety
            Func<int, int> parser = (int id) => { try {  return Int32.Parse(response[id]); } catch (Exception) {  } return 0; };

            // Later firmware adds trailing fields; their presence is judged by field count, with
            // 450 and 200 as defaults for max and min temperature.
            bool hasMaxTemperature = response.Length > 18;
            bool hasMinTemperature = response.Length > 19;
            bool hasConnectionLostInfo = response.Length > 20;

            return new BluetoothSolderStatus() {
                TimeStamp = (int)new DateTime().Ticks,
                SoftwareVersion = response[0],
                BatteryVoltage = this.getFilteredBatteryLevel(parser(1), parser(3)),
                Temperature = parser(2),
                Status = parser(3),
                PowerLevel = parser(4),
                SelectedTemperature = parser(5),
                Sensibility = parser(6),
                SleepTime = parser(7) / 4,
                TimeToSleep = parser(8),
                ShutdownTime = parser(9) / 240,
                TimeToShutdown = parser(10),
                InternalTemperature = parser(11),
                PasswordRequired = parser(12),
                SleepEnabled = parser(13),
                SleepTemperature = parser(14),
                LightsMode = parser(15),
                Brightness = parser(16),
                MaxTemperature = hasMaxTemperature ? parser(17) : 450,
                MaxTemperatureEnabled = hasMaxTemperature,
                MinTemperature = hasMinTemperature ? parser(18) : 200,
                ConnectionLostInfo = hasConnectionLostInfo ? parser(19) : 0,
                MinTemperatureEnabled = hasMinTemperature,
                Energy = this.getEnergy(parser(1), parser(4)),
                EnergyLowPower = this.getEnergyLowPower(parser(1), parser(4)),
                Raw = stringified
            };
        }

        //
        // Events Caller methods
        //

        /// <summary>
        /// Event -> solder status updated
        /// </summary>
        /// <param name="status">Solder status</param>
        protected void OnSolderStatus(BluetoothSolderStatus status)
        {
            var response = this.dataResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_DATA, new BluetoothSolderStatus[] { status }, StationResponseStatus.OK);
            SolderDataEvent?.Invoke(this, response);
        }

        /// <summary>
        /// Event -> solder counters updated
        /// </summary>
        /// <param name="status">Solder counters</param>
        protected void OnSolderCounters(BluetoothSolderCounters counters)
        {
            var response = this.countersResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_COUNTERS, new BluetoothSolderCounters[] { counters }, StationResponseStatus.OK);
            SolderCountersEvent?.Invoke(this, response);
        }


        protected void OnSolderAjustment(int ajustment)
        {
            Console.WriteLine("AJUSTMENT: " + ajustment.ToString());
            var response = this.ajustmentFactory.GetObject(StationOutboundOperations.SET_AJUSTMENT, new int[] { ajustment }, StationResponseStatus.OK);
            ajustmentEvent?.Invoke(this, response);
            
        }


        /// <summary>
        /// Event -> solder lock status changed
        /// </summary>
        /// <param name="lockStatus">New lock status</param>
        protected void OnLockStatus(BluetoothLockStatus lockStatus)
        {
            var response = this.lockResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_LOCK, new BluetoothLockStatus[] { lockStatus }, StationResponseStatus.OK);
            SolderLockStatus?.Invoke(this, response);
        }

        /// <summary>
        /// Event -> Firmware update progress
        /// </summary>
        /// <param name="progress">Progress status, number represents packet</param>
        protected void OnFirmwareProgress(FirmwareUpdateProgress progress)
        {
            var response = this.firmwareProgressFactory.GetObject(StationOutboundOperations.FIRMWARE_PROGRESS, new FirmwareUpdateProgress[] { progress }, StationResponseStatus.OK);
            FirmwareProgressEvent?.Invoke(this, response);
        }

        /// <summary>
        /// Event -> connection status changed
        /// </summary>
        /// <param name="status">Connection status</param>
        protected void OnSolderConnectionStatus(BluetoothConnectionStatus status)
        {
            try
            {
                Console.WriteLine("NEW CONNECTION STATUS: " + status.Status.ToString());
                var response = this.connectionResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_CONNECTION_STATUS, new BluetoothConnectionStatus[] { status }, StationResponseStatus.OK);
                SolderConnectionDataEvent?.Invoke(this, response);
            } catch (Exception ex)
            {
                Console.WriteLine("ERROR" + ex.Message);
            }
        }

        /// <summary>
        /// Event -> device need recovery
        /// </summary>
        /// <param name="hardware">Device hardware version, used to determine recovery firmware</param>
        protected void NeedsRecovery(string hardware)
        {
            try
            {
                this.isUploading = true;
                this.HardwareVersion = hardware;
                Console.WriteLine(hardware);
                StationResponseMultipleFactory<ToolInfo> fac = new StationResponseMultipleFactory<ToolInfo>();
                var response = fac.GetObject(StationOutboundOperations.NEEDS_RECOVERY, new ToolInfo[] { new ToolInfo() { Hardware = hardware } }, StationResponseStatus.OK);
                SolderRecovery?.Invoke(this, response);
            } catch (Exception ex)
            {
                Console.WriteLine("ERROR" + ex.Message);
            }
        }
        #region BLE Handling

        /// <summary>
        /// Subscribe to notifications
        /// </summary>
        /// <returns>Task</returns>
        protected async Task SubscribeToUpdates()
        {
            var services = await this.device.GetServicesAsync();

            var service = services.FirstOrDefault(s => s.Id == Guid.Parse(SSP_BLE) || s.Id == Guid.Parse(SSP_BLE2));

            // Whichever of the two services comes first decides the characteristic pair; if
            // neither is advertised, service is null and this line throws, which ConnectTask
            // counts as a failed attempt.
            if (service.Id == Guid.Parse(SSP_BLE))
            {
                this.writeCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(SSP_BLE_DATA_OUT));
                this.readCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(SSP_BLE_DATA_IN));
            } else
            {
                this.writeCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(SSP_BLE_DATA_OUT2));
                this.readCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(SSP_BLE_DATA_IN2));
            }

            Func<int> searchPacket = () =>
            {
                for (var i = 0; i < this.buffer.Count; i++)
                {
                    if (this.buffer[i] == 13)
                    {

                        return i + 1;
                    }
                }
                return 0;
            };

            Func<bool> hasData = () =>
            {
                return this.buffer.Count != 0;
            };

            // Func -> Identify first packet available in buffer and return it
            Func<Tuple<responseDataType, byte[]>> getPacket = () =>
            {
                // Packet framing by lead byte: 'S' ends a two-byte ACK, 'Z' a three-byte zero
                // reply, and byte 13 (carriage return) closes a text reply whose first byte picks
                // its type.
                char ackChar = 'S';
                char zeroChar = 'Z';
                for (var i = 0; i < this.buffer.Count; i++)
                {
                    var firstValue = buffer[i];
                    // We got first byte already identified
                    if (firstValue == 13 || firstValue == ackChar || firstValue == zeroChar)
                    {
                        // Packet length runs from the buffer start through the lead byte found at
                        // index i; the 'S' and 'Z' cases add their extra trailing bytes below.
                        int packetLength = i + 1; // By default we OK answer and not by default any status or other option (13 has diff behaviour)

                        // We expect extra size in some cases
                        if (firstValue == zeroChar)
                        {
                            packetLength += 2;
                        }
                        if (firstValue == ackChar)
                        {
                            packetLength++;
                        }

                        // Packet
                        byte[] response = this.buffer.Read(packetLength, false);

                        // Ok response -> Return ACK to control flow
                        if (firstValue == ackChar)
                        {
                            return new Tuple<responseDataType, byte[]>(responseDataType.ACK, null);
                        }

                        // Zero response -> Return ZERO to control flow
                        if (firstValue == zeroChar)
                        {
                            return new Tuple<responseDataType, byte[]>(responseDataType.ZERO, null);
                        }

                        if (firstValue == 13)
                        {
                            // Is this the software response?
                            if (response[0] == 'V')
                            {
                                return new Tuple<responseDataType, byte[]>(responseDataType.BOOTLOADERS, response);
                            }
                            else if (response[0] == 'W')
                            {
                                return new Tuple<responseDataType, byte[]>(responseDataType.BOOTLOADERH, response);
                            } 
                            else if (response[0] == 'C')
                            {
                                return new Tuple<responseDataType, byte[]>(responseDataType.COUNTERS, response);
                            }
                            else if (response[0] == 'm')
                            {
                                return new Tuple<responseDataType, byte[]>(responseDataType.AJUSTMENT, response);
                            }
                            else if (response[0] == 'Q')
                            {
                                return new Tuple<responseDataType, byte[]>(responseDataType.NEWPASSWORD, response);
                            }
                            else if (response[0] == 'A')
                            {
                                return new Tuple<responseDataType, byte[]>(responseDataType.BADPASSWORD, response);
                            }
                            else
                            {
                                return new Tuple<responseDataType, byte[]>(responseDataType.STATUS, response);
                            }
                        }
                    }
                }
                return new Tuple<responseDataType, byte[]>(responseDataType.NONE, null);
            };

            // Event -> on data value updated
            EventHandler<Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs> eventHandler = (sender, e) => {
                // Notifications can split or join packets, so each chunk is appended and the loop
                // parses until the buffer is empty or holds only part of a packet, which waits for
                // the next chunk.
                buffer.Write(e.Characteristic.Value);
                // Device is ready to use -> 
                while (hasData())
                {
                    // Make a packet proper response read attempt and remove extra data
                    (responseDataType action, byte[] response) = getPacket();
                    if (action == responseDataType.NONE)
                    {
                        break;
                    }

                    if (response == null)
                    {
                        Console.WriteLine("ACTION: " + action.ToString());
                    } else
                    {

                        Console.WriteLine("ACTION: " + action.ToString() + " CONTENT: " + Encoding.Default.GetString(response));
                    }
                    switch (action)
                    {
                        // Status received
                        case responseDataType.STATUS:
                            try
                            {
                                this.status = ParseStatus(response);
                                this.statusReceived = true;
                                this.OnSolderStatus(this.status);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            break;
                        // control flow -> ACK
                        case responseDataType.ACK:
                            newACK = true;
                            break;
                        // Get version command response, bootloader software answer -> ensure, manufacturing -> same firmware as solder
                        case responseDataType.BOOTLOADERS:
                            hasSoftwareVersion = true;
                            // While uploading, each version reply is answered with "S" instead of
                            // being stored.
                            if (this.isUploading)
                            {
                                SendCommand("S");
                            }
                            else
                            {
                                try
                                {
                                    this.SoftwareVersion = ParseAsString(response);
                                }
                                catch (Exception) { }
                            }
                            break;
                        // Get version command response, bootloader hardware answer -> ensure, manufacturing -> same firmware as solder
                        case responseDataType.BOOTLOADERH:
                            hasHardwareVersion = true;
                            if (this.isUploading)
                            {
                                SendCommand("S");
                            }
                            else
                            {
                                try
                                {
                                    Console.WriteLine(response);
                                    this.HardwareVersion = ParseAsString(response);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex);
                                    // A hardware reply that cannot be split on ';' before any
                                    // status has arrived is taken as a bootloader answer, so the
                                    // tool is asked for 'S' and flagged for recovery with the
                                    // fixed-width hardware string.
                                    if (!statusReceived)
                                    {
                                        SendCommand("S");
                                        NeedsRecovery(ParseAsBootloaderString(response));
                                    }
                                }
                            }
                            break;
                        case responseDataType.AJUSTMENT:
                            try
                            {
                                int value = ParseAjustment(response);
                                ajustment = true;
                                this.OnSolderAjustment(value);
                            } catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            break;
                        case responseDataType.COUNTERS:
                            try
                            {
                                BluetoothSolderCounters counters = ParseCounters(response);
                                this.counters = true;
                                this.OnSolderCounters(counters);
                            } catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            break;
                        case responseDataType.ZERO:
                            // Zero reply releases SendCommands, which waits for this flag before
                            // every 'X' packet, and is answered with "S".
                            this.zero = true;
                            SendCommand("S");
                            break;
                        case responseDataType.NEWPASSWORD:
                            this.newPassword = true;
                            break;
                        case responseDataType.BADPASSWORD:
                            try
                            {
                                this.badPassword = ParseAsString(response);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            break;
                    }
                }

            };
            // Handler is attached before the autoconnect check so the reconnect branch below can
            // detach this exact delegate before ConnectTask attaches a new one.
            readCharacteristic.ValueUpdated += eventHandler;

            if (!autoconnect)
            {
                this.Disconnect();
                return;
            }

            await readCharacteristic.StartUpdatesAsync();
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            // Background loop: while connected it polls status every 250 ms unless uploading; once
            // the device is no longer connected it reports loss (status -1) after more than 3
            // seconds since the last connection and reconnects with retries ignored, then ends
            // this loop.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    var devState = this.device.State;
                    if (devState == DeviceState.Connected)
                    {
                        // Add Status event fire based on is uploading
                        this.OnSolderConnectionStatus(new BluetoothConnectionStatus() { Status = (int)devState });
                        this.lastConnection = DateTime.Now;
                        // Blocks up to 40 * 5 * 10 ms = 2 s for a hardware version before polling
                        // starts; polling begins even if none arrives.
                        this.WaitResponse(() => { return this.HardwareVersion != null; }, 40);

                        do
                        {
                            if (device.State == DeviceState.Disconnected)
                            {
                                break;
                            }
                            if (!this.isUploading)
                            {
                                this.GetStatus();
                            }
                            await Task.Delay(250);
                        }
                        while (!cancellationToken.IsCancellationRequested);
                    } else
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            try
                            {
                                // A drop within 3 seconds of the last connected report is not
                                // announced as lost.
                                if ((DateTime.Now - this.lastConnection).TotalSeconds > 3)
                                {
                                    this.OnSolderConnectionStatus(new BluetoothConnectionStatus() { Status = -1 });
                                }
                                readCharacteristic.ValueUpdated -= eventHandler;
                                // Reconnect after disconnect
                                this.ConnectTask(true);
                                break;


                            } catch (Exception)
                            {
                                Console.WriteLine("Connect error");
                            }
                        }
                    }

                    
                }
            });
        }

        /// <summary>
        /// Setup device manager and subscribe to notifications
        /// </summary>
        /// <param name="device">BLE Device</param>
        protected void SetDevice(IDevice device)
        {
            this.device = device;
            this.SubscribeToUpdates().Wait();
        }

        protected void SendBinaryCommand(Byte[] bytes)
        {
            // Only a synchronous throw is retried; the write task is not awaited, so an
            // asynchronous write failure is not seen.
            for (int i = 0;  i < 5; i++)
            {
                try
                {
                    this.writeCharacteristic.WriteAsync(bytes);
                    break;
                } catch(Exception)
                {
                    Console.WriteLine("ERROR");
                    continue;
                }
            }
        }


        



        /// <summary>
        /// Send command with standard string support
        /// </summary>
        /// <param name="cmd">String command</param>
        protected void SendCommand(string cmd)
        {
            byte[] bytes = Encoding.Default.GetBytes(cmd);
            this.SendBinaryCommand(bytes);
        }


        protected Task SendCommandAndWaitResponse(string cmd, Func<bool> checkResponse, CancellationTokenSource cancellationTokenSource = null)
        {
            byte[] bytes = Encoding.Default.GetBytes(cmd);
            return this.SendBinaryCommandAndWaitResponse(bytes, checkResponse, cancellationTokenSource);
        }


        protected Task SendBinaryCommandAndWaitResponse(byte[] cmd, Func<bool> checkResponse, CancellationTokenSource cancellationTokenSource = null)
        {
            CancellationToken cancellationToken = new CancellationToken();
            if (cancellationTokenSource != null)
            {
                cancellationToken = cancellationTokenSource.Token;
            }
            return Task.Run(() =>
            {
                int iter = 0;
                // Resends the command until the check passes, cancellation is requested, or 134
                // rounds pass; each round waits up to 10 * 5 * 10 ms = 0.5 s, about 67 s in all.
                while (!cancellationToken.IsCancellationRequested && iter < 134)
                {
                    this.SendBinaryCommand(cmd);
                    this.WaitResponse(checkResponse, 10);
                    if (checkResponse())
                    {
                        break;
                    }
                    iter++;
                }
            });
        }

        protected void WaitResponse(Func<bool> checkResponse, int max = 134)
        {
            // Polls every 10 ms for max * 5 rounds, so the default 134 waits about 6.7 s.
            for (int i = 0; i < max * 5; i++)
            {
                Thread.Sleep(10);
                if (checkResponse())
                {
                    break;
                }
            }
        }
        #endregion

        // EXPOSED METHODS

        /// <summary>
        /// Get solder tool status
        /// </summary>
        public void GetStatus()
        {
            Console.WriteLine("GETSTATUS");
            this.SendCommand("<E>");
        }

        public void Identify()
        {
            try
            {
            
            this.ConnectSingle();
            this.ConnectedIdentify().Wait();
            this.Disconnect();
            } catch (Exception)
            {

            }
        }


        /// <summary>
        /// Get identity of solder device and takes real control
        /// over the solder if given
        /// </summary>
        public Task ConnectedIdentify()
        {
            return this.SendCommandAndWaitACK("<U>");
        }

        /// <summary>
        /// Set device temperature send operation
        /// </summary>
        /// <param name="temperature">Temperature in degrees</param>
        public void SetTemperature(int temperature)
        {
            // Cancelling the earlier request stops its resend loop so only the newest value is
            // pushed; the other setters follow the same pattern.
            if (this.temperatureTokenSource != null)
            {
                this.temperatureTokenSource.Cancel();
            }
            this.temperatureTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<T" + temperature.ToString() + ">", () => {
                // Success is confirmed from a polled status that shows the selected temperature;
                // until the first status arrives the command is resent.
                return this.status?.SelectedTemperature == temperature;
            }, this.temperatureTokenSource);
        }

        /// <summary>
        /// Set device maximum temperature
        /// </summary>
        /// <param name="temperature">Temperature in degrees</param>
        public void SetMaxTemperature(int temperature)
        {
            if (this.maxTemperatureTokenSource != null)
            {
                this.maxTemperatureTokenSource.Cancel();
            }
            this.maxTemperatureTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<I" + temperature.ToString() + ">", () => {
                return this.status?.MaxTemperature == temperature;
            }, this.maxTemperatureTokenSource);
        }

        /// <summary>
        /// Set device minimum temperature
        /// </summary>
        /// <param name="temperature">Temperature in degrees</param>
        public void SetMinTemperature(int temperature)
        {
            if (this.minTemperatureTokenSource != null)
            {
                this.minTemperatureTokenSource.Cancel();
            }
            this.minTemperatureTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<X" + temperature.ToString() + ">", () => {
                return this.status?.MinTemperature == temperature;
            }, this.minTemperatureTokenSource);
        }

        /// <summary>
        /// Set device brightness
        /// </summary>
        /// <param name="brightness">Brightness value</param>
        public void SetBrightness(int brightness)
        {
            if (this.brightnessTokenSource != null)
            {
                this.brightnessTokenSource.Cancel();
            }
            this.brightnessTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<K" + brightness.ToString() + ">", () => {
                return this.status?.Brightness == brightness;
            }, this.brightnessTokenSource);
        }
 
        /// <summary>
        /// Set device sensibility
        /// </summary>
        /// <param name="sensibility">Sensibility value</param>
        public void SetSensibility(int sensibility)
        {
            if (this.sensibilityTokenSource != null)
            {
                this.sensibilityTokenSource.Cancel();
            }
            this.sensibilityTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<S" + sensibility.ToString() + ">", () => {
                return this.status?.Sensibility == sensibility;
            }, this.sensibilityTokenSource);
        }

        /// <summary>
        /// Set solder sleep time... no needs devide by 4 ... why I don't know
        /// </summary>
        /// <param name="sleepTime">Solder sleep time, in miliseconds(?)</param>
        public void SetSleepTime(int sleepTime)
        {
            // The tool takes sleep time in quarter units. Example: 10 is sent as "<D40>" and
            // confirmed when the parsed status, which divides by four again, shows 10.
            var realSleepTime = sleepTime * 4;
            if (this.sleepTimeTokenSource != null)
            {
                this.sleepTimeTokenSource.Cancel();
            }
            this.sleepTimeTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<D" + realSleepTime.ToString() + ">", () => {
                return this.status?.SleepTime == sleepTime;
            }, this.sleepTimeTokenSource);
        }

        /// <summary>
        /// Set shudown Time (hibernation) value (solder sleep)
        /// </summary>
        /// <param name="hibernationTime">Hibernation time in miliseconds(?)</param>
        public void SetHibernationTime(int hibernationTime)
        {
            // The command sends the unscaled value, which the tool keeps times 240; the parsed
            // status divides it again, so ShutdownTime shows the value sent.
            var realHibernationTime = hibernationTime * 240;
            Console.WriteLine("SET HIBERNATION -> " + realHibernationTime.ToString());
            if (this.hibernationTimeTokenSource != null)
            {
                this.hibernationTimeTokenSource?.Cancel();
            }
            this.hibernationTimeTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<H" + hibernationTime.ToString() + ">", () => {
                return this.status?.ShutdownTime == hibernationTime;
            }, this.hibernationTimeTokenSource);
        }

        /// <summary>
        /// Get counters
        /// </summary>
        public void GetCounters()
        {
            Console.WriteLine("GET COUNTERS");
            // Cleared before sending so only a counters reply that arrives after this request ends
            // the wait.
            this.counters = false;
            this.SendCommandAndWaitResponse("<C>", () => {
                return this.counters;
            }, null);
        }

        /// <summary>
        /// Get ajustment
        /// </summary>
        public void GetAjustment()
        {
            Console.WriteLine("GET Ajustment");
            this.ajustment = false;
            this.SendCommandAndWaitResponse("<m>", () => {
                return this.ajustment;
            }, null);
        }

        /// <summary>
        /// Set ajustment
        /// </summary>
        public void SetAjustment(int ajustment)
        {
            // Reports the new value locally once the ACK wait ends, whether or not an ACK came
            // before the retries ran out.
            this.SendCommandAndWaitACK("<n" + ajustment.ToString() + ">").ContinueWith(t => {
                if (t.IsFaulted)
                {
                    Console.WriteLine($"Task failed: {t.Exception?.ToString()}");
                }
                else
                {
                    Console.WriteLine("This is executed after DoSomethingAsync");
                    this.OnSolderAjustment(ajustment);
                }
            });
        }


        /// <summary>
        /// Put device in bootloader mode
        /// </summary>
        /// <returns>Awaitable task</returns>
        public async Task PutDeviceInBootloaderMode()
        {
            int attempts = 10;
            do
            {
                attempts--;
                this.hasHardwareVersion = false;
                this.hasSoftwareVersion = false;
                // Upload mode makes version replies be answered with "S" and pauses status
                // polling; it is cleared only when SendCommands finishes.
                this.isUploading = true;
                this.SendCommand("<R>");
                this.WaitResponse(() => { return this.hasHardwareVersion && this.hasSoftwareVersion; });
                Thread.Sleep(100);
                // Up to 10 reset attempts, each waiting for both bootloader version replies.
                if (this.hasHardwareVersion && this.hasSoftwareVersion) break;
            } while (attempts > 0);
        }

        /// <summary>
        /// Set device locked flag
        /// </summary>
        /// <param name="password"></param>
        /// <param name="locked">TRUE if should be locked</param>
        public async void SetDeviceLocked(string password, bool locked)
        {
            // Both result flags are cleared first so that only a reply to this request counts; an
            // ACK means success and a bad-password text is passed on as Recovery.
            this.newACK = false;
            this.badPassword = null;
            if (locked)
            {
                await this.SendCommandAndWaitResponse("<A" + password + ">", () => {
                    return this.newACK || this.badPassword != null;
                });
            } else
            {
                await this.SendCommandAndWaitResponse("<P" + password + ">", () => {
                    return this.newACK || this.badPassword != null;
                });
            }
            this.OnLockStatus(new BluetoothLockStatus() { Success = this.newACK, Recovery = this.badPassword });

        }

        /// <summary>
        /// Restore default password
        /// </summary>
        private void ResetPassword()
        {
            this.SendCommandAndWaitACK("<B>");
        }

        /// <summary>
        /// Set device password
        /// </summary>
        /// <param name="password">New password</param>
        /// <returns>Awaitable task</returns>
        public Task SetPassword(string password)
        {
            this.newPassword = false;
            return this.SendCommandAndWaitResponse("<Q" + password + ">", () => {
                return this.newPassword;
            });
        }

        /// <summary>
        /// Set solder name
        /// </summary>
        /// <param name="name">Solder name</param>
        public void SetName(string name)
        {
            this.SendCommandAndWaitACK("<N" + name + ">");
        }

        /// <summary>
        /// Set sleep power enabled or not.... Note that power sleep will be needed
        /// to keep alive the tool during charge state
        /// </summary>
        public void SetSleepPowerEnabled(bool enabled)
        {
            this.SendCommandAndWaitACK("<F" + (enabled ? 1 : 0).ToString() + ">");
        }

        public void SetToolPowerEnabled(bool enabled)
        {
            this.SendCommandAndWaitACK("<" + (enabled ? "M" : "L") + ">");
        }

        /// <summary>
        /// Set solder sleep temperature
        /// </summary>
        /// <param name="temperature">Solder temperature in degrees</param>
        public void SetSleepTemperature(int temperature)
        {
            this.SendCommandAndWaitACK("<G" + temperature.ToString() + ">");
        }

        /// <summary>
        /// Get solder software version
        /// </summary>
        /// <returns>Version string</returns>
        public async Task<string> GetSoftwareVersion()
        {
            this.SoftwareVersion = null;
            await this.SendCommandAndWaitResponse("<V>", () => {
                return this.SoftwareVersion != null;
            });
            return this.SoftwareVersion != null ? this.SoftwareVersion.Trim() : "000000";
        }

        public async Task<string> GetHardwareVersion()
        {
            this.HardwareVersion = null;
            await this.SendCommandAndWaitResponse("<W>", () => {
                return this.HardwareVersion != null;
            });
            return this.HardwareVersion != null ? this.HardwareVersion.Trim() : "000000";
        }


        /// <summary>
        /// Set lights mode
        /// </summary>
        /// <param name="multicolor">Respond to battery level when no tool connected</param>
        public void SetLightsMode(bool multicolor)
        {
            if (this.lightsModeTokenSource != null)
            {
                this.lightsModeTokenSource.Cancel();
            }
            this.lightsModeTokenSource = new CancellationTokenSource();
            this.SendCommandAndWaitResponse("<J" + (multicolor ? 1 : 0).ToString() + ">", () => {
                return this.status?.LightsMode == (multicolor ? 1 : 0);
            }, this.lightsModeTokenSource);
        }

        public void Dispose()
        {
        }

        #region Extra auxiliars

        /// <summary>
        /// Extenssion for automatic ack work -> useful for big or simple updates
        /// </summary>
        /// <param name="Command">Command</param>
        /// <returns>awaitable</returns>
        public async Task SendCommandAndWaitACK(string Command)
        {
            byte[] bytes = Encoding.Default.GetBytes(Command);
            await SendBinaryCommandAndWaitACK(bytes);
        }

        /// <summary>
        /// Extenssion for automatic ack work -> useful for big or simple updates
        /// </summary>
        /// <param name="Command">Command</param>
        /// <returns>awaitable</returns>
        public async Task SendBinaryCommandAndWaitACK(byte[] Command)
        {
            this.newACK = false;
            await SendBinaryCommandAndWaitResponse(Command, () => {
                return this.newACK;
            });
        }

        #endregion

        #region Firmware update extra

        /// <summary>
        /// Send binary data for firmware upgrades purposes
        /// </summary>
        /// <param name="Commands">List of commands</param>
        /// <returns>awaitable</returns>
        public async Task SendCommands(List<byte[]> Commands)
        {
            var totalCommands = Commands.Count();
            var current = 0;
            // Progress starts at 0 of the total and rises by one per sent packet.
            this.OnFirmwareProgress(new FirmwareUpdateProgress() { Current = 0, Total = totalCommands });
            foreach (byte[] command in Commands)
            {
                Console.WriteLine("SEND COMMAND");
                // An 'X' packet waits for the zero reply from the previous step before it is sent.
                if (command[0] == 'X')
                {
                    this.WaitResponse(() => {
                        return this.zero;
                    });
                }
                // Cleared before each send so the next 'X' packet waits for a fresh zero reply.
                this.zero = false;
                await SendBinaryCommandAndWaitACK(command);
                if (!this.newACK)
                {
                    throw new Exception("Firmware packet not acknowledged");
                }
                if (command[0] == 'V')
                {
                    // A 'V' packet gets an extra 500 ms pause after its ACK.
                    Thread.Sleep(500);
                }

                current++;
                this.OnFirmwareProgress(new FirmwareUpdateProgress() { Current = current, Total = totalCommands });
            }
            this.isUploading = false;
        }

        #endregion
    }
}
