/*
 * Obsolete visibility codes 100 to 102: new, read or hidden.
 */
using System;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    [Obsolete("Use CloudCommonData.RSRVisibilityStatus")]
    public enum RSRVisibilityStatus
    {
        New = 100,
        Read = 101,
        Hidden = 102
    }
}
