/*
 * Enumerates five validation outcomes, and None is zero, the enum's default value.
 */
namespace CyveZo.Fuse2.ProgramStrip.Support
{
    public enum ValidationErrors
    {
        None = 0,
        Minimum = 1,
        Maximum = 2,
        Duplicate = 3,
        Null = 4
    }
}
