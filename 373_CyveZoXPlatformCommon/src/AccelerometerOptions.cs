/*
 * Bit flags for accelerometer features; each member holds its own bit, so values combine with
 * bitwise OR, and None clears all.
 */
namespace CyveZo.XPlatform.Common
{
    using System;

    [Flags]
    public enum AccelerometerOptions
    {
        None = 0x00,
        ProgramChangeAllowed = 0x01,
        ProgramChangeEnabled = 0x02,
        CallControlAllowed = 0x04,
        CallControlEnabled = 0x08,
        SupportsDoubleTap = 0x00000010,
        SupportsLeft = 0x00000020,
        SupportsRight = 0x00000040,
        SupportsTap = 0x00000080,
    }
}
