/*
 * Sets up and runs a Bluetooth Low Energy host controller over an air link. The constructor takes
 * the HCI, event, ATT, GAP, frequency-hopping and security components. ConnectAndInitialize
 * connects the air link, initialises HCI and, unless a bypass flag is set, resets it, then starts
 * frequency hopping and the security manager when their feature flags are on. The getters for the
 * protocol layers pass through VerifyHciAvailable, so they throw HciException on a link that is
 * not HCI-compatible, while AirLink and Options stay readable. Random address helpers build static
 * or resolvable addresses and can write one to the controller, and disposal runs CloseDown once to
 * reset HCI and stop frequency hopping.
 */
using System;
using System.Diagnostics;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.AFH;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.GAP;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.SMP;
using Nibelung.Domain;

namespace CyveZo.Nibelung.Communication
{
    using CyveZo.Nibelung.HCI.Manager;

    public class BleHostController : IBleHostController, IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IHciLayer _hciLayer;
        private readonly IAdaptiveFrequencyHoppingManager _afhManager;

        private readonly NibelungOptions _options;

        private readonly IHciEvents _hciEvents;

        private readonly IAttLayer _att;
        private readonly IGapLayer _gap;
        private readonly ISecurityManager _securityManager;

        /// <summary>
        /// Identifier from GlobalObjectId, used in this class only to tag the construction and
        /// disposal log lines.
        /// </summary>
        private readonly long _objectId;

        /// <summary>
        /// Set at the start of the first Dispose(true), which makes every later call a no-op.
        /// </summary>
        private bool _disposed;

        public BleHostController(IHciLayer hciLayer,
            IHciEvents hciEvents,
            IAttLayer attLayer,
            IGapLayer gapLayer,
            IAirLink airLink,
            IAdaptiveFrequencyHoppingManager afhManager,
            ISecurityManager securityManager,
            NibelungOptions options)
        {
            _objectId = GlobalObjectId.GetObjectId(this);
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "BleHostController() : 0x{0:X4}", _objectId);

            // Dependencies are checked in this order and the first null one throws
            // ArgumentNullException; by then the object id and the lifetime log entry already
            // exist.
            _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
            _hciEvents = hciEvents ?? throw new ArgumentNullException(nameof(hciEvents));
            _att = attLayer ?? throw new ArgumentNullException(nameof(attLayer));
            _gap = gapLayer ?? throw new ArgumentNullException(nameof(gapLayer));
            AirLink = airLink ?? throw new ArgumentNullException(nameof(airLink));
            _afhManager = afhManager ?? throw new ArgumentNullException(nameof(afhManager));
            _securityManager = securityManager ?? throw new ArgumentNullException(nameof(securityManager));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            // Counts controller creations; Dispose increments the matching Close counter.
            NibelungGlobalCounters.Controller.Create++;

