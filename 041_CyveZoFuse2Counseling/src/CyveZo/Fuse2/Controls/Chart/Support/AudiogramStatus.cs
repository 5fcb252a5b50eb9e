/*
 * Names the audiogram curves a chart can show as single bits, so any set of them fits in one
 * value.
 */
using System;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    [Flags]
    public enum AudiogramStatus
    {
        /// <summary>
        /// Each later member is a distinct power of two; HostAirConduction | BoneConduction is 5.
        /// </summary>
        None = 0,
        HostAirConduction = 1 << 0,
        AirConduction = 1 << 1,
        BoneConduction = 1 << 2,
        UnComfortableLevel = 1 << 3,

        InSituAirConduction = 1 << 4,
        InsituUnComfortableLevel = 1 << 5,

        HearingArea = 1 << 6,

        AdultEquivalentAirConduction = 1 << 7,
        AdultEquivalentInSituAirConduction = 1 << 8,
        AdultEquivalentUnComfortableLevel = 1 << 9,
        AdultEquivalentInSituUnComfortableLevel = 1 << 10,
    }
}
