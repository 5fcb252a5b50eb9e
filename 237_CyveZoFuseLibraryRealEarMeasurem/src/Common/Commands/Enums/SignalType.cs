/*
 * Noise signal types numbered 5 to 7, the same values as the noise entries in
 * ic_GetCSignalTypes_SignalNoBitLocations.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands.Enums
{
    public enum SignalType
    {
        ist_WhiteNoise = 5,
        ist_PinkNoise = 6,
        ist_SpeechNoise = 7
    }
}
