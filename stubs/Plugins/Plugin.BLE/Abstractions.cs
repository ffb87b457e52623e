// Stand-in for Plugin.BLE.Abstractions: the contracts, event arguments and states the headset code uses.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// Only Off and On exist in this stub, so default(BluetoothState) is Off; Plugin.BLE also has
    /// Unknown, Unavailable, Unauthorized, TurningOn and TurningOff.
    /// </summary>
    public enum BluetoothState
    {
        Off,
        On
    }

    /// <summary>
    /// Plugin.BLE also has Connecting and Limited; this stub has neither.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connected
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }

        BluetoothState State { get; }

        event EventHandler<EventArgs.BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        event EventHandler<EventArgs.DeviceEventArgs> DeviceDiscovered;

        event EventHandler<EventArgs.DeviceEventArgs> DeviceDisconnected;

        event EventHandler<EventArgs.DeviceErrorEventArgs> DeviceConnectionLost;

        bool IsScanning { get; }

        int ScanTimeout { get; }

        Task StartScanningForDevicesAsync(Guid[] serviceUuids);

        Task StopScanningForDevicesAsync();

        Task ConnectToDeviceAsync(IDevice device);

        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }

        string Name { get; }

        int Rssi { get; }

        DeviceState State { get; }

        object NativeDevice { get; }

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
        Guid Id { get; }

        byte[] Value { get; }

        event EventHandler<EventArgs.CharacteristicUpdatedEventArgs> ValueUpdated;

        Task<byte[]> ReadAsync();

        Task<bool> WriteAsync(byte[] data);

        Task StartUpdatesAsync();

        Task StopUpdatesAsync();
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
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
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public ICharacteristic Characteristic { get; set; }
    }
}
