/*
 * Runs the Bluetooth LE Security Manager Protocol over L2CAP fixed channel 6. Start subscribes to
 * the channel, but only when the SecurityManager feature flag is on. SendCommand registers a
 * waiter, keyed by the expected response opcode and connection handle, in a shared response queue,
 * sends the packet and blocks on that waiter. Incoming packets reach L2CapChannelOnDataReceived: a
 * Pairing Failed packet completes the connection's pending waiter with an error or raises
 * SmpErrorReceived, and other opcodes go to the connection's SmpController handler. Disconnect
 * events fail any pending waiter and clear the queue for that connection.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Nibelung.SMP.Exceptions.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Events;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.SMP.Exceptions;
using Address = Nibelung.Domain.Address;

namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// Both send methods call into _l2CapChannel, which is only assigned in Start when the feature
    /// is enabled, so Start must run first.
    /// </summary>
    internal sealed class SecurityManager: ISecurityManager, IDisposable,
        ISmpErrorMessageHandler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// LE Security Manager traffic uses the fixed L2CAP channel identifier 6; incoming packets
        /// on any other channel are rejected.
        /// </summary>
        private const ushort SmpChannelId = 6;

        private readonly IL2CapLayer _l2CapLayer;
        private readonly IConnectionList _connectionList;
        private readonly IHciEvents _hciEvents;

        private readonly IWaitForL2CapResponseFactory _waitForL2CapResponseFactory;
        private readonly CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer.IDataLoadBalancer _loadBalancer;
        private readonly bool _featureEnabled;
        /// <summary>
        /// Never locked inside this class; GetBondingLock hands the same instance to every caller
        /// so they can serialize bonding among themselves.
        /// </summary>
        private readonly object _bondingLock;

        /// <summary>
        /// Stays null when the feature flag is off, and is only assigned in Start.
        /// </summary>
        private IL2CapChannel _l2CapChannel;

        /// <summary>
        /// Makes repeated Start or Stop calls no-ops until the other one has run.
        /// </summary>
        private bool _started = false;
        private bool _disposed = false;

        /// <summary>
        /// Built once per instance; each delegate throws the typed exception for its error code and
        /// never returns normally.
        /// </summary>
        private readonly Dictionary<SmpErrorCode, MapAndThrowSmpException> _smpMapThrowAttExceptionMap;
        /// <summary>
        /// Holds pending SendCommand waiters, keyed by response opcode and connection handle, so
        /// incoming packets and disconnects can find and remove them.
        /// </summary>
        private readonly L2CapResponseQueue<SmpOpcode> _smpResponseQueue;
        /// <summary>
        /// Serves as the response wait, and is also multiplied by the send queue length to get the
        /// send wait.
        /// </summary>
        private readonly TimeSpan _smpCommandResponseTimeout;

        public event EventHandler<SmpErrorResponseException> SmpErrorReceived;

        #region Constructor
        public SecurityManager(IL2CapLayer l2CapLayer,IConnectionList connectionList, IHciEvents hciEvents, NibelungOptions options, IWaitForL2CapResponseFactory waitForL2CapResponseFactory, CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer.IDataLoadBalancer loadBalancer)
        {
            if (options == null) throw new ArgumentNullException("options");
            _l2CapLayer = l2CapLayer ?? throw new ArgumentNullException("l2CapLayer");
            _connectionList = connectionList ?? throw new ArgumentNullException("connectionList");
            _hciEvents = hciEvents ?? throw new ArgumentNullException("hciEvents");
            _waitForL2CapResponseFactory = waitForL2CapResponseFactory ?? throw new ArgumentNullException(nameof(waitForL2CapResponseFactory));
            _loadBalancer = loadBalancer ?? throw new ArgumentNullException(nameof(loadBalancer));

            // Read once here, so a later change to the options has no effect on Start.
            _featureEnabled = options.AreFeaturesEnabled(FeatureFlags.SecurityManager);
            _smpCommandResponseTimeout = options.SmpCommandResponseTimeout;
            _smpMapThrowAttExceptionMap = GetStandardSmpExceptionMappers();
            _bondingLock = new object();

            _smpResponseQueue = new L2CapResponseQueue<SmpOpcode>();

            Logger.Debug("Instantiating {0}()",typeof(SecurityManager).Name);

            // Subscribed in the constructor rather than in Start, so disconnect cleanup of the
            // queue happens even while stopped; Dispose removes the subscription.
            _hciEvents.OnDisconnect += OnDisconnect;
        }
        #endregion

        #region Interface Members
        /// <summary>
        /// Attach an L2CAP channel
        /// </summary>
        public void Start()
        {
            if (_started) return;
            _started = true;
            if (_featureEnabled)
            {
                _l2CapChannel = _l2CapLayer.SubscribeToChannel(SmpChannelId);
                // From here on, every packet on the channel runs through HandleIncomingPacket on
                // the L2CAP layer's calling thread.
                _l2CapChannel.OnDataReceivedCallback =L2CapChannelOnDataReceived;

                Logger.Debug("Security Manager (SMP) up and running!");
            }
            else
            {
                Logger.Debug("Security Manager (SMP) not enabled");
            }
        }

        /// <summary>
        /// Detach an L2CAP channel
        /// </summary>
        public void Stop()
        {
            if (!_started) return;
            _started = false;
            // When the feature is disabled there is no channel, and Stop only clears the started
            // flag.
            if (_l2CapChannel != null)
            {
                _l2CapChannel.Dispose();
                Logger.Debug("Security Manager (SMP) stopped");
            }
        }
        #endregion

        #region SMP Core

        /// <summary>
        /// Sends an SMP command and blocks until a response is received from the host
        /// </summary>
        /// <typeparam name="T">Type of SMP response</typeparam>
        /// <param name="connectionHandle">Connection Handle to destination</param>
        /// <param name="opcode">SMP opcode to send</param>
        /// <param name="data">Array or containing SMP data (excluding opcode)</param>
        /// <param name="responseOpcode">SMP opcode to expect as a response</param>
        /// <returns>SMP response data</returns>
        /// <exception cref="SmpErrorResponseException">Throws if a response was received but the host returns an SMP error response</exception>
        /// <exception cref="OperationTimeoutException">Throws if an SMP response was not received within the specified timeout</exception>
        public T SendCommand<T>(ConnectionHandle connectionHandle, SmpOpcode opcode, Byte[] data,
            SmpOpcode responseOpcode) where T : SmpResponseBase
        {
            // Ensure that input argument 'data' is valid
            if (data == null) throw new ArgumentNullException("data");

            // The opcode goes ahead of the payload, which is why HandleIncomingPacket reads the
            // opcode from byte 0.
            var packet = StructPack.Pack("B b", opcode, data);

            // The using declaration disposes the waiter when the method leaves, whether Wait
            // returned or threw.
            using var wfr = _waitForL2CapResponseFactory.Create(connectionHandle, responseOpcode, null);

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("SMP SendCommand(Response-Opcode: {0}, Connection Handle: {1}, Data length: {2})", responseOpcode, connectionHandle, data.Length);
            }

            try
            {
                // The waiter is registered before sending. Otherwise a fast reply could arrive
                // first, find no waiter and be logged as unexpected.
                AddResponseWait(responseOpcode, connectionHandle, wfr);
            }
            catch (Exception e)
            {
                // ExceptionDispatchInfo keeps the original stack trace. The following throw is
                // never reached but satisfies definite-return analysis.
                ExceptionDispatchInfo.Capture(e).Throw();
                throw; // Required by compiler
            }

            #pragma warning disable 4014

            // The send task is not awaited (warning 4014 suppressed); send completion reaches the
            // waiter through its SendCompleteIl2CapEvent instead.
            _l2CapChannel.Send(connectionHandle, packet, wfr.SendCompleteIl2CapEvent, false);

            #pragma warning restore 4014

            try
            {
                // Wait for the L2CAP layer to respond (this should normally be pretty quick).
                var timeout = _smpCommandResponseTimeout;
                // With many packets queued for this connection, the send wait grows so that
                // queueing delay is not taken for a timeout.
                var completeTimeout = GeSmpCommandSendTimeout(connectionHandle, timeout);

                // The scaled send timeout is passed first and the plain response timeout second;
                // errors signalled by the receive path come back out of Wait as exceptions.
                return wfr.Wait<T>(completeTimeout, timeout);
            }
            catch (SmpErrorResponseException e)
            {
                // By the time an SMP error response gets here, the receive path has already taken
                // the waiter out of the queue, so there is nothing to remove.
                Logger.Debug(e, "SMP Response Exception waiting for command: {0} - {1} (SMP SendCommand)",
                               responseOpcode, e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
                throw; // Required by compiler
            }
            catch (Exception e)
            {
                Logger.Error(e, "Exception waiting for command: {0}", responseOpcode);

                // Only a timeout leaves the waiter in the queue, so it is removed here; otherwise
                // a late reply would be matched to a waiter that is already disposed.
                if (e is L2CapWaitTimeoutException)
                {
                    Logger.Debug("SMP Timeout. Removing wfr manually");
                    var r = FindRemoveWaitResponse(responseOpcode, connectionHandle);
                    Logger.Debug("FindRemoveWaitResponse: {0}", r == null ? "failed" : "success");
                }
                
                ExceptionDispatchInfo.Capture(e).Throw();
                throw; // Required by compiler
            }
        }

        /// <summary>
        /// Sends an SMP command as fire and forget
        /// </summary>
        /// <param name="connectionHandle">Connection Handle to destination</param>
        /// <param name="opcode">SMP opcode to send</param>
        /// <param name="data">Array or containing SMP data (excluding opcode)</param>
        public void SendCommandNoResponse(ConnectionHandle connectionHandle, SmpOpcode opcode, Byte[] data)
        {
            // Ensure that input argument 'data' is valid
            if (data == null) throw new ArgumentNullException("data");

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("SendCommandNoResponse(Connection Handle: {0}, Data length: {1})", connectionHandle, data.Length);
            }

            var packet = StructPack.Pack("B b", opcode, data);

           // No waiter is registered. A reply to this command is dropped as unexpected unless
           // IsCommandFromSlave accepts its opcode.
           _l2CapChannel.Send(connectionHandle, packet, null, false);
        }

        /// <summary>
        /// Tries to resolve a private resolvable/random address to it's embedded address using the IRK
        /// </summary>
        /// <param name="address">The address to be resolved. Or, technically any BLE address but won't be verified.</param>
        /// <param name="irk">The IRK which will be used to resolve the private address</param>
        /// <returns>Whether or not the address matches the IRK</returns>
        public bool TryResolveIdentity(Address address, byte[] irk)
        {
            if (address == null) { throw new ArgumentNullException("address"); }
            // Public and static random addresses carry no resolvable hash, so only private
            // addresses are accepted.
            if (address.IsPublicOrStaticRandomAddress) { throw new ArgumentException("Expected a private address"); }
            if (irk == null) { throw new ArgumentNullException("irk"); }
            // The IRK is a 128-bit key, so exactly 16 bytes are required.
            if (irk.Length != 16)  { throw new ArgumentException("Must be 128 bits/16 bytes", "irk"); }

            return CryptoToolbox.TryResolveIdentity(address, irk);
        }

        public object GetBondingLock()
        {
            return _bondingLock;
        }

        /// <summary>
        /// Multiplies the response timeout by the load balancer's queue length for the connection
        /// and clamps the result between 5000 ms and int.MaxValue ms. For example, 3000 ms with 4
        /// queued gives 12000 ms; with 0 queued the product 0 is raised to 5000 ms.
        /// </summary>
        private TimeSpan GeSmpCommandSendTimeout(ConnectionHandle connectionHandle, TimeSpan completeTimeout)
        {
            var l = _loadBalancer.GetQueueLength(connectionHandle);
            var timeout = (completeTimeout.TotalMilliseconds * l);

            if (timeout < 5000)
            {
                timeout = 5000d;
            }
            else if (timeout > int.MaxValue)
            {
                timeout = int.MaxValue;
            }

            return TimeSpan.FromMilliseconds(timeout);
        }

        private void AddResponseWait(SmpOpcode responseOpcode, ConnectionHandle connectionHandle, WaitForL2CapResponse wfr)
        {
           _smpResponseQueue.AddResponseWait(responseOpcode, connectionHandle, wfr);
        }

        private WaitForL2CapResponse FindRemoveWaitResponse(SmpOpcode opcode, ConnectionHandle connectionHandle)
        {
            return _smpResponseQueue.FindRemoveWaitResponse(opcode, connectionHandle);
        }

        private WaitForL2CapResponse FindRemoveWaitResponseAny(ConnectionHandle connectionHandle)
        {
            return  _smpResponseQueue.FindRemoveWaitResponseAny(connectionHandle);
        }

        private void L2CapChannelOnDataReceived(object sender, L2CapDataReceivedArgs args)
        {
            // The callback is only registered for channel 6, so this guards against a misrouted
            // packet.
            if (args.ChannelId != SmpChannelId)
            {
                Logger.Error("SMP received a packet not meant for the SMP: {0}", args.ChannelId);
                return;
            }

            // The received data is copied into a new array, so handlers get a byte array they can
            // index.
            HandleIncomingPacket(args.Data.ToArray(), args.ConnectionHandle);
        }

        private void HandleIncomingPacket(Byte[] packet, ConnectionHandle connectionHandle)
        {
            // Check length (must be at least 1 for the SMP opcode)
            if (packet.Length < 1)
            {
                Logger.Error("Received invalid SMP packet. Too few bytes! (length: {0}, Connection Handle: {1})", packet.Length, connectionHandle);
                return;
            }

            var opcode = (SmpOpcode)packet[0];

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Incoming SMP packet: {0} ({1}) : length {2}", opcode, (byte)opcode, packet.Length);
            }

            if (opcode == SmpOpcode.PairingFailed)
            {
                // Pairing Failed carries its reason code in byte 1, so a one-byte packet cannot be
                // interpreted.
                if (packet.Length < 2)
                {
                    Logger.Error("Invalid packet size for Pairing Failed received. Skipping!");
                    return;
                }

                var errorCode = (SmpErrorCode)packet[1];

                Logger.Warn("Error Response received from SMP. SMP Error Code = {0}", errorCode);

                // The waiter is removed whatever opcode it expects, because Pairing Failed can
                // answer any step of pairing on that connection.
                var wfr = FindRemoveWaitResponseAny(connectionHandle);

                if (wfr == null)
                {
                    Logger.Warn("Pairing failed reported, not in response to request. Flagging error. Connection Handle: {0}, Error Code: {1}", connectionHandle, errorCode);

                    // No caller is waiting, so subscribers get a typed exception that names
                    // PairingFailed as the opcode. The exception is built, not thrown.
                    SmpErrorReceived?.Invoke(this, CreateSmpErrorResponseException(errorCode, opcode, connectionHandle));
                    return;
                }

                var o = wfr.GetOpcode<SmpOpcode>();

                // The exception names the opcode the waiter expected rather than PairingFailed.
                // ErrorResponseHandler always throws, and the wrapper turns that throw into an
                // error completion of the waiter, keeping the SMP error code.
                InvokeActionWithErrorHandling(() => ErrorResponseHandler(errorCode, o , connectionHandle), wfr);

                return;
            }

            // The controller is only looked up for other opcodes; the Pairing Failed path above
            // needs no connection object.
            var controller = GetControllerForHandle(connectionHandle);

            if (controller == null)
            {
                Logger.Error("Cannot find SmpController for Connection Handle: {0}", connectionHandle);
                return;
            }

            // check if command comes from slave - if so, it is handled even when no response is awaited
            var isCommandFromSlave = IsCommandFromSlave(opcode);

            // Commands the peer starts on its own are accepted without a pending waiter. Replies
            // to our own commands are dropped unless someone is waiting.
            if (isCommandFromSlave)
            {
                Logger.Debug("Received command from slave : {0}", opcode);
            }

            // The connection's SmpController decides which opcodes it understands. A null handler
            // means the packet is unknown and falls through to the warning below.
            var responseHandler = controller.GetResponseHandler(opcode);
            if (responseHandler != null)
            {
                // The waiter is matched on the received opcode, so SendCommand's responseOpcode
                // must equal the opcode the peer actually sends back.
                var waitForL2CapResponse = FindRemoveWaitResponse(opcode, connectionHandle);

                if (waitForL2CapResponse == null)
                {
                    if (!isCommandFromSlave)
                    {
                        Logger.Error("Response received but was not waiting for one. Opcode: {0}, Connection Handle: {1}", opcode,
                                       connectionHandle);
                        return;
                    }
                }
                else
                {
                    Logger.Debug("OK Response received from SMP. Opcode = {0} (0x{0:X})", opcode);
                }
                
                // For a command from the peer with no waiter, the handler receives a null wfr and
                // must cope with it.
                InvokeHandlerWithErrorHandling(responseHandler,packet, waitForL2CapResponse, connectionHandle);
                return;
            }
            Logger.Warn("Unknown SMP packet received. Opcode: {0} (0x{1:X})", opcode, packet[0]);
        }

        private void OnDisconnect(object sender, DisconnectEventArgs e)
        {
            // Only one waiter is failed explicitly. RemoveConnection then drops anything else
            // still queued for the handle.
            var wfr = FindRemoveWaitResponseAny(e.ConnectionHandle);

            if (wfr != null)
            {
                Logger.Warn("Connection dropped while waiting for Pairing response. Connection Handle: {0}", e.ConnectionHandle);

                // The waiting SendCommand sees the SmpDisconnectException, with the
                // unspecified-reason code attached.
                wfr.SignalCompleted(new SmpResponseError(
                    new SmpDisconnectException("Connection dropped while waiting for Pairing response"), SmpErrorCode.UnspecifiedReason));
            }

            _smpResponseQueue.RemoveConnection(e.ConnectionHandle);
        }

        internal static bool IsCommandFromSlave(SmpOpcode opcode)
        {
            // && binds tighter than ||, so this is true for PairingConfirm or for any opcode byte
            // from 5 through 11 inclusive. For example, byte 4 is true only if it is the
            // PairingConfirm value, and byte 12 is false.
            return opcode == SmpOpcode.PairingConfirm 
                   || (byte)opcode >= 5 
                   && (byte)opcode <= 11;
        }

        #endregion

        #region SMP Layer Responses
        /// <summary>
        /// Never returns normally: a mapped code throws its typed exception, and any other code
        /// falls through to the generic SmpErrorResponseException.
        /// </summary>
        private void ErrorResponseHandler(SmpErrorCode errorCode, SmpOpcode opcode, ConnectionHandle connectionHandle)
        {
            TryToMapAndThrowAttException(errorCode, opcode, connectionHandle);
            throw new SmpErrorResponseException(opcode, connectionHandle, errorCode);
        }

       #endregion exceptions

        #region help methods for handling response exceptions
        /// <summary>
        /// Returning normally means no mapper exists for the code, and the caller then throws the
        /// generic exception.
        /// </summary>
        private void TryToMapAndThrowAttException(SmpErrorCode errorCode, SmpOpcode smpOpcode, ConnectionHandle connectionHandle)
        {
            if(_smpMapThrowAttExceptionMap.TryGetValue(errorCode, out MapAndThrowSmpException map))
            {
                map(smpOpcode, connectionHandle);
            }
        }

        /// <summary>
        /// Covers the same 13 error codes as the switch in CreateSmpErrorResponseException. A new
        /// code must be added to both to behave the same on the waiter path and the event path.
        /// </summary>
        private static Dictionary<SmpErrorCode, MapAndThrowSmpException> GetStandardSmpExceptionMappers()
        {
            return new Dictionary<SmpErrorCode, MapAndThrowSmpException>
            {
                { SmpErrorCode.PasskeyEntryFailed, (o, c) => { throw new PasskeyEntryFailedException(o, c); } },
                { SmpErrorCode.OobNotAvailable, (o, c) => { throw new OobNotAvailableException(o, c); } },
                { SmpErrorCode.AuthenticationRequirements, (o, c) => { throw new AuthenticationRequirementsException(o, c); } },
                { SmpErrorCode.ConfirmValueFailed, (o, c) => { throw new ConfirmValueFailedException(o, c); } },
                { SmpErrorCode.PairingNotSupported, (o, c) => { throw new PairingNotSupportedException(o, c); } },
                { SmpErrorCode.EncryptionKeySize, (o, c) => { throw new EncryptionKeySizeException(o, c); } },
                { SmpErrorCode.CommandNotSupported, (o, c) => { throw new CommandNotSupportedException(o, c); } },
                { SmpErrorCode.UnspecifiedReason, (o, c) => { throw new UnspecifiedReasonException(o, c); } },
                { SmpErrorCode.RepeatedAttempts, (o, c) => { throw new RepeatedAttemptsException(o, c); } },
                { SmpErrorCode.InvalidParameters, (o, c) => { throw new InvalidParametersException(o, c); } },
                { SmpErrorCode.DHKeyCheckFailed, (o, c) => { throw new DHKeyCheckFailedException(o, c); } },
                { SmpErrorCode.NumericComparisonFailed, (o, c) => { throw new NumericComparisonFailedException(o, c); } },
                { SmpErrorCode.CrossTransportKeyDerivationGeneration, (o, c) => { throw new CrossTransportKeyDerivationGenerationException(o, c); } },
            };
        }

        /// <summary>
        /// Returns the exception instead of throwing it, because the unsolicited path hands it to
        /// the SmpErrorReceived event.
        /// </summary>
        private static SmpErrorResponseException CreateSmpErrorResponseException(SmpErrorCode errorCode, SmpOpcode o, ConnectionHandle c)
        {
            switch (errorCode)
            {
                case SmpErrorCode.PasskeyEntryFailed: return new PasskeyEntryFailedException(o, c);
                case SmpErrorCode.OobNotAvailable: return new OobNotAvailableException(o, c);
                case SmpErrorCode.AuthenticationRequirements: return new AuthenticationRequirementsException(o, c);
                case SmpErrorCode.ConfirmValueFailed: return new ConfirmValueFailedException(o, c);
                case SmpErrorCode.PairingNotSupported: return new PairingNotSupportedException(o, c);
                case SmpErrorCode.EncryptionKeySize: return new EncryptionKeySizeException(o, c);
                case SmpErrorCode.CommandNotSupported: return new CommandNotSupportedException(o, c);
                case SmpErrorCode.UnspecifiedReason: return new UnspecifiedReasonException(o, c);
                case SmpErrorCode.RepeatedAttempts: return new RepeatedAttemptsException(o, c);
                case SmpErrorCode.InvalidParameters: return new InvalidParametersException(o, c);
                case SmpErrorCode.DHKeyCheckFailed: return new DHKeyCheckFailedException(o, c);
                case SmpErrorCode.NumericComparisonFailed: return new NumericComparisonFailedException(o, c);
                case SmpErrorCode.CrossTransportKeyDerivationGeneration: return new CrossTransportKeyDerivationGenerationException(o, c);
                default: return new SmpErrorResponseException(o, c, errorCode);
            }
        }

        private void InvokeHandlerWithErrorHandling(SmpController.ResponseHandler handler, Byte[] packet, WaitForL2CapResponse wfr, ConnectionHandle connectionHandle)
        {
            // The handler is given this manager so it can, for instance, send follow-up commands
            // through it while still on the receive path.
            InvokeActionWithErrorHandling(() => handler(packet, wfr, connectionHandle, this), wfr);
        }

        /// <summary>
        /// Any failure in the action is delivered to the waiting caller instead of escaping onto
        /// the receive thread. SMP errors keep their code, and all other exceptions report
        /// SmpErrorCode.UnspecifiedReason.
        /// </summary>
        private static void InvokeActionWithErrorHandling(Action action, WaitForL2CapResponse wfr)
        {
            try
            {
                // The specific catch must stay first; otherwise a typed SMP error would be
                // reported with the unspecified-reason code.
                action();
            }
            catch (SmpErrorResponseException e)
            {
                wfr.SignalCompleted(new SmpResponseError(e, e.ErrorCode));
            }
            catch (Exception e)
            {
                wfr.SignalCompleted(new SmpResponseError(e, SmpErrorCode.UnspecifiedReason));
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Returns null when the handle has no connection, or when the connection's ISmpController
        /// is not an SmpController, because of the as cast.
        /// </summary>
        private SmpController GetControllerForHandle(ConnectionHandle handle)
        {
            var connection = _connectionList.TryGetConnection(handle);

            if (connection == null)
            {
                Logger.Error("Security Manager: Cannot find Connection for Connection Handle: {0}", handle);
                return null;
            }

            return connection.GetController<ISmpController>() as SmpController;
        }

        public void Dispose()
        {
            // Repeated calls do nothing. The disconnect handler is detached before Stop disposes
            // the channel.
            if (_disposed) return;
            _disposed = true;
            _hciEvents.OnDisconnect -= OnDisconnect;
            Stop();
        }
        #endregion
    }
}
