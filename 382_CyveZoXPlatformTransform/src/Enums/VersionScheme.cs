/*
 * Identifies a DC version layout; its byte value leads the binary form.
 */
namespace CyveZo.XPlatform.Transform.Enums
{
    public enum VersionScheme : byte
    {
        Legacy = 0,
        FourPart = 1,
    }
}
