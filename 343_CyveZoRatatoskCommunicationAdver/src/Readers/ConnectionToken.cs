using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    /// <summary>
    /// Represent a connection used for getting raw fitting data.
    /// </summary>
    internal class ConnectionToken : IConnectionToken
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");


        /// <summary>
        /// Connect to the device and handles disconnect and connection parameters Update events by delegating to <see cref="OnDisconnect"/>
        /// and <see cref="OnConnectionParametersUpdateRequested"/> respectively.
        /// </summary>
        /// <param name="device">The device to connect to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that will return <see langword="true" /> if connection was successful - else <see langword="false" />.</returns>
        public async Task<bool> Connect(IBleDevice device, CancellationToken cancellationToken)
        {
            Logger.Trace($"Quick connect attempt for device {device.DeviceId}");
            if (cancellationToken.IsCancellationRequested)
            {
                // A cancelled request reports failure without touching the device.
                return false;
            }

            if (device.State == DeviceState.Connected)
            {
                Logger.Trace($"Device {device.DeviceId} is already connected.");
                // An existing connection is reused, and no handlers are attached for it.
                return true;
            }

            try
            {
                try
                {
                    SetupBleEventHandlers(device);
                    // Handlers are attached before connecting so that a parameter update asked for
                    // during connection setup is already cancelled.
                    await device.Connect(cancellationToken).ConfigureAwait(false);
                }
                catch (System.OperationCanceledException exp)
                {
                    // Cancellation is not treated as a failure; the state check below decides the
                    // result.
                    Logger.Debug(exp, $"Connect operation was cancelled for device: {device.DeviceId}. Message: {exp.Message}");
                }
                catch (System.Exception exception)
                {
                    Logger.Error(exception, $"Error connecting to {device.DeviceId} - {exception.Message}");
                    return false;
                }

                Logger.Trace($"Device {device.DeviceId} connected.");
                // The result comes from the device state, not from Connect finishing, so a
                // cancelled or dropped connection returns false.
                return device.State == DeviceState.Connected;
            }
            finally
            {
                // Handlers are removed when connecting did not leave the device connected; on a
                // connection they stay so they also cover the data transfer, and OnDisconnect
                // removes them when the connection ends.
                if (device.State != DeviceState.Connected)
                {
                    UnsubscribeBleEventHandlers(device);
                }
            }

        }

        /// <summary>
        /// Unsubscribes from any events
        /// </summary>
        /// <param name="bleDevice"></param>
        private static void UnsubscribeBleEventHandlers(IBleDevice bleDevice)
        {
            bleDevice.Disconnected -= OnDisconnect;
            bleDevice.ConnectionParameterUpdate -= OnConnectionParametersUpdateRequested;
        }

        /// <summary>
        /// Setup event handlers to react to unexpected disconnects and if the connection parameters should be updated.
        /// </summary>
        /// <param name="bleDevice"></param>
        private static void SetupBleEventHandlers(IBleDevice bleDevice)
        {
            // Removing first keeps each handler attached at most once if the same device is
            // connected again.
            bleDevice.Disconnected -= OnDisconnect;
            bleDevice.ConnectionParameterUpdate -= OnConnectionParametersUpdateRequested;

            bleDevice.Disconnected += OnDisconnect;
            bleDevice.ConnectionParameterUpdate += OnConnectionParametersUpdateRequested;
        }

        private static void OnConnectionParametersUpdateRequested(object sender, ConnectionParametersUpdateEventArgs e)
        {
            var device = sender as IBleDevice;
            var deviceId = device != null ? device.DeviceId.ToString() : "<unknown>";

            // Always cancel a connection parameter update as this will slow down the time it takes
            // to transfer all the fitting data we want to send.
            e.CancelUpdate = true;
            Logger.Trace($"OnConnectionParametersUpdateRequested(Device id: {deviceId}) - CANCEL");
        }

        /// <summary>
        /// Logs the event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnDisconnect(object sender, DisconnectedEventArgs e)
        {
            if (sender is IBleDevice bleDevice)
            {
                UnsubscribeBleEventHandlers(bleDevice);
            }

            // Only disconnects that the local side did not start are logged; planned ones stay
            // quiet.
            if (!e.TerminatedByLocalHost)
            {
                var device = sender as IBleDevice;
                var deviceId = device != null ? device.DeviceId.ToString() : "<unknown>";
                Logger.Debug($"Device {deviceId} connection terminated unexpectedly. Reason: {e.Reason} (0x{e.Reason:X})");
            }
        }
    }
}
