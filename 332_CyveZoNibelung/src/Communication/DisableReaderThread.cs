/*
 * Stops an HCI reader for the lifetime of a using block and starts it again on Dispose. Each
 * constructor stops the reader only when doDisable is true, the argument is non-null and the
 * reader is running; the controller overload also needs a compatible air link. The layer is stored
 * only after a successful stop, so Dispose restarts only a reader this object stopped.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using NLog;
using CyveZo.Nibelung.HCI;

namespace CyveZo.Nibelung.Communication
{
    [ExcludeFromCodeCoverage]
    public class DisableReaderThread : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays null when nothing was stopped, which turns Dispose into a no-op.
        /// </summary>
        private IHciLayer _hciLayer;

        public DisableReaderThread(IBleHostController controller) : this(controller, true)
        {

        }

        public DisableReaderThread(IBleHostController controller, bool doDisable)
        {
            if (doDisable && controller != null && controller.AirLink.IsCompatibleAirLink && controller.Hci.IsReaderRunning)
            {
                Logger.Debug("DisableReaderThread(Controller) - disabling");
                if (!controller.Hci.StopReader())
                {
                    throw new InvalidOperationException("Failed to shutdown reader thread");
                }
                try
                {
                    controller.AirLink.Device.Initialize();
                    controller.AirLink.AirLinkReadFlushBuffer();
                }
                catch
                {
                    // _hciLayer is not yet set at this point, so Dispose could not restart the
                    // reader; it is restarted here before the device or flush failure is rethrown.
                    controller.Hci.StartReader();
                    throw;
                }
                _hciLayer = controller.Hci;
            }
            else
            {
                Logger.Debug("DisableReaderThread(Controller) - not disabling");
            }
        }

        public DisableReaderThread(IHciLayer hciLayer) : this(hciLayer, true)
        {
            
        }

        public DisableReaderThread(IHciLayer hciLayer, bool doDisable)
        {
            if (doDisable && hciLayer != null && hciLayer.IsReaderRunning)
            {
                Logger.Debug("DisableReaderThread(HciLayer) - disabling");
                if (!hciLayer.StopReader())
                {
                    throw new InvalidOperationException("Failed to shutdown reader thread");
                }
                _hciLayer = hciLayer;
            }
            else
            {
                Logger.Debug("DisableReaderThread(HciLayer) - not disabling");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _hciLayer != null)
            {
                _hciLayer.StartReader();
                // Clearing the field keeps a second Dispose from starting the reader again.
                _hciLayer = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
