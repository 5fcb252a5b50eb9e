/*
 * Runs the initiator side of LE pairing and bonding over one connection. PerformBonding sends a
 * Pairing Request and checks the Pairing Response. It then runs either LE Secure Connections or
 * legacy pairing to get a key, and hands that key to BondWithKnownDevice, which starts encryption,
 * waits for the peer's distributed keys and sends the local ones. Incoming SMP packets reach the
 * private handlers through the opcode map built by GetResponseHandlerMap. Each handler either
 * completes a caller's pending wait or stores a received key in a field and counts down
 * _waitForKeysEvent, which the bonding thread blocks on. The sent request bytes and the received
 * response bytes are kept so that the legacy confirm values can be computed later.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using NLog;
using Nibelung.Domain;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.SMP.Exceptions;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.SMP.Exceptions.Response;
using CyveZo.Nibelung.SMP.Domain;

namespace CyveZo.Nibelung.SMP
{
	/// <summary>
	/// Holds per-connection pairing state: the connection, key fields and pending events all belong
	/// to the one connection handle passed to the constructor.
	/// </summary>
	public class SmpController : BaseController, ISmpController
    {
        #region Public Members
        /// <summary>
        /// Raised only when SecurityRequestHandler finds none of its ignore or reject cases apply;
        /// subscribers run asynchronously via EventHelpers, so the SMP receive path is not blocked
        /// by them.
        /// </summary>
        public event EventHandler<SecurityRequestEventArgs> OnSecurityRequest;
        /// <summary>
        /// Set to true by BondWithKnownDevice after encryption starts and keys are exchanged, and
        /// by RefreshEncryption; nothing in this class sets it back to false.
        /// </summary>
        public bool IsEncrypted { get; private set; }

        /// <summary>
        /// Set to true at the start of every BondWithKnownDevice call, before encryption is
        /// attempted.
        /// </summary>
        public bool IsBonded { get; private set; }

        /// <summary>
        /// Holds the requested security flags after a successful PerformBonding, and is reset to
        /// None when PerformBonding throws.
        /// </summary>
        public NibelungSecurityCapabilities Capabilities { get; private set; }

        /// <summary>
        /// Result of the last successful PerformBonding; it can be null when the peer did not
        /// distribute enough keys to build an identity.
        /// </summary>
        public ConnectedDeviceIdentity ConnectedDeviceIdentity { get; private set; }

        /// <summary>
        /// Reports the negotiated key size only once the link is encrypted; e.g. a peer answering
        /// with 16 gives 0 before encryption and 16 after.
        /// </summary>
        public int KeySize
        {
            get
            {
                if (!IsEncrypted)
                {
                    return 0;
                }

                return _actualKeySize;
            }
        }

        #endregion Public Members

        #region Fields and Constants

        /// <summary>
        /// Cast to IConnectionEx in SetConnectionState to change the connection's state.
        /// </summary>
        private readonly IConnection _connection;
        /// <summary>
        /// Carries every SMP command out and provides the bonding lock and the error event used by
        /// LE Secure Connections pairing.
        /// </summary>
        private readonly ISecurityManager _smpManager;
        /// <summary>
        /// Used only to start LE encryption with a given Rand, EDIV and LTK.
        /// </summary>
        private readonly IHciController _hciController;

        /// <summary>
        /// Six-byte Pairing Request payload without its opcode; SendPairingConfirm and
        /// VerifySConfirm prepend the opcode again to build preq for C1.
        /// </summary>
        private byte[] _lastPairingRequestNoOpCodeSend;
        /// <summary>
        /// Whole Pairing Response packet including its opcode byte, written by
        /// PairingResponseHandler and used as pres for C1.
        /// </summary>
        private byte[] _lastPairingResponseReceived;

        /// <summary>
        /// Upper bound on waiting for the peer's key distribution packets after encryption starts.
        /// </summary>
        private static readonly TimeSpan MaxWaitForKeysTime = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Upper bound on waiting for the lock from _smpManager before starting encryption.
        /// </summary>
        private static readonly TimeSpan MaxWaitGetBondingLockTime = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Upper bound on waiting for the peer's unsolicited Pairing Confirm in Just Works secure
        /// pairing.
        /// </summary>
        private static readonly TimeSpan MaxWaitForSlaveJustWorksConfirmValue = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Extra wait in test mode that gives the peer time to report a numeric comparison failure
        /// before the long term key is generated.
        /// </summary>
        private static readonly TimeSpan WaitForNumericComparisonWhenTestingPeriod = TimeSpan.FromSeconds(2);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Copied from the Pairing Response's maximum key size; it masks the legacy STK and is
        /// reported by KeySize.
        /// </summary>
        private int _actualKeySize;

        /// <summary>
        /// True only while SendPairingRequest waits for the Pairing Response, so a Security Request
        /// arriving in that window is ignored.
        /// </summary>
        private bool _waitingForPairingResponse;

        /// <summary>
        /// Keys received from the peer are written here by the incoming-PDU handlers and read by
        /// the bonding thread after the countdown wait; they keep their values between calls.
        /// </summary>
        private byte[] _ltk;
        private ushort _ediv;
        private byte[] _rand;
        private byte[] _irk;
        private byte[] _csrk;
        private Address _publicDeviceAddress;

        /// <summary>
        /// Created with the expected number of key packets before encryption, counted down by each
        /// key handler, and disposed in the caller's finally block.
        /// </summary>
        private CountdownEvent _waitForKeysEvent;
        /// <summary>
        /// Set only during LESecurePairing_Phase2; PairingConfirmHandler invokes it for a Pairing
        /// Confirm that arrives with no pending wait.
        /// </summary>
        private EventHandler<byte[]> _onConfirmValueReceived;

        // ReSharper disable once InconsistentNaming
        private readonly Dictionary<SmpOpcode, ResponseHandler> _responseHandlers;

        /// <summary>
        /// Keyed by the local and peer address pair, so repeated failures on one pair make
        /// PerformBonding refuse further attempts for a while.
        /// </summary>
        private readonly IThrottleMonitor _throttleMonitor = new PairingFailureThrottleMonitor();

        #endregion Fields and Constants

        #region Construction

        /// <summary>
        /// ValidateAll runs inside the base call, so a null argument throws before the base
        /// constructor uses connection or the logger.
        /// </summary>
        public SmpController(IConnection connection, IHciController hciController,
            ISecurityManager smpManager)
            : base(ValidateAll(connection, hciController, smpManager), connection)
        {
            _connection = connection;
            _smpManager = smpManager;
            _hciController = hciController;
            // The handler map is built once per instance because its entries are bound to this
            // instance's methods and fields.
            _responseHandlers = GetResponseHandlerMap();

            ControllerLogDebug("Instantiating {0}(Connection Handle: {1})", GetType().Name, connection.ConnectionHandle);
        }

        #endregion Construction

        #region Public Methods

        /// <summary>
        /// Runs the three bonding phases in order: request/response, pairing (Secure Connections or
        /// legacy) and key exchange with encryption. Connection state is Pairing throughout and is
        /// restored on any exception.
        /// </summary>
        public ConnectedDeviceIdentity PerformBonding(PerformBondingParms parms)
        {
            if (parms == null)
            {
                throw new ArgumentNullException("parms");
            }

            if (parms.LocalAddress == null)
            {
                throw new ArgumentNullException("LocalAddress");
            }

            if (parms.FakeAddress == null)
            {
                throw new ArgumentNullException("FakeAddress");
            }

            // Reset here to not get 'false positive' for waiting for keys
            _waitingForPairingResponse = false;

            // One bonding can be done per GAP connection
            var bondingKey = (string)(AddressWithoutType)parms.LocalAddress + (string)(AddressWithoutType)ConnectionInfo.Address;

            // A non-zero wait means this local/peer address pair is in a back-off period. The key
            // joins both addresses without their types, so the order of the two addresses matters.
            var retryWaitTime = _throttleMonitor.ExecutionWaitTime(bondingKey);

            if (retryWaitTime != TimeSpan.Zero)
            {
                Logger.Debug("Bonding attempted in a wait-period after too many failed bonding attempts. " +
                             "Retry available in {0:0.0} seconds.", retryWaitTime.TotalSeconds);
                throw new SmpRepeatedAttemptsException("Bonding attempted in a wait-period after too many failed bonding attempts. Try again later.");
            }

            // Key sizes and passcode are checked only after the throttle check, so a throttled
            // caller gets SmpRepeatedAttemptsException even with invalid parameters.
            SmpHelpers.ValidateKeySize(parms.MinKeySize, parms.MaxKeySize);
            SmpHelpers.ValidatePasscode(parms.Passcode);

            LogApiCall("PerformBonding: \r\n{0}", parms);

            if (parms.InTestMode)
            {
                ControllerLogDebug("*** PTS Test Mode has been enabled ***");
            }

            // A passcode selects the capabilities for passkey entry; without one, the default
            // capabilities are advertised.
            IoCapabilities ioCapabilities = parms.Passcode == null ? parms.DefaultCapabilities : parms.WithPasscodeCapabilities;

            // Example: RequestBonding and UseSecureConnections both true, a passcode given and no
            // override gives RequestBonding | RequestLeSecurePairing | RequestMitm.
            var nsc = parms.RequestBonding ? NibelungSecurityCapabilities.RequestBonding : 0;

            if (parms.UseSecureConnections)
            {
                nsc |= NibelungSecurityCapabilities.RequestLeSecurePairing;
            }

            // The override decides MITM alone: false leaves MITM unset even when a passcode is
            // present, and true sets it without a passcode.
            if (parms.RequestMITMOverride != null)
            {
                Logger.Debug("Overriding MITM Request with test setting: {0}", parms.RequestMITMOverride.Value);

                if (parms.RequestMITMOverride == true)
                {
                    nsc |= NibelungSecurityCapabilities.RequestMitm;
                }
            }
            else if (parms.Passcode != null)
            {
                nsc |= NibelungSecurityCapabilities.RequestMitm;
            }

            // Local keys are offered only when an IRK is supplied, while the peer is always asked
            // for all three of its key kinds.
            LeKeyDistributionFormats initiatorKeyFormats = parms.Irk == null ? LeKeyDistributionFormats.None : LeKeyDistributionFormats.EncKey | LeKeyDistributionFormats.IdKey;
            LeKeyDistributionFormats responderKeyFormats = LeKeyDistributionFormats.EncKey | LeKeyDistributionFormats.IdKey | LeKeyDistributionFormats.Sign;
            OobDataFlags oobDataFlags = parms.OobDataFlags;

            if (Logger.IsDebugEnabled)
            {
                ControllerLogDebug("ioCapabilities: {0}", ioCapabilities);
                ControllerLogDebug("securityCapabilities: {0}", nsc);
                ControllerLogDebug("initiatorKeyFormats: {0}", initiatorKeyFormats);
                ControllerLogDebug("responderKeyFormats: {0}", responderKeyFormats);
                ControllerLogDebug("oobFlags: {0}", oobDataFlags);
            }
            // The previous state is kept so that both the failure path and a null bonding result
            // can return the connection to it.
            var previousState = SetConnectionState(ConnectionState.Pairing);

            try
            {
                // Blocks until the peer's Pairing Response arrives; PairingResponseHandler stores
                // the raw packet needed later for legacy confirm values.
                var pairingResponseResult = SendPairingRequest(ioCapabilities, oobDataFlags, nsc, parms.MaxKeySize, initiatorKeyFormats, responderKeyFormats);

                // Throws after sending Pairing Failed if the response breaks the offered key sets
                // or key-size range, so phase 2 never runs with bad parameters.
                VerifyPairingResponse(initiatorKeyFormats, responderKeyFormats, parms.MinKeySize, parms.MaxKeySize, nsc, pairingResponseResult);

                ControllerLogDebug("PHASE 1 - The handshake - Request/Response done");

                // Must be set before legacy pairing, because ComputeLegacyStk masks the STK with
                // this size.
                _actualKeySize = pairingResponseResult.MaxEncryptionKeySize;

                ConnectedDeviceIdentity cdi;

                // Secure Connections is used only when both sides set the flag; otherwise legacy
                // pairing runs even if it was requested locally.
                if (nsc.HasFlag(NibelungSecurityCapabilities.RequestLeSecurePairing) &&
                    pairingResponseResult.AuthReq.HasFlag(NibelungSecurityCapabilities.RequestLeSecurePairing))
                {
                    // Local side: our capabilities, flags, optional passcode, local address and
                    // IRK.
                    var masterProps = new LeSecureConnectorDeviceProperties(
                        ioCapabilities, 
                        nsc, 
                        parms.OobDataFlags, 
                        parms.Passcode,
                        parms.LocalAddress, 
                        parms.Irk);
                    // Peer side is described purely from the Pairing Response plus the connection
                    // address; it has no passcode or IRK here.
                    var slaveProps = new LeSecureConnectorDeviceProperties(
                        pairingResponseResult.IoCapabilities,
                        pairingResponseResult.AuthReq, 
                        pairingResponseResult.OobDataFlags, 
                        null, 
                        ConnectionInfo.Address,
                        null);

                    cdi = LESecurePairing_Phase2(masterProps, slaveProps, parms);
                }
                else
                {
                    // Legacy pairing needs only the passcode, local address, IRK and the optional
                    // test synchronisation event.
                    var properties = new LegacyPairingProperties(
                        parms.Passcode,
                        parms.LocalAddress,
                        parms.Irk,
                        parms.AfterRequestBeforeConfirmEvent);

                    // Returns an identity holding the STK as its LTK, EDIV 0 and an all-zero Rand,
                    // for use when starting encryption.
                    cdi = LELegacyPairing_Phase2(properties);
                }

                ControllerLogDebug("PHASE 2 - Pairing done");

                // The failure count for this address pair is cleared only after phase 2 succeeds;
                // failures in key exchange below do not clear it.
                _throttleMonitor.Reset(bondingKey);

                // InitiatorKeyFormats only set if both CPD and PTS supp. requested kind. (PTS must set the CPD bit of initiator key fmt.)
                // ResponderKeyFormats only set if the PTS sets it.
                LeKeyDistributionFormats keysToSend = pairingResponseResult.InitiatorKeyFormats & initiatorKeyFormats;
                // Everything the peer announced is expected, since VerifyPairingResponse already
                // rejected responder flags outside the ones requested.
                LeKeyDistributionFormats keysToReceive = pairingResponseResult.ResponderKeyFormats;

                // firstTime is true, so the returned identity is rebuilt from the keys the peer
                // distributes, or is null when too few arrived.
                var result = BondWithKnownDevice(cdi, keysToSend, keysToReceive, parms.FakeAddress, true, parms.DoStartEncryption, parms.InTestMode);

                ControllerLogDebug("PHASE 3 - Key exchange and start encryption done");

                Capabilities = nsc;

                // A null result leaves the connection in its earlier state rather than Paired,
                // although the link may already be encrypted.
                SetConnectionState(result == null ? previousState : ConnectionState.Paired);

                ConnectedDeviceIdentity = result;

                return result;
            }
            catch (Exception ex)
            {
                // Any failure restores the previous connection state and clears Capabilities
                // before rethrowing with the original stack trace.
                SetConnectionState(previousState);
                Capabilities = NibelungSecurityCapabilities.None;
                ExceptionDispatchInfo.Capture(ex).Throw();
                // Not reached; it only satisfies C# flow rules because the line above is not known
                // to always throw.
                throw;
            }
        }

        /// <summary>
        /// Bond with device using established Long-Term Key.
        /// </summary>
        /// <param name="selfCdi">The self connected-device identity.</param>
        /// <param name="keysToSend">The keys to send.</param>
        /// <param name="keysToReceive">The keys to receive.</param>
        /// <param name="fakeAddress">The fake address.</param>
        /// <param name="firstTime">True if bonding for the first time.</param>
        /// <param name="doStartEncryption">
        /// True to turn on encryption, false to omit (Default is Generally True)
        /// NOTE: some testing tools may require this to be false or true depending on the test case.
        /// </param>
        /// <param name="ptsTestMode">If set to <c>true</c> [PTS test mode].</param>
        /// <returns>
        /// The updated connected-device identity with IRK, Address and IdentityResolvingAddress fields set
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// selfCdi
        /// or
        /// fakeAddress
        /// </exception>
        /// <exception cref="System.InvalidOperationException">Bonding requires an LTK</exception>
        public ConnectedDeviceIdentity BondWithKnownDevice(ConnectedDeviceIdentity selfCdi,
            LeKeyDistributionFormats keysToSend, LeKeyDistributionFormats keysToReceive, 
            Address fakeAddress, bool firstTime, bool doStartEncryption, bool ptsTestMode)
        {
            if (selfCdi == null)
            {
                throw new ArgumentNullException("selfCdi");
            }

            if (fakeAddress == null)
            {
                throw new ArgumentNullException("fakeAddress");
            }

            // The LTK is required because encryption and the EncKey distribution both read
            // selfCdi.Ltk.
            if (!selfCdi.HasLtk)
            {
                throw new InvalidOperationException("Bonding requires an LTK");
            }

            if (Logger.IsApiLogEnabled())
            {
                // "self" marks first-time bonding with a freshly paired key, and "di" marks a
                // stored identity.
                var selfOrDevice = firstTime ? "self" : "di";

                LogApiCall("BondWithKnownDevice() - {0}:\r\n" +
                         "\tselfCdi          : [{1}]\r\n" +
                         "\t  Address        : {1}\r\n" +
                         "\t  IRK            : {2}\r\n" +
                         "\t  LTK            : {3}\r\n" +
                         "\t  EDIV           : 0x{4:X}\r\n" +
                         "\t  Rand           : {5}\r\n" +
                         "\t  CSRK           : {6}\r\n" +
                         "\tKeys-To-Send     : {7}\r\n" +
                         "\tKeys-To-Receive  : {8}\r\n" +
                         "\tfakeAddress      : {9}\r\n" +
                         "\tfirstTime        : {10}\r\n" +
                         "\tdoStartEncryption: {11}",
                    selfOrDevice, selfCdi.Address, selfCdi.HasIrk ? "<hidden>" : "<n/a>", 
                    selfCdi.HasLtk ? "<hidden>" : "<n/a>", selfCdi.Ediv, 
                    selfCdi.HasRand ? selfCdi.Rand.ToHexString(false) : "<n/a>", selfCdi.HasCsrk ? "<hidden>" : "<n/a>", keysToSend, keysToReceive,fakeAddress,
                         firstTime, doStartEncryption);
            }

            // The count depends on both the requested key kinds and the pairing method, and
            // decides whether the key wait below happens at all.
            var numOfKeysToReceive = SmpHelpers.ComputeNumberOfKeyPhaseEventsExpected(keysToReceive,
                selfCdi.PairingMethod);

            // The event exists only while keys are expected; key packets that arrive without it
            // are still stored, and SignalKeysCountDownEvent simply returns.
            if (keysToReceive != LeKeyDistributionFormats.None)
            {
                _waitForKeysEvent = new CountdownEvent(numOfKeysToReceive);
            }

            IsBonded = true;

            try
            {
                StartEncryptionResult sec = null;

                if (Logger.IsDebugEnabled)
                {
                    ControllerLogDebug("StartEncryption:");
                    ControllerLogDebug("  Rand: {0}", selfCdi.HasRand ? selfCdi.Rand.ToArray().ToHexString(false) : "<n/a>");
                    ControllerLogDebug("  EDIV: {0:X}", selfCdi.Ediv);
                    ControllerLogDebug("  LTK : {0}", selfCdi.HasLtk ? "<hidden>" : "<n/a>");
                }

                if (doStartEncryption)
                {
                    // Encryption is started while holding the lock from _smpManager, so other
                    // holders of the same lock cannot start encryption at the same time.
                    var lockObj = _smpManager.GetBondingLock();

                    // TryEnter gives up after MaxWaitGetBondingLockTime; sec then stays null,
                    // which the check below turns into a timeout exception.
                    if (Monitor.TryEnter(lockObj, MaxWaitGetBondingLockTime))
                    {
                        try
                        {
                            // An identity without Rand, as produced by Secure Connections pairing,
                            // is started with eight zero bytes.
                            sec = _hciController.LeStartEncryptionWaitForResponse(selfCdi.HasRand ? selfCdi.Rand.ToArray() : new byte[8], selfCdi.Ediv, selfCdi.Ltk.ToArray());
                            if (!sec.IsSuccess)
                            {
                                ControllerLogWarn("LeStartEncryptionWaitForResponse error: {0}", sec.HciStatusMessage);
                            }
                        }
                        finally
                        {
                            // Released in finally so that an exception from the HCI call cannot
                            // leave the lock held.
                            Monitor.Exit(lockObj);
                        }
                    }

                    // Null here can only mean the lock was never acquired, because a started call
                    // always returns a result.
                    if (sec == null)
                    {
                        ControllerLogError("Timeout waiting for bonding lock");
                        throw new SmpException("Timeout waiting for bonding lock (timeout: {0})", MaxWaitGetBondingLockTime);
                    }

                    ControllerLogDebug("Start encryption: {0}", sec);

                    // Sec returned Fail! Throw exception!
                    if (!sec.IsSuccess)
                    {
                        ControllerLogError("Error bonding with device. StartEncryption failed ({0})", sec.StatusMessage);
                        throw new SmpDeviceException((HciErrorCode)(int)sec.HciStatusCode, "Error bonding with device. StartEncryption failed ({0})", sec.StatusMessage);
                    }

                    // Key packets are expected only after the link is encrypted, which is why this
                    // wait follows StartEncryption.
                    if (numOfKeysToReceive > 0)
                    {
                        ControllerLogDebug("Now waiting for: {0}", keysToReceive);

                        // SafeWait returns false when fewer than the expected number of key
                        // packets arrive within MaxWaitForKeysTime.
                        if (!_waitForKeysEvent.SafeWait(MaxWaitForKeysTime))
                        {
                            ControllerLogError("Timeout waiting for Transport Specific Key Distribution phase to finish");
                            throw new SmpException("Timeout waiting for Transport Specific Key Distribution phase to finish (timeout: {0})", MaxWaitForKeysTime);
                        }
                    }

                    // Local keys are sent only after the peer's keys have arrived, and EncKey is
                    // sent only if the identity also has an IRK.
                    if (keysToSend.HasFlag(LeKeyDistributionFormats.EncKey) && selfCdi.HasIrk)
                    {
                        ControllerLogDebug("Sending Enc key");
                        SendKeys(LeKeyDistributionFormats.EncKey, selfCdi, fakeAddress);
                    }
                    else
                    {
                        ControllerLogDebug("No Enc key send. KeysToSend: {0}, HasIrk: {1}", keysToSend, selfCdi.HasIrk);
                    }

                    if (keysToSend.HasFlag(LeKeyDistributionFormats.IdKey) && selfCdi.HasIrk)
                    {
                        ControllerLogDebug("Sending ID key");
                        SendKeys(LeKeyDistributionFormats.IdKey, selfCdi, fakeAddress);
                    }
                    else
                    {
                        ControllerLogDebug("No Id key send. KeysToSend: {0}, HasIrk: {1}", keysToSend, selfCdi.HasIrk);
                    }

                    // Set only after encryption and both key directions have finished without
                    // error.
                    IsEncrypted = true;
                }
                else
                {
                    // Without encryption no keys arrive, so the identity's own values are copied
                    // into the fields that the identity construction below reads.
                    ControllerLogDebug("Enable Encryption skipped as requested by CPD user");
                    _ediv = selfCdi.Ediv;
                    _rand = selfCdi.Rand.ToArray();
                    _irk = selfCdi.Irk.ToArray();
                    _ltk = selfCdi.Ltk.ToArray();
                }

                ConnectedDeviceIdentity cdi;

                if (firstTime)
                {
                    // The check reads the fields filled by the key handlers, so it must run after
                    // the key wait.
                    if (HasNeededKeysForCreatingIdentity(selfCdi.PairingMethod, ptsTestMode))
                    {
                        // Prefers the identity address the peer distributed and falls back to the
                        // connection address.
                        Address peerAdd = GetIdentityAddress();
                        // Secure Connections keeps the locally generated LTK with a zero Rand;
                        // legacy pairing uses the LTK, EDIV and Rand the peer distributed.
                        cdi = new ConnectedDeviceIdentity(
                            peerAdd,
                            _ediv,
                            _irk,
                            selfCdi.PairingMethod == PairingType.SecureConnections ? selfCdi.Ltk : _ltk,
                            selfCdi.PairingMethod == PairingType.SecureConnections ? new byte[8] : _rand,
                            _csrk,
                            false,
                            selfCdi.PairingMethod,
                            selfCdi.PairingVerificationMethod);
                    }
                    else
                    {
                        cdi = null;
                    }
                }
                else
                {
                    // A stored identity is returned unchanged after a repeat bonding.
                    cdi = selfCdi;
                }

                return cdi;
            }
            finally
            {
                // The countdown event is disposed on every exit path, so handlers arriving later
                // find it null.
                DisposeKeysCountDownEvent();
            }
        }

        /// <summary>
        /// Restarts encryption with a stored identity. On the first encryption of this link it also
        /// waits for the peer's keys and sends the local IdKey, then returns an identity rebuilt
        /// from the key fields.
        /// </summary>
        public ConnectedDeviceIdentity RefreshEncryption(ConnectedDeviceIdentity cdi, Address fakeAddress)
        {
            if (cdi == null)
            {
                throw new ArgumentNullException("cdi");
            }

            if (fakeAddress == null)
            {
                throw new ArgumentNullException("fakeAddress");
            }

            // Unlike BondWithKnownDevice, which starts with zero bytes when Rand is missing, this
            // method requires a Rand.
            if (!cdi.HasRand)
            {
                throw new InvalidOperationException("Encryption requires a Rand value");
            }

            if (!cdi.HasLtk)
            {
                throw new InvalidOperationException("Encryption requires an LTK");
            }

            if (Logger.IsApiLogEnabled())
            {
                LogApiCall("RefreshEncryption():\r\n" +
                           "Local Address : {0}\r\n" +
                           "DeviceIdentity:\r\n" +
                           "\t  Address   : {1}\r\n" +
                           "\t  IRK       : {2}\r\n" +
                           "\t  LTK (STK) : {3}\r\n" +
                           "\t  EDIV      : 0x{4:X}\r\n" +
                           "\t  Rand      : {5}\r\n" +
                           "\t  CSRK      : {6}",
                    fakeAddress, cdi.Address, cdi.HasIrk ? "<hidden>" : "<n/a>", cdi.HasLtk ? "<hidden>" : "<n/a>", cdi.Ediv,
                    cdi.HasRand ? cdi.Rand.ToHexString(false) : "<n/a>", cdi.HasCsrk ? "<hidden>" : "<n/a>");
            }

            try
            {
                // Keys are expected only when the link was not yet encrypted: EncKey always, plus
                // IdKey if the identity has an IRK.
                if (!IsEncrypted)
                {
                    int numOfKeysToReceive = SmpHelpers.ComputeNumberOfKeyPhaseEventsExpected(
                        (cdi.HasIrk ? LeKeyDistributionFormats.IdKey : LeKeyDistributionFormats.None) |
                        LeKeyDistributionFormats.EncKey, cdi.PairingMethod);

                    _waitForKeysEvent = new CountdownEvent(numOfKeysToReceive);
                }

                // Runs without the bonding lock used in BondWithKnownDevice.
                var result = _hciController.LeStartEncryptionWaitForResponse(cdi.Rand.ToArray(), cdi.Ediv, cdi.Ltk.ToArray());
                if (!result.IsSuccess)
                {
                    ControllerLogWarn("LeStartEncryptionWaitForResponse error: {0}", result.HciStatusMessage);
                    // Any HCI failure aborts the refresh; the finally block below still disposes
                    // the countdown event.
                    throw new SmpException("Unable to refresh encryption: {0}", result.HciStatusMessage);
                }

                if (!IsEncrypted)
                {
                    // This waits on the event created above, which exists only when IsEncrypted
                    // was false at the start.
                    if (!_waitForKeysEvent.SafeWait(MaxWaitForKeysTime))
                    {
                        ControllerLogError("Timeout waiting for Transport Specific Key Distribution phase to finish");
                        throw new SmpException("Timeout waiting for Transport Specific Key Distribution phase to finish (timeout: {0})", MaxWaitForKeysTime);
                    }
                }

                // Built from the key fields, which hold values from this call's key distribution
                // or from earlier ones when none arrived now; Address, CSRK and methods come from
                // the input.
                cdi = new ConnectedDeviceIdentity(cdi.Address, _ediv, _irk, _ltk, _rand, cdi.Csrk, false, cdi.PairingMethod, cdi.PairingVerificationMethod);
            }
            finally
            {
                DisposeKeysCountDownEvent();
            }

            // On the first encryption the local IRK and address are sent after the peer's keys,
            // matching the order in BondWithKnownDevice.
            if (!IsEncrypted)
            {
                if (cdi.HasIrk)
                {
                    SendKeys(LeKeyDistributionFormats.IdKey, cdi, fakeAddress);
                }
            }

            IsEncrypted = true;

            return cdi;
        }

        #endregion Public Methods

        #region Private Methods

        #region Sending LE Secure Pairing Request / Response

        /// <summary>
        /// Runs LE Secure Connections pairing. It exchanges public keys, derives the Diffie-Hellman
        /// key, authenticates by the method the two property sets select and generates the LTK.
        /// Callbacks and events registered here are removed in finally.
        /// </summary>
        private ConnectedDeviceIdentity LESecurePairing_Phase2(LeSecureConnectorDeviceProperties masterProps,
            LeSecureConnectorDeviceProperties slaveProps, PerformBondingParms bondingParams)
        {
            ControllerLogDebug("PHASE 2 - Initiating LE Secure Pairing");

            ILeSecureConnector conn = null;
            byte[] confirmValue = null;
            ManualResetEventSlim confirmValueEvent = new ManualResetEventSlim(false);
            LongTermKey longTermKey;
            PairingVerificationMethod pairingVerificationMethod = PairingVerificationMethod.None;

            // Written by the error callback on another thread and checked after authentication and
            // after key generation.
            SmpErrorResponseException receivedNumericComparisonException = null;

            // Register to receive the numeric comparison errors
            var smpErrorMessageHandler = _smpManager as ISmpErrorMessageHandler;

            // Set by the error callback so the test-mode wait can end early when a numeric
            // comparison failure arrives.
            ManualResetEventSlim dhKeyCheckFailed = new ManualResetEventSlim();

            // Only NumericComparisonFailed is recorded; other SMP errors are left to the security
            // manager's normal error path.
            EventHandler<SmpErrorResponseException> onSmpErrorReceived = (sender, exception) =>
            {
                if (exception.ErrorCode == SmpErrorCode.NumericComparisonFailed)
                {
                    ControllerLogWarn("Received numeric comparison failure from peripheral.");

                    receivedNumericComparisonException = exception;
                    dhKeyCheckFailed.Set();
                }
            };

            // The numeric comparison check works only when the security manager also implements
            // ISmpErrorMessageHandler; otherwise no failure can be seen here.
            if (smpErrorMessageHandler != null)
            {
                smpErrorMessageHandler.SmpErrorReceived += onSmpErrorReceived;
            }

            try {

                // Creates the key pair and crypto state for this pairing; UseDebugMode is passed
                // through to it.
                conn = new LeSecureConnector(_smpManager, ConnectionInfo.ConnectionHandle, bondingParams.UseDebugMode);

                // Registered before the public key exchange, so a Pairing Confirm that arrives
                // right after it is already captured.
                _onConfirmValueReceived += (sender, value) =>
                {
                    confirmValue = value;
                    confirmValueEvent.SafeSet();
                };

                byte[] peerPublicKeyBytes;

                try
                {
                    // The local public key goes out and the peer's key comes back in the byte
                    // order the connector uses.
                    peerPublicKeyBytes = SendPairingPublicKeyRequest(conn.GetPublicKey().ToArray());
                }
                catch (SmpErrorResponseException ex)
                {
                    ControllerLogError(ex, "Slave failed when sending public key. Error code:{0}", ex.ErrorCode);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
                catch (L2CapWaitTimeoutException ex)
                {
                    ControllerLogError(ex, "Timeout waiting for slave public key");
                    // On timeout this side sends Pairing Failed itself; when the peer reported an
                    // error, it does not send one.
                    SendPairingFailed(SmpErrorCode.UnspecifiedReason);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }
                catch (SmpException ex)
                {
                    ControllerLogError(ex, "Bad public key length received from the the slave");
                    // Reached for the 64-byte length check in SendPairingPublicKeyRequest.
                    SendPairingFailed(SmpErrorCode.InvalidParameters);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }

                byte[] dhKey;

                try
                {
                    // An ArgumentException here means the peer's key failed validation; it is
                    // rethrown, and the outer catch then sends Pairing Failed.
                    dhKey = conn.ComputeDiffieHellmanKey(peerPublicKeyBytes);
                }
                catch (ArgumentException ex)
                {
                    ControllerLogError(ex, "The slave public key failed to validate.");
                    ExceptionDispatchInfo.Capture(ex).Throw();
                    throw;
                }

                // The method depends on both sides' IO capabilities, OOB flags and MITM requests.
                var kgm = LeSecureConnector.CalculateKeyGenerationMethod(masterProps, slaveProps);

                if (kgm == LeSecureConnector.KeyGenerationMethod.JustWorks)
                {
                    // In Just Works the peer sends its confirm value unasked; the wait result is
                    // not used, and the null check below detects a timeout.
                    confirmValueEvent.SafeWait(MaxWaitForSlaveJustWorksConfirmValue);

                    if (confirmValue == null)
                    {
                        ControllerLogError("Timeout waiting for the slave confirmation value.");
                        SendPairingFailed(SmpErrorCode.UnspecifiedReason);
                        LogThrowSmpError("Timeout waiting for the slave confirmation value.");
                    }
                }

                // ReSharper disable once SwitchStatementMissingSomeCases
                switch (kgm)
                {
                    case LeSecureConnector.KeyGenerationMethod.JustWorks:
                        // Just Works is recorded as NumericComparison in the returned identity.
                        pairingVerificationMethod = PairingVerificationMethod.NumericComparison;
                        break;
                    case LeSecureConnector.KeyGenerationMethod.Passkey:
                        pairingVerificationMethod = PairingVerificationMethod.PasskeyEntry;
                        break;
                    case LeSecureConnector.KeyGenerationMethod.OutOfBand:
                        pairingVerificationMethod = PairingVerificationMethod.OutOfBand;
                        break;
                }

                // PHASE 1: Perform authentication
                conn.AuthenticateLeSecureConnection(masterProps, slaveProps, peerPublicKeyBytes, confirmValue);

                // Authentication consumed the peer's confirm value, or the passkey or OOB data,
                // and did not throw.
                ControllerLogDebug("Authentication PHASE 1 ({0}) succeeded.", kgm);

                // Only test mode waits for a late numeric comparison failure; in normal mode only
                // a failure that has already arrived is seen.
                if (bondingParams.InTestMode)
                {
                    ControllerLogDebug("Waiting for Numeric Comparison failures in test mode.");
                    dhKeyCheckFailed.SafeWait(WaitForNumericComparisonWhenTestingPeriod);
                }

                // A recorded peer failure aborts before the LTK is generated.
                if (receivedNumericComparisonException != null)
                {
                    ControllerLogError("Received Numeric Comparison error from the peripheral.");
                    throw receivedNumericComparisonException;
                }

                // PHASE 2: Generate long term key
                longTermKey = conn.GenerateLongTermKey(masterProps, slaveProps, dhKey);

                // The DHKey check is done as part of GenerateLongTermKey.
                ControllerLogDebug("Authentication PHASE 2 (long term key generation) succeed.");

                // Covers a failure that arrived while the key was being generated.
                if (receivedNumericComparisonException != null)
                {
                    ControllerLogError("Received Numeric Comparison error from the peripheral, even though DHKey Check succeeded!");
                    throw receivedNumericComparisonException;
                }
            }
            catch (SmpException)
            {
                // SMP exceptions are rethrown as they are; they do not reach the general handler
                // below, so that handler sends no Pairing Failed for them.
                throw; // No need to wrap up another SMP-exception
            }
            catch (Exception ex)
            {
                // Any other failure sends Pairing Failed with UnspecifiedReason before rethrowing.
                ControllerLogError(ex, "Failed to create long term key.");
                SendPairingFailed(SmpErrorCode.UnspecifiedReason);
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            finally
            {
                // Cleanup runs on every path, so callbacks from a later pairing cannot touch this
                // call's disposed events.
                if (smpErrorMessageHandler != null)
                {
                    smpErrorMessageHandler.SmpErrorReceived -= onSmpErrorReceived;
                }

                dhKeyCheckFailed.Dispose();

                // Clearing the delegate drops the closure over this call's confirmValue and event.
                _onConfirmValueReceived = null;
                confirmValueEvent.Dispose();

                if (conn != null)
                {                
                    conn.Dispose();
                }
            }

            // The LTK bytes are reversed to the byte order used for encryption; EDIV is 0 and Rand
            // is eight zero bytes, as Secure Connections keys carry no EDIV or Rand.
            return new ConnectedDeviceIdentity(ConnectionInfo.Address, 0,
                masterProps.Irk, longTermKey.LTK.Reverse().ToArray(), new byte[8],
                null, true, PairingType.SecureConnections, pairingVerificationMethod);
        }

        /// <summary>
        /// Reverses the byte order of each 32-byte coordinate of the 64-byte key in both
        /// directions. E.g. X = 00 01 … 1F goes out as 1F … 01 00, with Y treated the same way.
        /// </summary>
        private byte[] SendPairingPublicKeyRequest(byte[] publicKeyBytes)
        {
            // The conversion below is done because Android does not handle big-endian numbers ...

            var asLittleEndian = publicKeyBytes.Take(32).Reverse().Concat(publicKeyBytes.Skip(32).Reverse()).ToArray();

            // The reply is the peer's Pairing Public Key, which PairingGenericDataHandler strips
            // of its opcode.
            var result = _smpManager.SendCommand<GenericDataResponse>(ConnectionInfo.ConnectionHandle,
                SmpOpcode.PairingPublicKey, asLittleEndian, SmpOpcode.PairingPublicKey);

            // A P-256 public key is two 32-byte coordinates; any other length is rejected with
            // SmpException.
            if (result.Value.Length != 64)
            {
                LogThrowSmpError("Invalid Public Key received");
            }

            // The incoming key is converted back coordinate by coordinate, the same way the
            // outgoing one was.
            return result.Value.Take(32).Reverse().Concat(result.Value.Skip(32).Reverse()).ToArray();
        }


        #endregion

        /// <summary>
        /// Runs legacy pairing: it derives TK from the passcode, exchanges confirm and random
        /// values with the peer, checks the peer's confirm and derives the STK.
        /// </summary>
        private ConnectedDeviceIdentity LELegacyPairing_Phase2(LegacyPairingProperties properties)
        {
            ControllerLogDebug("PHASE 2 - Initiating LE Legacy Pairing");

            // Can block until the caller's test event is signalled, before any confirm value is
            // sent.
            HandleAfterRequestBeforeConfirmEvent(properties);

            // No passcode gives an all-zero TK, as used for Just Works.
            byte[] tk = EncodeTkFromPasscode(properties.Passcode);

            // No passcode is recorded as NumericComparison, even though legacy pairing has no
            // numeric comparison step.
            PairingVerificationMethod pairingVerificationMethod = properties.UsingPasscode
                ? PairingVerificationMethod.PasskeyEntry
                : PairingVerificationMethod.NumericComparison;

            // The 16-byte local random is committed to inside the confirm value before it is
            // revealed by SendPairingRandom.
            byte[] mrand = CryptoToolbox.GetRandomNumber(16);
            // Our confirm goes first and the reply is the peer's confirm, which can only be
            // checked once the peer's random is known.
            byte[] sconfirm = SendPairingConfirm(properties.LocalAddress, tk, mrand);
            byte[] srand = SendPairingRandom(mrand);

            // Recomputes the peer's confirm from its random; a mismatch sends Pairing Failed with
            // ConfirmValueFailed and throws.
            if (!VerifySConfirm(srand, properties.LocalAddress, sconfirm, tk))
            {
                SendPairingFailed(SmpErrorCode.ConfirmValueFailed);
                LogThrowSmpError("sconfirm does not match computed value");
            }

            // Done only after the peer's confirm is verified.
            byte[] stk = ComputeLegacyStk(srand, tk, mrand);

            return ConstructLegacyDeviceIdentity(properties, stk, pairingVerificationMethod);
        }

        /// <summary>
        /// S1 mixes TK with both randoms, and the result is then reduced to _actualKeySize bytes by
        /// MaskStkWithKeySize, so PerformBonding must set the key size first.
        /// </summary>
        private byte[] ComputeLegacyStk(byte[] srand, byte[] tk, byte[] mrand)
        {
            byte[] fullstk = CryptoToolbox.S1(tk, srand, mrand);
            byte[] stk = CryptoToolbox.MaskStkWithKeySize(fullstk, this._actualKeySize);

            ControllerLogDebug("STK computed (key size: {0})", this._actualKeySize);

            return stk;
        }

        /// <summary>
        /// The STK stands in the LTK slot with EDIV 0, a zero Rand and no CSRK, so
        /// BondWithKnownDevice can start encryption with it.
        /// </summary>
        private ConnectedDeviceIdentity ConstructLegacyDeviceIdentity(LegacyPairingProperties properties, byte[] stk,
            PairingVerificationMethod verificationMethod)
        {
            return new ConnectedDeviceIdentity(
                ConnectionInfo.Address,
                0,
                properties.Irk,
                stk,
                new byte[8],
                null,
                true,
                PairingType.Legacy,
                verificationMethod);
        }

        /// <summary>
        /// Lets a test caller pause pairing between the request and the confirm: the shared
        /// AutoResetEvent is set, then this thread blocks until it is set again.
        /// </summary>
        private void HandleAfterRequestBeforeConfirmEvent(LegacyPairingProperties properties)
        {
            // Workaround for the PTS to not be overloaded with A LOT of Pairing Confirm Command

            AutoResetEvent ev = properties.AfterRequestBeforeConfirmEvent;

            // A missing or closed event skips the pause entirely.
            if (ev != null && !ev.SafeWaitHandle.IsClosed)
            {
                ControllerLogDebug("Signalling AfterRequestBeforeConfirmEvent");

                ev.SafeSet();

                ControllerLogDebug("Now waiting for user to signal AfterRequestBeforeConfirmEvent");
                ev.SafeWaitOne();
                ControllerLogDebug("AfterRequestBeforeConfirmEvent signal received");
            }
        }


        /// <summary>
        /// Rejects null, an all-zero address value, and addresses that are neither public nor
        /// static random.
        /// </summary>
        private bool IsGoodIdentityAddress(Address address)
        {
            return address != null && address.AddressValue != 0 && address.IsPublicOrStaticRandomAddress;
        }

        /// <summary>
        /// _publicDeviceAddress comes only from the IdentityAddressInformation handler and may be
        /// left over from an earlier distribution.
        /// </summary>
        private Address GetIdentityAddress()
        {
            if (IsGoodIdentityAddress(_publicDeviceAddress))
            {
                ControllerLogDebug("GetIdentityAddress: Using Identity Address : {0}", _publicDeviceAddress);

                return _publicDeviceAddress;
            }

            ControllerLogDebug("GetIdentityAddress: Using address from scan/create: {0}", ConnectionInfo.Address);

            return ConnectionInfo.Address;
        }

        /// <summary>
        /// Decides whether the received key fields support a new identity. Normal mode: Secure
        /// Connections always qualifies, while legacy needs both LTK and Rand. Test mode needs an
        /// identity address, matching LTK/Rand presence for legacy, matching IRK/address presence,
        /// and at least one of LTK or IRK.
        /// </summary>
        private bool HasNeededKeysForCreatingIdentity(PairingType pairingMethod, bool ptsTestMode)
        {
            if (ptsTestMode)
            {
                // PTS: CPD MUST send the Identity Address Information SMP Command.
                // PTS will fail test case if it does not receive a Public Address
                if (_publicDeviceAddress == null)
                {
                    return false;
                }

                if (pairingMethod != PairingType.SecureConnections && !AreBothSetOrBothNull(_ltk, _rand))
                {
                    return false;
                }

                if (!AreBothSetOrBothNull(_irk, _publicDeviceAddress))
                {
                    return false;
                }

                // E.g. in test mode with address and IRK received but no LTK or Rand, the checks
                // above pass and the IRK alone makes this true.
                if (_ltk != null || _irk != null)
                {
                    return true;
                }
            }
            else
            {
                if (pairingMethod == PairingType.SecureConnections)
                {
                    return true;
                }

                if (_ltk != null && _rand != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when a and b are both null or both non-null; false when exactly one is null.
        /// </summary>
        private static bool AreBothSetOrBothNull(object a, object b)
        {
            if ((a == null && b != null) || (b == null && a != null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the selected local key packets in the order EncKey, IdKey, Sign, with no replies
        /// expected. The address parameter is sent as the identity address.
        /// </summary>
        private void SendKeys(LeKeyDistributionFormats initiatorKeyFormats, ConnectedDeviceIdentity cdi, Address localAddress)
        {
            ControllerLogDebug("SendKeys({0}, {1}, {2})", initiatorKeyFormats, cdi, localAddress);

            if (initiatorKeyFormats.HasFlag(LeKeyDistributionFormats.EncKey))
            {
                ControllerLogDebug("Sending EncryptionInformation");
                _smpManager.SendCommandNoResponse(ConnectionInfo.ConnectionHandle,
                    SmpOpcode.EncryptionInformation, cdi.Ltk.ToArray());

                ControllerLogDebug("Sending MasterIdentification");
                // Master Identification carries the identity's EDIV and Rand as encoded by
                // EncodingHelpers.
                _smpManager.SendCommandNoResponse(ConnectionInfo.ConnectionHandle,
                    SmpOpcode.MasterIdentification, EncodingHelpers.EncodeMasterIdentification(cdi));
            }

            if (initiatorKeyFormats.HasFlag(LeKeyDistributionFormats.IdKey))
            {
                // A missing IRK throws before anything of the IdKey pair is sent.
                if (!cdi.HasIrk)
                {
                    throw new InvalidOperationException("IRK missing");
                }

                ControllerLogDebug("Sending IdentityInformation");

                _smpManager.SendCommandNoResponse(ConnectionInfo.ConnectionHandle,
                    SmpOpcode.IdentityInformation, cdi.Irk.ToArray());

                ControllerLogDebug("Sending IdentityAddressInformation : {0}", localAddress);

                _smpManager.SendCommandNoResponse(ConnectionInfo.ConnectionHandle,
                    SmpOpcode.IdentityAddressInformation, EncodingHelpers.EncodeIdentityAddressInformation(localAddress));
            }

            if (initiatorKeyFormats.HasFlag(LeKeyDistributionFormats.Sign))
            {
                if (!cdi.HasCsrk)
                {
                    throw new InvalidOperationException("CSRK missing");
                }

                ControllerLogDebug("Sending SigningInformation");
                _smpManager.SendCommandNoResponse(ConnectionInfo.ConnectionHandle,
                    SmpOpcode.SigningInformation, cdi.Csrk.ToArray());
            }
        }

        /// <summary>
        /// Encodes and sends a Pairing Request, keeps its bytes for the legacy confirm computation
        /// and blocks until PairingResponseHandler completes the wait.
        /// </summary>
        private SmpPairingResponseResponse SendPairingRequest(
            IoCapabilities ioCapabilities,
            OobDataFlags oobDataFlags,
            NibelungSecurityCapabilities authReq,
            int maxEncryptionKeySize,
            LeKeyDistributionFormats initiatorKeyFormats,
            LeKeyDistributionFormats responderKeyFormats)
        {
            if (Logger.IsApiLogEnabled())
            {
                LogApiCall(
                    "SendPairingRequest(): Sending Request:\r\n" +
                    "\tioCapabilities       : {0}\r\n" +
                    "\toobDataFlags         : {1}\r\n" +
                    "\tauthReq              : {2} (0x{3:X2})\r\n" +
                    "\tmaxEncryptionKeySize : {4}\r\n" +
                    "\tinitiatorKeyFormat   : {5}\r\n" +
                    "\tresponderKeyFormat   : {6}\r\n",
                    ioCapabilities, oobDataFlags, authReq, (int)authReq, maxEncryptionKeySize,
                    initiatorKeyFormats, responderKeyFormats);
            }

            // Range check runs after the optional log, so an out-of-range size is still logged
            // before the exception.
            if (maxEncryptionKeySize < 7 || maxEncryptionKeySize > 16)
            {
                throw new ArgumentOutOfRangeException("maxEncryptionKeySize", "The maximum key size shall be in the range 7 to 16 bytes");
            }

            // Six one-byte fields in this order, e.g. IO capability, OOB flag, AuthReq, key size
            // 16, initiator and responder key masks.
            var encoded = StructPack.Pack("BBBBBB",
                (byte)ioCapabilities,
                (byte)oobDataFlags,
                authReq.EncodeAuthReq(),
                (byte)maxEncryptionKeySize,
                initiatorKeyFormats.EncodeKeyDistFormat(),
                responderKeyFormats.EncodeKeyDistFormat());

            // Saved before sending, so the legacy confirm uses exactly the bytes that went out.
            _lastPairingRequestNoOpCodeSend = encoded.ToArray();

            SmpPairingResponseResponse pairingResponseResult;

            try
            {
                // Set just before sending, so Security Requests that arrive while the response is
                // awaited are ignored.
                _waitingForPairingResponse = true;

                pairingResponseResult = _smpManager.SendCommand<SmpPairingResponseResponse>(
                    ConnectionInfo.ConnectionHandle,
                    SmpOpcode.PairingRequest, encoded, SmpOpcode.PairingResponse);
            }
            finally
            {
                // Cleared in finally so a failed or timed-out request does not leave Security
                // Requests ignored.
                _waitingForPairingResponse = false;
            }

            ControllerLogDebug("SendPairingRequest(): SUCCESS - Pairing Response:\r\n" +
                "\tioCapabilities       : {0}\r\n" +
                "\toobDataFlags         : {1}\r\n" +
                "\tauthReq              : {2} (0x{3:X2})\r\n" +
                "\tmaxEncryptionKeySize : {4}\r\n" +
                "\tinitiatorKeyFormat   : {5}\r\n" +
                "\tresponderKeyFormat   : {6}\r\n",
                pairingResponseResult.IoCapabilities, pairingResponseResult.OobDataFlags, pairingResponseResult.AuthReq, (int)pairingResponseResult.AuthReq, pairingResponseResult.MaxEncryptionKeySize,
                pairingResponseResult.InitiatorKeyFormats, pairingResponseResult.ResponderKeyFormats);

            return pairingResponseResult;
        }

        /// <summary>
        /// Puts the decimal passcode into the low bytes of a 16-byte TK via BitConverter. E.g.
        /// "123456" is 0x1E240, giving 40 E2 01 00 … on a little-endian host, with the remaining
        /// bytes zero.
        /// </summary>
        private static byte[] EncodeTkFromPasscode(string passcode)
        {
            var tk = new byte[16];

            if (passcode != null)
            {
                byte[] bytes = BitConverter.GetBytes(Int64.Parse(passcode));
                Array.Copy(bytes, 0, tk, 0, bytes.Length);
            }

            return tk;
        }

        /// <summary>
        /// Throws, after sending Pairing Failed, when the peer's response goes beyond what was
        /// offered or falls outside the key-size range.
        /// </summary>
        private void VerifyPairingResponse(
            LeKeyDistributionFormats initiatorKeyFormats,
            LeKeyDistributionFormats responderKeyFormats,
            int minKeySize, int maxKeySize,
            NibelungSecurityCapabilities requestedNibelungSecurityCapabilities,
            SmpPairingResponseResponse response)
        {
            // Any bit set in the response but clear in our offer fails. E.g. offered EncKey|IdKey
            // but the response includes Sign, so the masked result is non-zero.
            if (((int)response.InitiatorKeyFormats & (byte)~(int)initiatorKeyFormats) != 0)
            {
                SendPairingFailed(SmpErrorCode.InvalidParameters);
                LogThrowSmpError("Slave asked for keys that were not offered (slave: {0}, CPD: {1})", response.InitiatorKeyFormats, initiatorKeyFormats);
            }

            if (((int)response.ResponderKeyFormats & (byte)~(int)responderKeyFormats) != 0)
            {
                SendPairingFailed(SmpErrorCode.InvalidParameters);
                LogThrowSmpError("Slave wants to send keys that were not requested (slave: {0}, CPD: {1})", response.ResponderKeyFormats, responderKeyFormats);
            }

            // Both bounds are inclusive; e.g. with min 7 and max 16, a peer value of 7 or 16 is
            // accepted.
            if (response.MaxEncryptionKeySize < minKeySize)
            {
                SendPairingFailed(SmpErrorCode.EncryptionKeySize);
                LogThrowSmpError("Slave does not support required key-size (slave: {0} bytes, required: {1} bytes)",
                    response.MaxEncryptionKeySize, minKeySize);
            }

            if (response.MaxEncryptionKeySize > maxKeySize)
            {
                SendPairingFailed(SmpErrorCode.EncryptionKeySize);
                LogThrowSmpError("Slave require key size larger than supported (slave: {0} bytes, supported: {1} bytes)",
                    response.MaxEncryptionKeySize, maxKeySize);
            }

            // Only logged here; PerformBonding picks Secure Connections only when both sides set
            // the flag.
            if (response.AuthReq.HasFlag(NibelungSecurityCapabilities.RequestLeSecurePairing) &&
                !requestedNibelungSecurityCapabilities.HasFlag(NibelungSecurityCapabilities.RequestLeSecurePairing))
            {
                ControllerLogDebug("Slave responded with LE Secure Pairing capabilities even though we didn't request it. Ignoring it!");
            }
        }

        /// <summary>
        /// Stores the raw response including its opcode for C1, then parses the fields after the
        /// opcode and releases the caller waiting in SendPairingRequest.
        /// </summary>
        private void PairingResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            _lastPairingResponseReceived = packet.ToArray();
            var response = new SmpPairingResponseResponse(packet.Skip(1));

            // Signal completed
            wfr.SignalCompleted(response);
        }

        private byte[] SendPairingConfirm(Address localAddress, byte[] tk, byte[] mrand)
        {
            // All three must exist, which holds only after a Pairing Request and Response on this
            // instance.
            if (_lastPairingRequestNoOpCodeSend == null || _lastPairingResponseReceived == null || tk == null)
            {
                throw new InvalidOperationException("Must call SendPairingRequest(..) first");
            }

            // 0x01 is the Pairing Request opcode; it is put back in front of the saved payload so
            // preq has the same opcode-plus-fields layout as pres.
            byte pairingPrefix = 0x01;

            byte[] preq = new[] { pairingPrefix }.Concat(_lastPairingRequestNoOpCodeSend).ToArray();
            byte[] pres = _lastPairingResponseReceived.ToArray();

            Address ia = localAddress;
            Address ra = ConnectionInfo.Address;

            ControllerLogDebug("iaddress: {0}", ia);
            ControllerLogDebug("raddress: {0}", ra);

            // C1 binds TK and the local random to both pairing packets and both addresses, so the
            // peer can check that we hold the same TK.
            byte[] cnf = CryptoToolbox.C1(tk, mrand, pres, preq, ia, ra);

            var result = _smpManager.SendCommand<GenericDataResponse>(ConnectionInfo.ConnectionHandle,
                SmpOpcode.PairingConfirm, cnf, SmpOpcode.PairingConfirm);

            // Confirm values are 16 bytes; any other length is rejected.
            if (result.Value.Length != 16)
            {
                LogThrowSmpError("Invalid Pairing Confirm received");
            }

            return result.Value.ToArray();
        }

        /// <summary>
        /// Reveals the local random and returns the peer's random, which VerifySConfirm needs.
        /// </summary>
        private byte[] SendPairingRandom(byte[] mrand)
        {
            if (mrand == null)
            {
                throw new InvalidOperationException("Must call SendPairingConfirm(..) first");
            }

            var result = _smpManager.SendCommand<GenericDataResponse>(ConnectionInfo.ConnectionHandle,
                SmpOpcode.PairingRandom, mrand, SmpOpcode.PairingRandom);

            if (result.Value.Length != 16)
            {
                LogThrowSmpError("Invalid Pairing Random received");
            }

            return result.Value.ToArray();
        }

        /// <summary>
        /// Recomputes the peer's confirm from its random with the same inputs as
        /// SendPairingConfirm; true only on an exact byte match.
        /// </summary>
        private bool VerifySConfirm(byte[] srand, Address localAddress, byte[] sconfirm, byte[] tk)
        {
            byte pairingPrefix = 0x01;
            byte[] preq = new[] { pairingPrefix }.Concat(_lastPairingRequestNoOpCodeSend).ToArray();
            byte[] pres = _lastPairingResponseReceived.ToArray();

            Address ia = localAddress;
            Address ra = ConnectionInfo.Address;

            byte[] vconfirm = CryptoToolbox.C1(tk, srand, pres, preq, ia, ra);

            if (Logger.IsDebugEnabled)
            {
                ControllerLogDebug("Received sconfirm = {0}", LoggingHelpers.DebugBufferToString(sconfirm));
                ControllerLogDebug("Computed sconfirm = {0}", LoggingHelpers.DebugBufferToString(vconfirm));
            }

            return vconfirm.SequenceEqual(sconfirm);
        }

        #region Handler of incoming PDUs

        /// <summary>
        /// The key handlers share one pattern: check the length, copy the key bytes after the
        /// opcode into a field, and count down in finally so the waiter is counted even when the
        /// packet is rejected.
        /// </summary>
        private void EncryptionInformationHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            try
            {
                if (packet.Length < 17)
                {
                    LogThrowSmpError("Invalid packet size");
                }

                // Bytes 1 to 16 after the opcode are the peer's LTK.
                _ltk = packet.Skip(1).Take(16).ToArray();

                if (Logger.IsDebugEnabled)
                {
                    ControllerLogDebug("EncryptionInformation received.");
                }
            }
            finally
            {
                SignalKeysCountDownEvent();
            }
        }

        private void MasterIdentificationHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            try
            {
                if (packet.Length < 10)
                {
                    LogThrowSmpError("Invalid packet size");
                }

                // EDIV is read from offsets 1–2 with BitConverter and Rand from the eight bytes
                // after it.
                _ediv = BitConverter.ToUInt16(packet, 1);
                _rand = packet.Skip(3).Take(8).ToArray();

                if (Logger.IsDebugEnabled)
                {
                    ControllerLogDebug("MasterIdentification received. EDIV: 0x{0:X}, Rand: {1}", _ediv,
                        LoggingHelpers.DebugBufferToString(_rand));
                }
            }
            finally
            {
                SignalKeysCountDownEvent();
            }
        }

        /// <summary>
        /// Stores the peer's IRK from bytes 1 to 16.
        /// </summary>
        private void IdentityInformationHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            try
            {
                if (packet.Length < 17)
                {
                    LogThrowSmpError("Invalid packet size");
                }

                _irk = packet.Skip(1).Take(16).ToArray();

                if (Logger.IsDebugEnabled)
                {
                    ControllerLogDebug("IdentityInformation received.");
                }
            }
            finally
            {
                SignalKeysCountDownEvent();
            }
        }

        /// <summary>
        /// Stores the peer's identity address: byte 1 is the address type and bytes 2–7 the
        /// address.
        /// </summary>
        private void IdentityAddressInformationHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            try
            {
                if (packet.Length < 8)
                {
                    LogThrowSmpError("Invalid packet size");
                }

                AddressType addressType = packet[1] == 0
                    ? AddressType.RandomDeviceAddress
                    : AddressType.PublicDeviceAddress;

                // The six address bytes are reversed before the Address is built.
                IEnumerable<byte> addressBytes = packet.Skip(2).Take(6).Reverse();

                _publicDeviceAddress = new Address(addressType, addressBytes);

                if (Logger.IsDebugEnabled)
                {
                    ControllerLogDebug("IdentityAddressInformation received. Public Device Address: {0}",
                        _publicDeviceAddress);
                }
            }
            finally
            {
                SignalKeysCountDownEvent();
            }
        }

        /// <summary>
        /// Stores the peer's CSRK from bytes 1 to 16.
        /// </summary>
        private void SigningInformationHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            try
            {
                if (packet.Length < 17)
                {
                    LogThrowSmpError("Invalid packet size");
                }

                _csrk = packet.Skip(1).Take(16).ToArray();

                if (Logger.IsDebugEnabled)
                {
                    ControllerLogDebug("SigningInformation received.");
                }
            }
            finally
            {
                SignalKeysCountDownEvent();
            }
        }

        /// <summary>
        /// Accepts a peer Security Request only when no pairing is running and a subscriber exists;
        /// otherwise it ignores the request or answers with Pairing Failed.
        /// </summary>
        private void SecurityRequestHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            if (packet.Length < 2)
            {
                LogThrowSmpError("Invalid packet size");
            }

            var authReq = packet[1].DecodeAuthReq();

            ControllerLogDebug("Slave Security Request Command received. AuthReq: {0}", authReq);

            // Returns without sending anything, so a pairing already in progress is not disturbed.
            if (_waitingForPairingResponse)
            {
                Logger.Warn("Received a Security Request while waiting for Pairing Response. Ignore!");
                return;
            }

            // Reserved bonding bits get Pairing Failed with PairingNotSupported; packet[1] & 0x03
            // logs the two bonding bits.
            if (authReq.HasFlag(NibelungSecurityCapabilities.Reserved02) || authReq.HasFlag(NibelungSecurityCapabilities.Reserved03))
            {
                Logger.Error("Received security request with an unhandled bonding type: 0x{0:X}", packet[1] & 0x03);
                SendPairingFailed(SmpErrorCode.PairingNotSupported);
                return;
            }

            // No reply is sent while pairing runs or after the link is paired.
            if (ConnectionInfo.State == ConnectionState.Pairing || ConnectionInfo.State == ConnectionState.Paired)
            {
                ControllerLogDebug("Connection {0}: Already in {1} state. Ignoring Slave Security Request", ConnectionInfo.ConnectionHandle,
                    ConnectionInfo.State);

                return;
            }

            // Copied to a local so that Dispose clearing the event cannot turn it null between the
            // check and the invoke.
            var handler = OnSecurityRequest;

            if (handler == null)
            {
                ControllerLogDebug("No Security Request handler configured. Sending Pairing Failed/Pairing Not Supported response to slave");
                SendPairingFailed(SmpErrorCode.PairingNotSupported);
                return;
            }

            var args = new SecurityRequestEventArgs(authReq);
            EventHelpers.InvokeUserEvent(this, "OnSecurityRequest", handler, args, InvokeMethod.InParallelAsync);
        }

        /// <summary>
        /// Logs the opcode and does nothing else; no reply is sent.
        /// </summary>
        private void UnsupportedSlaveCommandHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            if (packet.Length < 1)
            {
                LogThrowSmpError("Invalid packet size");
            }

            var opCode = (SmpOpcode)packet[0];

            ControllerLogWarn("Connection {0}: Received unsupported SMP Slave Command: {1} (0x{2:X2})", ConnectionInfo.ConnectionHandle, opCode, packet[0]);
        }

        /// <summary>
        /// Reads the field once because the bonding thread may dispose and null it concurrently;
        /// SafeSignal is used on the local copy.
        /// </summary>
        private void SignalKeysCountDownEvent()
        {
            var waitForKeysEvent = _waitForKeysEvent;

            if (waitForKeysEvent == null)
            {
                return;
            }

            waitForKeysEvent.SafeSignal(1);
        }

        /// <summary>
        /// Sets the field to null after disposing, so later handler calls take the early return in
        /// SignalKeysCountDownEvent.
        /// </summary>
        private void DisposeKeysCountDownEvent()
        {
            if (_waitForKeysEvent != null)
            {
                _waitForKeysEvent.Dispose();
                _waitForKeysEvent = null;
            }
        }
        
        #endregion

        #region Waiting for Specific PDUs

        /// <summary>
        /// Strips the opcode byte and completes the pending wait with the rest; the packet must
        /// hold at least the opcode.
        /// </summary>
        private static void PairingGenericDataHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            int valueLength = packet.Length - 1;

            var value = new byte[valueLength];
            Array.Copy(packet, 1, value, 0, valueLength);

            var response = new GenericDataResponse(value);

            // Signal completed
            wfr.SignalCompleted(response);
        }

        /// <summary>
        /// A Pairing Confirm either answers a pending legacy SendCommand or arrives unasked during
        /// Secure Connections pairing.
        /// </summary>
        private void PairingConfirmHandler(byte[] packet, WaitForL2CapResponse wfr,
            ConnectionHandle connectionHandle, ISecurityManager securityManager)
        {
            int valueLength = packet.Length - 1;

            var value = new byte[valueLength];
            Array.Copy(packet, 1, value, 0, valueLength);

            var response = new GenericDataResponse(value);

            // Check if we are doing LE Secure Pairing ...
            if (wfr != null)
            {
                // NO, we are doing LE Legacy Pairing
                wfr.SignalCompleted(response);
                return;
            }

            // The unasked confirm value is byte-reversed and passed to the callback set by
            // LESecurePairing_Phase2, which stores it and releases the Just Works wait.
            _onConfirmValueReceived(this, packet.Skip(1).Reverse().ToArray());
        }

        #endregion

        /// <summary>
        /// Returns the previous state, which PerformBonding keeps for restoring it later.
        /// </summary>
        private ConnectionState SetConnectionState(ConnectionState state)
        {
            return ((IConnectionEx)_connection).SetConnectionState(state);
        }

        /// <summary>
        /// Formats, logs and throws SmpException; callers send any Pairing Failed before calling
        /// it.
        /// </summary>
        private static void LogThrowSmpError(string message, params object[] args)
        {
            var finalMessage = string.Format(message, args);
            Logger.Error("SMP error: {0}", finalMessage);
            throw new SmpException(finalMessage);
        }

        #region Response Handling

        /// <summary>
        /// Returns null for opcodes not in the map, such as Pairing Failed.
        /// </summary>
        internal ResponseHandler GetResponseHandler(SmpOpcode opcode)
        {
            return _responseHandlers.TryGetValue(opcode, out var handler) ? handler : null;
        }

        /// <summary>
        /// PairingRandom, PairingPublicKey and PairingDhKeyCheck all use the generic handler,
        /// because their callers only need the bytes after the opcode.
        /// </summary>
        private Dictionary<SmpOpcode, ResponseHandler> GetResponseHandlerMap()
        {
            // ReSharper disable once InconsistentNaming
            return new Dictionary<SmpOpcode, ResponseHandler>
            {
                { SmpOpcode.PairingResponse, PairingResponseHandler },
                { SmpOpcode.PairingConfirm, PairingConfirmHandler },
                { SmpOpcode.PairingRandom, PairingGenericDataHandler },
                { SmpOpcode.EncryptionInformation, EncryptionInformationHandler },
                { SmpOpcode.MasterIdentification, MasterIdentificationHandler },
                { SmpOpcode.IdentityInformation, IdentityInformationHandler },
                { SmpOpcode.IdentityAddressInformation, IdentityAddressInformationHandler },
                { SmpOpcode.SigningInformation, SigningInformationHandler },
                { SmpOpcode.SecurityRequest, SecurityRequestHandler },
                { SmpOpcode.PairingPublicKey, PairingGenericDataHandler },
                { SmpOpcode.PairingDhKeyCheck, PairingGenericDataHandler },
                { SmpOpcode.PairingKeypressNotification, UnsupportedSlaveCommandHandler }
            };
        }

        // ReSharper disable once InconsistentNaming
        internal delegate void ResponseHandler(byte[] packet, WaitForL2CapResponse wfr,
          ConnectionHandle connectionHandle, ISecurityManager securityManager);

        #endregion

        /// <summary>
        /// Static so it can run in the constructor's base call; it throws for the first null
        /// argument and returns the shared logger for the base class.
        /// </summary>
        private static NLog.Logger ValidateAll(IConnection connection, IHciController hciController, ISecurityManager smpManager)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (hciController == null)
            {
                throw new ArgumentNullException("hciController");
            }

            if (smpManager == null)
            {
                throw new ArgumentNullException("smpManager");
            }

            return Logger;
        }

        /// <summary>
        /// Clears the subscribers and the confirm callback and disposes any pending countdown
        /// event, so later packets find nothing to signal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnSecurityRequest = null;
                DisposeKeysCountDownEvent();
                _onConfirmValueReceived = null;
            }
        }

        /// <summary>
        /// Sends a one-byte Pairing Failed with the error code and does not wait for a reply.
        /// </summary>
        public void SendPairingFailed(SmpErrorCode errorCode)
        {
            byte[] param = { (byte)errorCode };

            _smpManager.SendCommandNoResponse(ConnectionInfo.ConnectionHandle, SmpOpcode.PairingFailed, param);
        }

        /// <summary>
        /// Disposes through Dispose(true) and suppresses finalization of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Private Methods
    }
}
