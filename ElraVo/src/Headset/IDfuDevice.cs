namespace ElraVo.Headset
{
    /// <summary>
    /// A headset in firmware update (DFU) mode that installs a firmware zip and reports on it.
    /// </summary>
    public interface IDfuDevice
    {
        delegate void ProgressEventHandler(double progress);
        delegate void ErrorEventHandler(long errorCode, string message);
        delegate void DoneEventHandler(bool success);

        event ProgressEventHandler Progress;
        event ErrorEventHandler Error;
        event DoneEventHandler Done;

        void StartInstallation(string zipFilePath);

        void AbortInstallation();
    }
}
