namespace CyveZo.Nibelung.Communication.Base.HCI
{
    /// <summary>
    /// The status and reason codes of HCI commands and events (Bluetooth Core, Vol 1, Part F).
    /// </summary>
    public enum HciErrorCode : byte
    {
        Success = 0x00,
        UnknownHciCommand = 0x01,
        UnknownConnectionIdentifier = 0x02,
        HardwareFailure = 0x03,
        PageTimeout = 0x04,
        AuthenticationFailure = 0x05,
        PinOrKeyMissing = 0x06,
        MemoryCapacityExceeded = 0x07,
        ConnectionTimeout = 0x08,
        ConnectionLimitExceeded = 0x09,
        ConnectionAlreadyExists = 0x0B,
        CommandDisallowed = 0x0C,
        ConnectionRejectedDueToLimitedResources = 0x0D,
        ConnectionRejectedDueToSecurityReasons = 0x0E,
        ConnectionAcceptTimeoutExceeded = 0x10,
        UnsupportedFeatureOrParameterValue = 0x11,
        InvalidHciCommandParameters = 0x12,
        RemoteUserTerminatedConnection = 0x13,
        RemoteDeviceTerminatedConnectionDueToLowResources = 0x14,
        RemoteDeviceTerminatedConnectionDueToPowerOff = 0x15,
        ConnectionTerminatedByLocalHost = 0x16,
        UnsupportedRemoteFeature = 0x1A,
        InvalidLmpParameters = 0x1E,
        UnspecifiedError = 0x1F,
        UnsupportedLmpParameterValue = 0x20,
        LmpResponseTimeout = 0x22,
        LmpErrorTransactionCollision = 0x23,
        InstantPassed = 0x28,
        PairingWithUnitKeyNotSupported = 0x29,
        DifferentTransactionCollision = 0x2A,
        InsufficientSecurity = 0x2F,
        ParameterOutOfMandatoryRange = 0x30,
        ControllerBusy = 0x3A,
        UnacceptableConnectionParameters = 0x3B,
        AdvertisingTimeout = 0x3C,
        MicFailure = 0x3D,
        ConnectionFailedToBeEstablished = 0x3E,
        OperationCanceledByHost = 0x44,
        CustomGeneralFailure = 0xFF,
    }
}
