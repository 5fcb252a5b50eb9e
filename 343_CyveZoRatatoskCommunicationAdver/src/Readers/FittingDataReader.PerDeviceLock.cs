/*
 * Reads a BLE device's fitting data characteristic and copies the parsed fields into an
 * AdvertisementNode. The full ReadAsync path makes reads of the same device take turns through an
 * AsyncLock kept in a shared dictionary. It then takes a connection token from the token provider,
 * connects, optionally negotiates the ATT MTU, and calls ReadFittingData. ReadFittingData gets raw
 * bytes from the raw data provider, parses them with FittingDataParser and fills the node. Once
 * the lock is held, cleanup runs in a fixed order: disconnect, remove the device's lock entry,
 * then release the token. The mode-based ReadAsync skips all of that and reads directly.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.Mjolnir.Async;
using CyveZo.Ratatosk.Communication.Advertisement.Internals;
using CyveZo.Ratatosk.Communication.Advertisement.Model;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
	public class FittingDataReader : IFittingDataReader, IDisposable
	{
		protected static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

		private readonly IFittingDataRawDataProvider _readRawDataProvider;

		public int TotalConnectionTokens => _tokenProvider.GetTotalNumberOfConnections();

		/// <summary>
		/// Maps each device being read to its own lock, so concurrent ReadAsync calls on the same
		/// device run one at a time while different devices proceed in parallel; an entry is
		/// removed when its read finishes.
		/// </summary>
		private readonly ConcurrentDictionary<IBleDevice, AsyncLock> _currentDevices = new ConcurrentDictionary<IBleDevice, AsyncLock>();
		/// <summary>
		/// When true, a successful connect is followed by an ATT MTU negotiation attempt whose
		/// failure is only logged, and the read still goes ahead.
		/// </summary>
		private readonly bool _negotiateMtu;
		private readonly IConnectionTokenProvider _tokenProvider;

	    public FittingDataReader(IFittingDataRawDataProvider rawDataProvider, IConnectionTokenProvider tokenProvider, bool negotiateMtu)
		{
			_tokenProvider = tokenProvider;
			_readRawDataProvider = rawDataProvider ?? throw new ArgumentNullException(nameof(rawDataProvider));
			_negotiateMtu = negotiateMtu;
		}

		public void Initialize()
		{
			// Dropping the stored locks means the next read of any device creates a fresh one.
			_currentDevices.Clear();
		}

		public async Task<AdvertisementNode> ReadAsync(IBleDevice device, AdvertisementNode node, CancellationToken cancellationToken)
		{
			if (device == null) throw new ArgumentNullException(nameof(device));
			if (node == null) throw new ArgumentNullException(nameof(node));
			// An already-cancelled request returns null before any lock or token is taken.
			if (cancellationToken.IsCancellationRequested) return null;

			AdvertisementNode result = null;
			IConnectionToken connectionToken = null;

			// Waiting for the lock sits outside the try, so cancellation while waiting throws
			// OperationCanceledException to the caller instead of being turned into null. GetOrAdd
			// builds a new AsyncLock on every call, but only the one already stored for the device
			// is used.
			using (await _currentDevices.GetOrAdd(device, new AsyncLock()).LockAsync(cancellationToken).ConfigureAwait(false))
			{
				try
				{
					connectionToken = await _tokenProvider.AcquireToken(cancellationToken).ConfigureAwait(false);
					// A null token thrown here reaches the general catch below, which logs and
					// rethrows it; nothing is released because connectionToken stays null.
					if (connectionToken == null) throw new InvalidOperationException($"Error obtaining connection token. Skipping connecting/reading device: {device.DeviceId}");

					// Connect failures of every caught type are logged and leave this false, so
					// they lead to the not-connected branch instead of propagating.
					bool deviceConnected = false;
					try
					{
						deviceConnected = await connectionToken.Connect(device, cancellationToken).ConfigureAwait(false);
					}
					catch (TimeoutException ex)
					{
						Logger.Warn(ex, $"Timeout connecting to device: {device.DeviceId}({device.Name}).");
					}
					catch (ConnectionException ex)
					{
						Logger.Warn(ex, $"There was an error connecting to device: {device.DeviceId}({device.Name}). Message: {ex.Message}");
					}
					catch (ObjectDisposedException ex)
					{
						Logger.Warn(ex, "Device was Disposed: " + ex.Message);
					}
					catch (Exception ex)
					{
						Logger.Error(ex, $"There was an error connecting to device: {device.DeviceId}({device.Name}). Message: {ex.Message}");
					}

					if (deviceConnected)
					{
						if (!cancellationToken.IsCancellationRequested && _negotiateMtu)
						{
							try
							{
								await device.NegotiateMtu().ConfigureAwait(false);
							}
							catch (Exception ex)
							{
								Logger.Warn($"Connect&Read: Negotiate Att-MTU size failed for device: {device.DeviceId} ({device.Name}) - {ex}");
							}
						}

						// If cancellation arrives after connecting, the read is skipped and null
						// is returned after cleanup.
						if (!cancellationToken.IsCancellationRequested)
							result = await ReadFittingData(device, node, cancellationToken).ConfigureAwait(false);
					}
					else
					{
						Logger.Warn($"Failed connecting/reading from the device: {device.DeviceId}({device.Name})");
						// Returns the caller's node unchanged; the finally block still
						// disconnects, removes the lock entry and releases the token.
						return node;
					}
				}
				catch (OperationCanceledException)
				{
					// This handler and the next two swallow the exception, and result is still
					// null at that point, so the method returns null.
					Logger.Warn("Cancellation token flagged when aquiring connection token.");
				}
				catch (ObjectDisposedException e)
				{
					Logger.Warn(e, "The BlockingCollection was accessed after it was disposed.");
				}
				catch (ArgumentNullException e)
				{
					Logger.Warn(e, "The processing queue threw a null argument exception - known .NET issue.");
				}
				catch (Exception e)
				{
					Logger.Warn(e, "Unexpected error when processing Read request.");
					// Any other exception is rethrown, but only after the finally block has
					// cleaned up.
					throw;
				}
				finally
				{
					try
					{
						// Disconnects only when the device isn't already disconnected; a failed
						// disconnect is just logged so that lock removal and token release still
						// happen.
						if (device.State != DeviceState.Disconnected)
						{
							await device.Disconnect().ConfigureAwait(false);
						}
					}
					catch (Exception e)
					{
						Logger.Warn($"Disconnect FAILED from device: {device.DeviceId}({device.Name}) - {e.Message}");
					}
					finally
					{
						// Runs even when Disconnect throws, so the device's lock entry is removed
						// either way.
						_currentDevices.TryRemove(device, out _);
					}

					// The token is released last, after the device is disconnected, and is skipped
					// when acquisition failed or was cancelled.
					if (connectionToken != null)
						await _tokenProvider.ReleaseToken(connectionToken).ConfigureAwait(false);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the fitting data of a device in the given mode.
		/// </summary>
		/// <param name="bleDevice"></param>
		/// <param name="mode"></param>
		/// <returns>The AdvertisementNode for the device.</returns>
		public Task<AdvertisementNode> ReadAsync(IBleDevice bleDevice, AdvertisementNodeMode mode)
		{
		    if (bleDevice == null)
		    {
		        throw new ArgumentNullException(nameof(bleDevice));
            }

		    // Builds a hearing-instrument node carrying the device and mode, then reads into it
		    // with no connect, lock, token or cancellation, using the device in whatever
		    // connection state it already has.
		    var preliminaryAdvertisementNode = new AdvertisementNode(DeviceType.HearingInstrument) { BleDevice = bleDevice, Mode = mode };
			return ReadFittingData(bleDevice, preliminaryAdvertisementNode, CancellationToken.None);
		}

		public void CancelPendingConnects()
		{
		}


		/// <summary>
		/// Reads the fitting data of the device and puts it into the node.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="node"></param>
		/// <param name="token">Cancellation token</param>
		/// <returns>The node</returns>
		public virtual async Task<AdvertisementNode> ReadFittingData(IBleDevice device, AdvertisementNode node, CancellationToken token)
		{
			Logger.Trace($"Reading fitting data for device: {device.DeviceId}({device.Name})");
			// Cleared first so a node whose read returns no data or fails to parse is left marked
			// unread.
			node.DataHasBeenRead = false;


			// A null mode is treated as Normal when asking the provider for raw bytes; ToArray
			// materialises the sequence once so it can be both parsed and logged.
			var data = (await _readRawDataProvider.GetRawFittingData(device, node.Mode ?? AdvertisementNodeMode.Normal, token).ConfigureAwait(false))?.ToArray();

			if (data == null)
			{
				// No data leaves the node unchanged apart from the cleared flag.
				return node;
			}

			try
			{
				var fittingData = FittingDataParser.Parse(data);
				PopulateNodeFromFittingData(node, fittingData);
			}
			catch (Exception ex)
			{
				// The raw bytes are logged as hex before rethrowing, and the node keeps
				// DataHasBeenRead false.
				Logger.Error(ex, $"There was an error parsing the FITFittingData characteristic {device.DeviceId}({device.Name}). Data: {data.ToHexString()}");
				throw;
			}

			return node;
		}

		private static void PopulateNodeFromFittingData(AdvertisementNode node, FittingData fittingData)
		{
			node.DeviceName = fittingData.DeviceName;
			node.BrandInfo = fittingData.Brand;
			node.Side = fittingData.Side;
			node.DetectedSide = fittingData.Side;
			node.OptionsForDevice = fittingData.DeviceOptions;
			node.OtherProximityAddress = fittingData.OtherProximityAddress;
			node.OwnProximityAddress = fittingData.OwnProximityAddress;
			node.PlatformName = fittingData.PlatformName;
			node.PrivateLabel = fittingData.PrivateLabel;
			node.SerialNumber = fittingData.SerialNumber;
			node.DeviceId = fittingData.DeviceId;
			node.IsBimodalPairingSupported = fittingData.IsBimodalPairingSupported;
			node.IsBimodalPaired = fittingData.IsBimodalPaired;
			node.DateModified = fittingData.LastFittedDate;
			node.DeviceConfiguration = fittingData.DeviceConfiguration;
			node.ReceiverInfoPayload = fittingData.ReceiverInfoPayload;

			// Only an explicit true switches the node to Charging and copies the battery level.
			// Otherwise an existing mode is kept, a missing one defaults to Normal, and
			// BatteryLevel is left untouched.
			if (fittingData.IsCharging == true)
			{
				node.Mode = AdvertisementNodeMode.Charging;
				node.BatteryLevel = fittingData.BatteryLevel;
			}
			else if (!node.Mode.HasValue)
			{
				node.Mode = AdvertisementNodeMode.Normal;
			}

			node.BleIdentifier = fittingData.BleIdentifier;
			node.ConfigurationVersion = fittingData.ConfigurationVersion;
			node.FittingBlockVersion = fittingData.FittingBlockVersion;
			node.AuthenticationWindowCounter = fittingData.AuthenticationWindowCounter;
			node.IsFlexDevice = fittingData.IsFlexDevice;
			node.E2EPairingCharacteristics = fittingData.E2EPairingCharacteristics;

			// Set last so the flag becomes true only after every field has been copied.
			node.DataHasBeenRead = true;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
