/*
 * Byte codes for input/output capabilities, from 0x00 DisplayOnly to 0x04 KeyboardDisplay.
 */
using System;

namespace CyveZo.Nibelung.Communication.Base.SMP {
    [Flags]
    public enum IoCapabilities : byte
    {
        DisplayOnly = 0x00,
        DisplayYesNo = 0x01,
        KeyboardOnly = 0x02,
        NoInputNoOutput = 0x03,
        KeyboardDisplay = 0x04
    }
}
