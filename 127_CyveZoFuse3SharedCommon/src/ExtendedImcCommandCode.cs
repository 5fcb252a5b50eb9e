/*
 * Command codes start at 256 and carry explicit values because of the gaps: 262, 265, 269 and 270
 * have no member, and neither does zero.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum ExtendedImcCommandCode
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
