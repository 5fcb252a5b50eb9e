/*
 * Key distribution bits in one byte, e.g. EncKey | IdKey is 0x03; the top four bits are reserved.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.SMP
{
    [Flags]
    public enum LeKeyDistributionFormats : byte
    {
        None            = 0x00,
        EncKey          = 0x01,
        IdKey           = 0x02,
        Sign            = 0x04,
        LinkKey         = 0x08,
        Reserved00      = 0x10,
        Reserved01      = 0x20,
        Reserved02      = 0x40,
        Reserved03      = 0x80
    }
}
