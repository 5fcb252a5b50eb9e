/*
 * Extended command codes, all above 255, so they sit past every code in RemImcCommandCode; OpenRem
 * = 256 equals ic_OpenRem in GNZalrivioConstants.IMCCommands.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
    /// <summary>
    /// The code the commands can be identified by.
    /// </summary>
    internal enum ExtendedImcCommandCode
    {
        OpenRem = 256,
        IsReady = 257,
        GetTubeCalibratioNormativeArea = 258,
        GetExtensionVersion = 259,
        SetExtendedImcCode = 260,
        ShowModule = 261,
        GetLastError = 263,
        ValidateMeasurementParameters = 264,
        SetCouplerAdapter = 266,
        SetEarPiece = 267,
        SetResolution = 268,
        GetDetailedReturnCode = 271
    }
}
