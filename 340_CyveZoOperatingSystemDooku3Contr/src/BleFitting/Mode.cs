/*
 * Modes as bit flags with one bit each, so they combine by OR; for example, HostConnectedMode |
 * SendFittingBlock gives 0x09.
 */
using System;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Core;

namespace CyveZo.OperatingSystem.Dooku3.Controls.BleFitting
{
    [Flags]
    public enum Mode : byte
    {
        HostConnectedMode = 0x01,
        RftMode = 0x02,
        LoadFittingBlock = 0x04,
        SendFittingBlock = 0x08
    }
}
