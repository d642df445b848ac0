// Stand-in for Plugin.BLE's radio (not served by NuGet here): CrossBluetoothLE.Current and its
// adapter, reaching the simulated stations of SimulatedStation.cs as ../shared/STATION.md describes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Simulation;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    internal class BluetoothLE : IBluetoothLE
    {
#pragma warning disable CS0067 // the simulated radio is always on
        /// <summary>
        /// Never raised, since nothing here changes the radio state; in Plugin.BLE it fires when
        /// Bluetooth is turned on or off.
        /// </summary>
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
#pragma warning restore CS0067
        public IAdapter Adapter { get; } = new Adapter();
    }

    internal class Adapter : IAdapter
    {
        // As a radio does, a disconnect tears the link down a moment after it is asked for.
        private const int DisconnectDelayMilliseconds = 300;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public int ScanTimeout { get; set; } = 10000;
        /// <summary>
        /// Stored only, and the scan ignores it, whereas Plugin.BLE passes the mode to the platform
        /// scanner.
        /// </summary>
        public ScanMode ScanMode { get; set; }
        public bool IsScanning { get; private set; }

        private readonly List<IDevice> discovered = new List<IDevice>();
        private readonly ConcurrentDictionary<Guid, Device> devices = new ConcurrentDictionary<Guid, Device>();
        private TaskCompletionSource<bool> scan;
        private CancellationTokenSource scanTimer;

        public Adapter()
        {
            SimulatedStations.LeftRange += Station_LeftRange;
        }

        public IReadOnlyList<IDevice> DiscoveredDevices
        {
            get { lock (discovered) return discovered.ToList(); }
        }

        public IReadOnlyList<IDevice> ConnectedDevices
        {
            get { return devices.Values.Where(d => d.State == DeviceState.Connected).ToList<IDevice>(); }
        }

        private Device DeviceOf(SimulatedStation station)
        {
            return devices.GetOrAdd(station.Id, _ => new Device(station));
        }

        /// <summary>
        /// Reports every in-range station that matches the filter at once, raising DeviceDiscovered
        /// before the method returns. Plugin.BLE reports devices one by one as their advertisements
        /// arrive during the scan.
        /// </summary>
        public Task StartScanningForDevicesAsync(Guid[] serviceUuids = null)
        {
            var found = new List<Device>();
            lock (discovered)
            {
                discovered.Clear();
                IsScanning = true;
                scan = new TaskCompletionSource<bool>();
                scanTimer = new CancellationTokenSource();
                foreach (var station in SimulatedStations.All.Where(s => s.InRange && (serviceUuids == null || serviceUuids.Contains(s.ServiceId))))
                {
                    var device = DeviceOf(station);
                    discovered.Add(device);
                    found.Add(device);
                }
            }
            var task = scan.Task;
            Task.Delay(ScanTimeout, scanTimer.Token).ContinueWith(t =>
            {
                if (!t.IsCanceled && EndScan())
                {
                    ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
                }
            });
            foreach (var device in found)
            {
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            return task;
        }

        public Task StopScanningForDevicesAsync()
        {
            scanTimer?.Cancel();
            EndScan();
            return Task.CompletedTask;
        }

        private bool EndScan()
        {
            lock (discovered)
            {
                if (!IsScanning) return false;
                IsScanning = false;
                scan.TrySetResult(true);
                return true;
            }
        }

        /// <summary>
        /// connectParameters, AutoConnect included, is ignored here, unlike Plugin.BLE, which
        /// passes it to the platform connect call.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            return ConnectToKnownDeviceAsync(device.Id, connectParameters, cancellationToken);
        }

        /// <summary>
        /// A station out of range is waited for, as a radio does, until it comes into range or the
        /// token is cancelled.
        /// </summary>
        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            SimulatedStation station;
            try
            {
                while ((station = SimulatedStations.Find(deviceGuid)) == null || !station.InRange)
                {
                    await Task.Delay(50, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                throw new DeviceConnectionException(deviceGuid, "Connection cancelled: device not found");
            }
            var device = DeviceOf(station);
            if (device.State != DeviceState.Connected)
            {
                device.Open();
            }
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return device;
        }

        public async Task DisconnectDeviceAsync(IDevice device)
        {
            await Task.Delay(DisconnectDelayMilliseconds);
            ((Device)device).Close();
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
        }

        /// <summary>
        /// Ignores services and lists only the devices connected through this adapter; Plugin.BLE
        /// asks the system, which can also list paired devices.
        /// </summary>
        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            return ConnectedDevices;
        }

        private void Station_LeftRange(SimulatedStation station)
        {
            if (devices.TryGetValue(station.Id, out var device) && device.State == DeviceState.Connected)
            {
                device.Close();
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = "Device out of range" });
            }
        }
    }

    internal class Device : IDevice
    {
        private readonly SimulatedStation station;
        private Connection connection;

        public Device(SimulatedStation station)
        {
            this.station = station;
        }

        public Guid Id => station.Id;
        public string Name => station.Name;
        /// <summary>
        /// A fixed value here; Plugin.BLE reports the signal strength measured for the device.
        /// </summary>
        public int Rssi => -60;
        /// <summary>
        /// Only Connected or Disconnected here; Plugin.BLE's Connecting and Limited states never
        /// appear.
        /// </summary>
        public DeviceState State => connection != null && connection.IsOpen ? DeviceState.Connected : DeviceState.Disconnected;

        /// <summary>
        /// Built anew on each read as a single manufacturer record holding the station's model
        /// text, in place of the device's real advertisement.
        /// </summary>
        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords => new[]
        {
            new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData, System.Text.Encoding.Default.GetBytes(station.Model))
        };

        internal void Open()
        {
            connection = new Connection(station);
        }

        internal void Close()
        {
            connection?.Close();
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync()
        {
            var current = connection;
            if (current == null || !current.IsOpen) throw new DeviceConnectionException(Id, "Device not connected");
            return Task.FromResult<IReadOnlyList<IService>>(new IService[] { current.Service });
        }

        public async Task<IService> GetServiceAsync(Guid id)
        {
            return (await GetServicesAsync()).FirstOrDefault(s => s.Id == id);
        }
    }

    /// <summary>
    /// One connection to a station: its own service and characteristic objects, and one thread
    /// that sends the station's replies as notifications, one packet each, in order.
    /// </summary>
    internal class Connection
    {
        private readonly SimulatedStation station;
        private readonly BlockingCollection<byte[]> outbox = new BlockingCollection<byte[]>();
        private readonly Characteristic notify;
        private bool notifying;

        public Service Service { get; }
        public bool IsOpen { get; private set; } = true;

        public Connection(SimulatedStation station)
        {
            this.station = station;
            var write = new Characteristic(station.WriteCharacteristicId, this);
            notify = new Characteristic(station.NotifyCharacteristicId, this);
            Service = new Service(station.ServiceId, write, notify);
            new Thread(() =>
            {
                foreach (var packet in outbox.GetConsumingEnumerable())
                {
                    if (IsOpen) notify.Notify(packet);
                }
            }) { IsBackground = true }.Start();
        }

        internal void Write(byte[] data)
        {
            Send(station.Receive(data));
        }

        internal void EnableNotifications()
        {
            notifying = true;
            Send(station.NotificationsEnabled());
        }

        private void Send(IEnumerable<byte[]> packets)
        {
            lock (outbox)
            {
                if (!notifying || !IsOpen) return;
                foreach (var packet in packets)
                {
                    outbox.Add(packet);
                }
            }
        }

        internal void Close()
        {
            lock (outbox)
            {
                IsOpen = false;
                outbox.CompleteAdding();
            }
        }
    }

    internal class Service : IService
    {
        private readonly Characteristic[] characteristics;

        public Guid Id { get; }

        public Service(Guid id, params Characteristic[] characteristics)
        {
            Id = id;
            this.characteristics = characteristics;
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(characteristics.FirstOrDefault(c => c.Id == id));
        }
    }

    internal class Characteristic : ICharacteristic
    {
        private readonly Connection connection;

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        public Guid Id { get; }
        public byte[] Value { get; private set; }

        public Characteristic(Guid id, Connection connection)
        {
            Id = id;
            this.connection = connection;
        }

        public Task<bool> WriteAsync(byte[] data)
        {
            if (!connection.IsOpen)
            {
                return Task.FromException<bool>(new InvalidOperationException("Device not connected"));
            }
            try
            {
                connection.Write(data);
            }
            catch (Exception e)
            {
                return Task.FromException<bool>(e);
            }
            return Task.FromResult(true);
        }

        public Task StartUpdatesAsync()
        {
            connection.EnableNotifications();
            return Task.CompletedTask;
        }

        internal void Notify(byte[] packet)
        {
            Value = packet;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
