namespace CyveZo.Nibelung.Communication.Base.SMP {
    /// <summary>
    /// The security modes the pairing process can run with.
    /// </summary>
    public enum PairingType {
        /// <summary>
        /// No pairing is requested, or we don't know yet what has been agreed upon.
        /// </summary>
        None = 0,

        /// <summary>
        /// We support (only) the "Legacy" pairing method, as described in Bluetooth Core v4.2 , section 2.3.2, "Bonding methodology for legacy devices".<br/>
        /// In Nibelung,
        /// what this means is:
        /// <ul>
        ///     <li>
        ///         The exchanged keys are one-way encrypted via <aref refersto="SMP.AES"/> AES-128, as described in Core v4.2 , sections 2.3.5 - 2.3.6, "Pairing in LE Legacy Pairing", and in v4.2 , section 2.4.2, "Data Protection in LE Legacy Pairing").
        ///     </li>
        ///     <li>
        ///         Private/Public key pairs are <b>not</b> exchanged, and
        ///     </li>
        ///     <li>
        ///         The pairing method used is either <aref refersto="PairingVerificationMethod.PasskeyEntry"/>
        ///         or <aref refersto="PairingVerificationMethod.JustWorks"/>
        ///     </li>
        /// </ul>
        /// </summary>
        Legacy = 1,

        /// <summary>
        /// Secure Connections pairing, the counterpart to Legacy; the error codes DHKeyCheckFailed
        /// and NumericComparisonFailed below only arise under this mode.
        /// </summary>
        SecureConnections = 2,
        LinkKey = 3
    }

    /// <summary>
    /// How a pairing is verified; Legacy permits only JustWorks or PasskeyEntry, so OutOfBand goes
    /// with the other modes.
    /// </summary>
    public enum PairingVerificationMethod {
        /// <summary>
        /// Default value, meaning no verification method has been chosen yet.
        /// </summary>
        None,
        JustWorks,
        PasskeyEntry,
        OutOfBand,
        NumericComparison
    }

    /// <summary>
    /// The Security Manager Protocol Error Codes std table (Reproduced from Core v4.2)
    /// </summary>
    public enum SmpErrorCode : byte {
        /// <summary>
        /// Values are sent on the wire as one byte and must match the standard table exactly; never
        /// renumber or reorder them.
        /// </summary>
        NoError = 0x00,
        PasskeyEntryFailed = 0x01,
        OobNotAvailable = 0x02,
        AuthenticationRequirements = 0x03,
        ConfirmValueFailed = 0x04,
        PairingNotSupported = 0x05,
        EncryptionKeySize = 0x06,
        CommandNotSupported = 0x07,
        UnspecifiedReason = 0x08,
        RepeatedAttempts = 0x09,
        InvalidParameters = 0x0A,
        DHKeyCheckFailed = 0x0B,
        NumericComparisonFailed = 0x0C,
        PairingInProgress = 0x0D,
        /// <summary>
        /// Highest code in the table; a received byte above 0x0E has no named member here.
        /// </summary>
        CrossTransportKeyDerivationGeneration = 0x0E
    }
}
