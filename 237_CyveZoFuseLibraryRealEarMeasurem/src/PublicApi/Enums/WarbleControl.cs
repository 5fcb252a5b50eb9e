/*
 * Warble modes, with Off as 0 and three active settings numbered 1 to 3.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    public enum WarbleControl
    {
        Off = 0,
        Normal = 1,
        Sow = 2,
        Narrow = 3
    }
}
