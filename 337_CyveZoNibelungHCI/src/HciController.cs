using System;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Events;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CommandOpcode = CyveZo.Nibelung.Communication.Base.HCI.CommandOpcode;
using ConnectionHandle = CyveZo.Nibelung.Core.Domain.ConnectionHandle;

namespace CyveZo.Nibelung.HCI
{
    /// <summary>
    /// Concreate Controller implementation
    /// </summary>
    public class HciController : BaseController, IHciController
    {
        /// <summary>
        /// One logger is shared by all instances; each instance's messages are told apart by the
        /// connection handle passed to the controller log helpers.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IHciLayer _hciLayer;
        /// <summary>
        /// The upper bound on how long LeStartEncryptionWaitForResponse waits for a disconnect,
        /// encryption-change or key-refresh event once the command status reports success.
        /// </summary>
        private readonly TimeSpan _startEncryptionEventMaxWaitTime = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Connection parameters update event
        /// </summary>
        public event EventHandler<ConnectionUpdatedEventArgs> OnConnectionParametersUpdated;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionInfo"></param>
        /// <param name="hciLayer"></param>
        public HciController(IConnectionInfo connectionInfo, IHciLayer hciLayer)
            : base(ValidateAll(connectionInfo, hciLayer), connectionInfo)
        {
            // Both arguments were already checked for null by ValidateAll inside the base
            // constructor call, so this assignment never stores null.
            _hciLayer = hciLayer;
            ControllerLogDebug("Instantiating {0}(Connection Handle: {1})", typeof(HciController).Name, connectionInfo.ConnectionHandle);
        }

