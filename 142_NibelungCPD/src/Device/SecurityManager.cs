/*
 * Manages pairing, bonding and identity resolution for one BLE peer. It keeps the peer's
 * DeviceIdentity and an IsKnown flag. ResolveDeviceIdentity fills them by matching the peer's
 * address against stored identities, PerformBonding fills them from a new SMP bonding run, and
 * ClearIdentity or CopySettingsFrom reset or copy them. Before connecting,
 * GetPeerAddressForConnect and SetupAddressResolution use the stored identity to choose the
 * address and load the controller's resolving list. After connecting, BondWithKnownDevice and
 * RefreshEncryption reuse stored keys, and peer security requests reach user code through the
 * handler returned by GetSecurityRequestHandler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Helpers;
using Nibelung.CPD.Internal;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.SMP;

namespace Nibelung.CPD.Device
{
    /// <summary>
    /// Bond state, encryption, capabilities and key size are read from the BleDevice on each
    /// access, while the identity and the pairing results are stored in this object.
    /// </summary>
    internal class SecurityManager : ISecurityManager, ISecurityManagerEx, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IBleHostController _controller;
        private readonly CPDevice _cpDevice;
        private readonly BleDevice _bleDevice;

        /// <summary>
        /// Created once in the constructor and never replaced; its values feed each PerformBonding
        /// and BondWithKnownDevice call.
        /// </summary>
        internal SecurityTestSettings SecurityTestSettings { get; }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public T GetByType<T>() where T : class
        {
            if (typeof(T) == typeof(SecurityTestSettings))
            {
                return SecurityTestSettings as T;
            }
            else
            {
                return null;
            }
        }

        public event EventHandler<SecurityRequestEventArgs> OnSecurityRequest;

        public DeviceIdentity DeviceIdentity { get; private set; }
        public bool IsKnown { get; private set; }

        public bool IsBonded
        {
            get { return _bleDevice.IsBonded(); }
        }

        public bool IsEncrypted
        {
            get { return _bleDevice.IsEncrypted(); }
        }

        public SecurityCapabilities Capabilities
        {
            get { return _bleDevice.BondingCapabilities(); }
        }

        public int KeySize
        {
            get { return _bleDevice.BondingKeySize(); }
        }

        public bool IsInDebugMode { get; set; }
        public bool UseSecureConnections { get; set; }
        /// <summary>
        /// Keeps its last value when a bonding run reports no pairing type.
        /// </summary>
        public PairingMethod PairingMethod { get; private set; }
        public PairingVerificationMethod PairingVerificationMethod { get; private set; }

        public SecurityManager(IBleHostController controller, CPDevice cpDevice, BleDevice bleDevice)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _cpDevice = cpDevice ?? throw new ArgumentNullException(nameof(cpDevice));
            _bleDevice = bleDevice ?? throw new ArgumentNullException(nameof(bleDevice));
            SecurityTestSettings = new SecurityTestSettings();
            // Secure Connections is on by default; PerformBonding logs that debug mode has no
            // effect when this is turned off.
            UseSecureConnections = true;
        }

        /// <summary>
        /// Wraps the single identity in a one-element array, so the result is 0 on a match and -1
        /// otherwise.
        /// </summary>
        public int ResolveDeviceIdentity(DeviceIdentity deviceIdentity)
        {
            if (deviceIdentity == null)
                throw new ArgumentNullException(nameof(deviceIdentity));

            ApiLoggingHelpers.LogApiCall(Logger, "CPD SecurityManager.ResolveDeviceIdentity(...)");
            _bleDevice.EnsureNotConnected();
            return ResolveDeviceIdentity(new[] { deviceIdentity });
        }

        /// <summary>
        /// Tests the identities in order and stops at the first match, whose index is returned;
        /// that identity becomes DeviceIdentity and IsKnown is set. With no match, or an empty
        /// array, it returns -1 and leaves any earlier identity and flag as they were.
        /// </summary>
        public int ResolveDeviceIdentity(DeviceIdentity[] deviceIdentityList)
        {
            if (deviceIdentityList == null)
                throw new ArgumentNullException(nameof(deviceIdentityList));

            ApiLoggingHelpers.LogApiCall(Logger, "CPD SecurityManager.ResolveDeviceIdentity([...])");
            _bleDevice.EnsureNotConnected();
            var peerAddress = _bleDevice.ActualAddress;
            for (var i = 0; i < deviceIdentityList.Length; i++)
            {
                var deviceIdentity = deviceIdentityList[i];
                if (TryResolveDeviceIdentity(peerAddress, deviceIdentity))
                {
                    DeviceIdentity = deviceIdentity;
                    IsKnown = true;
                    return i;
                }
            }
            return -1;
        }

        public void ClearIdentity()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "CPD SecurityManager.ClearIdentity()");
            DeviceIdentity = null;
            IsKnown = false;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void RefreshEncryption()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "CPD SecurityManager.RefreshEncryption()");
            EnsureBonded();
            var connection = EnsureConnected();
            var ci = ConnectedDeviceIdentityFromDeviceIdentity(DeviceIdentity);
            var newCi = connection.GetSmpController().RefreshEncryption(ci, DeviceIdentity.FakeAddress);
            DeviceIdentity = DeviceIdentityVersionAdapter.CreateFromConnectedDeviceIdentity(newCi, DeviceIdentity.FakeAddress);
        }

        /// <summary>
        /// Refuses when the link is already encrypted, then requires a connection and validates the
        /// passcode, all before any SMP traffic.
        /// </summary>
        public DeviceIdentity PerformBonding(string passcode)
        {
            ApiLoggingHelpers.LogApiCall(Logger, "CPD SecurityManager.PerformBonding(...)");
            EnsureNotBonded();
            var connection = EnsureConnected();
            SmpHelpers.ValidatePasscode(passcode);
            // The local GAP address falls back to the BleDevice's resolvable address when the
            // CPDevice reports none.
            var myGapAddress = _cpDevice.GetActualLocalAddress() ?? _bleDevice.LocalResolvableAddress;
            // When the local device uses an IRK, FakeAddress is a newly generated static random
            // address; otherwise it is the GAP address. The same value is stored with the
            // resulting identity.
            var myAddress = _cpDevice.IsUsingIrk
                ? SecurityAddressHelpers.GenerateStaticRandomAddress()
                : myGapAddress;
            var myIrk = _cpDevice.GetIrk();
            // Most options come from SecurityTestSettings; the minimum key size for ATT operations
            // is fixed at 7.
            var parms = new PerformBondingParms
            {
                LocalAddress = myGapAddress,
                FakeAddress = myAddress,
                Passcode = passcode,
                Irk = myIrk,
                UseDebugMode = IsInDebugMode,
                MinKeySize = SecurityTestSettings.MinKeySize,
                MaxKeySize = SecurityTestSettings.MaxKeySize,
                MinKeySizeForAttOperations = 7,
                RequestBonding = SecurityTestSettings.RequestBonding,
                RequestMITMOverride = SecurityTestSettings.RequestMITMOverride,
                DefaultCapabilities = SecurityTestSettings.DefaultCapabilities,
                WithPasscodeCapabilities = SecurityTestSettings.WithPasscodeCapabilities,
                OobDataFlags = SecurityTestSettings.OobDataFlags,
                AfterRequestBeforeConfirmEvent = SecurityTestSettings.AfterRequestBeforeConfirmEvent,
                DoStartEncryption = SecurityTestSettings.DoStartEncryption,
                UseSecureConnections = UseSecureConnections,
                InTestMode = SecurityTestSettings.TestMode
            };

            // Debug mode is only logged here; the flag itself reaches the SMP layer through
            // parms.UseDebugMode.
            if (IsInDebugMode)
            {
                Logger.Warn("RUNNING WITH DEBUG KEYS!");
                if (!UseSecureConnections)
                {
                    Logger.Debug("Debug-Mode enabled but Secure-Connection is not enabled. Will have no effect");
                }
            }

            var deviceIdentity = connection.GetSmpController().PerformBonding(parms);

            // A null result or no pairing type leaves PairingMethod at its earlier value.
            // Every type other than Legacy counts as Secure Connections.
            if (deviceIdentity != null && deviceIdentity.PairingMethod != CyveZo.Nibelung.Communication.Base.SMP.PairingType.None)
            {
                PairingMethod = deviceIdentity.PairingMethod == CyveZo.Nibelung.Communication.Base.SMP.PairingType.Legacy
                    ? PairingMethod.Legacy
                    : PairingMethod.SecureConnections;
            }
            Logger.Debug("Pairing method used: {0}", PairingMethod);

            // Unlike PairingMethod, this is reset to None when bonding returns no identity.
            PairingVerificationMethod = deviceIdentity?.PairingVerificationMethod ?? PairingVerificationMethod.None;
            Logger.Debug("Pairing verification method used: {0}", PairingVerificationMethod);

            Logger.Debug("Connected-Device-Identity:\n{0}", deviceIdentity == null ? "<none>" : deviceIdentity.ToString());
            // IsKnown is set even when bonding returns null, in which case DeviceIdentity becomes
            // null and a later BondWithKnownDevice returns without doing anything.
            IsKnown = true;

            if (deviceIdentity == null)
            {
                DeviceIdentity = null;
            }
            else
            {
                DeviceIdentity = DeviceIdentityVersionAdapter.CreateFromConnectedDeviceIdentity(deviceIdentity, myAddress);
            }

            return DeviceIdentity;
        }

        /// <summary>
        /// Builds the library's identity from the stored keys, passing null for each key the
        /// identity lacks. The false flag, the None pairing type and the None verification method
        /// are fixed for this conversion.
        /// </summary>
        private static ConnectedDeviceIdentity ConnectedDeviceIdentityFromDeviceIdentity(DeviceIdentity deviceIdentity)
        {
            return new ConnectedDeviceIdentity(
                                deviceIdentity.Address,
                                deviceIdentity.Ediv,
                                deviceIdentity.HasIrk ? deviceIdentity.Irk : null,
                                deviceIdentity.HasLtk ? deviceIdentity.Ltk : null,
                                deviceIdentity.HasRand ? deviceIdentity.Rand : null,
                                deviceIdentity.HasCsrk ? deviceIdentity.Csrk : null,
                                false,
                                PairingType.None,
                                PairingVerificationMethod.None);
        }

        /// <summary>
        /// Checks encryption rather than bonding, so any encrypted link is treated as already
        /// bonded.
        /// </summary>
        private void EnsureNotBonded()
        {
            if (IsEncrypted)
            {
                throw new BondingException("Bond has already been established");
            }
        }

        /// <summary>
        /// Needs both the live bond state and a stored identity, because RefreshEncryption reads
        /// its keys from DeviceIdentity.
        /// </summary>
        private void EnsureBonded()
        {
            if (!IsBonded || DeviceIdentity == null)
                throw new BondingException("Bond has not been established");
        }

        private IConnection EnsureConnected()
        {
            return _bleDevice.EnsureConnected();
        }

        /// <summary>
        /// A 16-byte zero-filled array, passed in place of a missing IRK when
        /// SetupAddressResolution fills the resolving list.
        /// </summary>
        private static readonly byte[] EmptyIrk = new byte[16];

        /// <summary>
        /// A public or static random address matches only when its bytes equal the identity's
        /// address bytes. Any other address needs the identity's IRK, and the controller's security
        /// manager checks the address against it; an identity without an IRK never matches such an
        /// address.
        /// </summary>
        private bool TryResolveDeviceIdentity(Address address, DeviceIdentity deviceIdentity)
        {
            if (address.IsPublicOrStaticRandomAddress)
            {
                var ourResult = address.ToByteArray().SequenceEqual(deviceIdentity.Address.ToByteArray());
                if (ourResult)
                {
                    Logger.Debug("Resolved Public/Static-Random address {0}", address.AddressBytesAsString());
                }
                return ourResult;
            }
            if (!deviceIdentity.HasIrk)
            {
                return false;
            }
            var result = _controller.SecurityManager.TryResolveIdentity(address, deviceIdentity.Irk);
            if (result && Logger.IsDebugEnabled)
            {
                Logger.Debug("Resolved Private address {0} => {1}", address.AddressBytesAsString(), deviceIdentity.Address);
            }
            return result;
        }

        /// <summary>
        /// Secures the current connection with a stored LTK instead of pairing again. It throws
        /// when the peer is not known, returns quietly when the peer is known but no identity is
        /// stored, and throws when the identity has no LTK.
        /// </summary>
        internal void BondWithKnownDevice()
        {
            if (!IsKnown)
                throw new InvalidOperationException("Cannot automatically bond with device");

            if (DeviceIdentity == null)
                return;
            
            var ci = ConnectedDeviceIdentityFromDeviceIdentity(DeviceIdentity);
            if (!ci.HasLtk)
            {
                throw new BondingException("Bonding requires an Identity with an LTK");
            }

            Connection.GetSmpController().BondWithKnownDevice(
                ci,
                LeKeyDistributionFormats.EncKey, 
                LeKeyDistributionFormats.EncKey,
                DeviceIdentity.FakeAddress, 
                false,
                SecurityTestSettings.DoStartEncryption,
                SecurityTestSettings.TestMode);
        }

        /// <summary>
        /// Changes the controller only when the stored identity has an IRK or the local device uses
        /// one. Address resolution is switched off, the resolving list is cleared and rewritten
        /// with one entry, and then resolution is switched back on, so the list is changed while
        /// resolution is off.
        /// </summary>
        internal void SetupAddressResolution(Address peerAddress)
        {

            if (DeviceIdentity != null && DeviceIdentity.HasIrk || _cpDevice.IsUsingIrk)
            {
                _controller.Hci.LeSetAddressResolutionEnable(false);
                _controller.Hci.LeClearResolvingList();
                // For example, with no stored peer IRK but a local IRK, the entry holds
                // peerAddress with EmptyIrk for the peer and the local device's own IRK.
                var peerIdentityAddress = DeviceIdentity != null && DeviceIdentity.HasIrk
                    ? DeviceIdentity.Address
                    : peerAddress;
                var peerIrk = DeviceIdentity != null && DeviceIdentity.HasIrk
                    ? DeviceIdentity.Irk
                    : EmptyIrk;
                var myIrk = _cpDevice.IsUsingIrk ? _cpDevice.GetIrk() : EmptyIrk;
                _controller.Hci.LeAddDeviceToResolvingList(peerIdentityAddress, peerIrk, myIrk);
                _controller.Hci.LeSetAddressResolutionEnable(true);
            }
        }

        /// <summary>
        /// When the peer is known and currently uses a private address, the connection targets its
        /// stored identity address, typed as a public or a random identity address to match the
        /// stored type. In every other case the given address is returned unchanged.
        /// </summary>
        internal Address GetPeerAddressForConnect(Address peerAddress)
        {
            if (DeviceIdentity == null || peerAddress.IsPublicOrStaticRandomAddress || !IsKnown)
            {
                return peerAddress;
            }

            return Address.FromAddress(
                DeviceIdentity.Address,
                DeviceIdentity.Address.AddressType == AddressType.PublicDeviceAddress
                    ? AddressType.PublicIdentityAddress
                    : AddressType.RandomIdentityAddress
            );
        }

        /// <summary>
        /// Builds a new DeviceIdentity from the source's identity. A null source identity leaves
        /// this instance's identity as it was, although IsKnown is still overwritten.
        /// </summary>
        internal void CopySettingsFrom(SecurityManager instance)
        {
            if (instance.DeviceIdentity != null)
            {
                DeviceIdentity = new DeviceIdentity(instance.DeviceIdentity);
            }
            IsKnown = instance.IsKnown;
        }

        /// <summary>
        /// Looked up through the BleDevice on each access rather than stored.
        /// </summary>
        private IConnection Connection
        {
            get { return ((IBleDeviceEx)_bleDevice).GetByType<IConnection>(); }
        }

        /// <summary>
        /// Without a user handler, the peer's request is refused at once with Pairing Not
        /// Supported. With a handler, user code runs on a thread-pool task, and the refusal is sent
        /// afterwards only if the handler left IsPairingSupported false, its starting value here.
        /// Otherwise nothing is sent and bonding is left to the caller.
        /// </summary>
        private void SmpOnSecurityRequest(object sender, CyveZo.Nibelung.Communication.Base.SMP.SecurityRequestEventArgs e)
        {
            Logger.Debug("Slave SecurityRequest Command Received: {0}", e);
            // Copying the event to a local means the null check and the call use the same handler
            // list, even if subscriptions change in between.
            var handler = OnSecurityRequest;
            if (handler != null)
            {
                Logger.Debug("Calling user OnSecurityRequest handler");
                var args = new SecurityRequestEventArgs(Mappers.MapSecurityCapabilities(e.AuthReq), false, _bleDevice);
                // The SMP callback returns without waiting for user code. ContinueWith is given no
                // continuation options, so the continuation runs even if the user task faults.
                Task.Run(() => _bleDevice.InvokeUserEvent(nameof(OnSecurityRequest), handler, args))
                    .ContinueWith(_ =>
                    {
                        Logger.Debug("User OnSecurityRequest takes care of Bonding: {0}", args.IsPairingSupported);
                        if (!args.IsPairingSupported)
                        {
                            Logger.Debug("OnSecurityRequest handler indicate that Bonding is not supported. Sending Pairing Failed/Pairing Not Supported response to slave");
                            Connection.GetSmpController().SendPairingFailed(SmpErrorCode.PairingNotSupported);
                        }
                        else
                        {
                            Logger.Debug("OnSecurityRequest handler indicate that controller will initiate bonding procedure");
                        }
                    }, TaskScheduler.Default);
            }
            else
            {
                Logger.Debug("No user-defined OnSecurityRequest handler. Sending Pairing-Failed to slave");
                Connection.GetSmpController().SendPairingFailed(SmpErrorCode.PairingNotSupported);
            }
        }

        /// <summary>
        /// Hands the SMP layer a delegate to this private handler, leaving the subscription to the
        /// caller.
        /// </summary>
        internal EventHandler<CyveZo.Nibelung.Communication.Base.SMP.SecurityRequestEventArgs> GetSecurityRequestHandler()
        {
            return SmpOnSecurityRequest;
        }

        internal void ClearAllPublicHandlers()
        {
            OnSecurityRequest = null;
        }
        /// <summary>
        /// Dispose only drops user subscriptions; the controller and the devices are not released
        /// here.
        /// </summary>
        public void Dispose()
        {
            ClearAllPublicHandlers();
        }
    }
}
