/*
 * Flags of single bits, so resolutions combine; for example, R80 | R20 is 5.
 */
using System;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    [Flags]
    public enum FrequencyResolution : int
    {
        None = 0,
        R80 = 1,
        R40 = 2,
        R20 = 4,
        R10 = 8,
    }
}