        /// <summary>
        /// Runs as a base constructor argument so that null arguments throw before the base class
        /// sees them. It returns the shared logger, which becomes that argument.
        /// </summary>
        private static Logger ValidateAll(IConnectionInfo connectionInfo, IHciLayer hciLayer)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }
            if (hciLayer == null)
            {
                throw new ArgumentNullException("hciLayer");
            }
            return Logger;
        }

        /// <summary>
        /// Connection handle
        /// </summary>
        ConnectionHandle IHciController.ConnectionHandle { get { return ConnectionHandle; } }


        /// <summary>
        /// Terminate active connection
        /// </summary>
        /// <param name="reason">Disconnect reason</param>
        /// <param name="waitForDisconnect">true -> wait for the disconnect event before returning, false -> return immediately</param>
        /// <returns></returns>
        public virtual DisconnectionResponse Disconnect(HciErrorCode reason, bool waitForDisconnect)
        {
            // No EnsureCommandsAreAllowed check or command logger scope here; all work is
            // delegated to the HCI layer.
            return _hciLayer.Disconnect(ConnectionHandle, reason, waitForDisconnect);
        }

        /// <summary>
        /// Connection update
        /// </summary>
         //connIntervalMin	16 bit unsigned
         //connIntervalMax	16 bit unsigned
         //conn_latency	    16 bit unsigned
         //supervision_timeout	16 bit unsigned
         //minCeLength	16 bit unsigned
         //maxCeLength	16 bit unsigned
        /// <returns></returns>
        public virtual LeConnectionUpdateResponse LeConnectionUpdate(ushort connIntervalMin, ushort connIntervalMax, ushort connLatency,
                                       ushort supervisionTimeout, ushort minCeLength, ushort maxCeLength)
        {
            // Subscribers are only notified on success. The values they receive are the ones from
            // the response, which may differ from the requested minimum and maximum interval.
            var response = _hciLayer.LeConnectionUpdate(ConnectionHandle, connIntervalMin, connIntervalMax, connLatency, supervisionTimeout, minCeLength, maxCeLength);
            if (response.IsSuccess)
            {
                // Update connection parameters
                InvokeConnectionParmsUpdatedEvent(response.ConnectionInterval, response.ConnectionLatency, response.SupervisionTimeout);
            }
            // On failure the response is returned as is and no event is raised.
            return response;
        }

        /// <summary>
        /// Read the transmit power level
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual ReadTransmitPowerLevelResponse ReadTransmitPowerLevel(TransmitPowerLevelType type)
        {
            // The opcode check runs before anything is logged or sent, so a refused command leaves
            // no API-call log entry.
            EnsureCommandsAreAllowed(CommandOpcode.ReadTransmitPowerLevel);
            LogApiCall("ReadTransmitPowerLevel({0})", type);
            using (NamedLogger.GetCommandLogger(CommandOpcode.ReadTransmitPowerLevel, ConnectionHandle))
            {
                // The packed layout is the opcode, then a zero byte, then the handle (H) and the
                // power level type as one byte (B).
                var commandPayload = StructPack.Pack("HB HB", CommandOpcode.ReadTransmitPowerLevel,
                    0,
                    ConnectionHandle.Value,
                    (byte) type);
                // This blocks on the task's Result. A faulted task surfaces here as an
                // AggregateException rather than the inner exception.
                var response = _hciLayer.SendHciCommand<ReadTransmitPowerLevelResponse>(CommandOpcode.ReadTransmitPowerLevel,
                    commandPayload).Result;
                return response;
            }
        }

        /// <summary>
        /// Read the RSSI
        /// </summary>
        /// <returns></returns>
        public virtual ReadRSSIResponse ReadRSSI()
        {
            EnsureCommandsAreAllowed(CommandOpcode.ReadRSSI);
            LogApiCall("ReadRSSI()");
            using (NamedLogger.GetCommandLogger(CommandOpcode.ReadRSSI, ConnectionHandle))
            {
                // The same header as the other commands, followed only by the 16-bit connection
                // handle.
                var commandPayload = StructPack.Pack("HB H", CommandOpcode.ReadRSSI,
                    0,
                    ConnectionHandle.Value);
                // The connection handle is also passed as the third argument, which
                // ReadTransmitPowerLevel does not do.
                var response = _hciLayer.SendHciCommand<ReadRSSIResponse>(CommandOpcode.ReadRSSI,
                    commandPayload, (int)ConnectionHandle.Value).Result;
                return response;
            }
        }

        /// <summary>
        /// Read the device version info
        /// </summary>
        /// <returns></returns>
        public virtual ReadRemoteVersionInfoResponse ReadRemoteVersionInfo()
        {
            // No EnsureCommandsAreAllowed check here; this goes straight to the HCI layer.
            return _hciLayer.ReadRemoteVersionInfo(ConnectionHandle);
        }

        public virtual LeReadRemoteUserFeaturesResponse LeReadRemoteUsedFeatures()
        {
            return _hciLayer.LeReadRemoteUsedFeatures(ConnectionHandle);
        }

        /// <summary>
        /// Start encryption
        /// </summary>
        /// <param name="randomNumber">Random number</param>
        /// <param name="encryptedDiversifier">Encrypted diversifier</param>
        /// <param name="ltk">Long term key</param>
        /// <returns></returns>
        public virtual CommandStatusResponse LeStartEncryption(byte[] randomNumber, ushort encryptedDiversifier, byte[] ltk)
        {
            // The random number must be exactly 8 bytes and the long-term key exactly 16. These
            // lengths match the fixed 8b and 16b fields in the packed payload below.
            if (randomNumber == null)
            {
                throw new ArgumentNullException("randomNumber");
            }
            if (randomNumber.Length != 8)
            {
                throw new ArgumentException("Must be 8 bytes", "randomNumber");
            }
            if (ltk == null)
            {
                throw new ArgumentNullException("ltk");
            }
            if (ltk.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes", "ltk");
            }
            EnsureCommandsAreAllowed(CommandOpcode.LeStartEncryption);
            // Only the random number and diversifier are logged. The long-term key is never
            // written to the log.
            if (Logger.IsDebugEnabled)
            {
                LogApiCall("LeStartEncryption():\r\n\tRand: {0}\r\n\tEDIV: 0x{1:X}", LoggingHelpers.DebugBufferToString(randomNumber), encryptedDiversifier);
            }
            using (NamedLogger.GetCommandLogger(CommandOpcode.LeStartEncryption, ConnectionHandle))
            {
                // Layout: header, 16-bit handle, 8-byte random number, 16-bit diversifier, 16-byte
                // key.
                var commandPayload = StructPack.Pack("HB H 8b H 16b", CommandOpcode.LeStartEncryption,
                    0,
                    ConnectionHandle.Value,
                    randomNumber,
                    encryptedDiversifier,
                    ltk);

                try
                {
                    // The handle is registered with the HCI layer before the command is sent. It
                    // is cleared on both the success and the exception path, so it never stays set
                    // after this method returns.
                    _hciLayer.SetLeStartEncryptionConnectionHandle(ConnectionHandle);
                    CommandStatusResponse response = _hciLayer.SendHciCommand<CommandStatusResponse>(CommandOpcode.LeStartEncryption,
                        commandPayload, (int)ConnectionHandle.Value).Result;
                    _hciLayer.ResetLeStartEncryptionConnectionHandle();
                    return response;
                }
                catch (Exception exp)
                {
                    // The error is logged, the handle is cleared, and the exception is rethrown
                    // unchanged.
                    ControllerLogError(exp, "Error {0}", exp.Message);
                    _hciLayer.ResetLeStartEncryptionConnectionHandle();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends LE Start Encryption and then blocks until a disconnect of this handle, an
        /// encryption change or a key refresh complete event arrives, or until the timeout. The
        /// argument checks repeat LeStartEncryption's so that bad input throws before any handler
        /// is subscribed.
        /// </summary>
        public StartEncryptionResult LeStartEncryptionWaitForResponse(byte[] randomNumber, ushort encryptedDiversifier, byte[] ltk)
        {
            if (randomNumber == null)
            {
                throw new ArgumentNullException("randomNumber");
            }
            if (randomNumber.Length != 8)
            {
                throw new ArgumentException("Must be 8 bytes", "randomNumber");
            }
            if (ltk == null)
            {
                throw new ArgumentNullException("ltk");
            }
            if (ltk.Length != 16)
            {
                throw new ArgumentException("Must be 16 bytes", "ltk");
            }
            EnsureCommandsAreAllowed(CommandOpcode.LeStartEncryption);
            LogApiCall("LeStartEncryptionWaitForResponse()");

            // These defaults describe a failure. The handlers overwrite them from event threads
            // before setting stopEvent.
            LeStartEncryptionStatusCode status = LeStartEncryptionStatusCode.Failed;
            EncryptionStatus encryptionStatus = EncryptionStatus.LlEncryptionOff;
            // 0xff is used as a placeholder until an event supplies a real status.
            HciErrorCode statusCode = (HciErrorCode)0xff;
            var stopEvent = new ManualResetEvent(false);
            HciErrorCode? customErrorCode = null;

            EventHandler<DisconnectEventArgs> onDisconnectEvent = delegate(object sender, DisconnectEventArgs args)
            {
                // Disconnects of other connections raised by the shared HCI layer are ignored.
                if (args.ConnectionHandle == ConnectionHandle)
                {
                    ControllerLogDebug("Disconnect received");
                    status = LeStartEncryptionStatusCode.Disconnect;
                    encryptionStatus = EncryptionStatus.LlEncryptionOff;
                    // The disconnect reason is kept so the timeout branch can report it instead of
                    // the command status.
                    customErrorCode = args.Reason;
                    stopEvent.SafeSet();
                }
            };

            EventHandler<EncryptionChangedEventArgs> onEncryptionChangedEvent = delegate(object sender, EncryptionChangedEventArgs args)
            {
                if (args.ConnectionHandle != ConnectionHandle)
                {
                    return;
                }
                ControllerLogDebug("Encryption-Changed received");
                status = LeStartEncryptionStatusCode.OnEncryptionChanged;
                encryptionStatus = args.EncryptionStatus;
                statusCode = args.Status;
                stopEvent.SafeSet();
            };

            // Encryption key refresh complete event received:
            // Note - this is according to 5.0 spec, 3.1/7.3.37:
            // "When encryption is paused and resumed due to a key refresh this event shall be generated, in opposition to the connection being encrypted using a different key, in which case the Encryption Change event shall be generated"
            // This means that if encryption changed event is received - it is always with a proper status code, but if encryption key refresh complete is received, don't know if it is success or not
            // therefore - the success/failure of the start encryption depends on the success/failure of this event.
            EventHandler<EncryptionKeyRefreshCompleteEventArgs> onEncryptionKeyRefreshCompleteEvent = delegate(object sender, EncryptionKeyRefreshCompleteEventArgs args)
            {
                if (args.ConnectionHandle != ConnectionHandle)
                {
                    return;
                }
                ControllerLogDebug("Encryption-Key-Refresh-Complete received");
                status = LeStartEncryptionStatusCode.OnEncryptionKeyRefreshCompleted;
                // The key-refresh event only reports success or failure, so that is mapped onto
                // EncryptionStatus.
                encryptionStatus = (args.IsSuccess ? EncryptionStatus.LlEncryptionOn : EncryptionStatus.LlEncryptionOff);
                statusCode = args.Status;
                stopEvent.SafeSet();
            };

            try
            {
                // Handlers are attached before the command is sent, so an event that arrives right
                // after the command status is not missed.
                _hciLayer.HciEvents.OnDisconnect += onDisconnectEvent;
                _hciLayer.HciEvents.OnEncryptionChanged += onEncryptionChangedEvent; // if we are NOT encrypted, we will get encryption changed with status 6 (pin or key missing)
                _hciLayer.HciEvents.OnEncryptionKeyRefreshComplete += onEncryptionKeyRefreshCompleteEvent; // if we are encrypted, we will get key refresh event

                ControllerLogDebug("#HCICOM# Calling LeStartEncryption");

                CommandStatusResponse response = LeStartEncryption(randomNumber, encryptedDiversifier, ltk);
                ControllerLogDebug("LeStartEncryption result : {0}", response);
                ControllerLogDebug("#HCICOM# LeStartEncryption Returned");
                // If the command status is a failure, no event is waited for and the status from
                // the command is returned.
                if (!response.IsSuccess)
                {
                    ControllerLogError("LE Start Encryption: LE Start Encryption Command failed: {0}", response);
                    return new StartEncryptionResult(EncryptionStatus.LlEncryptionOff, LeStartEncryptionStatusCode.Failed, response.Status);
                }

                else if (!stopEvent.WaitOne(_startEncryptionEventMaxWaitTime))
                {
                    // A disconnect reason, if one was recorded, takes precedence over the command
                    // status. Either way the result reports Timeout.
                    HciErrorCode resultStatusCode = (customErrorCode ?? response.Status);
                    ControllerLogError("LE Start Encryption: Timeout waiting for Encryption-Change / Encryption-Key-Refresh-Complete events (timeout: {0})", _startEncryptionEventMaxWaitTime);
                    return new StartEncryptionResult(EncryptionStatus.LlEncryptionOff, LeStartEncryptionStatusCode.Timeout, (byte)resultStatusCode);
                }
                else
                {
                    // Status values come from whichever event set stopEvent first. A later event
                    // may still overwrite these fields until the handlers are detached in the
                    // finally block.
                    var result = new StartEncryptionResult(encryptionStatus, status, (byte)(customErrorCode ?? statusCode));
                    ControllerLogDebug("LeStartEncryptionWaitForResponse: {0}", result);

                    return result;
                }
            }
            finally
            {
                // Handlers are detached before stopEvent is disposed. Even so, a handler already
                // running on another thread may still call SafeSet on the disposed event.
                _hciLayer.HciEvents.OnEncryptionKeyRefreshComplete -= onEncryptionKeyRefreshCompleteEvent;
                _hciLayer.HciEvents.OnEncryptionChanged -= onEncryptionChangedEvent;
                _hciLayer.HciEvents.OnDisconnect -= onDisconnectEvent;
                stopEvent.Dispose();
            }
        }

        /// <summary>
        /// LE Read Channel Map
        /// This command will return the channel map of the connection
        /// as described in [Vol 1, Part F] Section 2.6.
        /// </summary>
        /// <returns></returns>
        
        public virtual LeReadChannelMapResponse LeReadChannelMap()
        {
            EnsureCommandsAreAllowed(CommandOpcode.LeReadChannelMap);
            LogApiCall("LeReadChannelMap()");
            using (NamedLogger.GetCommandLogger(CommandOpcode.LeReadChannelMap, ConnectionHandle))
            {
                // The same header as ReadRSSI: opcode, zero byte, 16-bit handle.
                var commandPayload = StructPack.Pack("HB H", CommandOpcode.LeReadChannelMap,
                   0,
                   ConnectionHandle.Value);
                var response = _hciLayer.SendHciCommand<LeReadChannelMapResponse>(CommandOpcode.LeReadChannelMap,
                    commandPayload, (int)ConnectionHandle.Value).Result;
                return response;
            }
        }

        /// <summary>
        /// This command is used to change the maximum size or transmission time of packets
        /// containing encrypted data that are sent on the Controller.
        /// </summary>
        /// <returns></returns>
        public virtual LeSetDataLengthResponse SetDataLength(ushort txOctets, ushort txTime)
        {
            EnsureCommandsAreAllowed(CommandOpcode.LeSetDataLength);
            LogApiCall("SetDataLength(txOctets: {0}, txTime: {1})", txOctets, txTime);

            using (NamedLogger.GetCommandLogger(CommandOpcode.LeSetDataLength, ConnectionHandle))
            {
                // Layout: header, then the handle, txOctets and txTime, each 16 bits.
                var commandPayload = StructPack.Pack("HB HHH", CommandOpcode.LeSetDataLength,
                   0,
                   ConnectionHandle.Value,
                   txOctets,
                   txTime);

                var response = _hciLayer.SendHciCommand<LeSetDataLengthResponse>(CommandOpcode.LeSetDataLength,
                    commandPayload, (int)ConnectionHandle.Value).Result;
                return response;
            }
        }

        /// <summary>
        /// Make sure that the commands are allowed in the current layer state
        /// </summary>
        /// <param name="opcodes"></param>
        protected virtual void EnsureCommandsAreAllowed(params CommandOpcode[] opcodes)
        {
        }

        /// <summary>
        /// Make sure that the command is allowed in the current layer state
        /// </summary>
        /// <param name="opcode"></param>
        private void EnsureCommandsAreAllowed(CommandOpcode opcode)
        {
            // Wraps the single opcode in an array so that overrides of the params version see a
            // one-element array.
            EnsureCommandsAreAllowed(new[] { opcode });
        }

        /// <summary>
        /// Process and fire the connection parameters updated event
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="latency"></param>
        /// <param name="supervisionTimeout"></param>
        private void InvokeConnectionParmsUpdatedEvent(UInt16 interval, ushort latency, ushort supervisionTimeout)
        {
            // The handler is invoked with InvokeLater, so LeConnectionUpdate returns without
            // waiting for subscribers. The args object is built lazily by the factory.
            EventHelpers.InvokeUserEvent<ConnectionUpdatedEventArgs>(this, "OnConnectionParametersUpdated", OnConnectionParametersUpdated, () => new ConnectionUpdatedEventArgs(interval, latency, supervisionTimeout), InvokeMethod.InParallelAsync);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing subscribers releases references to listeners. No other resource is
                // released here.
                OnConnectionParametersUpdated = null;
            }
        }

        /// <summary>
        /// Dispose this object and clear its event subscribers
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
