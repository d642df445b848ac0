/*
 * Wraps a BluetoothApi instance behind IBluetoothManager. It forwards scan, connect and disconnect
 * calls to that instance and turns its scan and discovery events into
 * IStationResponse<StationMessage> objects raised through StationInfoEvent. The constructor
 * subscribes the private handlers, so each BluetoothManager2 reacts to btApi events from the
 * moment it is created. A scan start publishes an empty device list and then a scanning status,
 * each discovery publishes the connected-or-paired devices flagged against LastConnectedDevices,
 * and a stop or timeout publishes a stopped status. GetInstance hands out one shared instance,
 * created lazily on the first call.
 */
using MILEVIA.AppCore.Messaging;
using MILEVIA.AppCore.Utils;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MILEVIA.AppCore
{
    public class BluetoothManager2 : IBluetoothManager
    {
        public static IBluetoothManager instance;

        private BluetoothApi btApi;


        public List<string> LastConnectedDevices { get; set; }





        protected StationResponseMultipleFactoryBluetooth<IBTMessage> dataResponseFactory;
        protected StationResponseMultipleFactoryBluetooth<StationMessage> stationResponseFactory;


        public event EventHandler<IStationResponse<StationMessage>> StationInfoEvent;
        public event EventHandler<IStationResponse<IBTMessage>> StationDataEvent;
        


        public BluetoothManager2() : base()
        {
            stationResponseFactory = new StationResponseMultipleFactoryBluetooth<StationMessage>();
            dataResponseFactory = new StationResponseMultipleFactoryBluetooth<IBTMessage>();

            btApi = new BluetoothApi();
            btApi.ReceivedData += BtApi_ReceivedData;
            btApi.ScanTimeoutElapsed += BtApi_ScanTimeoutElapsed;
            btApi.DevicesDiscovered += BtApi_DevicesDiscovered;
            btApi.ScanStarted += BtApi_ScanStarted;
            btApi.ScanStopped += BtApi_ScanStopped;
            btApi.DeviceConnectionLost += BtApi_DeviceConnectionLost;
        }

        /// <summary>
        /// Creates an instance only while the static field is still null, so later calls return the
        /// same object, including one assigned directly to the public field.
        /// </summary>
        public static IBluetoothManager GetInstance()
        {
            if (instance == null)
            {
                
                instance = new BluetoothManager2();
            }
                

            return instance;
        }

        /// <summary>
        /// Runs only when the object is collected; it detaches handlers from btApi and drops the
        /// references held in fields.
        /// </summary>
        ~BluetoothManager2()
        {
            dataResponseFactory = null;
            btApi.ReceivedData -= BtApi_ReceivedData;
            btApi.ScanTimeoutElapsed -= BtApi_ScanTimeoutElapsed;
            btApi.DevicesDiscovered -= BtApi_DevicesDiscovered;
            btApi.ScanStarted -= BtApi_ScanStarted;
            btApi.ScanStopped -= BtApi_ScanStopped;
            btApi = null;
        }

        public async Task StartScan()
        {
            System.Console.WriteLine("START SCAN");
            // The default token means this call cannot cancel the scan; it ends through StopScan
            // or when btApi raises ScanTimeoutElapsed.
            await btApi.StartScan(50000, ScanMode.Balanced, null, default(CancellationToken));
            
        }

        public async Task StopScan()
        {

            await btApi.StopScan();
        }

        /// <summary>
        /// Returns the device object that btApi yields for the id, so callers can keep it for the
        /// IDevice overload.
        /// </summary>
        public async Task<IDevice> Connect(string guid)
        {
            System.Console.WriteLine("Connect "+guid);

            IDevice connectedDevice = await btApi.Connect(guid);
            System.Console.WriteLine("Run connect sync");
            return connectedDevice;

        }

        public async Task Connect(IDevice device)
        {

            await btApi.Connect(device);

        }


        public async Task Disconnect(string guid)
        {
            System.Console.WriteLine("Disconnect");

            await btApi.Disconnect(guid);
        }

        public async Task DisconnectAll()
        {
            await btApi.DisconnectAll();
        }

     

        /// <summary>
        /// The null-conditional invoke makes raising with no subscribers a no-op, and subscribers
        /// run synchronously on the thread that raised the btApi event.
        /// </summary>
        protected virtual void OnStationInfoEvent(IStationResponse<StationMessage> e)
        {
            StationInfoEvent?.Invoke(this, e);
        }


        protected virtual void OnStationDataEvent(IStationResponse<IBTMessage> e)
        {
            StationDataEvent?.Invoke(this, e);
        }

        private void BtApi_ScanStarted(object sender, string e)
        {
            System.Console.WriteLine("SCAN STARTED");
           
                // Sending an empty BLUETOOTH_DEVICES response first lets listeners clear a list
                // left from an earlier scan before BLUETOOTH_SCANNING arrives. Exceptions from the
                // factory or from subscribers are caught and written to the console, so they do
                // not reach the code that raised btApi's event.
                try
                {
                    IStationResponse<StationMessage> resp = stationResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_DEVICES, new StationMessage[] { }, StationResponseStatus.OK);
                    OnStationInfoEvent(resp);

                    IStationResponse<StationMessage> resp2 = stationResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_SCANNING, null, StationResponseStatus.OK);
                    System.Console.WriteLine("SCAN STARTED 1");
                    OnStationInfoEvent(resp2);
                    System.Console.WriteLine("SCAN STARTED 2");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
                
           
         
        }




        /// <summary>
        /// A manual stop and a timeout both publish BLUETOOTH_STOPPED with no payload, so listeners
        /// get the same response for either.
        /// </summary>
        private void BtApi_ScanStopped(object sender, string e)
        {
            IStationResponse<StationMessage> resp = stationResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_STOPPED, null, StationResponseStatus.OK);


            OnStationInfoEvent(resp);
        }

        private void BtApi_ReceivedData(object sender, string data)
        {

        }

        private void BtApi_ScanTimeoutElapsed(object sender, string e)
        {
            IStationResponse<StationMessage> resp = stationResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_STOPPED, null, StationResponseStatus.OK);

            OnStationInfoEvent(resp);
        }

        private void BtApi_DevicesDiscovered(object sender, IList<IDevice> devices)
        {
            List<StationMessage> messages = new List<StationMessage>();

            // Connected or paired devices come first, then the newly discovered ones. The list is
            // rebuilt on every event, so each BLUETOOTH_DEVICES response carries the whole set
            // rather than only the changes.
            List<IDevice> devicesList = new List<IDevice>(btApi.GetConnectedOrPairedDevices());

            foreach (IDevice dev in devicesList)
            {

                // LastConnectedDevices must be assigned before the first discovery event, because
                // Find is called on it directly. Matching is an exact string comparison against
                // the id's ToString form, and Find returns null when no entry matches, which sets
                // Autoconnect to false.
                string autoconnected = LastConnectedDevices.Find(d => d == dev.Id.ToString());

                StationMessage msg = new StationMessage
                {
                    Name = dev.Name,
                    UUID = dev.Id.ToString(),
                    Model = this.GetManufacturerData(dev),
                    Autoconnect = autoconnected != null
                };

                System.Console.WriteLine("DEV" + dev.Name);


                messages.Add(msg);

            }


            foreach (IDevice dev in devicesList)
            {
                System.Console.WriteLine("DEV " + dev.Name + " " + dev.Rssi.ToString());
            }

            // All messages go into one response, so an empty connected-or-paired list still raises
            // an event, carrying zero messages.
            IStationResponse<StationMessage> resp = stationResponseFactory.GetObject(StationOutboundOperations.BLUETOOTH_DEVICES, messages.ToArray(), StationResponseStatus.OK);

            OnStationInfoEvent(resp);

        }

        private void BtApi_DeviceConnectionLost(object sender, IDevice e)
        {

        }


        /// <summary>
        /// Walks the advertisement records in order and converts only the first
        /// ManufacturerSpecificData record with Common.BytesToString. For records [Flags,
        /// manufacturer A, manufacturer B] the result comes from A, and with no such record Model
        /// is an empty string.
        /// </summary>
        private string GetManufacturerData(IDevice device)
        {
            String resultado = string.Empty;
            foreach (Plugin.BLE.Abstractions.AdvertisementRecord ar in device.AdvertisementRecords)
            {

                if (ar.Type == Plugin.BLE.Abstractions.AdvertisementRecordType.ManufacturerSpecificData)
                {
                    resultado = Common.BytesToString(ar.Data);
                    break;
                }
            }

            return resultado;
        }
    }
}
