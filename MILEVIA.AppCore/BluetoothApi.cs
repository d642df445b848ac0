/*
 * Wraps the shared Plugin.BLE adapter for devices that expose one of two known services, and
 * re-raises adapter and connection activity as this class's own events. The constructor subscribes
 * to adapter and radio events. StartScan reports only devices advertising either service, and
 * Connect links to a device by Id. Once the adapter reports a connection,
 * BtAdapter_DeviceConnected finds the notify characteristic and starts updates. From then on each
 * notification is decoded in Characteristic_ValueUpdated and delivered through ReceivedData.
 * Disconnect and DisconnectAll end one or all connections the adapter currently lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;
using System.Threading;
using System.Threading.Tasks;
using MILEVIA.AppCore.Utils;

namespace MILEVIA.AppCore
{
    /// <summary>
    /// Each instance attaches its own handlers to the same CrossBluetoothLE.Current adapter, so
    /// adapter activity reaches every live instance.
    /// </summary>
    public class BluetoothApi
    {
        /// <summary>
        /// Carries the notification payload as decoded by Common.BytesToString, and is raised only
        /// when that string is non-empty.
        /// </summary>
        public event EventHandler<string> ReceivedData;
        public event EventHandler<string> ReceivedConnectionInfo;
        /// <summary>
        /// Raised with the fixed text "Scan timeout elapsed" when the adapter's ScanTimeout set in
        /// StartScan runs out.
        /// </summary>
        public event EventHandler<string> ScanTimeoutElapsed;
        public event EventHandler<string> ScanStarted;
        public event EventHandler<string> ScanStopped;
        public event EventHandler<IDevice> DeviceConnected;
        public event EventHandler<IDevice> DeviceDisConnected;
        /// <summary>
        /// Each raise carries the whole discovered list so far, not only the newly found device.
        /// </summary>
        public event EventHandler<IList<IDevice>> DevicesDiscovered;
        public event EventHandler<IDevice> DeviceConnectionLost;

        /// <summary>
        /// Notify characteristic that BtAdapter_DeviceConnected subscribes to when the device
        /// exposes SSP_BLE.
        /// </summary>
        protected static readonly string SSP_BLE_DATA_IN = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        protected static readonly string SSP_BLE_DATA_OUT = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        /// <summary>
        /// SSP_BLE and SSP_BLE2 serve as the scan filter in StartScan and as the two services
        /// tried, in that order, after connecting.
        /// </summary>
        protected static readonly string SSP_BLE = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        protected static readonly string SSP_BLE2 = "2bbe5a4a-b9df-11ea-b3de-0242ac130004";

        /// <summary>
        /// Notify characteristic that is subscribed when only SSP_BLE2 is found on the device.
        /// </summary>
        protected static readonly string SSP_BLE_DATA_IN2 = "2bbe5c8e-b9df-11ea-b3de-0242ac130004";
        protected static readonly string SSP_BLE_DATA_OUT2 = "2bbe5f90-b9df-11ea-b3de-0242ac130004";

        /// <summary>
        /// Prefix for the log lines written by the error handlers.
        /// </summary>
        private readonly string moduleName = typeof(BluetoothApi).Name;
        protected IBluetoothLE btLE;
        protected IAdapter btAdapter;

        private bool scanOne = true;

        public BluetoothApi()
        {
            btLE = CrossBluetoothLE.Current;
            btAdapter = btLE.Adapter;
            btAdapter.DeviceDisconnected += BtAdapter_DeviceDisconnected;
            btAdapter.ScanTimeoutElapsed += BtAdapter_ScanTimeoutElapsed;
            btAdapter.DeviceDiscovered += BtAdapter_DeviceDiscovered;
            btAdapter.DeviceConnectionLost += BtAdapter_DeviceConnectionLost;
            // Both handlers go on the adapter's DeviceConnected, and the logging one is added
            // first.
            btAdapter.DeviceConnected += BtAdapter_DeviceConnectedLog;
            btAdapter.DeviceConnected += BtAdapter_DeviceConnected;
            btLE.StateChanged += BtLE_StateChanged;

        }

        private void BtAdapter_DeviceConnectedLog(object sender, DeviceEventArgs e)
        {
            Console.WriteLine("******************************************");
            Console.WriteLine("******************************************");
            Console.WriteLine("******************************************");
            Console.WriteLine("CONNECTED " + e.Device.Id.ToString());
            Console.WriteLine("******************************************");
            Console.WriteLine("******************************************");
            Console.WriteLine("******************************************");
        }

        /// <summary>
        /// Removes handlers from the shared adapter and clears this class's subscriber lists
        /// through Common.CleanUpEventSubscribers, so that outside handlers are no longer
        /// referenced.
        /// </summary>
        ~BluetoothApi()
        {
            //Desuscripción de todos los eventos del adaptador
            btAdapter.DeviceDisconnected -= BtAdapter_DeviceDisconnected;
            btAdapter.ScanTimeoutElapsed -= BtAdapter_ScanTimeoutElapsed;
            btAdapter.DeviceDiscovered -= BtAdapter_DeviceDiscovered;
            btLE.StateChanged -= BtLE_StateChanged;

            //Desuscripción de todos los eventos
            Common.CleanUpEventSubscribers(new EventHandler<string>[] { ReceivedData, ReceivedConnectionInfo, ScanTimeoutElapsed, ScanStarted, ScanStopped });
            Common.CleanUpEventSubscribers(new EventHandler<IDevice>[] { DeviceConnected, DeviceDisConnected, DeviceConnectionLost });
            Common.CleanUpEventSubscribers(new EventHandler<IList<IDevice>>[] { DevicesDiscovered });

            btLE = null;
            btAdapter = null;
        }

        protected virtual void OnReceivedData(string e)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<string> handler = ReceivedData;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnReceivedConnectionInfo(string e)
        {
            EventHandler<string> handler = ReceivedConnectionInfo;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnScanStarted(string e)
        {
            EventHandler<string> handler = ScanStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnScanStopped(string e)
        {
            EventHandler<string> handler = ScanStopped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The null-conditional call gives the same protection as the local copy in the raisers
        /// above.
        /// </summary>
        protected virtual void OnDeviceConnected(IDevice e)
        {
            DeviceConnected?.Invoke(this, e);
        }

        protected virtual void OnDeviceDisConnected(IDevice e)
        {
            DeviceDisConnected?.Invoke(this, e);
        }

        protected virtual void OnDeviceConnectionLost(IDevice e)
        {
            DeviceConnectionLost?.Invoke(this, e);
        }

        private void BtAdapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            //Recorremos los dispostivos que han sido descubiertos durante el proceso de escaneo
            DevicesDiscovered?.Invoke(this, new List<IDevice>(btAdapter.DiscoveredDevices));
        }

        /// <summary>
        /// Subscribed in the constructor beside the logging handler BtAdapter_DeviceConnectedLog: it
        /// hooks up Characteristic_ValueUpdated and raises DeviceConnected.
        /// </summary>
        private async void BtAdapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            Console.WriteLine("CONNECTED " + e.Device.Name);
            Console.WriteLine($"ID: {e.Device.Id}");
            IService service = null;
            ICharacteristic characteristic = null;
            try
            {
                // A station advertises one of the two services, each with its own notify
                // characteristic.
                service = await e.Device.GetServiceAsync(Guid.Parse(SSP_BLE)) ?? await e.Device.GetServiceAsync(Guid.Parse(SSP_BLE2));

                // The characteristic follows the service that was found. If its Id equals SSP_BLE,
                // DATA_IN is used, otherwise DATA_IN2. If neither service exists, service is null,
                // the generic catch logs the error, and DeviceConnected is not raised.
                characteristic = await service.GetCharacteristicAsync(Guid.Parse(service.Id == Guid.Parse(SSP_BLE) ? SSP_BLE_DATA_IN : SSP_BLE_DATA_IN2));
                characteristic.ValueUpdated += Characteristic_ValueUpdated;
                // The handler is attached before updates start, so the first notification already
                // has a receiver. DeviceConnected is raised only after notifications are on.
                await characteristic.StartUpdatesAsync();

                OnDeviceConnected(e.Device);
            }
            catch (DeviceConnectionException ex)
            {
                Console.WriteLine($"{moduleName}. DeviceConnectionException. Device: {ex.DeviceId} Error: {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine(moduleName + ". Error: " + ex.Message);
            }
        }

        private void BtAdapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            Console.WriteLine("DISCONNECTED " + e.Device.Name);
            // Forwards the adapter's disconnect to DeviceDisConnected after logging.
            OnDeviceDisConnected(e.Device);
        }

        private void BtAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            Console.WriteLine("SCAN STOP");
            ScanTimeoutElapsed?.Invoke(this, "Scan timeout elapsed");
        }

        private void BtLE_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            Console.WriteLine($"The bluetooth state changed to {e.NewState}");
        }

        /// <summary>
        /// Makes up to five attempts with no delay between them. Failures at retryNumber 0 through
        /// 3 increment the counter and retry, and a failure at 4 rethrows to the caller.
        /// </summary>
        private async Task Write(byte[] buffer, ICharacteristic characteristic)
        {
            int retryNumber = 0;

            while (retryNumber < 5)
            {
                try
                {
                    await characteristic.WriteAsync(buffer);
                    break;
                }
                catch (Exception ex)
                {
                    if (retryNumber == 4)
                    {
                        throw ex;
                    }

                    retryNumber++;
                }
            }
        }
        /// <summary>
        /// The return inside try still runs the finally block, and that block delivers the value.
        /// hasError keeps the event from firing after a decoding exception.
        /// </summary>
        private void Characteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            string value = null;
            bool hasError = false;
            try
            {
                byte[] buffer = args.Characteristic.Value;
                Console.WriteLine("DATA");

                value = Common.BytesToString(buffer);
                return;
            }
            catch (Exception ex)
            {
                hasError = true;
                Console.WriteLine(moduleName + ". Characteristic_ValueUpdated. Error: " + ex.Message);
            }
            finally
            {
                // A null or empty decoded string is dropped silently.
                if (!hasError && !String.IsNullOrEmpty(value))
                {
                    OnReceivedData(value);
                }
            }
        }

        private void BtAdapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            Console.WriteLine("CONNECTION LOST " + e.ErrorMessage);
            // Forwards the adapter's DeviceErrorEventArgs device to DeviceConnectionLost, logging
            // its error message first.
            OnDeviceConnectionLost(e.Device);
        }

        /// <summary>
        /// Inicia el proceso de escaneo en busca de nuevos dispositivos, cuando un dispositivo sea descubierto NO
        /// se realizará la conexión con el mismo
        /// </summary>
        public async Task StartScan(int timeout = 50000, ScanMode scanMode = ScanMode.Balanced, Func<IDevice, bool> deviceFilter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Guid[] serviceUuids = new Guid[]
            {
                Guid.Parse(SSP_BLE),
                Guid.Parse(SSP_BLE2)
            };

            // The settings are applied and ScanStarted is raised before the IsScanning check. A
            // call made while already scanning therefore still updates them and still raises the
            // event.
            btAdapter.ScanTimeout = timeout;
            btAdapter.ScanMode = scanMode;

            OnScanStarted("STARTSCAN");
            if (btAdapter.IsScanning)
            {
                return;
            }

            // Only devices whose advertisement lists one of the two service UUIDs are reported to
            // BtAdapter_DeviceDiscovered.
            await btAdapter.StartScanningForDevicesAsync(serviceUuids);
            scanOne = false;
        }

        public async Task StopScan()
        {
            // The stop is started before ScanStopped is raised, and the event fires before the
            // stop has finished.
            var task = btAdapter.StopScanningForDevicesAsync();
            OnScanStopped("STOPSCAN");
            await task;
        }

        /// <summary>
        /// Retorna una lista con los dispositivos que están conectados (Conectados en un previo escaneo)
        /// </summary>
        /// <returns></returns>
        public List<IDevice> GetConnectedOrPairedDevices()
        {
            List<IDevice> devices;
            try
            {
                // If the parameterless overload throws, the catch retries with an explicit empty
                // service array.
                devices = new List<IDevice>(btAdapter.GetSystemConnectedOrPairedDevices());
            }
            catch (Exception)
            {
                Guid[] serviceList = new Guid[0];
                devices = new List<IDevice>(btAdapter.GetSystemConnectedOrPairedDevices(serviceList));
            }

            // Adds devices found while scanning to the system list. System devices come first, and
            // a discovered device is skipped when one with the same Id is already present.
            foreach (IDevice device in btAdapter.DiscoveredDevices)
            {
                IDevice dev = devices.FirstOrDefault(d => d.Id.ToString() == device.Id.ToString());

                if (dev == null)
                {
                    devices.Add(device);
                }
            }

            return devices;
        }

        /// <summary>
        /// Crea una conexión con un dispositivo, necesita previamente escanear y que el dispositivo pueda
        /// ser descubierto para conectarse
        /// </summary>
        /// <returns></returns>
        public async Task Connect(IDevice device)
        {
            // Failures propagate to the caller. Service and characteristic setup happens
            // afterwards in BtAdapter_DeviceConnected.
            await btAdapter.ConnectToDeviceAsync(device);
        }

        /// <summary>
        /// Crea una conexión con un dispositivo a partir de un guid, necesita previamente escanear y que el dispositivo pueda
        /// ser descubierto para conectarse
        /// </summary>
        /// <returns></returns>
        public async Task<IDevice> Connect(string guid)
        {
            // The guid must parse as a Guid. A parse failure reaches the generic catch and is
            // rethrown after logging.
            Console.WriteLine("Bluetooth guid " + guid);
            IDevice device = null;
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            CancellationToken token = cancellationTokenSource.Token;

            try
            {
                // autoConnect false asks for a direct connection, and forceBleTransport requests
                // the LE transport.
                ConnectParameters parameters = new ConnectParameters(autoConnect: false, forceBleTransport: true);

                // Watchdog that polls every 100 ms for up to 150 rounds, about 15 s. If device is
                // still null by then, it cancels the token so the pending connect is abandoned.
                // Whatever that cancelled await throws passes through the catch blocks below.
                _ = Task.Run(() =>
                {
                    for (int i = 0; device == null && i < 150; i++)
                    {
                        Thread.Sleep(100);
                    }

                    if (device == null)
                    {
                        Console.WriteLine("CANCEL CONNECT");
                        Console.WriteLine(btAdapter.ConnectedDevices.ToList().Count);
                        cancellationTokenSource.Cancel();

                        return;
                    }
                    Console.WriteLine("CONNECT OK ---------");
                });

                // Assigning device is what ends the watchdog's polling loop early.
                device = await btAdapter.ConnectToKnownDeviceAsync(Guid.Parse(guid), parameters, token);

                Console.WriteLine("CONNECTED");
            }
            catch (DeviceConnectionException ex)
            {
                Console.WriteLine($"{moduleName}. DeviceConnectionException. Device: {ex.DeviceId} Error: {ex.Message}");
                throw ex;
            }
            catch (Exception ex)
            {
                Console.WriteLine(moduleName + ". Connect error: " + ex.Message);
                throw ex;
            }
            Console.WriteLine("CONNECTED2");
            return device;
        }

        public async Task Disconnect(string guid)
        {
            var tasks = new List<Task>();

            // Only the first connected device whose Id matches is disconnected. With no match the
            // task list stays empty and WhenAll completes at once. Guid.Parse runs inside the
            // loop, so an invalid guid throws only when at least one device is connected.
            foreach (IDevice device in btAdapter.ConnectedDevices)
            {
                if (device.Id.Equals(Guid.Parse(guid)))
                {
                    tasks.Add(btAdapter.DisconnectDeviceAsync(device));

                    break;
                }
            }

            await Task.WhenAll(tasks);
        }

        public async Task DisconnectAll()
        {
            var tasks = new List<Task>();

            // All disconnects start at once and are awaited together. With no connected devices,
            // the method completes immediately.
            foreach (IDevice device in btAdapter.ConnectedDevices)
            {
                tasks.Add(btAdapter.DisconnectDeviceAsync(device));
            }

            await Task.WhenAll(tasks);
        }
    }
}
