/*
 * Wraps one LE credit-based connection-oriented L2CAP channel to a BLE device. The channel is
 * either handed in already open or opened later by Connect through the signalling controller.
 * Writes, credit grants and closes are forwarded to the current channel object, and lower-layer
 * failures are rewrapped as ConnectionOrientedChannel exceptions. While handlers are attached, the
 * channel's credit, data and disconnect events are relayed to the user callbacks. A null _channel
 * means not connected: Connect sets it, and Close, a failed Connect and Dispose clear it, so one
 * instance can be closed and connected again until it is disposed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.L2CAP.Signalling;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Internal;


namespace Nibelung.CPD.Device.COC
{
    sealed class CoChannel : ICoChannelEx, ICoChannel, IDisposable
    {
        /// <summary>
        /// Class Logger
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        readonly IL2CapSignallingController _il2CapSignallingController;
        /// <summary>
        /// Current lower-layer channel; it is null whenever this object is not connected, which is
        /// exactly what IsConnected and MustBeConnected test.
        /// </summary>
        IConnectionOrientedChannel _channel;
        /// <summary>
        /// Local maximum SDU and PDU sizes sent in the connection request; the remote side's limits
        /// are stored separately in SlaveMaxSduSize and SlaveMaxPduSize.
        /// </summary>
        readonly ushort _maxSduSize;
        readonly ushort _maxPduSize;
        readonly NibelungOptions _options;

        /// <summary>
        /// Called with this instance after a Close whose Disconnect succeeded; may be null.
        /// </summary>
        readonly Action<CoChannel> _disconnectCallback;
        bool _disposed;
        /// <summary>
        /// Set once a disconnect has been reported or performed for the current connection, so
        /// ExternallyDisconnected raises OnDisconnected at most once per connection; Connect clears
        /// it again.
        /// </summary>
        bool _disconnectFired;

        public IBleDevice Device { get; }
        /// <summary>
        /// Send credits come from the destination end and receive credits, below, from the source
        /// end; both read 0 while not connected.
        /// </summary>
        public int AvailableCredits => _channel?.Destination.Credits ?? 0;
        public int AvailableReceiveCredits => _channel?.Source.Credits ?? 0;
        public int SduSize => _maxSduSize;
        public int PduSize => _maxPduSize;
        public event EventHandler<CoChannelDisconnectEventArgs> OnDisconnected;
        public CoCDataReceivedDelegate OnCocDataReceived { get; set; }
        public CoCCreditsAvailableDelegate OnCreditsAvailable { get; set; }

        public ushort SlavePsm { get; }

        /// <summary>
        /// Remote limits read from the channel's destination end after Connect succeeds.
        /// </summary>
        public ushort SlaveMaxPduSize { get; private set; }

        public ushort SlaveMaxSduSize { get; private set; }

        bool IsConnected => _channel!=null;

        public CoChannel(IBleDevice device,
                         IL2CapSignallingController il2CapSignallingController,
                         IConnectionOrientedChannel channel,
                         ushort slavePsm, ushort maxSduSize, ushort maxPduSize,
                         NibelungOptions options,
                         Action<CoChannel> disconnectCallback = null)
        {
            if (il2CapSignallingController == null) throw new ArgumentNullException(nameof(il2CapSignallingController));
            if (options == null) throw new ArgumentNullException(nameof(options));

            _il2CapSignallingController = il2CapSignallingController;
            _channel = channel;
            _maxSduSize = maxSduSize;
            _maxPduSize = maxPduSize;
            _options = options;
            _disconnectCallback = disconnectCallback;

            Device = device ?? throw new ArgumentNullException(nameof(device));
            SlavePsm = slavePsm;

            // A channel passed in here counts as already connected and gets its handlers at once;
            // a null one leaves the object waiting for Connect.
            if (_channel!=null)
            {
                HookUpChannel();
            }
        }

        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        T ICoChannelEx.GetByType<T>()
        {
            // Exposes the underlying objects by exact type; any other T gives default, and asking
            // for the channel while not connected gives null.
            if (typeof(T) == typeof(IL2CapSignallingController))
            {
                return _il2CapSignallingController as T;
            }
            if (typeof(T) == typeof(IConnectionOrientedChannel))
            {
                return _channel as T;
            }

            return default;
        }
        public void Connect(ushort initialCredits, TimeSpan connectTimeout)
        {
            // Only one live channel per instance; Close must run first before reconnecting.
            if (IsConnected)
            {
                throw new InvalidOperationException("Connection Oriented channel already connected");
            }
            try
            {
                // Waits up to connectTimeout for the remote response; once it returns, the new
                // channel is current and IsConnected is true for the steps below.
                _channel =
                    _il2CapSignallingController.SendLeCreditBasedConnectionRequest(
                        SlavePsm, 0, _maxSduSize, _maxPduSize,
                        initialCredits, connectTimeout);

                HookUpChannel();

                SlaveMaxPduSize = _channel.Destination.PduSize;
                SlaveMaxSduSize = _channel.Destination.SduSize;

                // Cleared so a disconnect of this new connection can be reported even if the
                // previous connection's was.
                _disconnectFired = false;
                // Activation comes only after the handlers are attached and the remote sizes are
                // read.
                _il2CapSignallingController.ActivateChannel(_channel);
            }
            catch (LeCreditBasedTimeoutException e)
            {
                // Each failure path detaches handlers and nulls _channel, so the object is back to
                // not connected and Connect can be retried; if the request itself threw, _channel
                // is still null and detaching is skipped.
                DropFailedChannel();
                throw new ConnectionOrientedChannelTimeoutException(
                    "Timeout trying to establish Connection-Oriented channel", e);
            }
            catch (LeCreditBasedConnectionRequestException e)
            {
                DropFailedChannel();
                // The refusal's result code becomes a ConnectionRejectReason on the thrown
                // exception; a code the mapper has no case for makes it throw
                // ArgumentOutOfRangeException from this catch block instead.
                var rejeced = ConnectionRejectReasonMapper.L2CapResultToConnectionRejectReason(e.ErrorCode);
                throw new ConnectionOrientedChannelConnectException(e.Message, rejeced, e);
            }
            catch (Exception e)
            {
                DropFailedChannel();
                throw new ConnectionOrientedChannelConnectException(e.Message, e);
            }
        }

        void DropFailedChannel()
        {
            DetachChannelHandlers(_channel);
            _channel = null;
        }

        void DetachChannelHandlers(IConnectionOrientedChannel channel)
        {
            if (channel == null) return;
            channel.OnAdditionalCredits -= OnCreditsAvailableHandler;
            channel.OnDataReceived -= OnChannelReceiveDataHandler;
            channel.OnDisconnected -= OnChannelDisconnectedHandler;
        }

        /// <summary>
        /// Uses the configured default send timeout from the options.
        /// </summary>
        public void Write(params byte[] data)
        {
            Write(_options.CoCSendTimeout, data);
        }

        public void Write(TimeSpan timeout, params byte[] data)
        {
            // The cast truncates toward zero: -1 ms, including Timeout.InfiniteTimeSpan, is
            // rejected, while -0.5 ms becomes 0 and passes as a zero timeout.
            if ((long)timeout.TotalMilliseconds < 0)
            {
                throw new InvalidOperationException("Timeout must be positive");
            }
            MustBeConnected();
            try
            {
                // The catches below map the lower layer's timeout and size errors to this
                // library's exception types.
                _channel.Send(data, timeout);
            }
            catch (LeCreditBasedTimeoutException e)
            {
                throw new ConnectionOrientedChannelTimeoutException("Write timeout", e);
            }
            catch (LeCreditBasedConnectionDataSizeException e)
            {
                throw new ConnectionOrientedChannelDataSizeException(e.Message, e);
            }
            catch (Exception e)
            {
                // An exception already of this library's channel type is rethrown with its
                // original stack trace; any other exception is wrapped exactly once.
                if (e is ConnectionOrientedChannelException)
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
                throw new ConnectionOrientedChannelException(e.Message, e);
            }
        }

        public async Task WriteAsync(params byte[] data)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context.
            await WriteAsync(_options.CoCSendTimeout, data).ConfigureAwait(false);
        }

        public async Task WriteAsync(TimeSpan timeout, params byte[] data)
        {
            if ((long)timeout.TotalMilliseconds < 0)
            {
                throw new InvalidOperationException("Timeout must be positive");
            }
            MustBeConnected();
            try
            {
                await _channel.SendAsync(data, timeout).ConfigureAwait(false);
            }
            catch (LeCreditBasedTimeoutException e)
            {
                throw new ConnectionOrientedChannelTimeoutException("WriteAsync timeout", e);
            }
            catch (LeCreditBasedConnectionDataSizeException e)
            {
                throw new ConnectionOrientedChannelDataSizeException(e.Message, e);
            }
            catch (Exception e)
            {
                if (e is ConnectionOrientedChannelException)
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
                throw new ConnectionOrientedChannelException(e.Message, e);
            }
        }

        public void AddCredits(ushort credits)
        {
            // Zero is refused before the connection check, so AddCredits(0) throws
            // ArgumentOutOfRangeException even when not connected.
            if (credits == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(credits),
                    "Credits must be a positive number");
            }

            MustBeConnected();

            Logger.Debug($"Adding {credits} receiver credits manually");
            try
            {
                _channel.AddReceiverCredits(credits);
            }
            catch (LeCreditBasedTimeoutException e)
            {
                throw new ConnectionOrientedChannelTimeoutException("AddCredits timeout", e);
            }
            catch (LeCreditBasedConnectionDataSizeException e)
            {
                throw new ConnectionOrientedChannelDataSizeException(e.Message, e);
            }
            catch (Exception e)
            {
                if (e is ConnectionOrientedChannelException)
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                }
                throw new ConnectionOrientedChannelException(e.Message, e);
            }
        }
        /// <summary>
        /// Close the channel and free system resources.  This method does not dispose the class or
        /// release its resources, so it can be reconnected with the <see cref="Connect"/> method.
        /// </summary>
        public void Close()
        {
            // Uses the configured default disconnect timeout from the options.
            Close(_options.CoCDisconnectTimeout);
        }

        /// <summary>
        /// Close the channel and free system resources.  This method does not dispose the class or
        /// release its resources, so it can be reconnected with the <see cref="Connect"/> method.
        /// </summary>
        /// <param name="timeout">Timeout before exception is thrown</param>
        public void Close(TimeSpan timeout)
        {
            if ((long)timeout.TotalMilliseconds < 0)
            {
                throw new InvalidOperationException("Timeout must be positive");
            }

            // Closing an object that is not connected is a silent no-op.
            if (IsConnected)
            {
                try
                {
                    _channel?.Disconnect(timeout);
                    // Marked as reported so a later ExternallyDisconnected for this connection
                    // raises no OnDisconnected.
                    _disconnectFired = true;
                    // The callback runs only when Disconnect returned without throwing.
                    _disconnectCallback?.Invoke(this);
                    return;
                }
                catch (LeCreditBasedTimeoutException e)
                {
                    throw new ConnectionOrientedChannelTimeoutException("Close channel timeout", e);
                }
                catch (Exception e)
                {
                    if (e is ConnectionOrientedChannelException)
                    {
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }
                    throw new ConnectionOrientedChannelException(e.Message, e);
                }
                finally
                {
                    // Runs on success and failure alike, so even a failed or timed-out disconnect
                    // leaves the object not connected.
                    _channel = null;
                }
            }
        }

        /// <summary>
        /// Block execution until credits are available on the connection
        /// </summary>
        /// <param name="timeout">TimeSpan to wait for Credits</param>
        /// <returns>True in case credits are available</returns>
        public bool WaitForAvailableCredits(TimeSpan timeout)
        {
            // Returns at once when credits are already present; otherwise SpinUntil polls
            // AvailableCredits until it turns positive or the timeout expires.
            return AvailableCredits > 0 ? true : SpinWait.SpinUntil(() => AvailableCredits > 0, timeout);
        }

        /// <summary>
        /// Block execution until credits are available on the connection
        /// </summary>
        /// <param name="timeoutMs">number of milliseconds to wait for Credits</param>
        /// <returns>True in case credits are available</returns>
        public bool WaitForAvailableCredits(int timeoutMs)
        {
            return AvailableCredits > 0 ? true : SpinWait.SpinUntil(() => AvailableCredits > 0, timeoutMs);
        }

        /// <summary>
        /// Block execution until credits are available on the connection
        /// </summary>
        /// <param name="timeout">TimeSpan to wait for Credits</param>
        /// <param name="token">CancellationToken to cancel wait for Credits</param>
        /// <returns>True in case credits are available, false in case of cancellation of token or timeout</returns>
        public bool WaitForAvailableCredits(TimeSpan timeout, CancellationToken token)
        {
            if (AvailableCredits > 0)
                return true;
            // An already cancelled token returns false without polling; during the wait, a
            // cancellation request also ends the polling.
            return token.IsCancellationRequested ?
                false :
                SpinWait.SpinUntil(() => AvailableCredits > 0 || token.IsCancellationRequested, timeout);
        }

        internal void ExternallyDisconnected(bool terminatedByLocalHost)
        {
            // Nothing is raised after Dispose, or once a disconnect was already reported or
            // performed for this connection.
            if(!_disposed && !_disconnectFired)
            {
                _disconnectFired = true;
                // The event args are built by a factory so they are only created on the path that
                // raises the event.
                EventHelpers.InvokeUserEvent(this, nameof(OnDisconnected), OnDisconnected,
                    () => new CoChannelDisconnectEventArgs(this, terminatedByLocalHost),
                    default(InvokeMethod));
            }
        }

        /// <summary>
        /// Attaches to the current _channel only; DetachChannelHandlers removes the same three
        /// handlers, so the two lists must stay in step.
        /// </summary>
        void HookUpChannel()
        {
            _channel.OnAdditionalCredits += OnCreditsAvailableHandler;
            _channel.OnDataReceived += OnChannelReceiveDataHandler;
            _channel.OnDisconnected += OnChannelDisconnectedHandler;
        }


        #region Event Handlers

        void OnChannelReceiveDataHandler(object sender, DynamicChannelDataReceivedEventArgs e)
        {
            // The level is checked first so the event args are not formatted into a string when
            // debug logging is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"OnChannelReceiveData received: {e}");
            }
            try
            {
                // Exceptions from user callbacks are logged and swallowed here and in the two
                // handlers below, so they never reach the channel that raised the event.
                OnCocDataReceived?.Invoke(new CoCDataReceivedEventArgs(this, e));
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Exception in OnCocDataReceived handler : " + exc.Message);
            }
        }

        void OnCreditsAvailableHandler(object sender, DynamicChannelAdditionalCreditsEventArgs e)
        {
            Logger.Debug($"OnCreditsAvailable received: {e}");
            try
            {
                OnCreditsAvailable?.Invoke(new CoCCreditsAvailableArgs(this, e.CreditsAvailable, e.AdditionalCredits));
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Exception in OnCreditsAvailable handler : " + exc.Message);
            }
        }

        void OnChannelDisconnectedHandler(object sender, ConnectionOrientedChannelDisconnectEventArgs e)
        {
            Logger.Debug($"OnChannelDisconnected received: {e}");
            try
            {
                // The lower layer's args are converted so that TerminatedByLocalHost is the
                // inverse of its TerminatedBySlave.
                OnDisconnected?.Invoke(this, new CoChannelDisconnectEventArgs(this, e));
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Exception in OnChannelDisconnected handler : " + exc.Message);
            }
        }
        #endregion

        /// <summary>
        /// Guard shared by Write, WriteAsync and AddCredits; it throws this library's channel
        /// exception rather than letting a null _channel be used.
        /// </summary>
        void MustBeConnected()
        {
            if (!IsConnected)
            {
                throw new ConnectionOrientedChannelException("Connection Oriented channel is not connected");
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            if (!IsConnected) return "Not Connected";
            return $"Channel: {_channel}";
        }
        
        public void Dispose()
        {
            // Second and later calls do nothing.
            if (!_disposed)
            {
                // User callbacks are cleared first so that none of them run during teardown.
                OnCocDataReceived = null;
                OnCreditsAvailable = null;
                OnDisconnected = null;
                // A channel already reported as disconnected by its link sends no disconnect of
                // its own, and its owner's list is left to the owner.
                var disconnectReported = _disconnectFired;
                _disconnectFired = true;

                // Captured before Close because Close's finally nulls _channel, and the reference
                // is still needed afterwards to detach the handlers and dispose the channel.
                var channel = _channel;

                try
                {
                    if (!disconnectReported)
                    {
                        Close();
                    }
                }
                catch (Exception e)
                {
                    // Close failures are logged, not thrown, so disposal always goes on to release
                    // the channel.
                    Logger.Warn(e, $"Exception closing dynamic channel: {e.Message}");
                }

                if(channel!=null)
                {
                    DetachChannelHandlers(channel);
                    channel.Dispose();

                    _channel = null;
                }

                _disposed = true;
            }
        }
    }
}
