/*
 * Moves a connected headset into firmware-update mode and runs the update from a zip package.
 * EnterDfuMode writes to a buttonless characteristic, then scans for a device advertising the
 * secure DFU service and waits until InitDevice accepts one and records its address. SetDfuMode
 * records the address of a device that already exposes that service. StartInstallation must follow
 * one of them, since it hands deviceAddress to DfuInstallation and relays its events to the main
 * thread.
 */
using Laerdal.Dfu;
using Laerdal.Dfu.Enums;
using Laerdal.Dfu.EventArgs;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Device = Xamarin.Forms.Device;

namespace ElraVo.Headset
{
    public class CrossDfuDevice : IDfuDevice
    {
        public event IDfuDevice.ProgressEventHandler Progress;

        public event IDfuDevice.ErrorEventHandler Error;

        public event IDfuDevice.DoneEventHandler Done;

        public static readonly Guid SecureDfuServiceGuid = new Guid("0000fe59-0000-1000-8000-00805f9b34fb");
        private readonly Guid buttonlessDfuCharacteristicGuid = new Guid("8E400001-F315-4F60-9FB8-838830DAEA50");

        private readonly IDevice connectedDevice;
        private string deviceAddress = "";

        private DfuInstallation dfuInstallation;
        private readonly TimeSpan dfuDiscoveryTimeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Starts at zero with a maximum of one, so EnterDfuMode waits until the discovery handler
        /// releases it.
        /// </summary>
        private SemaphoreSlim dfuDiscoveredSemaphore = new SemaphoreSlim(0, 1);

        public CrossDfuDevice(IDevice connectedDevice)
        {
            this.connectedDevice = connectedDevice;
        }

        public async Task EnterDfuMode()
        {
            if(connectedDevice == null)
                return;

            var service = await connectedDevice.GetServiceAsync(buttonlessDfuCharacteristicGuid);
            var dfuCharacteristic = await service.GetCharacteristicAsync(buttonlessDfuCharacteristicGuid);
            await dfuCharacteristic.StartUpdatesAsync();
            await dfuCharacteristic.WriteAsync(new byte[] { 1 });

            // The handler is attached before scanning starts. InitDevice detaches it and stops the
            // scan once a device with a strong enough signal appears.
            CrossBluetoothLE.Current.Adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(new Guid[] { SecureDfuServiceGuid });

            // Wait for DFU Service to become discovered and store its address in deviceAddress variable
            if (!await dfuDiscoveredSemaphore.WaitAsync(dfuDiscoveryTimeout))
            {
                // On timeout the handler is detached here, because InitDevice never accepted a
                // device and so never detached it.
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
                throw new DfuDeviceNotDiscoveredException("Timeout while discovering Flow DFU device");
            }
        }

        public void SetDfuMode()
        {
            // Used when the connected device already exposes the DFU service: it only records the
            // address, with no write or scan. A signal at or below RSSI_LIMIT leaves deviceAddress
            // unchanged, which is empty at first.
            if(connectedDevice == null)
                return;

            InitDevice(connectedDevice);
        }

        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            if (!InitDevice(e.Device))
                return;

            // Released once for an accepted device; devices with weak signal are skipped.
            lock (dfuDiscoveredSemaphore)
            {
                // The count check keeps a second accepted device from releasing past the maximum
                // of one, which would throw.
                if (dfuDiscoveredSemaphore.CurrentCount == 0)
                    dfuDiscoveredSemaphore.Release();
            }
        }

        /// <summary>
        /// Returns false for a device whose signal is too weak, which is left alone.
        /// </summary>
        private bool InitDevice(IDevice device)
        {
            var deviceInfo = new BlePeripheral(device);

            // RSSI is reported in negative dBm, so a greater value means a stronger signal; only
            // readings strictly above BaseHeadset.RSSI_LIMIT are accepted.
            if (deviceInfo.Rssi > BaseHeadset.RSSI_LIMIT)
            {
                CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;

                // On iOS the device GUID text serves as the address. Elsewhere the native object's
                // Address property is read by reflection, falling back to an empty string when it
                // is absent.
                if (Device.RuntimePlatform == Device.iOS)
                    deviceAddress = deviceInfo.Device.Id.ToString();
                else
                {
                    deviceAddress = deviceInfo.Device.NativeDevice.GetType().GetProperty("Address")?.GetValue(deviceInfo.Device.NativeDevice, null) as string ?? "";
                }
                return true;
            }
            return false;
        }

        public void StartInstallation(string zipFilePath)
        {
            // Uses whatever deviceAddress holds. Each call creates a new installation and replaces
            // the one AbortInstallation targets.
            dfuInstallation = new DfuInstallation(deviceAddress, zipFilePath);
            dfuInstallation.ProgressChanged += (o, args) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Progress?.Invoke(args.Progress);
                });
            };
            
            dfuInstallation.ErrorOccured += (o, args) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Error?.Invoke((long)args.Error, args.Message);
                });
            };
            
            // Only Completed, Error and Aborted end the run. Completed reports true, Error and
            // Aborted report false, and any other state is ignored.
            dfuInstallation.StateChanged += (o, state) =>
            {
                if (state == DfuState.Completed)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Done?.Invoke(true);
                    });
                }
                else if (state == DfuState.Error || state == DfuState.Aborted)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Done?.Invoke(false);
                    });
                }
            };
            
            dfuInstallation.Start();
        }

        public void AbortInstallation()
        {
            // Does nothing before StartInstallation has been called.
            dfuInstallation?.Abort();
        }
    }
}
