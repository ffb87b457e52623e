// Stand-in for Plugin.BLE's CrossBluetoothLE: an adapter that is on and finds no device, as this machine has no headset in reach.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new NoDeviceBluetooth();

        private class NoDeviceBluetooth : IBluetoothLE, IAdapter
        {
            public IAdapter Adapter => this;

            public BluetoothState State => BluetoothState.On;

            public event EventHandler<BluetoothStateChangedArgs> StateChanged;

            public event EventHandler<DeviceEventArgs> DeviceDiscovered;

            public event EventHandler<DeviceEventArgs> DeviceDisconnected;

            public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

            public bool IsScanning => false;

            public int ScanTimeout => 10000;

            /// <summary>
            /// Ends at once: no device answers.
            /// </summary>
            public Task StartScanningForDevicesAsync(Guid[] serviceUuids)
            {
                return Task.CompletedTask;
            }

            public Task StopScanningForDevicesAsync()
            {
                return Task.CompletedTask;
            }

            /// <summary>
            /// No scan finds a device to connect to, so whatever is handed in is out of reach.
            /// </summary>
            public Task ConnectToDeviceAsync(IDevice device)
            {
                return Task.FromException(new InvalidOperationException($"Device {device?.Id} is out of reach."));
            }

            public Task DisconnectDeviceAsync(IDevice device)
            {
                return Task.CompletedTask;
            }
        }
    }
}
