namespace CyveZo.Nibelung.Core.Domain
{
    /// <summary>
    /// The event code of an HCI event packet.
    /// </summary>
    public enum HciEvent : byte
    {
        DisconnectionComplete = 0x05,
        EncryptionChange = 0x08,
        ReadRemoteVersionInfoComplete = 0x0C,
        CommandComplete = 0x0E,
        CommandStatus = 0x0F,
        HardwareError = 0x10,
        NumberOfCompletedPackets = 0x13,
        DataBufferOverflow = 0x1A,
        EncryptionKeyRefreshComplete = 0x30,
        LeMetaEvent = 0x3E,
        AuthenticatedPayloadTimeoutExpired = 0x57,
        VendorEvent = 0xFF,
    }
}
