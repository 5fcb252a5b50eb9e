/*
 * The two drawer sides; Left is 0, so it is the default.
 */
namespace CyveZo.Fuse3.Material
{
    public enum MaterialDrawerSides
    {
        Left,
        Right
    }
}
