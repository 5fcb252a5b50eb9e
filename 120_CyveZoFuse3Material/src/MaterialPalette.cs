using System.Collections.Generic;

namespace CyveZo.Fuse3.Material
{

    /// <summary>
    /// Extends the base palette with four accent shades, which only the coloured ramps carry.
    /// </summary>
    public class MaterialPalette : MaterialBasePalette
    {
        // Summary:
        //     Gets or sets the 100 value accent color for the color pallete.

        public MaterialColor AOneHundred { get; set; }

        // Summary:
        //     Gets or sets the 200 value accent color for the color pallete.
        public MaterialColor ATwoHundred { get; set; }


        // Summary:
        //     Gets or sets the 400 value accent color for the color pallete.
        public MaterialColor AFourHundred { get; set; }


        // Summary:
        //     Gets or sets the 700 value accent color for the color pallete.
        public MaterialColor ASevenHundred { get; set; }

        public MaterialPalette()
        {

        }

        public override IList<MaterialColor> GetMaterialPaletteColors()
        {
            List<MaterialColor> list = new List<MaterialColor>();

            // Order is the ten base shades from lightest to darkest, then the four accents;
            // callers indexing into the result depend on this order, and unset shades appear as
            // null entries.
            List<MaterialColor> range = [Fifty, OneHundred, TwoHundred, ThreeHundred, FourHundred, FiveHundred, SixHundred, SevenHundred, EightHundred, NineHundred, AOneHundred, ATwoHundred, AFourHundred, ASevenHundred];
            list.AddRange(range);
            return list;
        }

    }
}
