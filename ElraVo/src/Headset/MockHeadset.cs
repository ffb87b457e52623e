/*
 * Simulates a headset in memory so the app runs without Bluetooth hardware. Characteristic values
 * live in byte buffers keyed by UUID string. Reads return these buffers and writes replace them. A
 * write to the stimulation status starts a timed state machine that steps the status forward and
 * reports each change through OnUpdatedCharacteristicValue. Settings are kept as floats and echoed
 * back on request. A one-second timer pushes enabled notifications while connected, and DFU mode
 * hands out a MockDfuDevice.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ElraVo.Headset;

public class MockHeadset : BaseHeadset
{
    private const string MockDeviceSerialNumber = "000000";
    private const string MockDeviceFirmwareRevision = "20221128105949";
    
    /// <summary>
    /// Holds the one pending status transition; cancelling it stops a scheduled step from landing.
    /// </summary>
    private CancellationTokenSource? stateTransitionCancellationTokenSource;
    
    private bool isPeripheralConnected;
    private readonly Dictionary<string, byte[]> characteristicBuffers = new();
    private readonly Dictionary<string, bool> notifyCharacteristics = new();
    private readonly Dictionary<HeadsetSetting, float> settingsValues = new();

    private MockDfuDevice? dfuDevice;
    
    public MockHeadset()
    {
        // Buffers are sized from CHARATERISTIC_SIZES and start zero-filled. Device-info
        // characteristics are skipped here; only serial number and firmware revision are added
        // below.
        foreach (HeadsetCharacteristic charId in Enum.GetValues(typeof(HeadsetCharacteristic))) {
            if (!DEVICE_INFO_UUIDS.ContainsKey(charId)) {
                string key = string.Format(Model.CHARACTERISTIC_ID_FORMAT, (int)charId);
                var size = CHARATERISTIC_SIZES[charId];
                characteristicBuffers.Add(key, new byte[size]);
                notifyCharacteristics.Add(key, false);
            }
        }

        characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]] = new byte[1];
        characteristicBuffers[C[HeadsetCharacteristic.BatteryLevel]] = new byte[] { 50 };
        characteristicBuffers[C[HeadsetCharacteristic.Resistance]] = BitConverter.GetBytes(4000);
        
        characteristicBuffers.Add(C[HeadsetCharacteristic.SerialNumber], System.Text.Encoding.UTF8.GetBytes(MockDeviceSerialNumber));
        characteristicBuffers.Add(C[HeadsetCharacteristic.FirmwareRevision], System.Text.Encoding.UTF8.GetBytes(MockDeviceFirmwareRevision));

        foreach (HeadsetSetting setting in Enum.GetValues(typeof(HeadsetSetting))) {
            if (!settingsValues.ContainsKey(setting)) {
                settingsValues.Add(setting, 0);
            }
        }
        
        SendNotifications();
    }

    public override void InitAdapter()
    {
        // no-op
    }

    protected override bool IsPeripheralConnected()
    {
        return isPeripheralConnected;
    }
    
    public override bool IsBluetoothAvailable()
    {
        return true;
    }

    public override Task ScanForPeripherals()
    {
        DiscoveredConnectableDevices.Clear();
        // Discovery is reported inside this call, so every scan finds the same fake peripheral at
        // once.
        NotifyConnectableDeviceDiscovered(new BasePeripheral { Rssi = -50, Id = "ABC" });
        return Task.CompletedTask;
    }

    public override Task StopScanForPeripherals()
    {
        return Task.CompletedTask;
    }

    public override async Task<bool> Connect(BasePeripheral peripheral)
    {
        await Task.Delay(1000);
        // This is set before OnConnected so that reads and writes made during it see a connected
        // peripheral. Otherwise they would return false or null.
        isPeripheralConnected = true;
        await OnConnected();
        return true;
    }

    public override void CancelConnect() { }
    
    public override int ScanTimeout => 10 * 1000;

    protected override void DisconnectBle()
    {
        // Cancelling first keeps a scheduled status step from firing after disconnect.
        stateTransitionCancellationTokenSource?.Cancel();
        
        DiscoveredConnectableDevices.Clear();
        MeasuredCurrentBuffer = 0;
        isPeripheralConnected = false;
        OnDisconnect();
    }
    
    private short MeasuredCurrentBuffer {
        // A short becomes two bytes in the platform's byte order.
        set => characteristicBuffers[C[HeadsetCharacteristic.MeasuredCurrent]] = BitConverter.GetBytes(value);
    }

    private void ProgressAndNotifyStimulationStatus()
    {
        // Reads the status just stored, reports it, then schedules the next status. That step
        // calls back here after its delay, which forms a chain.
        var newStatus = (HeadsetStimulationStatus)characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]][0];
        
        OnUpdatedCharacteristicValue(C[HeadsetCharacteristic.StimulationStatus], characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]]);

        // Example: SelfDiagnostic becomes WaitForElectrodes after 500–1499 ms. ElectrodesDetected,
        // WaitForUser and UserDetected then follow after 100–299 ms each. UserDetected,
        // CurrentHold, Idle, QuickRampDown and Fault schedule nothing and wait for the next write.
        switch (newStatus) {
            case HeadsetStimulationStatus.WaitForElectrodes:
                MeasuredCurrentBuffer = 0;
                UpdateStimulationStatus(HeadsetStimulationStatus.ElectrodesDetected, new Random().Next(100, 300));
                break;
            case HeadsetStimulationStatus.ElectrodesDetected:
                UpdateStimulationStatus(HeadsetStimulationStatus.WaitForUser, new Random().Next(100, 300));
                break;
            case HeadsetStimulationStatus.WaitForUser:
                MeasuredCurrentBuffer = 0;
                UpdateStimulationStatus(HeadsetStimulationStatus.UserDetected, new Random().Next(100, 300));
                break;
            case HeadsetStimulationStatus.RampUp:
                // GetRampUpTime is treated as seconds, since it is multiplied by 1000 to give the
                // delay in milliseconds.
                UpdateStimulationStatus(HeadsetStimulationStatus.CurrentHold, GetRampUpTime() * 1000);
                break;
            case HeadsetStimulationStatus.RampDown:
                // After a ramp-down, the mock waits 15 s and goes back to WaitForUser, which
                // restarts user detection.
                UpdateStimulationStatus(HeadsetStimulationStatus.WaitForUser, 15 * 1000);
                break;
            case HeadsetStimulationStatus.SelfDiagnostic:
                UpdateStimulationStatus(HeadsetStimulationStatus.WaitForElectrodes, new Random().Next(500, 1500));
                break;
            case HeadsetStimulationStatus.CurrentHold:
                MeasuredCurrentBuffer = 2000;
                break;
            case HeadsetStimulationStatus.Idle:
                MeasuredCurrentBuffer = 0;
                break;
            case HeadsetStimulationStatus.UserDetected:
            case HeadsetStimulationStatus.QuickRampDown:
            case HeadsetStimulationStatus.Fault:
                break;
        }
    }

    /// <summary>
    /// Each call cancels the previous pending transition and replaces its token, so only the newest
    /// scheduled status can land. Callers do not await it, so the delay runs in the background.
    /// </summary>
    private async Task UpdateStimulationStatus(HeadsetStimulationStatus status, int delay)
    {
        stateTransitionCancellationTokenSource?.Cancel();
        stateTransitionCancellationTokenSource = new CancellationTokenSource();
            
        try {
            // On cancellation Task.Delay throws TaskCanceledException, which is caught below, so
            // the status stays unchanged.
            await Task.Delay(delay, stateTransitionCancellationTokenSource.Token);

            characteristicBuffers[C[HeadsetCharacteristic.StimulationStatus]][0] = (byte)status;
            ProgressAndNotifyStimulationStatus();
        }
        catch (TaskCanceledException) {
            /* Exception expected on cancel, do nothing. */
        }
    }

    /// <summary>
    /// Returns false while disconnected and throws ReadWriteException for a key with no buffer. A
    /// status write starts the state machine from the written value.
    /// </summary>
    protected override async Task<bool> WriteCharacteristicValue(string characteristic, byte[] value)
    {
        if (IsPeripheralConnected()) {
            if (!characteristicBuffers.ContainsKey(characteristic)) {
                throw new ReadWriteException("Unknown char " + characteristic);
            }

            await Task.Delay(new Random().Next(10, 100));

            // Simulate the headset sending settings back when the user writes to one of them
            if (characteristic == C[HeadsetCharacteristic.Settings]) {

                // Settings payloads start with the setting id. A one-byte write is a read request,
                // answered with five bytes: the id, then the stored float. Writing the id plus
                // four float bytes stores the value.
                var key = (HeadsetSetting)value[0];
                
                // 1 byte means the user requested the setting value
                if (value.Length == 1) {
                    var valueBytes = BitConverter.GetBytes(settingsValues[key]);
                    var responseBytes = new byte[5];
                    responseBytes[0] = value[0];

                    Array.Copy(valueBytes, 0, responseBytes, 1, 4);
                
                    await Task.Delay(new Random().Next(10, 200));
                    OnUpdatedCharacteristicValue(characteristic, responseBytes);
                }
                // 5 bytes the user wrote to a setting
                else {
                    // The float comes from bytes 1–4; settings writes never touch
                    // characteristicBuffers.
                    var floatValue = BitConverter.ToSingle(value, 1);
                    settingsValues[key] = floatValue;
                }

            }
            else {
                characteristicBuffers[characteristic] = value;

                if (characteristic == C[HeadsetCharacteristic.StimulationStatus]) {
                    ProgressAndNotifyStimulationStatus();
                }
            }
                
            return true;
        }

        return false;
    }

    protected override async Task<byte[]> ReadCharacteristicValue(string characteristic)
    {
        // Also reports the value through OnUpdatedCharacteristicValue, as a device notification
        // would. Returns null while disconnected.
        if (IsPeripheralConnected()) {
            await Task.Delay(new Random().Next(10, 200));
            OnUpdatedCharacteristicValue(characteristic, characteristicBuffers[characteristic]);
            return characteristicBuffers[characteristic];
        }
        return null;
    }

    private void SendNotifications()
    {
        // Every second while connected, pushes each buffer whose notify flag is on. Settings is
        // the exception: it only answers explicit requests.
        System.Reactive.Linq.Observable.Interval(TimeSpan.FromMilliseconds(1000)).Subscribe(_ => {
            if (isPeripheralConnected) {
                foreach (KeyValuePair<string, bool> entry in notifyCharacteristics) {
                    if (entry.Key != C[HeadsetCharacteristic.Settings] && entry.Value) {
                        // OnUpdatedCharacteristicValue might hit the Platform API which involves
                        // fonts and bitmaps, which have to be created on the main thread
                        MainThread.BeginInvokeOnMainThread(() => OnUpdatedCharacteristicValue(entry.Key, characteristicBuffers[entry.Key]));
                    }
                }
            }
        });
    }

    public override Task<bool> SetCharacteristicNotify(string characteristic, bool notify)
    {
        notifyCharacteristics[characteristic] = notify;
        return Task.FromResult(true);
    }
    
    public override async Task<IDfuDevice?> EnterDfuMode()
    {
        // Each call creates a fresh device, which GetDfuDevice returns until ExitDfuMode clears
        // it.
        dfuDevice = new MockDfuDevice();
        await dfuDevice.EnterDfuMode();
        return dfuDevice;
    }

    public override IDfuDevice? GetDfuDevice()
    {
        return dfuDevice;
    }

    public override void ExitDfuMode()
    {
        dfuDevice = null;
    }
}
