using System;

namespace CyveZo.Ratatosk.Communication.Authentication.MicMonitor
{
    /// <summary>
    /// The MIC test hook of a MIC monitor: it is attached to the monitor's signalling while the
    /// test hook is enabled, and released when monitoring stops.
    /// </summary>
    public class MicTestHookMonitor : IDisposable
    {
        private IMicMonitorSignalling _signalling;

        public MicTestHookMonitor(IMicMonitorSignalling signalling)
        {
            _signalling = signalling ?? throw new ArgumentNullException(nameof(signalling));
        }

        public void Dispose()
        {
            _signalling = null;
        }
    }
}
