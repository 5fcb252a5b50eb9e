/*
 * Bit flags for device operation outcomes that combine, so FailedConnect | Warning is 0x0802; no
 * member is zero, because Success is 0x0001.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    [Flags]
    public enum DeviceStates 
    {
        Success = 0x0001,
        FailedConnect = 0x0002,
        FailedDetect = 0x0004,
        FailedReplace = 0x0008,
        FailedRead = 0x0010,
        FailedSave = 0x0020,
        FailedReconfigure = 0x0040,
        Inquiry = 0x0080,
        DeviceDisconnected = 0x0100,
        Information = 0x0200,
        GeneralException = 0x0400,
        Warning = 0x0800
    }
}
