using System;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Security;

namespace CyveZo.Ratatosk.Communication.Authentication.MicMonitor
{
    /// <summary>
    /// Watches the instrument's MIC error notifications over any BLE device. A validation error
    /// makes the next send fail its MIC; any other error drops the link.
    /// </summary>
    internal class GeneralMicMonitor : IMicMonitorSignalling
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IBleDevice _bleDevice;
        private readonly bool _enableMicTestHook;
        private IBleCharacteristic _characteristic;

        public IMessageTransformer MessageTransformer { get; set; }

        public GeneralMicMonitor(IBleDevice bleDevice, bool enableMicTestHook)
        {
            _bleDevice = bleDevice ?? throw new ArgumentNullException(nameof(bleDevice));
            _enableMicTestHook = enableMicTestHook;

            _bleDevice.Disconnected += OnDisconnected;
        }

        public async Task StartMonitor()
        {
            Logger.Debug($"Starting MIC monitor (test hook: {_enableMicTestHook})");

            foreach (var service in _bleDevice.Services ?? Array.Empty<IBleService>())
            {
                var characteristics = await service.DiscoverCharacteristics(AuthConstants.FITMicNotifyUuid).ConfigureAwait(false);
                _characteristic = characteristics?.FirstOrDefault();
                if (_characteristic != null)
                {
                    break;
                }
            }

            if (_characteristic == null)
            {
                Logger.Warn("Cannot find MIC Error Characteristic. Disabling MIC error monitoring from HI");
                return;
            }

            _characteristic.NotificationReceived += OnMicErrorNotification;
            await _characteristic.EnableNotifications().ConfigureAwait(false);
        }

        public async Task SignalMicError(MicErrorType micErrorType, string message)
        {
            Logger.Info($"MicMonitor: Mic error detected: {micErrorType} - {message}, device state: {_bleDevice.State}");

            if (_bleDevice.State != DeviceState.Connected)
            {
                return;
            }

            if (micErrorType == MicErrorType.MicValidationError)
            {
                if (MessageTransformer is MessageTransformer messageTransformer)
                {
                    Logger.Info("SignalMicError: Setting GenerateMicErrorOnNextSend!");
                    messageTransformer.GenerateMicErrorOnNextSend = true;
                }
            }
            else
            {
                try
                {
                    Logger.Info("MicMonitor: Disconnecting device");
                    await _bleDevice.Disconnect().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Warn("MicMonitor: Error disconnecting device: " + ex.Message);
                }
            }
        }

        private void OnMicErrorNotification(object sender, NotificationReceivedEventArgs e)
        {
            var value = e.Data.ToArray();
            var message = value.Length < 1
                ? "Unknown HI MIC error received"
                : $"HI MIC error {(AuthGnErrorCodes)value[0]} (0x{value[0]:X2}) received ({value.ToHexString()})";

            Logger.Error(message);
            _ = SignalMicError(MicErrorType.UnknownMicError, message);
        }

        private void OnDisconnected(object sender, DisconnectedEventArgs e)
        {
            Logger.Debug($"MicMonitor: Received a Disconnect event from device: {e}");
            StopMonitor();
        }

        private void StopMonitor()
        {
            if (_characteristic != null)
            {
                _characteristic.NotificationReceived -= OnMicErrorNotification;
                _characteristic = null;
            }
        }

        public void Dispose()
        {
            StopMonitor();
            _bleDevice.Disconnected -= OnDisconnected;
        }
    }
}
