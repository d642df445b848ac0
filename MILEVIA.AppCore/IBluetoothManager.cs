/*
 * Contract for the Bluetooth layer: scanning, connecting and disconnecting devices by guid or by
 * Plugin.BLE device, and raising info and data events wrapped as station responses. The list of
 * last connected devices can only be written, not read.
 */
using MILEVIA.AppCore.Messaging;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Threading.Tasks;

namespace MILEVIA.AppCore
{
    public interface IBluetoothManager
    {
        event EventHandler<IStationResponse<StationMessage>> StationInfoEvent;

        event EventHandler<IStationResponse<IBTMessage>> StationDataEvent;
       
        System.Collections.Generic.List<string> LastConnectedDevices { set; }

        Task StartScan();
        Task StopScan();
        Task<IDevice> Connect(string guid);
        Task Connect(IDevice device);
        Task Disconnect(string guid);
        Task DisconnectAll();
       
    }
}
