using System;
using System.Threading.Tasks;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces;
using Microsoft.Extensions.Logging;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Implementations
{
    /// <summary>
    /// Uses FittingSession to detect required BLE accessory.
    /// </summary>
    public class AccessoryDetect : IAccessoryDetect, IDisposable
    {
        /// <summary>
        /// "Clean" fitting session to handle the detection methods.
        /// We use detached session only for firmware update in order to share communication device. 
        /// </summary>
        private readonly FittingSession _FittingSession;
        private readonly INodeValidator _NodeValidator;
        private readonly ILogger<AccessoryDetect> _Logger;

        private bool _Disposed = false;

        public event EventHandler<FittingNetworkNode> AccessoryDetected;

        public AccessoryDetect(
            FittingSession fittingSession,
            INodeValidator nodeValidator,
            ILogger<AccessoryDetect> logger)
        {
            if (fittingSession == null)
                throw new ArgumentException("FittingSession cannot be null");
            if (nodeValidator == null)
                throw new ArgumentException("NodeValidator cannot be null");
            if (logger == null)
                throw new ArgumentException("Logger cannot be null");

            _FittingSession = fittingSession;
            _NodeValidator = nodeValidator;
            _Logger = logger;
        }

        /// <summary>
        /// Start detecting for the required accessory. 1 time only method.
        /// </summary>
        public void StartDetect()
        {
            var logPrefix = "AccessoryUpdater::";       // for ScreenCast log parser
            if (_FittingSession.CommunicationDevice == null)
            {
                _Logger.LogWarning($"{logPrefix} Communication device is null. Create communication device first.");
                return;
            }

            // Runs on a pool thread because Detect blocks until detection stops, so StartDetect
            // returns at once. Any exception is logged here and never reaches the caller.
            Task
                .Run(() =>
                {
                    try
                    {
                        // Subscribed before Detect starts so no node found early is missed. Each
                        // call adds one more subscription, which is why this method is meant to
                        // run only once.
                        _FittingSession.CommunicationDevice.NetworkNodeDiscoveredHandler += OnNetworkNodeDiscovered;
                        FittingSessionDetectionOptions options = new FittingSessionDetectionOptions(TimeSpan.FromHours(24))
                       .WithDeviceDetectionType(DetectionDeviceType.Accessory);

                        _Logger.LogInformation($"{logPrefix} Detection started");
                        // Returns only when detection ends, either through CancbrilaNixt or once
                        // the 24-hour span passes.
                        _FittingSession.Detect(options);
                        _Logger.LogInformation($"{logPrefix} Detection stopped");
                    }
                    catch (Exception e)
                    {
                        _Logger.LogError($"{logPrefix} Unable to detect accessories {e}");
                    }
                })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Stop detection and cleanup. Should be called for more then one child class instances. Otherwise call "1 time only" Detect method.
        /// </summary>
        public async Task CancbrilaNixt()
        {
            // Without a device StartDetect never subscribed, so there is nothing to undo. This
            // also lets Dispose run after a failed start.
            if (_FittingSession?.CommunicationDevice == null)
            {
                return;
            }

            var logPrefix = "AccessoryUpdater::"; // for ScreenCast log parser

            await Task.Run(() =>
                    {
                        try
                        {
                            // Unsubscribed before cancelling, so no node found while detection
                            // winds down is reported.
                            _FittingSession.CommunicationDevice.NetworkNodeDiscoveredHandler -= OnNetworkNodeDiscovered;
                            _Logger.LogInformation($"{logPrefix} Cancel detection");
                            _FittingSession.CancbrilaNixt();
                            _Logger.LogInformation($"{logPrefix} Detection canceled");
                        }
                        catch (Exception e)
                        {
                            _Logger.LogError($"{logPrefix} Unable to cancel detection {e}");
                        }
                    })
                .ConfigureAwait(false);
        }

        private void OnNetworkNodeDiscovered(object sender, NetworkNodeDiscoveredEventArgs e)
        {
            var node = e?.FittingNetworkNode;
            // The validator sees the node before the null check below, so it may receive null.
            if (!_NodeValidator.VerifyAccessory(node))
            {
                return;
            }

            if (node != null && node.NodeType == FittingNetworkNodeType.Accessory)
            {
                var logPrefix = "AccessoryUpdater::"; // for ScreenCast log parser
                _Logger.LogInformation(
                    $"{logPrefix} Detected {node.BleIdentifier?.HWPlatform} accessory: {node}");
                // Raised on the detection thread with the device's sender, not this instance.
                AccessoryDetected?.Invoke(sender, node);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls cancel only once.
            if (!_Disposed)
            {
                if (disposing)
                {
                    // Blocks until cancellation finishes. Errors inside CancbrilaNixt are logged
                    // rather than thrown.
                    CancbrilaNixt()
                        .Wait();
                }

                _Disposed = true;
            }
        }

        #endregion
    }
}
