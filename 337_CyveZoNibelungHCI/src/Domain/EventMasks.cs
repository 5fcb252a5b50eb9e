using System;

namespace CyveZo.Nibelung.HCI.Domain
{
    /// <summary>
    /// 64-bit HCI event mask with one bit per event. Reserved bits are left unnamed and should stay
    /// clear.
    /// </summary>
    [Flags]
    public enum EventMasks : ulong
    {
        None = 0x0,
        
        InquiryCompleteEvent = 0x0000000000000001,
        InquiryResultEvent = 0x0000000000000002,
        ConnectionCompleteEvent = 0x0000000000000004,
        ConnectionRequestEvent = 0x0000000000000008,
        DisconnectionCompleteEvent = 0x0000000000000010,
        AuthenticationCompleteEvent = 0x0000000000000020,
        RemoteNameRequestCompleteEvent = 0x0000000000000040,
        EncryptionChangeEvent = 0x0000000000000080,
        ChangeConnectionLinkKeyCompleteEvent = 0x0000000000000100,
        MasterLinkKeyCompleteEvent = 0x0000000000000200,
        ReadRemoteSupportedFeaturesCompleteEvent = 0x0000000000000400,
        ReadRemoteVersionInformationCompleteEvent = 0x0000000000000800,
        QoSSetupCompleteEvent = 0x0000000000001000,
        /* 0x0000000000002000 is reserved in the spec */
        /* 0x0000000000004000 is reserved in the spec */
        HardwareErrorEvent = 0x0000000000008000,
        FlushOccurredEvent = 0x0000000000010000,
        RoleChangeEvent = 0x0000000000020000,
        /* 0x0000000000040000 is reserved in the spec */
        ModeChangeEvent = 0x0000000000080000,
        ReturnLinkKeysEvent = 0x0000000000100000,
        PINCodeRequestEvent = 0x0000000000200000,
        LinkKeyRequestEvent = 0x0000000000400000,
        LinkKeyNotificationEvent = 0x0000000000800000,
        LoopbackCommandEvent = 0x0000000001000000,
        DataBufferOverflowEvent = 0x0000000002000000,
        MaxSlotsChangeEvent = 0x0000000004000000,
        ReadClockOffsetCompleteEvent = 0x0000000008000000,
        ConnectionPacketTypeChangedEvent = 0x0000000010000000,
        QoSViolationEvent = 0x0000000020000000,
        /// <summary>
        /// Still listed so masks containing this bit can be built or decoded.
        /// </summary>
        [Obsolete("Deprecated according to specs")]
        PageScanModeChangeEvent = 0x0000000040000000,
        PageScanRepetitionModeChangeEvent = 0x0000000080000000,
        FlowSpecificationCompleteEvent = 0x0000000100000000,
        InquiryResultwithRSSIEvent = 0x0000000200000000,
        ReadRemoteExtendedFeaturesCompleteEvent = 0x0000000400000000,
        /* 0x0000000800000000 is reserved in the spec */
        /* 0x0000001000000000 is reserved in the spec */
        /* 0x0000002000000000 is reserved in the spec */
        /* 0x0000004000000000 is reserved in the spec */
        /* 0x0000008000000000 is reserved in the spec */
        /* 0x0000010000000000 is reserved in the spec */
        /* 0x0000020000000000 is reserved in the spec */
        /* 0x0000040000000000 is reserved in the spec */
        SynchronousConnectionCompleteEvent = 0x0000080000000000,
        SynchronousConnectionChangedEvent = 0x0000100000000000,
        SniffSubratingEvent = 0x0000200000000000,
        ExtendedInquiryResultEvent = 0x0000400000000000,
        EncryptionKeyRefreshCompleteEvent = 0x0000800000000000,
        IOCapabilityRequestEvent = 0x0001000000000000,
        IOCapabilityRequestReplyEvent = 0x0002000000000000,
        UserConfirmationRequestEvent = 0x0004000000000000,
        UserPasskeyRequestEvent = 0x0008000000000000,
        RemoteOOBDataRequestEvent = 0x0010000000000000,
        SimplePairingCompleteEvent = 0x0020000000000000,
        /* 0x0040000000000000 is reserved in the spec */
        LinkSupervisionTimeoutChangedEvent = 0x0080000000000000,
        EnhancedFlushCompleteEvent = 0x0100000000000000,
        /* 0x0200000000000000 is reserved in the spec */
        UserPasskeyNotificationEvent = 0x0400000000000000,
        KeypressNotificationEvent = 0x0800000000000000,
        RemoteHostSupportedFeaturesNotificationEvent = 0x1000000000000000,
        /// <summary>
        /// Must be set for any LE sub-event to be delivered.
        /// </summary>
        LEMetaEvent = 0x2000000000000000,
    }
}
