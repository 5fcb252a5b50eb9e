/*
 * Status bits that combine as flags, e.g. WaitingNoise | WaitingLimit is 6. Test each bit with a
 * bitwise AND, because several can be set at once.
 */
using System;

namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    [Flags]
    public enum MeasurementStatus : int
    {
        None = 0,
        Running = 1,
        WaitingNoise = 2,
        WaitingLimit = 4,
        StoppedEnd = 8,
        StoppedUncomfortable = 16,
        StoppedTermination = 32
    }
}
