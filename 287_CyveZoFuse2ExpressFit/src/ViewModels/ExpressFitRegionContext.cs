/*
 * Defines bit-flag enums for save targets in progress and for their outcomes.
 */
using System;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    [Flags]
    public enum SaveProgressTypes
    {
        None = 0x0,
        Database = 0x1,
        Instrument = 0x2,
        Cloud = 0x4,
    }

    [Flags]
    public enum SaveResults
    {
        None = 0x0,
        DatabaseFailed = 0x1,
        DatabaseSuccessful = 0x2,
        InstrumentSuccessful = 0x4,
        InstrumentFailed = 0x8,
        CloudSuccessful = 0x10,
        CloudFailed = 0x20,
    }
}
