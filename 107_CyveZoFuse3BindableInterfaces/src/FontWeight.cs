/*
 * Font weights numbered by declaration order, Thin 0 to UltraBlack 15, so Normal is 4; inserting a
 * member renumbers every later one.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public enum FontWeight
    {
        Thin,
        ExtraLight,
        UltraLight,
        Light,
        Normal,
        Regular,
        Medium,
        DemiBold,
        SemiBold,
        Bold,
        ExtraBold,
        UltraBold,
        Black,
        Heavy,
        ExtraBlack,
        UltraBlack
    }
}
