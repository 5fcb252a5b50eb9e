/*
 * Auto, Pixel and Star length units; Auto is 0 and so the default.
 */
namespace CyveZo.Fuse3.Material
{
    public enum MaterialGridUnitTypes
    {
        Auto,

        Pixel,

        Star
    }
}
