// Stand-in for Plugin.BLE (not served by NuGet here): the types and members that BluetoothApi,
// BluetoothManager2, BluetoothSolderManager and IBluetoothManager use. The radio behind them is
// Adapter.cs, and the stations it reaches are SimulatedStation.cs.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// The numbering is public: the page receives (int)State as the connection status.
    /// </summary>
    public enum DeviceState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Limited = 3
    }

    public enum AdvertisementRecordType
    {
        ManufacturerSpecificData = 0xFF
    }

    public class AdvertisementRecord
    {
        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }

        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }
    }

    public struct ConnectParameters
    {
        public bool AutoConnect { get; }
        public bool ForceBleTransport { get; }

        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
        {
            AutoConnect = autoConnect;
            ForceBleTransport = forceBleTransport;
        }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// Only Balanced exists here, while Plugin.BLE's ScanMode also offers Passive, LowPower and
    /// LowLatency.
    /// </summary>
    public enum ScanMode
    {
        Balanced
    }

    public interface IBluetoothLE
    {
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        event EventHandler ScanTimeoutElapsed;

        int ScanTimeout { get; set; }
        ScanMode ScanMode { get; set; }
        bool IsScanning { get; }
        IReadOnlyList<IDevice> DiscoveredDevices { get; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }

        Task StartScanningForDevicesAsync(Guid[] serviceUuids = null);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
        IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }

        Task<IReadOnlyList<IService>> GetServicesAsync();
        Task<IService> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        Guid Id { get; }
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        byte[] Value { get; }

        Task<bool> WriteAsync(byte[] data);
        Task StartUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    /// <summary>
    /// Only Off and On exist here; Plugin.BLE's BluetoothState also has states such as Unknown,
    /// Unavailable and TurningOn.
    /// </summary>
    public enum BluetoothState
    {
        Off,
        On
    }

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothState NewState { get; set; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public string ErrorMessage { get; set; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public ICharacteristic Characteristic { get; }

        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }
    }
}

namespace Plugin.BLE.Abstractions.Exceptions
{
    public class DeviceConnectionException : Exception
    {
        public Guid DeviceId { get; }

        public DeviceConnectionException(Guid deviceId, string message) : base(message)
        {
            DeviceId = deviceId;
        }
    }
}
