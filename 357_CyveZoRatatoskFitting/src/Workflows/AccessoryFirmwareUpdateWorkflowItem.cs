/*
 * Updates the firmware of a BLE accessory node as one step of a fitting workflow. InnerExecute
 * checks that a node and a package are set, then blocks on CreateWriteImageAction. That method
 * validates the node, connects and bonds through DoWithRetry, picks a GATT or CoC updater, and
 * streams the package while mapping updater progress into this item's percentage range. Failures
 * leave as a WriteImageException carrying an error code. Whatever the outcome, the finally block
 * waits for the accessory to drop the link after its reboot and marks the node disconnected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Polly.Timeout;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Accessories.Ble;
using CyveZo.Ratatosk.Communication.Accessories.Ble.Updaters;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Ble.Contracts.Extended;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
	internal class AccessoryFirmwareUpdateWorkflowItem : WorkFlowItem
	{
		/// <summary>
		/// Read from configuration on every access rather than cached, with a default of 4000 ms.
		/// It is passed as the timeout for both the connect step and the bonding step.
		/// </summary>
		private static int BleNodeConnectionTimeoutMilliseconds => RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", nameof(BleNodeConnectionTimeoutMilliseconds), 4000);

		private readonly ILogger _xPlatformLogger = new NLogLoggerFactory().CreateLogger("AccessoryFirmwareUpdate");
		private readonly int _bondingRetries;
		private readonly int _negotiateMtuRetries;
		private readonly TimeSpan _accessoryUpdateTimeout;
		private readonly TimeSpan _waitForRebootTimeout;
		private readonly int _connectRetryCount;

		public AccessoryUpdatePackage UpdatePackage { get; internal set; }
		public FittingNetworkNode Node { get; internal set; }
		public AccessoryUpdateProtocol UpdaterProtocol { get; internal set; }
		/// <summary>
		/// Reads the tunables once at construction, with these defaults: update timeout 5 minutes,
		/// reboot wait 10 seconds, AccessoryNegotiateMtuRetries 2 and NumberOfReconnects 8.
		/// UpdaterProtocol is resolved from configuration when the write starts, if it is NONE at
		/// that point.
		/// </summary>
		public AccessoryFirmwareUpdateWorkflowItem(FittingSession session)
			: base(session)
		{
			Protocols = Protocols.Ble;
			// There is no Parallel flag, so the scheduler runs this item on its own through its
			// sequential path.
			ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Monaural;

			logger.Debug($"Instantiating AccessoryFirmwareUpdateWorkflowItem with Update protocol: {UpdaterProtocol}");

			_accessoryUpdateTimeout = TimeSpan.FromMinutes(RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "AccessoryUpdateTimeout", 5));
			_waitForRebootTimeout = TimeSpan.FromSeconds(RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "WaitForRebootTimeout", 10));
			_bondingRetries = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "BondingRetries", 2);
			_negotiateMtuRetries = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Product", "AccessoryNegotiateMtuRetries", 2);
			_connectRetryCount = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "NumberOfReconnects", 8);
		}

		/// <summary>
		/// Wait() makes the async path synchronous, so a failure surfaces as an AggregateException
		/// wrapping the WriteImageException; base Execute catches it and reports it through the
		/// completed event.
		/// </summary>
		protected override void InnerExecute()
		{
			if (Node == null)
			{
				throw new WorkFlowOperationException("Missing device");
			}

			if (UpdatePackage == null)
			{
				throw new WorkFlowOperationException("Missing the image");
			}

			CreateWriteImageAction(UpdatePackage).Wait();
		}

		private async Task CreateWriteImageAction(AccessoryUpdatePackage package)
		{
			// The node must be BLE, of accessory type, have Side.None, and not be connected yet.
			// Each of these checks runs before the try, so a violation throws before any device
			// call and before the finally block's reboot wait.
			if (Node.Protocol != Protocols.Ble)
			{
				throw new InvalidOperationException("Node must be of BLE type");
			}

			if (Node.NodeType != FittingNetworkNodeType.Accessory)
			{
				throw new InvalidOperationException("Not a BLE Accessory");
			}

			if (Node.Side != Side.None)
			{
				throw new InvalidOperationException("BLE Accessory must have side set to None");
			}

			if (Node.IsConnected)
			{
				throw new InvalidOperationException("BLE Accessory node is already connected");
			}

			// The device handle is obtained before the try so that the finally block can detach
			// handlers from it and wait for its reboot.
			var bleDevice = BLEHelpers.GetBleDeviceEx(Node);
			IFirmwareUpdater updater = null;

			try
			{
				RaiseProgressEvent(ProgressStartPercentage, "Connecting to BLE Accessory");
				// Subscribed before connecting, so parameter update requests during both connect
				// and transfer pass through the filter; it is removed again in finally.
				bleDevice.ConnectionParameterUpdate += OnConnectionParameterUpdate;
				await ConnectDevice(Node, bleDevice).ConfigureAwait(false);

				RaiseProgressEvent(ProgressStartPercentage + 1, "Writing image to BLE Accessory");
				var options = new FirmwareUpdaterOptions(_accessoryUpdateTimeout, true);

				// A protocol set by the caller is kept; only NONE falls back to the configured
				// value.
				if (UpdaterProtocol == AccessoryUpdateProtocol.NONE)
				{
					UpdaterProtocol = GetUpdateProtocol();
				}

				updater = CreateFirmwareUpdater(UpdaterProtocol, _xPlatformLogger);
				updater.OnProgress += UpdaterOnProgress;

				try
				{
					// Any exception from the transfer, including the updater's typed ones, is
					// wrapped here as WriteError. It is then handled by the WriteImageException
					// clause below, which disconnects and rethrows.
					await updater.WriteImageAsync((IBleDevice)bleDevice, package, options).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					throw new WriteImageException("Error writing image to BLE Accessory", Side.None, WriteImageErrorCode.WriteError, ex);
				}

				RaiseProgressEvent(ProgressEndPercentage, "Done writing image to BLE Accessory");
			}
			catch (FirmwareUpdaterTimeoutException ex)
			{
				LogThrow("Accessory update timeout", WriteImageErrorCode.TimeoutOfWriting, ex);
			}
			catch (FirmwareUpdaterInvalidCertificateException ex)
			{
				LogThrow($"Invalid certificate: {ex.Message}", WriteImageErrorCode.InvalidCertificate, ex);
			}
			catch (FirmwareUpdaterInvalidChunkDataException ex)
			{
				LogThrow($"Invalid chunk data: {ex.Message}", WriteImageErrorCode.InvalidChunkData, ex);
			}
			catch (FirmwareUpdaterGattException ex)
			{
				LogThrow($"Accessory GATT error: {ex.Message}", WriteImageErrorCode.ServiceError, ex);
			}
			catch (FirmwareUpdaterCertificateException ex)
			{
				LogThrow($"Error writing certificate: {ex.Message}", WriteImageErrorCode.WriteError, ex);
			}
			catch (FirmwareUpdaterException ex)
			{
				LogThrow($"Firmware updater exception: {ex.Message}", WriteImageErrorCode.Unknown, ex);
			}
			catch (WriteImageException)
			{
				try
				{
					if (bleDevice.State == DeviceState.Connected)
					{
						await bleDevice.Disconnect().ConfigureAwait(false);
					}
				}
				catch (Exception ex)
				{
					logger.Warn(ex, "Error disconnecting device after WriteImageException");
				}
				throw;
			}
			catch (Exception ex)
			{
				LogThrow($"Unexpected error occurred while creating action for committing DFU package", WriteImageErrorCode.Unknown, ex);
			}
			finally
			{
				if(updater != null)
				{
					updater.OnProgress -= UpdaterOnProgress;
				}
				bleDevice.ConnectionParameterUpdate -= OnConnectionParameterUpdate;

				// We must wait for the slave to reboot before we release the device, 
				// or we risk the rest of the fitting set connect routine interferes with the accessory firmware update reboot, 
				// eg if the hearing aid loses connection before the accessory
				await WaitForReboot(Node, bleDevice).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Always throws: it logs the message with or without the exception, then wraps it in a
		/// WriteImageException for Side.None. A null ex is replaced by an InvalidOperationException
		/// with the same message, so the inner exception is never null.
		/// </summary>
		private static void LogThrow(string message, WriteImageErrorCode errorCode, Exception ex)
		{
			if (ex != null)
			{
				logger.Error(ex, message);
			}
			else
			{
				logger.Error(message);
			}
			throw new WriteImageException(message, Side.None, errorCode, ex ?? new InvalidOperationException(message));
		}

		/// <summary>
		/// Vetoes any connection parameter request with a maximum interval above 10 ms or any
		/// latency. For example, 7.5 ms with latency 0 is accepted, while 15 ms, or latency 1, is
		/// cancelled.
		/// </summary>
		private static void OnConnectionParameterUpdate(object sender, ConnectionParametersUpdateEventArgs e)
		{
			logger.Debug($"OnConnectionParameterUpdate: {e}");
			if (e.MaxConnectionIntervalMs > 10 || e.Latency > 0)
			{
				e.CancelUpdate = true;
				logger.Info("OnConnectionParameterUpdate: Canceling connection parameter update");
			}
			else
			{
				logger.Info("OnConnectionParameterUpdate: Accepting request");
			}
		}

		/// <summary>
		/// Connect retries only when the node allows auto reconnect: with AutoReconnect and the
		/// default of 8, the connect is tried up to 9 times, otherwise once. Bonding follows with
		/// its own retry count, and either step failing ends in a WriteImageException with the
		/// given code.
		/// </summary>
		private async Task ConnectDevice(FittingNetworkNode node, IBleDeviceEx bleDevice)
		{
			var retries = node.AutoReconnect ? _connectRetryCount : 0;

			await DoWithRetry(retries, BleNodeConnectionTimeoutMilliseconds,
				$"Invalid state for master {node.Side} when connecting to BLE Accessory {bleDevice.DeviceId}. ", WriteImageErrorCode.ConnectException,
				() => bleDevice.ConnectEx(10, 20, 0, true, TimeSpan.FromSeconds(2), CancellationToken.None)).ConfigureAwait(false);

			await DoWithRetry(_negotiateMtuRetries, BleNodeConnectionTimeoutMilliseconds,
				$"Failed to negotiate MTU size for BLE Accessory {bleDevice.DeviceId}.", WriteImageErrorCode.BondingAuthException,
				() => bleDevice.PerformBonding(null)).ConfigureAwait(false);
		}

		/// <summary>
		/// Retries on any exception up to retries times, so retries + 1 attempts in total, inside
		/// an outer timeout policy. The final failure goes through LogThrow as a
		/// WriteImageException with errorCode. In the log, tryCount + 1 is the number of the
		/// attempt about to start, for example 2 on the first retry.
		/// </summary>
		private static async Task DoWithRetry(int retries, int timeoutInMs, string errorMessage, WriteImageErrorCode errorCode, Func<Task> task)
		{
			var timeoutPolicy = Policy.TimeoutAsync(timeoutInMs);
			var retryPolicy = Policy.Handle<Exception>().RetryAsync(retries, (exception, tryCount) =>
			{
				logger.Warn(exception, $"{errorMessage}, retrying [{tryCount + 1}]...");
			});

			var policyWrap = Policy.WrapAsync(timeoutPolicy, retryPolicy);
			try
			{
				await policyWrap.ExecuteAsync(task).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				LogThrow(errorMessage, errorCode, ex);
			}
		}

		/// <summary>
		/// Waits up to _waitForRebootTimeout for the accessory to disconnect by itself after taking
		/// the image; if no Disconnected event arrives in time, the link is closed from this side.
		/// The wait happens only while the device is still connected. The handler is a local
		/// function so that the same delegate can be removed in finally, and the node is marked
		/// disconnected in every case.
		/// </summary>
		private async Task WaitForReboot(FittingNetworkNode node, IBleDevice bleDevice)
		{
			using (var disconnectEvent = new ManualResetEvent(false))
			{
				bleDevice.Disconnected += HandleDisconnectedEventHandler;

				try
				{
					if (bleDevice.State == DeviceState.Connected)
					{
						// Wait for a disconnect for at most the reboot timeout
						if (!disconnectEvent.SafeWaitOne(_waitForRebootTimeout))
						{
							await bleDevice.Disconnect().ConfigureAwait(false);
							logger.Warn("No disconnect event received after rebooting accessory");
						}
					}
				}
				catch (FittingSessionExceptions.ConnectionException ex)
				{
					logger.Warn(ex, $"Error disconnecting device: {ex.Message}");
				}
				catch (Exception ex)
				{
					// if reboot fails, we don't want the whole operation to fail as it is a reliability issue of the accessory 
					// and postpone firmware upgrade to next fitting connect
					logger.Warn(ex, $"Error rebooting device: {ex.Message}");
				}
				finally
				{
					node.IsConnected = false;
					bleDevice.Disconnected -= HandleDisconnectedEventHandler;
				}

				void HandleDisconnectedEventHandler(object sender, DisconnectedEventArgs e)
				{
					logger.Info($"Disconnected from BLE Accessory {bleDevice.DeviceId} {e}");

					disconnectEvent.SafeSet();
				}
			}
		}

		/// <summary>
		/// Parses the AccessoryUpdateProtocol setting case-insensitively, with GATT as the default.
		/// An unparsable value or NONE falls back to GATT with a warning, so the result is never
		/// NONE; for example "coc" yields CoC.
		/// </summary>
		private static AccessoryUpdateProtocol GetUpdateProtocol()
		{
			if (Enum.TryParse(
					RatatoskConfiguration.TryGetSetting(
						"CyveZo.Ratatosk.Product", 
						"AccessoryUpdateProtocol", 
						AccessoryUpdateProtocol.GATT.ToString()), 
					true, out AccessoryUpdateProtocol protocol) &&
				protocol != (AccessoryUpdateProtocol.NONE))
			{
				return protocol;
			}

			logger.Warn($"Invalid value for AccessoryUpdateProtocol setting. Using default: {AccessoryUpdateProtocol.GATT}");
			return AccessoryUpdateProtocol.GATT;
		}

		/// <summary>
		/// e.Progress is treated as a fraction. Below 1.0 it is scaled into start..end, with a
		/// floor of start + 2 so it stays above the connect (start) and write (start + 1) messages;
		/// 1.0 or more reports the end. With 0..100, 0.005 gives 0 and is raised to 2, and 0.5
		/// gives 50.
		/// </summary>
		private void UpdaterOnProgress(object sender, ProgressEventArgs e)
		{
			if (e.Progress < 1.0)
			{
				var progress = Math.Max((int)(ProgressStartPercentage + e.Progress * (ProgressEndPercentage - ProgressStartPercentage)), ProgressStartPercentage + 2);
				RaiseProgressEvent(progress, "Updating...");
			}
			else
			{
				RaiseProgressEvent(ProgressEndPercentage, "Done!");
			}
		}

		/// <summary>
		/// Maps GATT and CoC to their updaters; NONE and any other value throw
		/// InvalidOperationException.
		/// </summary>
		internal static IFirmwareUpdater CreateFirmwareUpdater(AccessoryUpdateProtocol protocol, ILogger updaterLogger)
		{
			return protocol switch
			{
				AccessoryUpdateProtocol.GATT => new FirmwareUpdaterGatt(updaterLogger),
				AccessoryUpdateProtocol.CoC => new FirmwareUpdaterCoC(updaterLogger),
				_ => throw new InvalidOperationException($"Unsupported protocol: {protocol}")
			};
		}
	}
}
