namespace CyveZo.Nibelung.Communication.Base.SMP
{
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using NLog;
    using CyveZo.Nibelung.Core;
    using global::Nibelung.Domain;

    /// <summary>
    /// Settings for a bonding attempt. The constructor sets the defaults described on each
    /// property.
    /// </summary>
    public class PerformBondingParms
    {
        private string _passcode;

        /// <summary>
        /// Gets or sets the address that this device will appear as towards the peer device.
        /// </summary>
        public Address LocalAddress { get; set; } = null;

        /// <summary>
        /// Gets or sets the address of the peer device. If set, this means that this device will attempt to use this address
        /// on the peer device (this normally changes if the device is using a resoved-private bluetooth address). It is up
        /// to the peer to determine if this address was previously bonded.
        /// </summary>
        public Address FakeAddress { get; set; } = null;

        /// <summary>
        /// Gets or sets the passcode used to bond the device. Set to null or empty string to use a NoInputNoOutput method for bonding.
        /// </summary>
        public string Passcode
        {
            [DebuggerStepThrough]
            get { return _passcode; }
            [DebuggerStepThrough]
            set
            {
                // Empty is normalised to null, so callers only need to test for null to pick the
                // passcode-free bonding path.
                if (string.IsNullOrEmpty(value))
                {
                    value = null;
                }

                _passcode = value;
            }
        }

        /// <summary>
        /// Gets or sets the private IRK of the peer (not the public IRK of the local device) used to resolve the peer device.
        /// </summary>
        public byte[] Irk { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use debug mode where the keys are predefined by the test suit. Only works for selected passcode values.
        /// </summary>
        public bool UseDebugMode { get; set; }

        /// <summary>
        /// Gets or sets the minimal keysize. Defaults to <c>16</c>.
        /// </summary>
        public int MinKeySize { get; set; }

        /// <summary>
        /// Gets or sets the max keysise. Defaults to <c>16</c>.
        /// </summary>
        public int MaxKeySize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to request bonding (which keys are also exchangend and required for MITM protection).
        /// Defaults to <c>true</c>.
        /// </summary>
        public bool RequestBonding { get; set; }

        /// <summary>
        /// Gets or sets the minimal key size in bytes to be used for ATT/GATT operations after the pairing procedure (not the keysize to use for SMP itself). Default to <c>7</c>
        /// </summary>
        public int MinKeySizeForAttOperations { get; set; }

        /// <summary>
        /// Gets or sets a value overriding the <see cref="RequestMITM"/> value when calling <see cref="NibelungController.PerformBonding"/>. Set to <c>null</c> to disable.
        /// </summary>
        public bool? RequestMITMOverride { get; set; }

        /// <summary>
        /// Gets or sets the default <see cref="IoCapabilities"/> used.
        /// </summary>
        public IoCapabilities DefaultCapabilities { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IoCapabilities"/> used when a passcde is used.
        /// </summary>
        public IoCapabilities WithPasscodeCapabilities { get; set; }

        /// <summary>
        /// Gets or sets the data flags of the OOB data.
        /// </summary>
        public OobDataFlags OobDataFlags { get; set; }

        /// <summary>
        /// Gets or sets an event (used for testing) that if set this method will set an event after it should receive a pairing request but before confirming
        /// (for tests to catch the correct event).
        /// </summary>
        public AutoResetEvent AfterRequestBeforeConfirmEvent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether used by tests actually call <see cref="NibelungController.SmpStartEncryption()"/> or not.
        /// Normally this method should be called but it's hard to test the proper workings if it is.
        /// </summary>
        public bool DoStartEncryption { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the peer should use Bluetooth LE Secure Connections.
        /// </summary>
        /// <value><see langword="true"/> indicates that Bluetooth LE Secure Connections is to be used; otherwise <see langword="false"/>.</value>
        public bool UseSecureConnections { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the test mode (e.g. in the BLU file IXS lattice) is activated.
        /// </summary>
        /// <value><see langword="true"/> indicates that the test mode is to be used; otherwise <see langword="false"/>.</value>
        public bool InTestMode { get; set; }

        /// <summary>
        /// The key sizes default to 16 bytes at both ends, so only the largest key size is accepted
        /// unless the caller relaxes MinKeySize.
        /// </summary>
        public PerformBondingParms()
        {
            this.DefaultCapabilities = IoCapabilities.NoInputNoOutput;
            this.WithPasscodeCapabilities = IoCapabilities.DisplayOnly;
            this.RequestBonding = true;
            this.MinKeySize = 16;
            this.MaxKeySize = 16;
            this.MinKeySizeForAttOperations = 7;
            this.OobDataFlags = OobDataFlags.OobAuthNotPresent;
            this.DoStartEncryption = true;
            this.InTestMode = false;
            this.RequestMITMOverride = null;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // The passcode and IRK are secrets, so only whether they are set is written to this text.
            return ApiLoggingHelpers.DumpParms(
                "PerformBondingParms",
                "LocalAddress", LocalAddress,
                "FakeAddress", FakeAddress,
                "Passcode", Passcode == null ? "<none>" : "[..]",
                "Irk", Irk == null ? "<n/a>" : "[..]",
                "UseDebugMode", UseDebugMode,
                "MinKeySize", MinKeySize,
                "MaxKeySize", MaxKeySize,
                "RequestBonding", RequestBonding,
                "MinKeySizeForAttOperations", MinKeySizeForAttOperations,
                "DefaultCapabilities", DefaultCapabilities,
                "WithPasscodeCapabilities", WithPasscodeCapabilities,
                "RequestMITMOverride", !RequestMITMOverride.HasValue ? "<default>" : RequestMITMOverride.Value.ToString(),
                "OobDataFlags", OobDataFlags,
                "AfterRequestBeforeConfirmEvent", AfterRequestBeforeConfirmEvent == null ? "<none>" : "<yes>",
                "DoStartEncryption", DoStartEncryption,
                "UseSecureConnections", UseSecureConnections);
        }
    }
}
