/*
 * Declares an internal class with no fields, properties or methods.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    internal class StoryBoard
    {
    }
}
