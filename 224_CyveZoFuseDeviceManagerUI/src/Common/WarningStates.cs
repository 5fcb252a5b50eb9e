namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    public enum WarningStates
    {
        DisplayOnConnect,
        DBSPL,
        WrongSide,
        DevicesSwapped,
        DevicesSwappedWireless,
        WirelessWired,
        MFINonMFI,
        AlgoMismatchP3,
        AccessoryMismatch,
        AlgoMismatch,
        /// <summary>
        /// The Failed members run consecutively from 10 to 14.
        /// </summary>
        FailedConnection,
        FailedRead,
        FailedReconfigure,
        FailedDeviceUpdate,
        FailedAutoFit,
        NoCommDeviceFound,
        ProgramMisMatch,
        ManageMissingOptions,
        SatisfyCompletion,
        FactoryCorrupt,
        AirLinkUpdateNeeded,
        AirlinkNotSupported
    }
}
