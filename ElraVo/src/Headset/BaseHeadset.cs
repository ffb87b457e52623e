/*
 * Holds the platform-independent logic for a Bluetooth LE stimulation headset. Subclasses supply
 * scanning, connecting and raw characteristic reads, writes and notifications, and this base class
 * turns them into typed commands and status tracking. After a platform connect, OnConnected
 * enables notifications, resets the device to Idle, writes the default settings and reads device
 * info before IsConnected turns true. Incoming notifications enter through
 * OnUpdatedCharacteristicValue, which updates the cached properties, completes pending setting
 * reads and drives the stimulation state machine in SetStimulationStatus. Read and write failures
 * caught as ReadWriteException go to HandleReadWriteException, which drops the link and raises
 * OnError, and every event is raised on the main thread.
 */
using System;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Collections.Generic;
using ElraVo.Models;
using System.Diagnostics;

namespace ElraVo.Headset {
  /// <summary>
  /// Subclasses must call OnConnected after a link is up, OnDisconnect when it drops, and
  /// OnUpdatedCharacteristicValue for each notification; the shared state below stays current only
  /// through those calls.
  /// </summary>
  public abstract class BaseHeadset {
  #region Constants
    public const int CONNECTION_TIMEOUT = 20000;
    public const int WRITE_TIMEOUT = 5000;
    public const int READ_TIMEOUT = 7000;

    /// <summary>
    /// Expands the 16-bit service id into the Bluetooth base UUID, so "180A" gives
    /// 0000180A-0000-1000-8000-00805F9B34FB; it reads a const, so static initialization order does
    /// not matter here.
    /// </summary>
    public static string DEVICE_INFO_SERVICE_UUID_FULL = $"0000{DEVICE_INFO_SERVICE_UUID}-0000-1000-8000-00805F9B34FB";
    /// <summary>
    /// Expected payload length in bytes per characteristic. ReadTicket rejects any Ticket payload
    /// that is not 16 bytes, and the Settings size of 5 matches the id byte plus float that
    /// WriteSetting builds and the notification handler requires.
    /// </summary>
    public static Dictionary<HeadsetCharacteristic, int> CHARATERISTIC_SIZES = new Dictionary<HeadsetCharacteristic, int>() {
      { HeadsetCharacteristic.Resistance, 4 },
      { HeadsetCharacteristic.TargetCurrent, 2 },
      { HeadsetCharacteristic.MeasuredCurrent, 2 },
      { HeadsetCharacteristic.StimulationStatus, 1 },
      { HeadsetCharacteristic.BatteryLevel, 1 },
      { HeadsetCharacteristic.Ticket, 16 },
      { HeadsetCharacteristic.ErrorCode, 1 },
      { HeadsetCharacteristic.Sound, 4 },
      { HeadsetCharacteristic.Settings, 5 },
    };

    /// <summary>
    /// Short 16-bit ids of the device information characteristics, expanded by the next field.
    /// </summary>
    public static Dictionary<HeadsetCharacteristic, string> DEVICE_INFO_UUIDS = new Dictionary<HeadsetCharacteristic, string>() {
      { HeadsetCharacteristic.ManufacturerName, "2A29" },
      { HeadsetCharacteristic.SerialNumber, "2A25" },
      { HeadsetCharacteristic.HardwareRevision, "2A27" },
      { HeadsetCharacteristic.FirmwareRevision, "2A26" },
    };

