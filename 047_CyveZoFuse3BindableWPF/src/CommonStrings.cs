/*
 * Holds one internal string constant whose value equals its own name.
 */
namespace CyveZo.Fuse3.Bindable.WPF
{
    internal static class CommonStrings
    {
        internal const string DRAG_AND_DROP_DATA = "DRAG_AND_DROP_DATA";
    }
}
