namespace CyveZo.Ratatosk.Communication.Cpd.Response
{
    /// <summary>
    /// Status byte of the dongle's fitting authentication commands, in the order of
    /// FittingAuthErrorCodeExtensions' messages.
    /// </summary>
    public enum FittingAuthErrorCode : byte
    {
        Success = 0x00,
        NoCredentialsStored = 0x01,
        NoBluetoothAddressStored = 0x02,
        FlashNotLocked = 0x03,
        NoCredentialRequestStored = 0x04,
        IndexNotAccepted = 0x05,
        BadInputDataLength = 0x06,
        VersionNotAccepted = 0x07,
        ChecksumNotAccepted = 0x08,
        DeviceIdNotAccepted = 0x09,
        DestinationAddressNotAccepted = 0x0A,
        SignatureNotAccepted = 0x0B,
        RequestedCredentialsNotSupported = 0x0C,
        RequestedInputNotAccepted = 0x0D
    }
}
