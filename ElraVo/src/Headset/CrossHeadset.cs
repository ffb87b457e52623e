/*
 * Implements the headset over Plugin.BLE: scanning, connecting, mapping the headset's
 * characteristics by UUID, and reading, writing and subscribing to them, plus switching into
 * firmware-update mode. InitAdapter must run first, since the Adapter property throws until then
 * and InitAdapter wires the discovery and disconnect handlers. Connect fills the characteristics
 * map and sets connectedDevice, and later read, write and notify calls look up that map one at a
 * time under a single semaphore. Disconnect and connection-loss events, and entering DFU mode,
 * funnel into OnDeviceDisconnect, which clears the map and notifies the base class.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ElraVo.Headset
{
    public class CrossHeadset : BaseHeadset
    {
        /// <summary>
        /// Keys are the UUID strings from the model and device-info tables; read, write and notify
        /// calls reach them through ToFullGuid.
        /// </summary>
        private readonly Dictionary<string, ICharacteristic> characteristics = new Dictionary<string, ICharacteristic>();
        /// <summary>
        /// Single permit, so only one characteristic operation runs at a time across all
        /// characteristics.
        /// </summary>
        private readonly SemaphoreSlim readWriteSemaphore = new SemaphoreSlim(1);

        private IDevice connectedDevice;
        private CrossDfuDevice dfuDevice;

        private IAdapter adapter;
        private IAdapter Adapter
        {
            get
            {
                if (adapter == null)
                    throw new Exception("Call InitAdapter first.");

                return adapter;
            }
        }

        public override void InitAdapter()
        {
            // Runs once; later calls neither replace the adapter nor attach the handlers again.
            if (adapter == null)
            {
                adapter = CrossBluetoothLE.Current.Adapter;
                adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
                CrossBluetoothLE.Current.StateChanged += Current_StateChanged;
            }
        }

        private void Current_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            if (e.NewState == BluetoothState.On)
                Console.WriteLine("Bluetooth is available");
            else
                Console.WriteLine("Bluetooth is not available");

            Console.WriteLine("Bluetooth state: " + e.NewState);
        }

        public override async Task ScanForPeripherals()
        {
            if (IsConnected || IsConnecting)
                return;

            // An active scan is stopped and the connectable list cleared, so each scan starts
            // fresh. This path uses the global adapter directly, but results only arrive through
            // the handlers that InitAdapter attached.
            if (CrossBluetoothLE.Current.Adapter.IsScanning)
            {
                await CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
            }

            DiscoveredConnectableDevices.Clear();

            // Filters on both headset model services and the secure DFU service, so headsets
            // already in DFU mode are found too.
            await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(new[] {
                new Guid(HeadsetModel.Fl100.SERVICE_UUID),
                new Guid(HeadsetModel.Fl200.SERVICE_UUID),
                CrossDfuDevice.SecureDfuServiceGuid
            });
        }

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            var deviceInfo = new BlePeripheral(e.Device);

            // Every discovered device is reported. A device is offered as connectable only when
            // its RSSI is above RSSI_LIMIT and no connection is being opened.
            NotifyDeviceDiscovered(deviceInfo);

             //Ignore peripherals with too weak RSSI signal
            if (!IsConnecting && deviceInfo.Rssi > RSSI_LIMIT)
            {
                NotifyConnectableDeviceDiscovered(deviceInfo);
            }
        }

        /// <summary>
        /// Falls back to 10000 while InitAdapter has not run.
        /// </summary>
        public override int ScanTimeout => adapter?.ScanTimeout ?? 10000;

        public override async Task StopScanForPeripherals()
        {
            await Adapter.StopScanningForDevicesAsync();
        }

        public override async Task<bool> SetCharacteristicNotify(string characteristicId, bool notify)
        {
            // A characteristic missing from the map throws KeyNotFoundException. With no
            // connection the method returns false rather than throwing.
            characteristicId = ToFullGuid(characteristicId);
            if (IsPeripheralConnected())
            {
                await readWriteSemaphore.WaitAsync();
                try
                {
                    if (notify)
                        await characteristics[characteristicId].StartUpdatesAsync();
                    else
                        await characteristics[characteristicId].StopUpdatesAsync();
                }
                finally
                {
                    readWriteSemaphore.Release();
                }
                return true;
            }

            return false;
        }

        public override async Task<IDfuDevice> EnterDfuMode()
        {
            // A second call returns the existing DFU device without writing or scanning again.
            if (dfuDevice != null)
                return dfuDevice;

            if (adapter != null)
            {
                // Handlers are detached so that disconnect and discovery events raised during the
                // switch don't reach OnDeviceDisconnect or the connectable list;
                // OnDeviceDisconnect is called once afterwards instead. If discovery times out,
                // dfuDevice stays set and the handlers stay detached until ExitDfuMode.
                adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
            }
            dfuDevice = new CrossDfuDevice(connectedDevice);
            
            await dfuDevice.EnterDfuMode();
            OnDeviceDisconnect();
            return dfuDevice;
        }

        public override IDfuDevice GetDfuDevice()
        {
            return dfuDevice;
        }

        public override void ExitDfuMode()
        {
            // Only undoes a prior EnterDfuMode or DFU-mode Connect, reattaching the handlers those
            // detached.
            if (dfuDevice == null)
                return;

            if (adapter != null)
            {
                adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
                adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            }
        
            dfuDevice = null;
        }

        protected override async Task<bool> WriteCharacteristicValue(string characteristic, byte[] value)
        {
            var characteristicId = ToFullGuid(characteristic);
            if (IsPeripheralConnected())
            {
                await readWriteSemaphore.WaitAsync();
                try
                {
                    await characteristics[characteristicId].WriteAsync(value);
                }
                catch (Exception exception)
                {
                    // The failure is rethrown as ReadWriteException carrying the characteristic
                    // name and the original exception.
                    throw new ReadWriteException("Write failed to " + characteristic + ". " + exception.Message, exception);
                }
                finally
                {
                    readWriteSemaphore.Release();
                }
                return true;
            }

            // Unlike SetCharacteristicNotify, a missing connection throws instead of returning
            // false.
            throw new ReadWriteException("Write to characteristic without connection. Device state " + connectedDevice?.State);
        }

        protected override async Task<byte[]> ReadCharacteristicValue(string characteristic)
        {
            var characteristicId = ToFullGuid(characteristic);
            if (IsPeripheralConnected())
            {
                await readWriteSemaphore.WaitAsync();
                byte[] result;
                try
                {
                    result = await characteristics[characteristicId].ReadAsync();
                }
                catch (Exception)
                {
                    // A failed read is retried once after 100 ms while the semaphore is still
                    // held, so no other operation slips in between. Only a second failure is
                    // thrown.
                    await Task.Delay(100);
                    try
                    {
                        result = await characteristics[characteristicId].ReadAsync();
                    }
                    catch (Exception innerException)
                    {
                        throw new ReadWriteException("Read failed from " + characteristic + ". " + innerException.Message, innerException);
                    }
                }
                finally
                {
                    readWriteSemaphore.Release();
                }
                // A successful read is also pushed through the same update path as notifications,
                // keyed by the full GUID.
                OnUpdatedCharacteristicValue(characteristicId, result);
                return result;
            }
            throw new ReadWriteException("Read characteristic without connection. Device state " + connectedDevice?.State);
        }

        private void OnCharacteristicValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // Handed to the main thread and keyed by the characteristic's uppercased GUID text.
            // Only main-service characteristics have this handler attached.
            MainThread.BeginInvokeOnMainThread(async () => { await OnUpdatedCharacteristicValue(e.Characteristic.Id.ToString().ToUpper(), e.Characteristic.Value); });
        }

        public override bool IsBluetoothAvailable()
        {
            return CrossBluetoothLE.Current.State == BluetoothState.On;
        }

        protected override bool IsPeripheralConnected()
        {
            // Needs both a stored device and a Connected state, so a device kept for DFU mode but
            // not connected counts as not connected.
            return connectedDevice != null && connectedDevice.State == DeviceState.Connected;
        }

        public override async Task<bool> Connect(BasePeripheral basePeripheral)
        {
            if (!(basePeripheral is BlePeripheral blePeripheral))
                return false;
            
            var bleDevice = blePeripheral.Device;
            
            if (!IsBluetoothAvailable())
                return false;

            if (IsConnected || IsConnecting)
                return false;

            // Reset in finally on every exit path, including failures.
            IsConnecting = true;

            SetStimulationStatus(HeadsetStimulationStatus.Unknown);

            try
            {
                await Adapter.ConnectToDeviceAsync(bleDevice);

                // Cleared before the lookups so entries from an earlier headset cannot collide
                // with the Add calls below, which throw on duplicate keys.
                characteristics.Clear();
                
                var services = await bleDevice.GetServicesAsync();

                //FL100
                var service = services.FirstOrDefault(s => s.Id == new Guid(HeadsetModel.Fl100.SERVICE_UUID));

                //FL200
                var serviceFl2 = services.FirstOrDefault(s => s.Id == new Guid(HeadsetModel.Fl200.SERVICE_UUID));

                var dfuService = services.FirstOrDefault(s => s.Id == CrossDfuDevice.SecureDfuServiceGuid);
                // A device offering only the DFU service is treated as already in firmware-update
                // mode. It is kept as connectedDevice, its address is recorded, the handlers are
                // detached and false is returned, so callers reach it through GetDfuDevice.
                if ((dfuService != null) && (service == null && serviceFl2 == null))
                {
                    connectedDevice = bleDevice;
                    dfuDevice = new CrossDfuDevice(bleDevice);
                    dfuDevice.SetDfuMode();

                    if (adapter != null)
                    {
                        adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                        adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                        adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
                    }

                    return false;
                }

                // FL100 wins when both services are present. When neither is, Model becomes FL200
                // and the null mainService makes the first lookup throw, which the catch turns
                // into false.
                Model = service != null ? HeadsetModel.Fl100 : HeadsetModel.Fl200;

                var mainService = service ?? serviceFl2;
                
                foreach (var entry in Model.ServiceCharacteristicUuids)
                {
                    var characteristic = await mainService.GetCharacteristicAsync(new Guid(entry.Value));
                    // Only main-service characteristics get the update handler; device-info
                    // characteristics are only read.
                    characteristic.ValueUpdated += OnCharacteristicValueUpdated;
                    characteristics.Add(entry.Value, characteristic);
                }

                var deviceInfoService = await bleDevice.GetServiceAsync(new Guid(BaseHeadset.DEVICE_INFO_SERVICE_UUID_FULL));

                foreach (var entry in BaseHeadset.DEVICE_INFO_UUIDS_FULL)
                {
                    var characteristic = await deviceInfoService.GetCharacteristicAsync(new Guid(entry.Value));
                    characteristics.Add(entry.Value, characteristic);
                }

                // Set only after every characteristic is found, so IsPeripheralConnected stays
                // false during the lookups.
                connectedDevice = bleDevice;

                await OnConnected();

                return true;
            }
            catch (Exception)
            {
                // With connectedDevice set, teardown runs through DisconnectBle and the disconnect
                // event. Otherwise the handlers and the map are cleared here, and any link that
                // was opened is closed without awaiting.
                if (connectedDevice != null)
                {
                    DisconnectBle();
                }
                else
                {
                    foreach (var entry in characteristics)
                    {
                        entry.Value.ValueUpdated -= OnCharacteristicValueUpdated;
                    }
                    characteristics.Clear();
                    if (bleDevice.State == DeviceState.Connected)
                        Adapter.DisconnectDeviceAsync(bleDevice);
                }
                return false;
            }
            finally
            {
                IsConnecting = false;
            }
        }

        public override void CancelConnect()
        {

        }

        private void OnDeviceDisconnect()
        {
            connectedDevice = null;

            // Device-info characteristics never had the handler, so removing it from them has no
            // effect.
            foreach (var characteristic in characteristics)
            {
                characteristic.Value.ValueUpdated -= OnCharacteristicValueUpdated;
            }
            characteristics.Clear();
            
            base.OnDisconnect();
        }

        protected override void DisconnectBle()
        {
            // The DFU-mode branch also closes a kept device whose state isn't Connected. The call
            // is not awaited.
            if(IsPeripheralConnected() || (IsInDfuMode && (connectedDevice != null)))
                Adapter.DisconnectDeviceAsync(connectedDevice);
        }
        
        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // Both adapter events clear state whichever device the event names.
            OnDeviceDisconnect();
        }

        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            OnDeviceDisconnect();
        }
    }
}
