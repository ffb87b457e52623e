/*
 * Fakes a firmware update device: entering DFU mode just waits a second, and an installation
 * reports progress every 100 ms, then Done.
 */
using System.Threading.Tasks;

namespace ElraVo.Headset;

public class MockDfuDevice: IDfuDevice
{
    public event IDfuDevice.ProgressEventHandler? Progress;
    /// <summary>
    /// The empty accessors drop every subscription, so Error is never raised.
    /// </summary>
    public event IDfuDevice.ErrorEventHandler? Error { add { } remove { } }
    public event IDfuDevice.DoneEventHandler? Done;
    
    private bool aborted;

    public async Task EnterDfuMode()
    {
        // no-op
        await Task.Delay(1000);
    }

    /// <summary>
    /// The fake run is not awaited, so this call returns at once.
    /// </summary>
    public void StartInstallation(string zipFilePath)
    {
        FakeInstallationEvents();
    }

    public void AbortInstallation()
    {
        aborted = true;
    }

    private async Task FakeInstallationEvents()
    {
        for (var progress = 0.0; progress <= 1.0 && !aborted; progress += 0.01) {
            await Task.Delay(100);
            Progress?.Invoke(progress);
        }

        await Task.Delay(1000);
        Done?.Invoke(!aborted);
    }
}
