/*
 * Chooses between showing items as a List or as Thumbnails, with List as the default.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF.Common
{
    public enum ListDisplayMode
    {
        List,
        Thumbnails,
    }
}
