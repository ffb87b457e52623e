// Stand-in for Laerdal.Dfu: no Bluetooth device is in reach here, so an installation fails as soon as it starts.
using Laerdal.Dfu.Enums;
using Laerdal.Dfu.EventArgs;

namespace Laerdal.Dfu
{
    public class DfuInstallation
    {
        private readonly string deviceAddress;

        public event EventHandler<DfuProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<DfuErrorEventArgs> ErrorOccured;

        public event EventHandler<DfuState> StateChanged;

        public DfuInstallation(string deviceAddress, string fileUrl)
        {
            this.deviceAddress = deviceAddress;
        }

        public void Start()
        {
            ErrorOccured?.Invoke(this, new DfuErrorEventArgs { Error = DfuError.DeviceNotFound, Message = $"No device at address '{deviceAddress}'." });
            StateChanged?.Invoke(this, DfuState.Error);
        }

        /// <summary>
        /// Start has already ended in an error, so nothing runs that could be aborted.
        /// </summary>
        public void Abort()
        {
        }
    }
}

namespace Laerdal.Dfu.Enums
{
    public enum DfuState
    {
        Completed,
        Error,
        Aborted
    }

    /// <summary>
    /// The app passes the value on as a long error code; the value was chosen.
    /// </summary>
    public enum DfuError : long
    {
        DeviceNotFound = 1
    }
}

namespace Laerdal.Dfu.EventArgs
{
    public class DfuProgressChangedEventArgs : System.EventArgs
    {
        public double Progress { get; set; }
    }

    public class DfuErrorEventArgs : System.EventArgs
    {
        public DfuError Error { get; set; }

        public string Message { get; set; }
    }
}