    /// <summary>
    /// Static field initializers run in textual order, so DEVICE_INFO_UUIDS must stay above this
    /// field; if it were moved below, the indexer would run on a null dictionary and type
    /// initialization would throw.
    /// </summary>
    public static Dictionary<HeadsetCharacteristic, string> DEVICE_INFO_UUIDS_FULL = new Dictionary<HeadsetCharacteristic, string>() {
      { HeadsetCharacteristic.ManufacturerName, ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.ManufacturerName]) },
      { HeadsetCharacteristic.SerialNumber, ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.SerialNumber]) },
      { HeadsetCharacteristic.HardwareRevision, ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.HardwareRevision]) },
      { HeadsetCharacteristic.FirmwareRevision, ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.FirmwareRevision]) },
    };

    public const int RSSI_LIMIT = -90;

    /// <summary>
    /// Target current for every mode except LowActive; GetMeasuredCurrentRatio scales it by
    /// 1,000,000, so 0.002 compares against a measured reading of 2000.
    /// </summary>
    public const float MAX_CURRENT = 0.002f;
    /// <summary>
    /// Upper bound for IncreaseTargetCurrent, which allows 1e-6 of float rounding slack above it.
    /// </summary>
    public const float MAX_CURRENT_LIMIT = 0.002f;
    /// <summary>
    /// Evaluates to 1805 (30 × 60 + 5) and is written as the MaxStimulationTime setting by
    /// WriteDefaultSettings.
    /// </summary>
    public const float MAX_STIMULATION_TIME = 30.0f * 60 + 5;
    /// <summary>
    /// Ramp durations divide the target current to give the rates written in WriteDefaultSettings
    /// and RampUp, and multiply the current ratio in GetRampTimeLeft.
    /// </summary>
    public const int RAMP_UP_TIME = 120;
    public const int RAMP_UP_TIME_TINGLE = 120;
    public const int RAMP_DOWN_TIME = 15;
    public const int QUICK_RAMP_DOWN_TIME = 6;

    /// <summary>
    /// Target current for LowActive mode, which scales to 50 in GetMeasuredCurrentRatio.
    /// </summary>
    public const float MAX_CURRENT_LOW_ACTIVE = 50e-6f;

    public const int MIN_TICKET_TIME = 1;

    /// <summary>
    /// The run limit is sent to the headset as a fraction (25 becomes 0.25); the start limit is
    /// checked locally with a strict greater-than, so 25 blocks a start and 26 allows it; the low
    /// warning applies below 50.
    /// </summary>
    public const int MIN_BATTERY_RUN_LIMIT = 25;
    public const int MIN_BATTERY_START_LIMIT = 25;
    public const int BATTERY_LOW_WARNING_LIMIT = 50;

    /// <summary>
    /// Format used by ToFullGuid; {0} receives a four-character id.
    /// </summary>
    public const string FULL_UUID_ID_FORMAT = "0000{0}-0000-1000-8000-00805F9B34FB";
    public const string DEVICE_INFO_SERVICE_UUID = "180A";
  #endregion
  #region Events
    /// <summary>
    /// Every event below is raised only through its Notify helper, which posts the invocation to
    /// the main thread, so handlers run after the state change that caused them and outside the
    /// caller's stack.
    /// </summary>
    public delegate void StimulationStartedEventHandler();
    public event StimulationStartedEventHandler StimulationStarted;

    /// <summary>
    /// Reuses the parameterless started delegate type; raised once when a ramp down or quick ramp
    /// down begins.
    /// </summary>
    public event StimulationStartedEventHandler StimulationRampDown;

    public delegate void StimulationStoppedEventHandler();
    public event StimulationStoppedEventHandler StimulationStopped;

    public delegate void StimulationStatusChangedEventHandler(HeadsetStimulationStatus status);
    public event StimulationStatusChangedEventHandler StimulationStatusChanged;

    public delegate void BatteryLevelChangedEventHandler(byte batteryLevel);
    public event BatteryLevelChangedEventHandler BatteryLevelChanged;

    public delegate void ResistanceChangedEventHandler(int resistance);
    public event ResistanceChangedEventHandler ResistanceChanged;

    /// <summary>
    /// reportedCurrent is what a special mode chooses to show (the raw value when there is none);
    /// actualCurrent is always the raw headset reading.
    /// </summary>
    public delegate void CurrentChangedEventHandler(short reportedCurrent, short actualCurrent);
    public event CurrentChangedEventHandler CurrentChanged;

    public delegate void ConnectableDeviceDiscoveredEventHandler(BasePeripheral peripheral);
    public event ConnectableDeviceDiscoveredEventHandler ConnectableDeviceDiscovered;

    public delegate void DeviceDiscoveredEventHandler(BasePeripheral peripheral);
    public event DeviceDiscoveredEventHandler DeviceDiscovered;

    public delegate void DisconnectedEventHandler();
    public event DisconnectedEventHandler Disconnected;

    public delegate void ErrorEventHandler(HeadsetErrorCode error, string message);
    /// <summary>
    /// The message is never null when raised, since NotifyError substitutes an empty string.
    /// </summary>
    public event ErrorEventHandler OnError;
  #endregion
  #region Properties
    /// <summary>
    /// Changed only by SetStimulationStatus, which also runs the transition side effects.
    /// </summary>
    public HeadsetStimulationStatus StimulationStatus { get; private set; }
    /// <summary>
    /// Written from notifications, in OnConnected and on a BatteryLow fault; a failed read stores
    /// 0, which fails IsBatteryEnoughToStart.
    /// </summary>
    public byte BatteryLevel { get; private set; }
    public int Resistance { get; private set; }
    /// <summary>
    /// Holds the reported current, which a special mode may replace, so it is not necessarily the
    /// raw reading.
    /// </summary>
    public short MeasuredCurrent { get; protected set; }
    public string DeviceModelName {
      get { return Model.ModelName; }
    }
    public string DeviceSerialNumber { get; private set; } = "";
    public string DeviceFirmwareRevision { get; private set; } = "";
    public HeadsetErrorCode LastError { get; private set; }
    /// <summary>
    /// Re-entrancy flags held for the duration of StartWaitingForElectrodes and
    /// StartWaitingForUser; a second call while one is set returns at once without waiting for the
    /// first to finish.
    /// </summary>
    public bool IsStartingWaitingForElectrodes { get; private set; }
    public bool IsStartingWaitingForUser { get; private set; }
    /// <summary>
    /// Set by RampUp; selects the tingle ramp time and stopwatch, and makes SetStimulationStatus
    /// ramp down as soon as CurrentHold is reached.
    /// </summary>
    public bool IsTingling { get; private set; }

    private bool isConnecting;
    public bool IsConnecting {
      get { return isConnecting; }
      protected set { isConnecting = value; }
    }

    private bool isConnectedAndInited;
    /// <summary>
    /// True only after OnConnected has finished and while the platform still reports the peripheral
    /// as connected, so a dropped link reads false even before OnDisconnect runs.
    /// </summary>
    public bool IsConnected {
      get { return isConnectedAndInited && IsPeripheralConnected(); }
      private set {
        isConnectedAndInited = value;
        // A completed connection ends the connecting phase; setting false leaves IsConnecting as
        // it is.
        if (value) IsConnecting = false;
      }
    }

    /// <summary>
    /// The stimulation clock times normal ramps and the tingle clock times tingle ramps; both
    /// restart at RampUp and stop at ramp down or stop, and only ResetStimulationStopwatch zeroes
    /// them.
    /// </summary>
    private Stopwatch StimulationStopwatch { get; } = new Stopwatch();
    private Stopwatch TingleStopwatch { get; } = new Stopwatch();
    public List<BasePeripheral> DiscoveredConnectableDevices { get; private set; }

    /// <summary>
    /// True whenever the platform's GetDfuDevice returns an object.
    /// </summary>
    public bool IsInDfuMode {
      get { return GetDfuDevice() != null; }
    }

    #region Stimulation mode
    public HeadsetStimulationModes StimulationMode {
      get { return stimulationMode; }
    }

    private ISpecialStimulationMode specialStimulationMode;
    private HeadsetStimulationModes stimulationMode;
    /// <summary>
    /// Settings are rewritten only when the mode actually changes, but the special mode object is
    /// rebuilt on every call, so calling again with Sham replaces any existing Sham state.
    /// </summary>
    public async Task SetStimulationMode(HeadsetStimulationModes value) {
      var shouldWriteSettings = stimulationMode != value;
      stimulationMode = value;

      // Only Sham has a special mode; for every other mode the default paths in
      // WriteDefaultSettings, RampUp, RampDown and the current handler are used.
      specialStimulationMode = value == HeadsetStimulationModes.Sham ? new ShamStimulationMode(this) : null;

      if (shouldWriteSettings) {
        await WriteDefaultSettings();
      }
    }

    public string StimulationModeString {
      get {
        switch (StimulationMode) {
          case HeadsetStimulationModes.Active:
            return "active";
          case HeadsetStimulationModes.LowActive:
            return "low-active";
          case HeadsetStimulationModes.Sham:
            return "sham";
          case HeadsetStimulationModes.Zero:
            return "zero";
        }
        // Fallback for enum values without a case; the string carries the value as the enum
        // formats it.
        return $"unexpected stimulation mode: {StimulationMode}";
      }
    }

    /// <summary>
    /// Sends one setting write and does not report whether it succeeded.
    /// </summary>
    public async Task SetMaxStimulationTime(float time) {
      await WriteSetting(HeadsetSetting.MaxStimulationTime, time);
    }

    /// <summary>
    /// Round trip through ReadSetting; resolves once the headset answers on the Settings
    /// notification.
    /// </summary>
    public async Task<float> GetMaxStimulationTime() {
      return await ReadSetting(HeadsetSetting.MaxStimulationTime);
    }
    #endregion

    /// <summary>
    /// Supplies the model name and characteristic UUID map; changing it redirects every read, write
    /// and notification match that goes through C.
    /// </summary>
    public HeadsetModel Model = HeadsetModel.Fl100;

    /// <summary>
    /// Characteristic-to-UUID lookup for the current Model; indexing with a characteristic missing
    /// from the map throws KeyNotFoundException.
    /// </summary>
    protected Dictionary<HeadsetCharacteristic, string> C {
      get { return Model.CharacteristicUuids; }
    }

  #endregion
    protected BaseHeadset() {
      DiscoveredConnectableDevices = new List<BasePeripheral>();
    }

    /// <summary>
    /// Central state machine in which a repeated identical status is ignored. The new status is
    /// stored first, then any WaitForStatusChange waiter is completed, then the transition side
    /// effects run, and StimulationStatusChanged is posted last.
    /// </summary>
    public async Task SetStimulationStatus(HeadsetStimulationStatus newStatus) {
      if (StimulationStatus != newStatus) {
        var previousStatus = StimulationStatus;
        StimulationStatus = newStatus;

        // Completed before the side effects below, which may await device reads, so a waiter is
        // not delayed by them; TrySetResult does nothing on an already completed source.
        waitForStatusChangeCompletion?.TrySetResult(newStatus);

        // Entering RampUp starts the clock chosen by IsTingling; Restart zeroes it, so each ramp
        // up counts from zero.
        if (newStatus == HeadsetStimulationStatus.RampUp) {
          if (IsTingling) {
            TingleStopwatch.Restart();
          }
          else {
            StimulationStopwatch.Restart();
          }
          NotifyStimulationStarted();
        }
        else if (disconnectWhenTakenOff && newStatus != HeadsetStimulationStatus.UserDetected && previousStatus == HeadsetStimulationStatus.UserDetected) {
          DisconnectBle();
          disconnectWhenTakenOff = false;
        }
        else if (newStatus == HeadsetStimulationStatus.WaitForElectrodes || newStatus == HeadsetStimulationStatus.WaitForUser || newStatus == HeadsetStimulationStatus.Fault || newStatus == HeadsetStimulationStatus.Unknown) {
          if (previousStatus == HeadsetStimulationStatus.RampDown || previousStatus == HeadsetStimulationStatus.QuickRampDown) {
            specialStimulationMode?.OnStimulationStopped();
            IsTingling = false;
            StimulationStopwatch.Stop();
            TingleStopwatch.Stop();
            NotifyStimulationStopped();
          }
        }

        switch (newStatus) {
          case HeadsetStimulationStatus.Fault:
            // The reason for a fault is read from the headset; a BatteryLow fault also refreshes
            // BatteryLevel so the cached level matches the fault.
            LastError = await ReadErrorCode();
            if (LastError == HeadsetErrorCode.BatteryLow) {
              BatteryLevel = await ReadBatteryLevel();
            }
            NotifyError(LastError);
            break;
          case HeadsetStimulationStatus.RampDown:
          case HeadsetStimulationStatus.QuickRampDown:
            // Moving between RampDown and QuickRampDown does not announce the ramp down again;
            // only the first entry stops the clocks and notifies.
            if (previousStatus != HeadsetStimulationStatus.RampDown && previousStatus != HeadsetStimulationStatus.QuickRampDown) {
              StimulationStopwatch.Stop();
              TingleStopwatch.Stop();
              NotifyStimulationRampDown();
            }
            break;
          case HeadsetStimulationStatus.CurrentHold:
            // A tingle is a ramp up that turns into a ramp down as soon as it reaches the hold
            // current.
            if (IsTingling) {
              await RampDown();
            }

            if (specialStimulationMode != null) {
              await specialStimulationMode.OnCurrentHold();
            }
            break;
        }

        NotifyStimulationStatusChanged(newStatus);
      }
    }

    /// <summary>
    /// Does nothing outside Sham mode.
    /// </summary>
    public async Task StartEndSequence() {
      if (specialStimulationMode != null) {
        await specialStimulationMode.StartEndSequence();
      }
    }

    #region Platform specific methods
    public abstract bool IsBluetoothAvailable();
    public abstract int ScanTimeout { get; }

    public abstract void InitAdapter();

    protected abstract bool IsPeripheralConnected();

    public abstract Task<bool> Connect(BasePeripheral peripheral);
    public abstract void CancelConnect();
    /// <summary>
    /// Drops the link without telling the headset; Disconnect writes Idle first when connected.
    /// </summary>
    protected abstract void DisconnectBle();
    public abstract Task ScanForPeripherals();
    public abstract Task StopScanForPeripherals();

    // Characteristics
    protected abstract Task<byte[]> ReadCharacteristicValue(string characteristic);
    /// <summary>
    /// Callers here treat both a false result and a thrown ReadWriteException as a failed write.
    /// </summary>
    protected abstract Task<bool> WriteCharacteristicValue(string characteristic, byte[] value);

    public abstract Task<bool> SetCharacteristicNotify(string characteristic, bool notify);

    public abstract Task<IDfuDevice> EnterDfuMode();
    public abstract IDfuDevice GetDfuDevice();
    public abstract void ExitDfuMode();
    #endregion

    /// <summary>
    /// LowActive uses 50e-6 and every other mode, Sham and Zero included, uses MAX_CURRENT.
    /// </summary>
    public float GetTargetCurrent() {
      float targetCurrent = MAX_CURRENT;

      if (StimulationMode == HeadsetStimulationModes.LowActive) {
        targetCurrent = MAX_CURRENT_LOW_ACTIVE;
      }

      return targetCurrent;
    }

    #region Properties
    /// <summary>
    /// Estimates the remaining ramp time from how far the measured current is from the target.
    /// Example in Active mode with MeasuredCurrent 1000: the ratio is 1000 / 2000 = 0.5, so RampUp
    /// leaves 0.5 × 120 = 60 and RampDown 0.5 × 15 = 7.5; other statuses give 0.
    /// </summary>
    public double GetRampTimeLeft() {
      var ratio = GetMeasuredCurrentRatio();
      switch (StimulationStatus) {
        case HeadsetStimulationStatus.RampUp:
          return (1 - ratio) * GetRampUpTime();
        case HeadsetStimulationStatus.RampDown:
          return ratio * RAMP_DOWN_TIME;
        case HeadsetStimulationStatus.QuickRampDown:
          return ratio * QUICK_RAMP_DOWN_TIME;
      }
      return 0;
    }

    public int GetRampUpTime() {
      return IsTingling ? RAMP_UP_TIME_TINGLE : RAMP_UP_TIME;
    }

    public double GetMeasuredCurrentRatio() {
      // The target is multiplied by 1,000,000 to match the measured-current scale, and the ratio
      // uses MeasuredCurrent, which a special mode may have replaced.
      return ((double)MeasuredCurrent) / (GetTargetCurrent() * 1000000);
    }

    /// <summary>
    /// Requires a completed connection, a detected user and a battery level above
    /// MIN_BATTERY_START_LIMIT.
    /// </summary>
    public bool IsRampUpAllowed() {
      return IsConnected && StimulationStatus == HeadsetStimulationStatus.UserDetected && IsBatteryEnoughToStart();
    }

    public bool IsBatteryEnoughToStart() {
      return BatteryLevel > MIN_BATTERY_START_LIMIT;
    }

    public bool IsBatteryLow() {
      return BatteryLevel < BATTERY_LOW_WARNING_LIMIT;
    }

    public bool AreElectrodesDetected() {
      // Only WaitForUser and UserDetected count; the ElectrodesDetected status itself returns
      // false here.
      return IsConnected && (StimulationStatus == HeadsetStimulationStatus.WaitForUser || StimulationStatus == HeadsetStimulationStatus.UserDetected);
    }

    public bool IsStimulating {
      get { return StimulationStatus == HeadsetStimulationStatus.RampUp || StimulationStatus == HeadsetStimulationStatus.CurrentHold || StimulationStatus == HeadsetStimulationStatus.RampDown || StimulationStatus == HeadsetStimulationStatus.QuickRampDown; }
    }

    public bool IsRamping {
      get { return StimulationStatus == HeadsetStimulationStatus.RampUp || StimulationStatus == HeadsetStimulationStatus.RampDown || StimulationStatus == HeadsetStimulationStatus.QuickRampDown; }
    }

    public bool IsRampingDown {
      get { return StimulationStatus == HeadsetStimulationStatus.RampDown || StimulationStatus == HeadsetStimulationStatus.QuickRampDown; }
    }

    public bool IsRampingUp {
      // True for every status except the two ramp-down ones, idle and waiting states included, so
      // check IsRamping first when that distinction matters.
      get { return !IsRampingDown; }
    }

    public bool IsWaitingForUser() {
      return StimulationStatus == HeadsetStimulationStatus.WaitForUser;
    }
    #endregion

    /// <summary>
    /// Current and ramp time are taken from the mode and IsTingling at call time. In Active mode
    /// without tingle the rates are 0.002 / 120 ≈ 1.67e-5, 0.002 / 15 ≈ 1.33e-4 and 0.002 / 6 ≈
    /// 3.33e-4. A write that throws disconnects through HandleReadWriteException, and the remaining
    /// writes are still attempted.
    /// </summary>
    private async Task WriteDefaultSettings() {
      var targetCurrent = GetTargetCurrent();
      var rampUpTime = GetRampUpTime();

      if (specialStimulationMode != null) {
        await specialStimulationMode.WriteDefaultSettings();
      }
      else {
        await WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
        await WriteSetting(HeadsetSetting.CurrentRampUpRate, targetCurrent / rampUpTime);
        await WriteSetting(HeadsetSetting.CurrentRampDownRate, targetCurrent / RAMP_DOWN_TIME);
        await WriteSetting(HeadsetSetting.CurrentQuickRampDown, targetCurrent / QUICK_RAMP_DOWN_TIME);
      }

      // Flags such as SkipElectrodeDetection and DisableTickets are sent as floats too, since
      // every setting uses the same 5-byte layout.
      await WriteSetting(HeadsetSetting.UserDetectedThresholdResistance, 4e6f);
      await WriteSetting(HeadsetSetting.BatteryLowerProtectionLimit, ((float)MIN_BATTERY_RUN_LIMIT) / 100);

      await WriteSetting(HeadsetSetting.SkipElectrodeDetection, 0);

      await WriteSetting(HeadsetSetting.DisableTickets, 1);
      await WriteSetting(HeadsetSetting.MinTicketTime, MIN_TICKET_TIME);

      await WriteSetting(HeadsetSetting.MaxStimulationTime, MAX_STIMULATION_TIME);
    }

    /// <summary>
    /// Settings notifications must be on for ReadSetting to get its reply, which is why OnConnected
    /// runs this before writing settings.
    /// </summary>
    private async Task SetNotifications() {
      await SetCharacteristicNotify(C[HeadsetCharacteristic.BatteryLevel], true);
      await SetCharacteristicNotify(C[HeadsetCharacteristic.StimulationStatus], true);
      await SetCharacteristicNotify(C[HeadsetCharacteristic.MeasuredCurrent], true);
      await SetCharacteristicNotify(C[HeadsetCharacteristic.Resistance], true);
      await SetCharacteristicNotify(C[HeadsetCharacteristic.Ticket], true);
      await SetCharacteristicNotify(C[HeadsetCharacteristic.Settings], true);
    }

    /// <summary>
    /// LastError and any deferred disconnect from an earlier session are cleared first. IsConnected
    /// is set only after every step has run, so connected checks such as IsRampUpAllowed fail
    /// during setup, and its setter also clears IsConnecting.
    /// </summary>
    protected async Task OnConnected() {
      LastError = HeadsetErrorCode.NoError;
      disconnectWhenTakenOff = false;

      await ReadStimulationStatus();
      await SetNotifications();
      await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
      await WriteDefaultSettings();

      DeviceSerialNumber = await ReadDeviceSerialNumber();
      DeviceFirmwareRevision = await ReadDeviceFirmwareRevision();
      BatteryLevel = await ReadBatteryLevel();
      IsConnected = true;

      App.AppManager.TrackingManager.TrackHeadsetConnected(DeviceSerialNumber, DeviceModelName);
    }

    /// <summary>
    /// Clears the connection flags first, so anything triggered by the notifications below already
    /// sees the headset as disconnected.
    /// </summary>
    protected void OnDisconnect() {
      IsConnecting = false;
      IsConnected = false;
      disconnectWhenTakenOff = false;
      // A ramp down is ended by the Unknown status below, which stops the clocks and notifies.
      if (IsStimulating && !IsRampingDown) {
        StimulationStopwatch.Stop();
        TingleStopwatch.Stop();
        NotifyStimulationStopped();
      }
      SetStimulationStatus(HeadsetStimulationStatus.Unknown);
      NotifyDisconnected();
    }

    /// <summary>
    /// Asks the headset to go Idle only when fully connected; the write result is not checked and
    /// the link is dropped either way.
    /// </summary>
    public async Task Disconnect() {
      if (IsConnected) {
        await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
      }

      DisconnectBle();
    }

    private bool disconnectWhenTakenOff = false;
    /// <summary>
    /// While the user wears the headset (UserDetected) the disconnect is deferred until
    /// SetStimulationStatus sees the status leave UserDetected; otherwise it disconnects now. From
    /// WaitForUser it first waits 1.5 seconds so a status change already on its way can land before
    /// the check.
    /// </summary>
    public async Task DisconnectWhenTakenOff() {
      if (IsConnected) {
        if (StimulationStatus == HeadsetStimulationStatus.WaitForUser) {
          await Task.Delay(1500);
        }

        if (StimulationStatus != HeadsetStimulationStatus.UserDetected) {
          await Disconnect();
        }
        else {
          disconnectWhenTakenOff = true;
        }
      }
    }

    protected async Task OnUpdatedCharacteristicValue(string characteristic, byte[] bytes) {
      if (characteristic == C[HeadsetCharacteristic.BatteryLevel]) {
        // Only the first byte is used.
        BatteryLevel = bytes[0];
        NotifyBatteryLevelChanged(BatteryLevel);
      }
      else if (characteristic == C[HeadsetCharacteristic.Ticket]) {
        new HeadsetTicket(bytes);
      }
      else if (characteristic == C[HeadsetCharacteristic.StimulationStatus]) {
        // The raw byte is cast to the enum; values without a named member pass through as numbers.
        var newStatus = (HeadsetStimulationStatus)bytes[0];
        await SetStimulationStatus(newStatus);
      }
      else if (characteristic == C[HeadsetCharacteristic.Resistance]) {
        // BitConverter throws ArgumentException for fewer than 4 bytes; the error is tracked and
        // the previous Resistance is kept.
        try {
          Resistance = BitConverter.ToInt32(bytes, 0);
          NotifyResistanceChanged(Resistance);
        }
        catch (ArgumentException) {
          var message = $"Error reading resistance. Expected {sizeof(int)} bytes, got {bytes.Length}";
          App.AppManager.TrackingManager.TrackError(new Exception(message), true);
        }
      }
      else if (characteristic == C[HeadsetCharacteristic.MeasuredCurrent]) {
        try {
          var measuredCurrent = BitConverter.ToInt16(bytes, 0);
          // The special mode sees the raw value first and may substitute what is reported; without
          // one, both arguments of CurrentChanged are the raw reading.
          specialStimulationMode?.OnMeasuredCurrent(measuredCurrent);
          MeasuredCurrent = specialStimulationMode?.GetCurrentToReport(measuredCurrent) ?? measuredCurrent;
          NotifyCurrentChanged(MeasuredCurrent, measuredCurrent);
        }
        catch (Exception) {
          var message = $"Error reading measured current. Expected {sizeof(short)} bytes, got {bytes.Length}";
          App.AppManager.TrackingManager.TrackError(new Exception(message), true);
        }
      }
      else if (characteristic == C[HeadsetCharacteristic.Settings] && bytes.Length == 5) {
        var setting = (HeadsetSetting)bytes[0];
        var value = BitConverter.ToSingle(bytes, 1);

        if (waitForSettingReadCompletions.ContainsKey(setting) && waitForSettingReadCompletions[setting] != null) {
          waitForSettingReadCompletions[setting].TrySetResult(value);
        }
      }
    }

    #region I/O
    /// <summary>
    /// The read helpers return a sentinel on failure: 0 here, -32768 for short and int.MinValue for
    /// int. A null result only leaves the sentinel, while a thrown ReadWriteException also
    /// disconnects and raises OnError.
    /// </summary>
    protected async Task<byte> ReadByteCharacteristicValue(string characteristic) {
      byte value = 0x00;
      try {
        var bytes = await ReadCharacteristicValue(characteristic);
        if (bytes != null) {
          value = bytes[0];
        }
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }
      return value;
    }

    protected async Task<short> ReadShortCharacteristicValue(string characteristic) {
      short value = -32768;
      try {
        var bytes = await ReadCharacteristicValue(characteristic);
        if (bytes != null) {
          value = BitConverter.ToInt16(bytes, 0);
        }
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }
      return value;
    }

    protected async Task<int> ReadIntCharacteristicValue(string characteristic) {
      var value = int.MinValue;
      try {
        var bytes = await ReadCharacteristicValue(characteristic);
        if (bytes != null) {
          value = BitConverter.ToInt32(bytes, 0);
        }
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }
      return value;
    }
    #endregion
  #region Write setting
    /// <summary>
    /// Encodes a setting as 5 bytes, the setting id followed by the float in BitConverter's
    /// platform byte order; returns false when the write returns false or throws.
    /// </summary>
    public async Task<bool> WriteSetting(HeadsetSetting setting, float value) {
      var bytes = new byte[5];

      bytes[0] = (byte)setting;

      var valueBytes = BitConverter.GetBytes(value);
      for (var i = 0; i < 4; i++) {
        bytes[1 + i] = valueBytes[i];
      }

      var written = false;
      try {
        written = await WriteCharacteristicValue(C[HeadsetCharacteristic.Settings], bytes);
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }
      return written;
    }

    /// <summary>
    /// One pending completion per setting id; a newer ReadSetting for the same id replaces the
    /// entry, so the reply resolves only the latest caller.
    /// </summary>
    protected Dictionary<HeadsetSetting, TaskCompletionSource<float>> waitForSettingReadCompletions = new Dictionary<HeadsetSetting, TaskCompletionSource<float>>();

    /// <summary>
    /// Requests a setting by writing its id alone and then awaits the headset's 5-byte Settings
    /// notification, with no timeout of its own; returns 0 when the request cannot be written.
    /// </summary>
    public async Task<float> ReadSetting(HeadsetSetting setting) {
      float value = 0;

      var bytes = new byte[] { (byte)setting };

      // The wait is set up before the request goes out: the reply can come before the write
      // returns (MockHeadset sends it from inside the write).
      waitForSettingReadCompletions[setting] = new TaskCompletionSource<float>();
      var waitForCompletionTask = waitForSettingReadCompletions[setting].Task;

      var written = false;
      try {
        written = await WriteCharacteristicValue(C[HeadsetCharacteristic.Settings], bytes);
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }

      if (written) {
        await waitForCompletionTask;
        value = waitForCompletionTask.Result;
      }
      else {
        // A false write result takes the same failure path as a thrown one, which disconnects.
        HandleReadWriteException(new ReadWriteException("Failed to read setting: " + setting.ToString()));
      }

      return value;
    }
  #endregion
  #region Stimulation status
    /// <summary>
    /// StimulationStatus is not changed here; it moves only when SetStimulationStatus runs, which
    /// OnUpdatedCharacteristicValue does for status notifications.
    /// </summary>
    public async Task<bool> WriteStimulationStatus(HeadsetStimulationStatus newStatus) {
      var bytes = new byte[] { (byte)newStatus };

      var written = false;
      try {
        written = await WriteCharacteristicValue(C[HeadsetCharacteristic.StimulationStatus], bytes);
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }
      return written;
    }

    /// <summary>
    /// Returns Unknown on failure. A null payload is thrown as ReadWriteException and caught right
    /// here, so it also disconnects, and the result is never stored in StimulationStatus.
    /// </summary>
    public async Task<HeadsetStimulationStatus> ReadStimulationStatus() {
      var status = HeadsetStimulationStatus.Unknown;

      try {
        var bytes = await ReadCharacteristicValue(C[HeadsetCharacteristic.StimulationStatus]);
        if (bytes != null) {
          status = (HeadsetStimulationStatus)bytes[0];
        }
        else {
          throw new ReadWriteException("Failed to read stimulation status");
        }
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }

      return status;
    }
  #endregion
  #region Ticket
    /// <summary>
    /// Returns null unless exactly 16 bytes arrive; a wrong length disconnects like any read
    /// failure.
    /// </summary>
    public async Task<HeadsetTicket> ReadTicket() {
      HeadsetTicket ticket = null;

      try {
        var bytes = await ReadCharacteristicValue(C[HeadsetCharacteristic.Ticket]);
        if (bytes != null && bytes.Length == CHARATERISTIC_SIZES[HeadsetCharacteristic.Ticket]) {
          ticket = new HeadsetTicket(bytes);
        }
        else {
          throw new ReadWriteException("Invalid ticket length");
        }
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }

      return ticket;
    }

    public async Task<bool> WriteTicket(HeadsetTicket ticket) {
      var written = false;
      try {
        written = await WriteCharacteristicValue(C[HeadsetCharacteristic.Ticket], ticket.GetBytes());
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }
      return written;
    }
  #endregion
  #region Helper method
    /// <summary>
    /// Four-character ids expand into the base UUID format with their case unchanged; any other
    /// string is only upper-cased.
    /// </summary>
    public static string ToFullGuid(string stringId) {
      if (stringId.Length == 4) {
        return string.Format(FULL_UUID_ID_FORMAT, stringId);
      }
      return stringId.ToUpper();
    }

    /// <summary>
    /// Shared failure path for the I/O helpers: it logs to the console, drops the link and raises
    /// ReadWriteFailure with the message and stack trace.
    /// </summary>
    protected void HandleReadWriteException(ReadWriteException readWriteException) {
      Console.WriteLine(readWriteException.Message);
      Console.WriteLine(readWriteException.StackTrace);
      DisconnectBle();
      NotifyError(HeadsetErrorCode.ReadWriteFailure, readWriteException.Message + ", " + readWriteException.StackTrace);
    }

    protected void NotifyConnectableDeviceDiscovered(BasePeripheral peripheral) {
      // The device is recorded on the calling thread immediately, and only the event is deferred
      // to the main thread.
      DiscoveredConnectableDevices.Add(peripheral);

      MainThread.BeginInvokeOnMainThread(() => { ConnectableDeviceDiscovered?.Invoke(peripheral); });
    }

    protected void NotifyDeviceDiscovered(BasePeripheral peripheral) {
      MainThread.BeginInvokeOnMainThread(() => { DeviceDiscovered?.Invoke(peripheral); });
    }

    protected void NotifyStimulationStarted() {
      MainThread.BeginInvokeOnMainThread(() => { StimulationStarted?.Invoke(); });
    }

    protected void NotifyStimulationRampDown() {
      MainThread.BeginInvokeOnMainThread(() => { StimulationRampDown?.Invoke(); });
    }

    protected void NotifyStimulationStopped() {
      MainThread.BeginInvokeOnMainThread(() => { StimulationStopped?.Invoke(); });
    }

    protected void NotifyStimulationStatusChanged(HeadsetStimulationStatus status) {
      MainThread.BeginInvokeOnMainThread(() => { StimulationStatusChanged?.Invoke(status); });
    }

    protected void NotifyDisconnected() {
      MainThread.BeginInvokeOnMainThread(() => { Disconnected?.Invoke(); });
    }

    protected void NotifyError(HeadsetErrorCode error, string message = null) {
      MainThread.BeginInvokeOnMainThread(() => { OnError?.Invoke(error, message ?? ""); });
    }

    protected void NotifyBatteryLevelChanged(byte batteryLevel) {
      MainThread.BeginInvokeOnMainThread(() => { BatteryLevelChanged?.Invoke(batteryLevel); });
    }

    protected void NotifyResistanceChanged(int resistance) {
      // Also assigns Resistance, so a subclass can call this directly with a new reading.
      Resistance = resistance;
      MainThread.BeginInvokeOnMainThread(() => { ResistanceChanged?.Invoke(resistance); });
    }

    protected void NotifyCurrentChanged(short reportedCurrent, short actualCurrent) {
      MainThread.BeginInvokeOnMainThread(() => { CurrentChanged?.Invoke(reportedCurrent, actualCurrent); });
    }
  #endregion
    /// <summary>
    /// A single shared slot: each WaitForStatusChange call replaces it, so only the latest waiter
    /// is completed by the next status change.
    /// </summary>
    protected TaskCompletionSource<HeadsetStimulationStatus> waitForStatusChangeCompletion;

    /// <summary>
    /// Resolves with the next status that differs from the current one; arm it before sending the
    /// write that causes the change, as the Start methods do.
    /// </summary>
    public async Task<HeadsetStimulationStatus> WaitForStatusChange() {
      waitForStatusChangeCompletion = new TaskCompletionSource<HeadsetStimulationStatus>();
      var waitForStatusChangeTask = waitForStatusChangeCompletion.Task;
      await waitForStatusChangeTask;
      return waitForStatusChangeTask.Result;
    }

    /// <summary>
    /// Brings the headset into an electrode-waiting state. A status already waiting or further
    /// along returns at once, and a Fault is first cleared with Idle. From Unknown or Idle it runs
    /// a self-diagnostic and waits for its outcome; the final read must be one of the four accepted
    /// states or StimulationStatusException is thrown.
    /// </summary>
    public async Task StartWaitingForElectrodes() {
      if (IsStartingWaitingForElectrodes) {
        return;
      }

      IsStartingWaitingForElectrodes = true;

      try {
        var status = await ReadStimulationStatus();
        if (status == HeadsetStimulationStatus.WaitForElectrodes || status == HeadsetStimulationStatus.ElectrodesDetected || status == HeadsetStimulationStatus.WaitForUser || status == HeadsetStimulationStatus.UserDetected) {
          return;
        }

        if (status == HeadsetStimulationStatus.Fault) {
          await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
        }

        status = await ReadStimulationStatus();
        if (status == HeadsetStimulationStatus.Unknown || status == HeadsetStimulationStatus.Idle) {
          // An Unknown or Idle status is resolved by a self-diagnostic. The first change is expected to be
          // SelfDiagnostic and the second its outcome, so two status changes are awaited. The wait is
          // armed before the write, so a change reported before the write returns is not missed.
          var statusChange = WaitForStatusChange();
          await WriteStimulationStatus(HeadsetStimulationStatus.SelfDiagnostic);

          status = await statusChange;
          if (status == HeadsetStimulationStatus.SelfDiagnostic) {
            status = await WaitForStatusChange();
            if (status == HeadsetStimulationStatus.Fault) {
              throw new StimulationStatusException("Fault from self-diagnostic");
            }
          }
        }
        else if (status == HeadsetStimulationStatus.Fault && LastError == HeadsetErrorCode.ChargerConnected) {
          throw new ChargerConnectedException("Charger connected while trying to wait for electrodes.");
        }

        status = await ReadStimulationStatus();

        if (status != HeadsetStimulationStatus.WaitForElectrodes && status != HeadsetStimulationStatus.ElectrodesDetected && status != HeadsetStimulationStatus.WaitForUser && status != HeadsetStimulationStatus.UserDetected) {
          throw new StimulationStatusException("Failed to wait for electrodes. Status is " + status.ToString());
        }
      }
      finally {
        // Runs on every exit, early returns and exceptions included, so the guard never stays set.
        IsStartingWaitingForElectrodes = false;
      }
    }

    /// <summary>
    /// Same pattern as StartWaitingForElectrodes: accepted states return at once, a Fault is
    /// cleared with Idle, and from ElectrodesDetected a WaitForUser request is sent and its status
    /// change awaited before the final check.
    /// </summary>
    public async Task StartWaitingForUser() {
      if (IsStartingWaitingForUser) {
        return;
      }
      IsStartingWaitingForUser = true;

      try {
        var status = await ReadStimulationStatus();
        if (status == HeadsetStimulationStatus.UserDetected || status == HeadsetStimulationStatus.WaitForUser) {
          return;
        }

        if (status == HeadsetStimulationStatus.Fault) {
          await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
        }

        status = await ReadStimulationStatus();

        if (status == HeadsetStimulationStatus.ElectrodesDetected) {
          var statusChange = WaitForStatusChange();
          await WriteStimulationStatus(HeadsetStimulationStatus.WaitForUser);
          // The awaited value is overwritten by the fresh read below, which decides the outcome.
          status = await statusChange;
        }
        else if (status == HeadsetStimulationStatus.Fault && LastError == HeadsetErrorCode.ChargerConnected) {
          throw new ChargerConnectedException("Charger connected while trying to wait for user.");
        }

        status = await ReadStimulationStatus();
        if (status != HeadsetStimulationStatus.WaitForUser && status != HeadsetStimulationStatus.UserDetected) {
          throw new StimulationStatusException("Failed to wait for user. Status is " + status.ToString());
        }
      }
      finally {
        IsStartingWaitingForUser = false;
      }
    }

    /// <summary>
    /// IsTingling is set first so GetRampUpTime and the stopwatch choice in SetStimulationStatus
    /// follow it. The ramp rate is rewritten just before starting because tingle and normal ramps
    /// take their time from different constants.
    /// </summary>
    public async Task RampUp(bool isTingling = false) {
      IsTingling = isTingling;

      var status = await ReadStimulationStatus();
      if (status == HeadsetStimulationStatus.UserDetected) {

        if (specialStimulationMode != null) {
          await specialStimulationMode.OnRampUp();
        }
        else {
          var rampUpRate = GetTargetCurrent() / GetRampUpTime();
          await WriteSetting(HeadsetSetting.CurrentRampUpRate, rampUpRate);
        }

        await WriteStimulationStatus(HeadsetStimulationStatus.RampUp);
      }
      else {
        IsTingling = false;
        // Without a detected user the tingle flag is cleared so a later normal ramp is not
        // affected.
        throw new NoUserDetectedException("No user detected when ramping up. Status is " + status.ToString());
      }
    }

    /// <summary>
    /// Requests a normal ramp down whatever the current status; the special mode gets its hook
    /// first.
    /// </summary>
    public async Task RampDown() {
      if (specialStimulationMode != null) {
        await specialStimulationMode.OnRampDown();
      }

      await WriteStimulationStatus(HeadsetStimulationStatus.RampDown);
    }

  #region Read individual
    /// <summary>
    /// A failed read yields 0, which is cast like any other byte.
    /// </summary>
    public async Task<HeadsetErrorCode> ReadErrorCode() {
      byte bytes = await ReadByteCharacteristicValue(C[HeadsetCharacteristic.ErrorCode]);
      var errorCode = HeadsetErrorCode.UnknownError;
      try {
        errorCode = (HeadsetErrorCode)bytes;
        System.Console.WriteLine("Error code read: " + errorCode.ToString());
      }
      catch (Exception) {
      }

      return errorCode;
    }

    public async Task<int> ReadElectrodeResistance() {
      return await ReadIntCharacteristicValue(C[HeadsetCharacteristic.Resistance]);
    }

    public async Task<byte> ReadBatteryLevel() {
      return await ReadByteCharacteristicValue(C[HeadsetCharacteristic.BatteryLevel]);
    }

    public async Task<short> ReadMeasuredCurrent() {
      return await ReadShortCharacteristicValue(C[HeadsetCharacteristic.MeasuredCurrent]);
    }

    public async Task<short> ReadTargetCurrent() {
      return await ReadShortCharacteristicValue(C[HeadsetCharacteristic.TargetCurrent]);
    }
  #endregion
  #region Sound control methods
    /// <summary>
    /// The payload is the low two bytes of Pitch followed by the low two bytes of Duration in
    /// BitConverter's platform order, so wider values are truncated. With wait, the call also
    /// delays Duration milliseconds, so a sequence plays one sound after another.
    /// </summary>
    public async Task<bool> PlaySound(HeadsetSound sound, bool wait) {
      var durationBytes = BitConverter.GetBytes(sound.Duration);
      var pitchBytes = BitConverter.GetBytes(sound.Pitch);

      byte[] bytes = new byte[4] { pitchBytes[0], pitchBytes[1], durationBytes[0], durationBytes[1] };

      var written = await WriteCharacteristicValue(C[HeadsetCharacteristic.Sound], bytes);

      if (written && wait) {
        await Task.Delay((int)sound.Duration);
      }

      return written;
    }

    public async Task PlaySoundSequence(HeadsetSound[] sequence) {
      foreach (var sound in sequence) {
        await PlaySound(sound, true);
      }
    }
  #endregion
  #region DeviceInfo Service
    /// <summary>
    /// Decodes the raw bytes as ASCII; a failed or null read yields an empty string.
    /// </summary>
    public async Task<string> ReadDeviceSerialNumber() {
      var serialNumber = "";

      try {
        var bytes = await ReadCharacteristicValue(C[HeadsetCharacteristic.SerialNumber]);
        if (bytes != null) {
          serialNumber = System.Text.Encoding.ASCII.GetString(bytes);
        }
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }

      return serialNumber;
    }

    public async Task<string> ReadDeviceFirmwareRevision() {
      var revisionNumber = "";

      try {
        var bytes = await ReadCharacteristicValue(C[HeadsetCharacteristic.FirmwareRevision]);
        if (bytes != null) {
          revisionNumber = System.Text.Encoding.ASCII.GetString(bytes);
        }
      }
      catch (ReadWriteException e) {
        HandleReadWriteException(e);
      }

      return revisionNumber;
    }
  #endregion

    /// <summary>
    /// Sends 2 to disconnect and sleep and 1 to disconnect only; nothing is sent when not
    /// connected.
    /// </summary>
    public async Task ForceDisconnect(bool disconnectAndSleep) {
      if (IsConnected) {
        var mode = disconnectAndSleep ? 2f : 1f;
        await WriteSetting(HeadsetSetting.DisconnectFromPhone, mode);
      }
    }

    /// <summary>
    /// Steps by 100e-6 and writes only while the result stays within MAX_CURRENT_LIMIT plus 1e-6 of
    /// rounding slack. Example: 0.0019 becomes 0.002 and is written; 0.002 becomes 0.0021, which is
    /// not written but is still returned.
    /// </summary>
    public async Task<float> IncreaseTargetCurrent() {
      var targetCurrent = await ReadSetting(HeadsetSetting.TargetCurrent);

      targetCurrent += 100e-6f;
      if (targetCurrent <= MAX_CURRENT_LIMIT + 0.000001f) {
        await WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
      }

      return targetCurrent;
    }

    /// <summary>
    /// Floors at about zero: 0.0001 becomes roughly 0 and is written, while 0 becomes -0.0001 and
    /// is skipped; the computed value is returned either way.
    /// </summary>
    public async Task<float> DecreaseTargetCurrent() {
      var targetCurrent = await ReadSetting(HeadsetSetting.TargetCurrent);

      targetCurrent -= 100e-6f;
      if (targetCurrent >= ((float)-1e-6)) {
        await WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
      }

      return targetCurrent;
    }

    /// <summary>
    /// Seconds from the stimulation clock; it keeps its last value after Stop until
    /// ResetStimulationStopwatch.
    /// </summary>
    public float GetStimulationDuration() {
      return StimulationStopwatch.ElapsedMilliseconds / 1000.0f;
    }

    public float GetTingleDuration() {
      return TingleStopwatch.ElapsedMilliseconds / 1000.0f;
    }

    public void ResetStimulationStopwatch() {
      StimulationStopwatch.Reset();
      TingleStopwatch.Reset();
    }
  }
}
