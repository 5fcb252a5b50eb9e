/*
 * Five kinds numbered implicitly from zero; Undefined comes first and is the default.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum CallanoTypes
    {
        Undefined,
        CI,
        BAHA,
        BimodalLeftInstrument,
        BimodalRightInstrument,
    }
}
