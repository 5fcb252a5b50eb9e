using System;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Authentication.MicMonitor
{
    /// <summary>
    /// Receives the MIC errors that message transformation detects.
    /// </summary>
    public interface IMicMonitorSignalling : IDisposable
    {
        Task SignalMicError(MicErrorType micErrorType, string message);
    }
}
