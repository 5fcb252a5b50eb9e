/*
 * Watches a device's MIC error characteristic and reacts to the errors it reports. StartMonitor
 * finds the fitting service and its MIC notify characteristic, then subscribes
 * OnMicErrorNotification. Each notification is parsed into an error code and an optional UUID and
 * passed to SignalMicError as an unknown MIC error, so every device-reported error leads to a
 * disconnect while connected. SignalMicError flags the message transformer for validation errors
 * and disconnects for all other error types. Either a disconnect event or Dispose stops monitoring
 * by disabling the notification and disposing the test hook monitor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.ATT;
using CyveZo.Nibelung.Communication.Base.GATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Authentication.MicMonitor;
using CyveZo.XPlatform.Security;
using Uuid = Nibelung.Domain.Uuid;

namespace CyveZo.Ratatosk.Communication.Cpd.Authentication
{
	class StandardMicMonitor : IMicMonitorSignalling, IDisposable
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public IMessageTransformer MessageTransformer { get; set; }

		public readonly Uuid FitMicNotifyServiceUuid = RecognizedUuids.FittingService;

		public readonly Uuid FitMicNotifyCharacteristicUuid = RecognizedUuids.FitMicNotify;

		private readonly IConnection _connection;
		private readonly MicTestHookMonitor _testHookMonitor;
		private ICharacteristic _characteristic;

		public StandardMicMonitor(IConnection connection, bool enableMicTestHook)
		{
			_connection = connection;
			
			if (enableMicTestHook)
			{
				// The test hook monitor is created only when enabled, and receives this instance
				// so it can raise errors through SignalMicError.
				_testHookMonitor = new MicTestHookMonitor(this);
			}

			// Attach disconnect event
			_connection.OnDisconnect += OnDisconnectEvent;
		}

		/// <summary>
		/// If the service or the characteristic is missing, this only logs a warning and returns
		/// without subscribing, so no device errors are reported.
		/// </summary>
		public void StartMonitor()
		{
			Logger.Debug("Starting Standard MIC monitor....");

			var gattController = _connection.GetController<IGattController>();
			if (gattController == null)
				throw new InvalidOperationException("Unable to locate GATT Controller");

			//If we cannot find the fit MIC Error service disable MIC monitor
			var fitMicValidationService = gattController.DiscoverSpecificService(FitMicNotifyServiceUuid, true).FirstOrDefault();
			// Only the first discovered instance of the service is used.
			if (fitMicValidationService == null)
			{
				Logger.Warn("Cannot find MIC Error Service. Disabling MIC error monitoring from HI");
				return;
			}			

			// Get the MIC Error Characteristic
			_characteristic = fitMicValidationService.Characteristics[FitMicNotifyCharacteristicUuid];
			if (_characteristic == null)
			{
				Logger.Warn("Cannot find MIC Error Characteristics. Disabling MIC error monitoring from HI");
				return;
			}

			// Register on notification for MIC error reports
			Logger.Debug("Enabling OnMicErrorNotification");
			// Notifications keep arriving at OnMicErrorNotification until StopMonitor disables
			// them.
			_characteristic.EnableNotification(OnMicErrorNotification, true);
		}

		/// <summary>
		/// The work is synchronous and the returned task is already completed. When the device is
		/// no longer connected, the error is only logged.
		/// </summary>
		public Task SignalMicError(MicErrorType micErrorType, string message)
		{
			Logger.Info(
				$"MicMonitor: Mic error detected: {micErrorType} - {message}, device-connected: {_connection.IsConnected}");

			if (_connection.IsConnected)
			{
				if (micErrorType == MicErrorType.MicValidationError)
				{
					// Only the concrete MessageTransformer has the flag; with any other
					// transformer, a validation error has no effect beyond the log entry.
					if (MessageTransformer is Ratatosk.Communication.Authentication.MessageTransformer messageTransformer)
					{
						Logger.Info("SignalMicError: Setting GenerateMicErrorOnNextSend!");

						messageTransformer.GenerateMicErrorOnNextSend = true;
					}
				}
				else
				{
					// A failed disconnect is logged and not rethrown, so it does not escape into
					// the notification callback.
					try
					{
						Logger.Info("MicMonitor: Disconnecting device");
						_connection.Disconnect(HciErrorCode.RemoteUserTerminatedConnection, false);
					}
					catch (Exception ex)
					{
						Logger.Warn("MicMonitor: Error disconnecting device: " + ex.Message);
					}
				}
			}

			return Task.CompletedTask;
		}


		private void OnMicErrorNotification(ServerValueEventArgs changeArgs)
		{
			Logger.Debug($@"HI MIC Error reported: {changeArgs}");

			//Extract the Payload
			if (changeArgs.Value.Length < 1)
			{
				Logger.Error("Unknown HI MIC error received");
				SignalMicError(MicErrorType.UnknownMicError, "Unknown HI MIC error received");
				return;
			}

			var errorCode = (AuthGnErrorCodes) changeArgs.Value[0];

			//Extract UUID
			Uuid uuid = null;
			// Payload layout: byte 0 is the error code, byte 1 is skipped, and bytes from 2 on
			// hold the UUID. A 4-byte payload yields a 16-bit UUID from bytes 2–3, and an 18-byte
			// payload yields a 128-bit UUID from bytes 2–17. Any other length leaves uuid null.
			switch (changeArgs.Value.Length)
			{
				case 4:
					uuid = new Uuid16(changeArgs.Value.Skip(2).Take(2).ToArray());
					break;
				case 18:
					uuid = new Uuid128(changeArgs.Value.Skip(2).Take(16).ToArray());
					break;
			}

			if (uuid == null)
			{
				// With no UUID, the whole payload is logged in hex instead.
				var unkwonMicError =
					$"HI MIC error {errorCode} (0x{(byte) errorCode:X2}) received ({changeArgs.Value.ToHexString()})";
				Logger.Error(unkwonMicError);
				SignalMicError(MicErrorType.UnknownMicError, unkwonMicError);
				return;
			}

			var result = $"HI MIC error {errorCode} (0x{(byte) errorCode:X2}) received on UUID {uuid}";
			Logger.Error(result);
			SignalMicError(MicErrorType.UnknownMicError, result);
		}

		void OnDisconnectEvent(object sender, OnDisconnectEventArgs e)
		{
			Logger.Debug($"MicMonitor: Received a Disconnect event from device: {e}");

			// Stop the MIC monitoring
			StopMonitor();
		}

		/// <summary>
		/// This runs on both disconnect and Dispose. Clearing _characteristic makes a second call
		/// skip DisableNotification, but the test hook's Dispose is called on every call.
		/// </summary>
		private void StopMonitor()
		{
			Logger.Debug("MicMonitor: Stopping Monitor");

			if (_characteristic != null)
			{
				_characteristic.DisableNotification();
				_characteristic = null;
			}

			_testHookMonitor?.Dispose();
		}

		public void Dispose()
		{
			StopMonitor();
			// Unsubscribing stops a later disconnect from calling back into a disposed monitor.
			_connection.OnDisconnect -= OnDisconnectEvent;
		}
	}
}
