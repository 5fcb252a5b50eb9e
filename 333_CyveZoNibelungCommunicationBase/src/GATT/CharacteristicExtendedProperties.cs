/*
 * Extended property bits of a characteristic, ushort-backed and combinable, e.g. both set gives
 * 0x0003.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.GATT {

    [Flags]
    public enum CharacteristicExtendedProperties : ushort
    {
        None                    = 0x0000,
        ReliableWrite           = 0x0001,
        WritableAuxiliaries     = 0x0002,
    }
}
