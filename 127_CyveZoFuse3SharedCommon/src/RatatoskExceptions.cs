/*
 * Holds a single message text constant, reused wherever that exact text is needed.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class RatatoskExceptions
    {
        public const string NoHiAttached = "No Hi connected";
    }
}
