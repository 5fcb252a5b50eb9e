/*
 * Byte-sized flags with one bit per mode, so HostConnectedMode | RftMode gives 0x03.
 */
using System;

namespace CyveZo.OperatingSystem.Dooku2.Controls.BleFitting
{
    [Flags]
    public enum Mode : byte
    {        
        HostConnectedMode           = 0x01,
        RftMode                     = 0x02,
        LoadFittingBlock            = 0x04,
        SendFittingBlock            = 0x08,
    };
}
