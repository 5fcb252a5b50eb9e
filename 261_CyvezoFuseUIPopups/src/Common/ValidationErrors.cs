/*
 * Lists validation outcomes, with None (zero) meaning no error.
 */
namespace Cyvezo.Fuse.UI.Popups.Common
{
    public enum ValidationErrors
    {
        None = 0,
        Minimum,
        Maximum,
        Duplicate,
        Null
    }
}
