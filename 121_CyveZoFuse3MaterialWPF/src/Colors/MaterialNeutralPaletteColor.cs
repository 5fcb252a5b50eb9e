/*
 * Holds a settable black and white WPF Color pair that serves as the neutral palette.
 */
using System.Windows.Media;

namespace CyveZo.Fuse3.Material.WPF.Colors;

public class MaterialNeutralPaletteColor
{
    public Color BlackColor 
    {
        get; 
        set; 
    }

    public Color WhiteColor 
    {
        get; 
        set; 
    }
}
