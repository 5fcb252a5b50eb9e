/*
 * Runs one LE credit-based connection-oriented channel over a pair of L2CAP channels: the source
 * channel receives and the destination channel sends. A send splits the data into partitions and
 * reserves one destination credit per partition under _creditSendLock. It then hands each
 * partition to the destination channel and returns the credits of any unsent partitions on
 * failure. Incoming data spends a source credit, loses its two length bytes and goes to
 * OnDataReceived; with AutoGiveCredits the credit is restored and may be announced to the peer.
 * Peer credit packets raise destination credits, and local disconnects, peer disconnects and
 * credit overflow all end in DisconnectChannel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.L2CAP.Signalling;
using CyveZo.Nibelung.L2CAP.Signalling.Handlers;

namespace CyveZo.Nibelung.L2CAP
{
    /// <summary>
    /// Class for managing a Dynamic (Custom/Connection Oriented) L2CAP channel as per the L2CAP Specification v.4.1 (Core Specification v. 5.0, sec. 4)
    /// </summary>
    internal sealed class ConnectionOrientedChannel : IConnectionOrientedChannel, IDisposable
	{
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	    private readonly IL2CapChannel _sourceChannel;
		private readonly IL2CapChannel _destinationChannel;
		private readonly ConnectionOrientedChannelSettings _settings;
	    private readonly ILeCreditBasedConnectionHandler _leCreditBasedConnectionHandler;
	    private readonly IDisconnectionRequestHandler _disconnectionRequestHandler;
	    private readonly ConnectionHandle _connectionHandle;
        private readonly IDynamicDataPartitioner _dataPartitioner;

        /// <summary>
        /// _creditSendLock guards Destination.Credits, the send budget. _creditReceiveLock guards
        /// changes to Source.Credits.
        /// </summary>
        private readonly object _creditSendLock;
	    private readonly object _creditReceiveLock;
	    /// <summary>
	    /// True from the end of the constructor until a disconnect or Dispose. While it is false,
	    /// sends and credit grants throw and received data is ignored.
	    /// </summary>
	    private bool _valid;
	    private bool _disposed;

	    /// <inheritdoc />
		public DynamicChannelData Source { get; }

	    /// <inheritdoc />
		public DynamicChannelData Destination { get; }

	    /// <inheritdoc />
	    public event EventHandler<DynamicChannelAdditionalCreditsEventArgs> OnAdditionalCredits;

	    /// <inheritdoc />
	    public event EventHandler<DynamicChannelDataReceivedEventArgs> OnDataReceived;

	    /// <inheritdoc />
	    public event EventHandler<ConnectionOrientedChannelDisconnectEventArgs> OnDisconnected;

        /// <summary>
        /// Create a Dynamic Channel object to open a Dynamic L2Cap Channel
        /// </summary>
	    /// <param name="l2CapSignalling"></param>
	    /// <param name="connectionHandle"></param>
	    /// <param name="sourceChannel"></param>
        /// <param name="destinationChannel"></param>
        /// <param name="connectionOrientedChannelSettings"></param>
        /// <exception cref="ArgumentNullException">Thrown when sourceChannel or destinationChannel is null</exception>
        public ConnectionOrientedChannel (IL2CapSignalling l2CapSignalling, ConnectionHandle connectionHandle, IL2CapChannel sourceChannel, IL2CapChannel destinationChannel, ConnectionOrientedChannelSettings connectionOrientedChannelSettings, ushort sourceCredits, ushort destinationCredits)
        {
	        if (l2CapSignalling == null) {
		        throw new ArgumentNullException (nameof (l2CapSignalling));
	        }

	        if (sourceChannel == null) {
		        throw new ArgumentNullException (nameof (sourceChannel));
	        }
	        if (destinationChannel == null) {
		        throw new ArgumentNullException (nameof (destinationChannel));
	        }

            _sourceChannel = sourceChannel;
            _destinationChannel = destinationChannel;
	        // A settings object is built from the given one, or from defaults when none is passed.
	        _settings = connectionOrientedChannelSettings == null
		        ? new ConnectionOrientedChannelSettings ()
		        : new ConnectionOrientedChannelSettings (connectionOrientedChannelSettings);
	        Logger.Debug ($"Initializing ConnectionOrientedChannel with settings:\r\n{_settings}");

	        _connectionHandle = connectionHandle;
	        _creditSendLock = new object ();
	        _creditReceiveLock = new object ();
            _dataPartitioner = new DynamicDataPartitioner (destinationChannel.MaxSduSize);

            // The destination MPS minus the 2-byte SDU length field. For example, a MaxPduSize of
            // 247 gives 245.
            var destinationCreditThreshold = (ushort) (destinationChannel.MaxPduSize - 2);	// 2 bytes for data length
            ushort destinationMtu = destinationChannel.MaxSduSize;

	        Source = new DynamicChannelData (sourceChannel, sourceCredits);
	        Destination = new DynamicChannelData (destinationChannel, destinationMtu, destinationCreditThreshold, destinationCredits);

	        // Data arriving on the source channel is routed to OnDataReceivedCallback.
	        _sourceChannel.OnDataReceivedCallback = OnDataReceivedCallback;

	        _disconnectionRequestHandler = l2CapSignalling.GetSignallingHandler<IDisconnectionRequestHandler>(throwOnNotFound: true);
	        _disconnectionRequestHandler.OnDisconnectRequest += OnDisconnectRequestHandler;

	        _leCreditBasedConnectionHandler = l2CapSignalling.GetSignallingHandler<ILeCreditBasedConnectionHandler>(throwOnNotFound: true);
            _leCreditBasedConnectionHandler.OnLeFlowControlCredit += OnLeFlowControlCreditHandler;

            Logger.Debug ($"Creating Dynamic Channel with SourceCid: {Source.Cid} and DestinationCid: {Destination.Cid}");
	        Logger.Debug ($"Connected Oriented Channel Settings in use: {_settings}");

            // Set last, so a constructor that throws leaves no usable channel.
            _valid = true;
        }

        /// <inheritdoc />
	    public void Send (byte[] data, TimeSpan? timeout)
	    {
            if (data == null) {
	            throw new ArgumentNullException (nameof (data));
            }

	        MustBeValid ();

		    // A null timeout falls back to the configured send timeout.
		    if (!timeout.HasValue) {
			    timeout = _settings.CoCSendTimeout;
		    }
		    ApiLoggingHelpers.LogApiCall (Logger, $"Send({data.Length} bytes, timeout: {timeout})");

		    L2CapEvent evt = null;

		    int partitionsSucceededToSend = 0;
		    // Credits are reserved before anything is sent. If too few are available, this throws
		    // before any credit is taken. Empty data gives no partitions, so no credits are spent
		    // and nothing is sent.
		    var partitions = PartitionCheckDataReserveCredits (data);

		    try {
                // An event to wait on exists only when the tick count differs from
                // Timeout.Infinite. Without one, nothing is awaited after the partitions are
                // handed over.
                if (timeout.Value.Ticks != Timeout.Infinite) {
                    evt = new L2CapEvent ();
                }

                // True only when there is no event. It is passed unchanged with every partition.
                bool ownsEvent = evt == null;

                foreach (byte[] partition in partitions) {
                    _destinationChannel.Send(_connectionHandle, partition, evt, ownsEvent, Destination.PduSize);
                    partitionsSucceededToSend++;
                }

                // A single wait covers all partitions, after the last one has been handed to the
                // channel.
                evt?.Wait (timeout.Value);
            } catch (Exception e) {
                // Return the credits used for the non-send package(s)
                ReturnUnsentCredits (partitions.Count - partitionsSucceededToSend);

                // With 5 partitions reserved and the third Send throwing, 2 succeeded, so 3
                // credits go back. A failure in the final wait returns 0. The original exception
                // is then rethrown with its stack trace kept.
                ExceptionDispatchInfo.Capture (e).Throw ();
            } finally {
		        // The event is disposed on success and on failure alike.
		        evt?.Dispose ();
            }
        }

	    /// <inheritdoc />
	    public async Task SendAsync (byte[] data, TimeSpan? timeout = null)
	    {
		    if (data == null) {
			    throw new ArgumentNullException (nameof (data));
		    }

		    MustBeValid ();

		    if (!timeout.HasValue) {
			    timeout = _settings.CoCSendTimeout;
		    }
		    ApiLoggingHelpers.LogApiCall (Logger, $"SendAsync({data.Length} bytes, timeout: {timeout})");

		    var partitions = PartitionCheckDataReserveCredits (data);
		    L2CapEvent evt = null;
		    int partitionsSucceededToSend = 0;
		    try {
			    if (timeout.Value.Ticks != Timeout.Infinite) {
				    evt = new L2CapEvent ();
			    }

			    bool ownsEvent = evt == null;

			    foreach (byte[] partition in partitions) {
				    // Partitions are awaited one at a time, so they go out in order and the
				    // counter stays exact for credit return.
				    await _destinationChannel.SendAsync(_connectionHandle, partition, evt, ownsEvent, Destination.PduSize).ConfigureAwait(false);
				    partitionsSucceededToSend++;
			    }

			    if (evt != null) {
				    await evt.WaitAsync(timeout.Value).ConfigureAwait(false);
			    }
		    } catch (Exception) {
			    // Return the credits used for the non-send package(s)
			    ReturnUnsentCredits (partitions.Count - partitionsSucceededToSend);
			    // A plain throw keeps the original stack trace inside the async method.
			    throw;
		    } finally {
			    evt?.Dispose();
		    }
		}

	    /// <inheritdoc />
	    public void Disconnect(TimeSpan? timeout)
	    {
		    // Returns silently once the channel is invalid, so repeated calls do nothing.
		    if (!_valid) {
			    return;
		    }

		    if (!timeout.HasValue) {
			    timeout = _settings.CoCDisconnectTimeout;
		    }
		    ApiLoggingHelpers.LogApiCall (Logger, $"Disconnect(timeout: {timeout.Value})");

		    // A disconnect requested locally sends a request to the peer and reports that the
		    // slave did not terminate.
		    DisconnectChannel (sendDisconnectRequest: true, terminatedBySlave: false, timeout: timeout);
	    }

	    /// <inheritdoc />
        public void AddReceiverCredits (ushort deltaCredits)
	    {
		    // A zero delta is rejected because it would send an empty credit grant.
		    if (deltaCredits < 1)
		    {
			    throw new ArgumentOutOfRangeException(nameof (deltaCredits), "Credits must be larger than 0");
		    }

		    MustBeValid ();
		    ApiLoggingHelpers.LogApiCall (Logger, "AddReceiverCredits(delta-credits: {0})", deltaCredits);

			// Rejects a delta that would push the count past 65535 before anything is sent. For
			// example, 65000 credits plus 600 gives 65600 and throws.
			lock (_creditSendLock) {
			    int totalCredits = Source.Credits + deltaCredits;
			    if (totalCredits > ushort.MaxValue) {
				    throw new ArgumentOutOfRangeException (nameof (deltaCredits),
					    $"Adding {deltaCredits} will make total credits {totalCredits} which is bigger than max {ushort.MaxValue}");
			    }
		    }

		    try {
			    // The peer is told first, and the local count is raised only after that succeeds.
			    // A timeout surfaces as LeCreditBasedTimeoutException.
			    _leCreditBasedConnectionHandler.SendLeFlowControlCredit (_connectionHandle, Source.Cid, deltaCredits);
		    } catch (L2CapWaitTimeoutException e) {
			    Logger.Error(e, "AddReceiverCredits L2CAP channel timeout: " + e.Message);
			    throw new LeCreditBasedTimeoutException("AddReceiverCredits L2CAP channel timeout: " + e.Message, e);
		    }

		    lock (_creditReceiveLock) {
			    // Math.Min caps the sum at ushort.MaxValue before it is narrowed.
			    int totalCredits = Math.Min (Source.Credits + deltaCredits, ushort.MaxValue);
			    Source.Credits = (ushort) totalCredits;
			}
		}

        private void OnDataReceivedCallback(object sender, L2CapDataReceivedArgs e) {
			ApiLoggingHelpers.LogApiEvent (Logger, "Dynamic Channel data received. Channel: {0}", _destinationChannel.ChannelId);

		    // After a disconnect or Dispose, arrivals are dropped without an event.
		    if (!_valid) {
			    return;
		    }

		    lock (_creditReceiveLock) {
			    // Each received PDU costs one credit. At zero, the user gets an
			    // OutOfReceiverCredits error and the data is dropped.
			    if (Source.Credits < 1) {
				    Logger.Warn ($"Dynamic Channel received data but is out of credits (Channel: {Source.Cid})");
				    SendErrorEvent (DynamicChannelReceivedStatus.OutOfReceiverCredits);
				    return;
			    }

			    Source.Credits--;
		    }

		    // The first two bytes are the SDU length field. The credit is already spent even if
		    // the size check below rejects the data.
		    var actualData = e.Data.Skip (2).ToArray (); // Remove length bytes

		    if (actualData.Length > Source.PduSize) {
			    Logger.Error($"Dynamic Channel data received exceeding max PDU size (received {actualData.Length} bytes, max PDU size is {Source.PduSize}, Channel: {Source.Cid})");
			    SendErrorEvent(DynamicChannelReceivedStatus.DataTooBig);
			    return;
		    }

		    // An oversized fragment is only logged, and the data is still delivered.
		    if (e.LongestFragment > Source.SduSize) {
			    Logger.Warn($"Dynamic Channel data fragment received exceeding max SDU size (received {e.LongestFragment} bytes, max SDU size is {Source.SduSize}, Channel: {Source.Cid})");
		    }

		    if (OnDataReceived != null) {
			    // The event arguments are built lazily, and handlers run in parallel
			    // asynchronously.
			    EventHelpers.InvokeUserEvent(this, nameof (OnDataReceived),
				    OnDataReceived,
				    () => new DynamicChannelDataReceivedEventArgs (actualData, Source.Cid),
				    InvokeMethod.InParallelAsync);
		    }

		    if (_settings.AutoGiveCredits) {
			    Logger.Trace("OnDataReceivedCallback: Auto-adding one credit");

			    lock (_creditReceiveLock) {
				    // Restores the credit spent on this PDU, so the net count is unchanged.
				    Source.Credits++; // +1 because 1 credit was used to receive
			    }

			    // The peer is told only while the count is below the threshold. For example, with
			    // a threshold of 10, 4 credits sends a grant of 1 and 12 sends nothing. A send
			    // failure is logged, not thrown.
			    if (Source.Credits < _settings.AutoCreditsNotifyIsLessThanCredits) {
				    Logger.Trace("OnDataReceivedCallback: Notifying source of new credit available");

				    try {
					    _leCreditBasedConnectionHandler.SendLeFlowControlCredit (_connectionHandle, Source.Cid, 1);
				    } catch (Exception e2) {
					    Logger.Error(e2, $"Error releasing credits to slave (Channel: {Source.Cid}) : {e2.Message}");
				    }
			    } else {
				    if (Logger.IsTraceEnabled) {
					    Logger.Trace($"OnDataReceivedCallback: Total credits >= {_settings.AutoCreditsNotifyIsLessThanCredits}. Not notifying source");
				    }
			    }
		    }
		}

	    private void DisconnectChannel(bool sendDisconnectRequest, bool terminatedBySlave, TimeSpan? timeout)
        {
	        // Cleared first so that later sends throw and incoming data is ignored. Both credit
	        // counts drop to zero.
	        _valid = false;
            OnDataReceived = null;

	        Source.Credits = 0;
	        Destination.Credits = 0;

		    if (!timeout.HasValue) {
			    timeout = _settings.CoCDisconnectTimeout;
		    }

			Logger.Debug ($"DisconnectChannel(sendDisconnectRequest: {sendDisconnectRequest}, terminatedBySlave: {terminatedBySlave}, timeout: {timeout.Value})");

		    if (sendDisconnectRequest) {
			    try {
				    // If the request times out, this throws LeCreditBasedTimeoutException. The
				    // source channel then stays subscribed and OnDisconnected is not raised.
				    _disconnectionRequestHandler.SendDisconnectionRequest (_connectionHandle, Source.Cid, Destination.Cid, timeout);
			    }
			    catch (L2CapWaitTimeoutException e) {
				    Logger.Error (e, "Disconnect L2CAP channel timeout: " + e.Message);
				    throw new LeCreditBasedTimeoutException ("Disconnect L2CAP channel timeout: " + e.Message, e);
			    }
		    }

		    // Stops the source channel from delivering further data to this object.
		    _sourceChannel.Unsubscribe();

		    InvokeDisconnectedEvent (terminatedBySlave);
		}

	    private void InvokeDisconnectedEvent(bool terminatedBySlave)
	    {
		    EventHelpers.InvokeUserEvent (this, nameof (OnDisconnected), OnDisconnected,
			    () => new ConnectionOrientedChannelDisconnectEventArgs (terminatedBySlave), InvokeMethod.InParallelAsync);
	    }

	    private void SendErrorEvent(DynamicChannelReceivedStatus errorCode) {
		    if (OnDataReceived != null) {
			    Logger.Warn($"Sending OnDataReceived error to user: {errorCode} (Channel {Source.Cid})");
			    EventHelpers.InvokeUserEvent (this, nameof (OnDataReceived),
				    OnDataReceived,
				    () => new DynamicChannelDataReceivedEventArgs (Source.Cid, errorCode),
				    InvokeMethod.InParallelAsync);
		    }
	    }

	    /// <summary>
	    /// A peer-initiated disconnect sends no request back and reports terminatedBySlave as true.
	    /// </summary>
	    private void OnDisconnectRequestHandler(object sender, EventArgs e)
	    {
		    Logger.Debug ("Disconnect Request received from slave device");
		    DisconnectChannel (sendDisconnectRequest: false, terminatedBySlave: true, timeout: _settings.CoCDisconnectTimeout);
		}

	    private void OnLeFlowControlCreditHandler(object sender, DynamicDispatchedPacketEventArgs e)
	    {
		    if (Logger.IsDebugEnabled) {
			    Logger.Debug($"LeFlowControlCreditEvent received: {e}");
		    }

		    // Match request-channel
		    if (!e.MatchChannel (_connectionHandle, Destination.Cid)) {
			    Logger.Warn ($"Doesn't match CID. {e.Packet.ChannelId} / {Source.Cid}: {e.Packet}");
			    return;
		    }

		    // Only packets addressed to Destination.Cid on this connection reach here, and only a
		    // QueuedCreditPackage is treated as a credit update and marked handled.
		    var leCreditBasedConnectionHandle = e.Packet as QueuedCreditPackage;
		    if (leCreditBasedConnectionHandle != null) {
			    e.Handled = true;

			    // A zero grant is ignored, and no event is raised for it.
			    if (leCreditBasedConnectionHandle.DeltaCredits == 0) {
				    Logger.Warn ("LE Flow Control Credit value of 0 received. Ignoring!");
				    return;
			    }

			    ushort currentCredits;
			    int newCredits;
				lock (_creditSendLock) {
					currentCredits = Destination.Credits;
					newCredits = currentCredits + leCreditBasedConnectionHandle.DeltaCredits;
				    Logger.Debug(
					    $"Received credits: {leCreditBasedConnectionHandle.DeltaCredits} adding to existing credits {currentCredits} totalling {newCredits}");

					// Overflow disconnects the channel, sending a request to the peer while the
					// send lock is still held. For example, 65530 plus 10 gives 65540.
					if (newCredits > ushort.MaxValue) {
					    Logger.Error($"LE Flow Control Credits exceeds {ushort.MaxValue} ({newCredits}). Disconnecting channel!");
					    DisconnectChannel (sendDisconnectRequest: true, terminatedBySlave: false, timeout: _settings.CoCDisconnectTimeout);
					    return;
				    }

				    Destination.Credits = (ushort) newCredits;
				}

			    // Reports the count before the grant, the delta and the new total.
			    EventHelpers.InvokeUserEvent (this, nameof (OnAdditionalCredits),
				    OnAdditionalCredits,
				    () => new
					    DynamicChannelAdditionalCreditsEventArgs (Source.Cid, currentCredits, leCreditBasedConnectionHandle.DeltaCredits,
						    (ushort) newCredits),
				    InvokeMethod.InParallelAsync);
		    }
	    }

	    /// <summary>
	    /// The check and the subtraction share one lock, so two concurrent sends cannot spend the
	    /// same credits. For example, 3 partitions with 2 credits throws and leaves both credits in
	    /// place.
	    /// </summary>
	    private IList<byte[]> PartitionCheckDataReserveCredits (byte[] data)
	    {
		    IList<byte[]> partitions = _dataPartitioner.PartitionDataToSend (data);

		    lock (_creditSendLock) {
			    if (partitions.Count > Destination.Credits) {
				    throw new DynamicChannelOutOfCreditsException (
					    "Not enough credits available to send data. Credits available: {0}, credits needed: {1}",
						Destination.Credits, partitions.Count);
			    }

			    Destination.Credits -= (ushort) partitions.Count;
			    return partitions;
		    }
	    }

	    /// <summary>
	    /// Adds credits back under the send lock. An unsent count of zero changes nothing.
	    /// </summary>
	    private void ReturnUnsentCredits (int unsent)
	    {
		    lock (_creditSendLock) {
			    Destination.Credits += (ushort) unsent;
		    }
	    }

	    [MethodImpl (MethodImplOptions.AggressiveInlining)]
		private void MustBeValid ()
		{
		    if (!_valid) {
			    throw new InvalidOperationException ("Dynamic Channel is not open");
		    }
		}

		[ExcludeFromCodeCoverage]
	    public override string ToString ()
		{
			return $"Dynamic Channel (Source: [{Source}], Destination: [{Destination}])";
		}

	    /// <summary>
	    /// Detaches the signalling handlers and clears the user events, then disposes both channels
	    /// and both data objects. No disconnect request is sent. _disposed is set last, so a second
	    /// call returns at once.
	    /// </summary>
	    public void Dispose() {
	        if (_disposed) {
	            return;
	        }

			_valid = false;

			Logger.Debug ($"Disposing Dynamic Channel with SourceCid: {Source.Cid} and DestinationCid: {Destination.Cid}");
		    _disconnectionRequestHandler.OnDisconnectRequest -= OnDisconnectRequestHandler;
			_leCreditBasedConnectionHandler.OnLeFlowControlCredit -= OnLeFlowControlCreditHandler;

			OnDataReceived = null;
			OnAdditionalCredits = null;
		    OnDisconnected = null;

			_sourceChannel.Dispose();
	        _destinationChannel.Dispose();
	        Source.Dispose();
	        Destination.Dispose();

	        _disposed = true;
	    }
	}
}
