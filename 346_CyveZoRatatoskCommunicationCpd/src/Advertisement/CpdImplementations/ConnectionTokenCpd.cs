/*
 * Connects a single BLE device for a caller holding a connection token, with a connection interval
 * chosen by the token's priority. Connect unwraps the cross-platform device to its Nibelung device
 * and passes it to TryConnect. TryConnect takes the AsyncLock handed in at construction, so tokens
 * given the same lock connect one at a time. Static disconnect and parameter-update handlers are
 * attached for the attempt and kept while the link is up. They are removed when the attempt fails
 * or when the device reports a disconnect. Known connection failures are logged and reported as
 * false rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Mjolnir.Async;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using Nibelung.CPD.Device;
using Nibelung.CPD.Exceptions;
using ConnectionUpdateParametersEventArgs = Nibelung.CPD.Device.ConnectionUpdateParametersEventArgs;
using DisconnectEventArgs = Nibelung.CPD.Device.DisconnectEventArgs;

namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations
{
    /// <summary>
    /// A token carries only its priority and the lock and holds no device state, so one instance
    /// can serve successive devices.
    /// </summary>
    class ConnectionTokenCpd : IConnectionToken
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Cpd");

        /// <summary>
        /// Represents the minimum and maximum connection interval on the form: Minimum connection interval and Maximum connection interval,
        /// range for unit (1.25 ms) steps between 6 -> 3200,
        /// value of 0xFFFF represents no specific interval requirement.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal readonly struct ConnectionInterval
        {
            public ConnectionInterval(ushort minInterval, ushort maxInterval)
            {
                MinInterval = minInterval;
                MaxInterval = maxInterval;
            }

            public ushort MinInterval { get; }
            public ushort MaxInterval { get; }

            public override string ToString() => $"[{MinInterval}, {MaxInterval}]";
        }

        public bool IsHighPriorityConnection { get; }
        private readonly AsyncLock _asyncLock;

        /// <summary>
        /// The lock is not created here; connect attempts are serialized only among tokens given
        /// the same instance.
        /// </summary>
        public ConnectionTokenCpd(bool isHighPriorityConnectionConnection, AsyncLock asyncLock)
        {
            IsHighPriorityConnection = isHighPriorityConnectionConnection;
            _asyncLock = asyncLock;
        }

        public Task<bool> Connect(CyveZo.XPlatform.Ble.Contracts.IBleDevice device, CancellationToken cancellationToken)
        {
            if (!(device is CpdBleDevice cpdBleDevice)) throw new ArgumentNullException(nameof(device), "No Cpd BLE device provided");

            var bleDevice = cpdBleDevice.NibelungBleDevice;

            return TryConnect(bleDevice, cancellationToken);
        }

        /// <summary>
        /// Returns true when ConnectAsync completes without throwing one of the caught exceptions.
        /// It returns false for an already connected device, for cancellation seen inside the lock,
        /// and for each caught failure. Cancellation seen before the lock is requested throws
        /// instead.
        /// </summary>
        private async Task<bool> TryConnect(IBleDevice device, CancellationToken cancellationToken)
        {
            // An already connected device yields false without taking the lock or touching its
            // handlers.
            if (device.IsConnected)
            {
                Logger.Trace($"Device {device.Address} is already connected.");
                return false;
            }

            Logger.Trace($"Quick connect attempt for device {device.Address}");

            // Values are in 1.25 ms units: high priority asks for 10–20, that is 12.5–25 ms, and
            // low priority asks for 30–40, that is 37.5–50 ms.
            var connectionInterval = GetConnectionInterval();

            if (cancellationToken.IsCancellationRequested)
            {
                throw new OperationCanceledException("Connect has been cancelled.");
            }

            // The lock is released when this using block ends, including after a caught exception,
            // and before the final IsConnected check.
            using (await _asyncLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                // Exceptions of the four types caught below become a logged warning and a false
                // result; any other exception type propagates to the caller.
                try
                {
                    // Last chance check
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Cancellation that arrives while waiting for the lock returns false here,
                        // unlike the check before the lock, which throws.
                        Logger.Warn($"Connect has been cancelled for device: {device.DeviceId}");
                        return false;
                    }

                    // Make sure we only attach the event handlers when connecting
                    try
                    {
                        // Handlers stay while the connection lasts, so update requests are refused
                        // during the data transfer too; OnDisconnect removes them.
                        SetupBleEventHandlers(device);

                        await device.ConnectAsync(connectionInterval.MinInterval, connectionInterval.MaxInterval, 4, IsHighPriorityConnection, 2000).ConfigureAwait(false);
                    }
                    finally
                    {
                        // Runs whether ConnectAsync threw or returned, so a failed attempt leaves
                        // no subscriptions behind; any exception still reaches the catch clauses
                        // below.
                        if (!device.IsConnected)
                        {
                            UnsubscribeBleEventHandlers(device);
                        }
                    }

                    Logger.Trace($"Device {device.Address} connected: {device.IsConnected}.");
                    return true;
                }
                catch (CPDTimeoutException ex)
                {
                    Logger.Warn(ex, "Timeout connecting to ADDR:" + device.Address + ".");
                }
                catch (OperationCanceledException ex)
                {
                    Logger.Warn(ex, $"Connect operation was cancelled for device: {device.DeviceId}. Message: {ex.Message}");
                }
                catch (ConnectionCancelException)
                {
                    Logger.Warn("Device connect was canceled ADDR:" + device.Address);
                }
                catch (ConnectException ex)
                {
                    Logger.Warn(ex, $"There was an error connecting to device ADDR:{device.Address}: {ex.Message}, phase {ex.ConnectFailPhase}");
                }
            }

            // Check that we are connected, will only get here if the connect attempt went wrong in any way
            if (!device.IsConnected)
            {
                Logger.Warn("Was not able to connect to device. ADDR:" + device.Address);
            }

            return false;
        }

        public ConnectionInterval GetConnectionInterval()
        {
            return IsHighPriorityConnection 
                ? new ConnectionInterval( minInterval: 10,   maxInterval: 20) 
                : new ConnectionInterval( minInterval: 30,   maxInterval: 40);
        }

        /// <summary>
        /// The handlers are static methods, so the same delegates are used for every token and
        /// device. The removal therefore also clears a subscription made through any other token.
        /// </summary>
        private static void SetupBleEventHandlers(IBleDevice bleDevice)
        {
            // make sure to disable the handler to make sure it can't be hooked up more than once.
            bleDevice.OnDisconnect -= OnDisconnect;
            bleDevice.OnConnectionParametersUpdateRequested -= OnConnectionParametersUpdateRequested;

            bleDevice.OnDisconnect += OnDisconnect;
            bleDevice.OnConnectionParametersUpdateRequested += OnConnectionParametersUpdateRequested;
        }

        private static void UnsubscribeBleEventHandlers(IBleDevice bleDevice)
        {
            // Unsubscribe BleDevice events...
            bleDevice.OnDisconnect -= OnDisconnect;
            bleDevice.OnConnectionParametersUpdateRequested -= OnConnectionParametersUpdateRequested;
        }

        /// <summary>
        /// Unsubscribes from whichever device raised the event; a sender that is not an IBleDevice
        /// leaves the handlers attached. Only disconnects not started by the local host are logged
        /// as warnings.
        /// </summary>
        private static void OnDisconnect(object sender, DisconnectEventArgs e)
        {
            if (sender is IBleDevice device)
            {
                UnsubscribeBleEventHandlers(device);
            }

            if (!e.TerminatedByLocalHost)
            {
                Logger.Warn($"Device {e.Address} connection terminated unexpectedly. Reason: {e.ReasonText} (0x{e.Reason:X})");
            }
        }

        /// <summary>
        /// Setting CancelUpdate refuses every update the device requests, so the interval chosen at
        /// connect time stays in force while the handler is attached. The sender is read only for
        /// the logged address.
        /// </summary>
        private static void OnConnectionParametersUpdateRequested(object sender, ConnectionUpdateParametersEventArgs e)
        {
            string addr;
            if (sender is IBleDevice device)
            {
                addr = device.Address;
            }
            else
            {
                addr = "<unknown>";
            }

            e.CancelUpdate = true;
            Logger.Trace("OnConnectionParametersUpdateRequested(ADDR: " + addr + ") - CANCEL");
        }
    }
}
