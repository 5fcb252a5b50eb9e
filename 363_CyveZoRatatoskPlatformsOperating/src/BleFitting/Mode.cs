/*
 * Byte-sized bit flags, one bit per value, so modes combine by OR.
 */
using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6.BleFitting
{
    [Flags]
    public enum Mode : byte
    {
        HostConnectedMode = 0x01,

        RftMode = 0x02,

        LoadFittingBlock = 0x04,

        SendFittingBlock = 0x08,
    }
}
