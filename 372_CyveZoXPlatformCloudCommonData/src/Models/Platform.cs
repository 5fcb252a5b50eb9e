/*
 * Short-backed platform identifiers, with Undefined at zero.
 */
namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public enum Platform : short
    {
        Undefined = 0,
        Android,
        Apple,
        Windows
    }
}
