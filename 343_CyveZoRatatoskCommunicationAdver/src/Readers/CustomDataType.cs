namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    /// <summary>
    /// The type byte of an entry in the service-specific data of an advertisement or of the read
    /// fitting data.
    /// </summary>
    public enum CustomDataType : byte
    {
        ChargingIndication = 0x01,
        ConnectAndReadIndication = 0x02,
        ShortenedDeviceId = 0x03,
        CompleteDeviceId = 0x04,
        HdiData = 0x05,
        HiModelData = 0x06,
        PushToDetect = 0x07,
        SerialNumber = 0x08,
        SnowbirdData = 0x09,
        ConnectAndReadMultipleConnectionIndication = 0x0A,
        RieDetectionData = 0x0B,
        E2EPairingData = 0x0C,
        FittingBlockVersionData = 0x0D,
        AuthenticationWindowCounter = 0x0E,
        IsFlexDevice = 0x0F,
        E2EPairingCharacteristics = 0x10
    }
}