            Logger.Debug("Instantiating {0}()", GetType().Name);
        }

        public bool Disposed => _disposed;

        /// <summary>
        /// Unlike the layer getters, AirLink is returned without the HCI check, and
        /// VerifyHciAvailable itself reads it.
        /// </summary>
        public IAirLink AirLink { [DebuggerStepThrough] get; }

        public IGapLayer Gap
        {
            [DebuggerStepThrough]
            get
            {
                // Throws HciException when the air link is not HCI-compatible; the same gate
                // guards Att, Hci, SecurityManager and HciEvents.
                VerifyHciAvailable();

                return _gap;
            }
        }

        public IAttLayer Att
        {
            [DebuggerStepThrough]
            get
            {
                VerifyHciAvailable();

                return _att;
            }
        }

        public IHciLayer Hci
        {
            [DebuggerStepThrough]
            get
            {
                VerifyHciAvailable();

                return _hciLayer;
            }
        }

        public ISecurityManager SecurityManager
        {
            [DebuggerStepThrough]
            get
            {
                VerifyHciAvailable();

                return _securityManager;
            }
        }

        public IHciEvents HciEvents
        {
            [DebuggerStepThrough]
            get
            {
                VerifyHciAvailable();

                return _hciEvents;
            }
        }

        public NibelungOptions Options
        {
            [DebuggerStepThrough]
            get
            {
                // No HCI check here, so options stay readable on an incompatible link.
                return _options;
            }
        }

        /// <summary>
        /// Returns true only when the air link connected and HCI initialisation succeeded, together
        /// with the reset when it runs; frequency hopping and the security manager are started only
        /// after that success.
        /// </summary>
        public virtual bool ConnectAndInitialize()
        {
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "ConnectAndInitialize() begin : 0x{0:X4}", _objectId);

            var stopWatch = Stopwatch.StartNew();

            NibelungGlobalCounters.ConnectAndInitialize++;

            // Stopping a running reader first means the connect below starts with no reader
            // active.
            if (_hciLayer.IsReaderRunning)
            {
                _hciLayer.StopReader(); // Stop any active HCI reader
            }

            // NoAclData also counts as a bypass, but of the two flags only NoAclData skips the reset.
            bool bypassHci = _options.AreFeaturesEnabled(FeatureFlags.BypassStandardSetup) || _options.AreFeaturesEnabled(FeatureFlags.NoAclData);
            bool skipReset = _options.AreFeaturesEnabled(FeatureFlags.NoAclData);

            // With only BypassStandardSetup on, this passes bypass true and skip-reset false
            // unless the device reports WasRebooted. With NoAclData on, both are true. With
            // neither flag, bypass is false and skip-reset follows WasRebooted.
            var airLinkConnected = AirLink.ConnectToAirLink(bypassHci, skipReset || AirLink.Device.WasRebooted);
            bool initSuccess = false;

            if (airLinkConnected)
            {
                // Initialize runs only after a connected air link; a false result leaves
                // initSuccess false and skips the reset.
                initSuccess = _hciLayer.Initialize();

                if (initSuccess)
                {
                    // The reset runs only when neither bypass flag is set, and its status replaces
                    // the Initialize result, so a failed reset fails the whole call.
                    if (!_options.AreFeaturesEnabled(FeatureFlags.BypassStandardSetup) && !_options.AreFeaturesEnabled(FeatureFlags.NoAclData))
                    {
                        initSuccess = _hciLayer.Reset().IsSuccess;
                    }
                }
            }

            bool initializationSucceeded = airLinkConnected && initSuccess;

            if (initializationSucceeded && _options.AreFeaturesEnabled(FeatureFlags.Afh))
            {
                _afhManager.Start();
            }
            else
            {
                // Reached both when the AFH flag is off and when initialization did not succeed.
                Logger.Debug("AFH Manager not enabled");
            }

            if (initializationSucceeded && _options.AreFeaturesEnabled(FeatureFlags.SecurityManager))
            {
                // Going through the SecurityManager property runs VerifyHciAvailable first, which
                // throws HciException on an incompatible link.
                SecurityManager.Start();
            }
            else
            {
                Logger.Debug("Security Manager not enabled");
            }

            Logger.Debug("ConnectAndInitialize() end : {0} (total {1} ms)", initializationSucceeded, stopWatch.ElapsedMilliseconds);

            return initializationSucceeded;
        }

        /// <summary>
        /// Reads the controller's own address over HCI. A failed read throws HciException carrying
        /// the status message rather than returning false; only a successful read is checked with
        /// IsValidAddress.
        /// </summary>
        public bool IsValidBluetoothAddress()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "IsValidBluetoothAddress()");

            VerifyHciAvailable();

            ReadBDAddrResponse response = Hci.ReadBluetoothControllerAddress();

            if (!response.IsSuccess)
            {
                throw new HciException("ReadBluetoothControllerAddress failed: {0}", response.StatusMessage);
            }

            return response.BdAddr.IsValidAddress();
        }

        /// <summary>
        /// Validates the key, builds the address through GenerateRandomBtAddress, then sends it
        /// with LeSetRandomAddress; if that call throws, no address is returned.
        /// </summary>
        public Address GenerateAndSetRandomBluetoothAddress(byte[] irk)
        {
            // Null or exactly 16 bytes is accepted; for example, a 15-byte array throws
            // ArgumentException before anything is logged or sent.
            if (irk != null && irk.Length != 16)
            {
                throw new ArgumentException("Must be null or 128 bits/16 bytes", nameof(irk));
            }

            // The hex dump of the key is built only when API logging is enabled.
            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
                ApiLoggingHelpers.LogApiCall(Logger, "GenerateAndSetRandomBluetoothAddress({0})",
                    irk == null ? string.Empty : LoggingHelpers.DebugBufferToString(irk));

            VerifyHciAvailable();

            var btAddress = GenerateRandomBtAddress(irk);

            Hci.LeSetRandomAddress(btAddress);

            return btAddress;
        }

        /// <summary>
        /// There is no HCI check here because the address is made locally. A null key gives a
        /// static random address, and a 16-byte key gives a resolvable one derived from that key.
        /// </summary>
        public Address GenerateRandomBtAddress(byte[] irk)
        {
            if (irk != null && irk.Length != 16)
            {
                throw new ArgumentException("Must be null or 128 bits/16 bytes", nameof(irk));
            }

            if (ApiLoggingHelpers.IsApiLogEnabled(Logger))
                ApiLoggingHelpers.LogApiCall(Logger, "GenerateRandomBtAddress({0})",
                    irk == null ? string.Empty : LoggingHelpers.DebugBufferToString(irk));

            if (irk == null)
            {
                var address = SecurityAddressHelpers.GenerateStaticRandomAddress();
                Logger.Debug("GenerateStaticRandomAddress() returns {0}", address);

                return address;
            }

            var addressResolvable = SecurityAddressHelpers.GenerateResolvableRandomAddress(irk);
            Logger.Debug("GenerateResolvableRandomAddress(irk) returns {0}", addressResolvable);

            return addressResolvable;
        }

        /// <summary>
        /// Derived classes may override this rule; the gated getters and both address-writing or
        /// address-reading methods depend on it.
        /// </summary>
        protected virtual void VerifyHciAvailable()
        {
            if (!AirLink.IsCompatibleAirLink)
            {
                throw new HciException("HCI is not available on this Airlink");
            }
        }

        /// <summary>
        /// The reset runs only if the link supports HCI, NoAclData is off and the device is
        /// initialised. Exceptions from it are swallowed so disposal always completes.
        /// </summary>
        protected virtual void CloseDown()
        {
            if (AirLink.IsCompatibleAirLink && !_options.EnabledFeatures.HasFlag(FeatureFlags.NoAclData) && AirLink.Device.IsInitialized)
            {
                // Perform a HCI reset to ensure a clean shutdown
                var sw = Stopwatch.StartNew();
                try
                {
                    _hciLayer.StandardReset();
                }
                catch (Exception)
                {
                }

                // The elapsed time is logged even when the reset threw.
                Logger.Debug($"CloseDown HCI Reset done: {sw.Elapsed.TotalMilliseconds} ms");
            }

            // Stopped whenever the AFH flag is set, whether or not ConnectAndInitialize started it
            // and whether or not the reset above ran.
            if (_options.AreFeaturesEnabled(FeatureFlags.Afh))
            {
                _afhManager.Stop();
            }
        }

        /// <summary>
        /// Only the disposing path does work, and only once. _disposed is set before CloseDown, so
        /// an exception there still leaves the object marked disposed and is logged instead of
        /// rethrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;

                ApiLoggingHelpers.LogLifetimeApiCall(Logger, "BleHostController Dispose() : 0x{0:X4}", _objectId);

                NibelungGlobalCounters.Controller.Close++;

                try
                {
                    CloseDown();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception in CloseDown ({0})", ex.Message);
                }
            }
        }

        public void Dispose()
        {
            // No finalizer is declared, so cleanup happens only through this call.
            Dispose(true);
        }
    }
}
