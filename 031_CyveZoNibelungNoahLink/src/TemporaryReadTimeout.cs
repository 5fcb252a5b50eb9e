using System;
using NLog;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.NoahLink
{
    /// <summary>
    /// Temporarily changes the ReadTimeout to the specified timeout while 'disposing'
    /// the reset the timeout to original value.
    /// 
    /// If no temporary timeout is specified the timeout is simply not changed.
    /// </summary>
    internal class TemporaryReadTimeout : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IDevice _device;
        public TimeSpan OldTimeout { get; }
        /// <summary>
        /// True only from construction with a temporary timeout until Dispose.
        /// </summary>
        public bool TimeoutChanged => _device != null;

        /// <summary>
        /// device must not be null in either branch. Dispose restores the timeout only when a
        /// temporary timeout was given.
        /// </summary>
        public TemporaryReadTimeout(IDevice device, TimeSpan? temporaryTimeout)
        {
            if (temporaryTimeout != null)
            {
                _device = device;
                OldTimeout = device.SetReadTimeout(temporaryTimeout.Value);
                Logger.Debug("Temporarily changing ReadTimeout from {0} to {1}",
                    OldTimeout.TimeoutToString(), temporaryTimeout.Value.TimeoutToString());
            }
            else
            {
                // Save existing timeout
                OldTimeout = device.SetReadTimeout(TimeSpan.FromTicks(-1));
            }
        }

        /// <summary>
        /// Restores the timeout at most once; later calls do nothing because _device is cleared.
        /// </summary>
        public void Dispose()
        {
            if (_device != null)
            {
                _device.SetReadTimeout(OldTimeout);
                _device = null;
                Logger.Debug("ReadTimeout of {0} ms restored", OldTimeout);
            }
        }
    }
}
