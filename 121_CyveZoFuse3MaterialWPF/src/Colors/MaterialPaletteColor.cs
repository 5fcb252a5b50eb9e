/*
 * Adds four settable A-prefixed shades to the numbered shades inherited from the base palette, and
 * flattens all of them into one list.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public class MaterialPaletteColor : MaterialBasePaletteColor
{
    public Color AOneHundredColor 
    {
        get; 
        set; 
    }

    public Color ATwoHundredColor
    {
        get;
        set;
    }

    public Color AFourHundredColor
    {
        get;
        set;
    }

    public Color ASevenHundredColor
    {
        get;
        set;
    }

    /// <summary>
    /// Returns a new list on every call, so callers can change the list without touching this
    /// palette. The order is fixed: FiftyColor at index 0 through NineHundredColor at index 9, then
    /// the A-prefixed shades at indexes 10 to 13.
    /// </summary>
    public override IList<Color> GetMaterialPaletteColors()
    {
        List<Color> colors = new List<Color>();

        colors.Add(FiftyColor);
        colors.Add(OneHundredColor);
        colors.Add(TwoHundredColor);
        colors.Add(ThreeHundredColor);
        colors.Add(FourHundredColor);
        colors.Add(FiveHundredColor);
        colors.Add(SixHundredColor);
        colors.Add(SevenHundredColor);
        colors.Add(EightHundredColor);
        colors.Add(NineHundredColor);
        colors.Add(AOneHundredColor);
        colors.Add(ATwoHundredColor);
        colors.Add(AFourHundredColor);
        colors.Add(ASevenHundredColor);

        return colors;
    }
}
