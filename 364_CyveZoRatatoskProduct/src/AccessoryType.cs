namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// The supported Accessoy types in the Fitting Software
    /// </summary>
    [Serializable]
    public enum AccessoryType
    {
        /// <summary>
        /// The accessory type is not known
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The numeric values are stated explicitly, and the ones up to 20 must not be renumbered;
        /// new types should take new values.
        /// </summary>
        RemoteControl = 1,

        StationaryAuditoryStreamer = 2,

        BluetoothBridge = 3,

        FittingDongle = 4,

        PersonalStreamerUnit = 5,

        SpouseMicrophone = 6,

        NeckLoop = 7,

        TableMicrophone = 8,

        RemoteControl2 = 9,

        BluetoothBridge2 = 10,

        StationaryAuditoryStreamer2 = 11,

        SpouseMicrophone2 = 12,

        SpouseMicrophone2Pro = 13,

        SpouseMicrophone2Micro = 14,

        BleAccessory = 15,

        SimpleBleAccessory = 16,
        BleGenericCentral = 17,
        BleTVStreamer1 = 18,
        BleSpouseMicrophone1 = 19,
        BleRemoteControl1 = 20,

    }
}
