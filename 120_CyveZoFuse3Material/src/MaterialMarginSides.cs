/*
 * Which sides take a margin; Both is 0, so it is the default.
 */
namespace CyveZo.Fuse3.Material
{
    public enum MaterialMarginSides
    {
        Both,
        Left,
        Right,
        None
    }
}
