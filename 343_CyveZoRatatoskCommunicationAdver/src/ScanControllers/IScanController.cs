using System;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Advertisement.ScanControllers
{
    /// <summary>
    /// Pauses the BLE scan while a node is connected and read, and resumes it after.
    /// </summary>
    public interface IScanController : IDisposable
    {
        Task SuspendScan();

        Task RequestResumeScan();
    }
}
