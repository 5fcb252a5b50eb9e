namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
    /// <summary>
    /// The code the commands can be identified by.
    /// </summary>
    internal enum RemImcCommandCode
    {
        /// <summary>
        /// These values must match the IMCCommands codes in GNZalrivioConstants.
        /// </summary>
        NoOp = 0,
        SetProtocolNumber = 1,
        ShowModule = 2,
        GetStatusListIndex = 3,

        SetSignalLevel = 33,
        SetSignalType = 34,
        SetFrequencyRange = 35,
        SetMeasurement = 37,
        SetTargetCurve = 38,
        ClearCurve = 39,

        StartCalibration = 48,
        StartMeasurement = 49,
        StopMeasurement = 50,
        StoreData = 51
    }
}
