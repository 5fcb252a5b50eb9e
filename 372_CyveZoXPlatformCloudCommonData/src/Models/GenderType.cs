/*
 * Gender values, with UnKnown at -1 and no member at zero.
 */
using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public enum GenderType
    {
        UnKnown = -1,
        Male = 1,
        Female = 2
    }
}
