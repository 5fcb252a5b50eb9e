/*
 * Holds the black and white neutral colors and returns them as a new list, black first.
 */
using System.Windows;

namespace CyveZo.Fuse3.Material
{
    public class MaterialNeutralPalette
    {
        public MaterialColor Black { get; set; }     
        public MaterialColor White { get; set; }

        public System.Collections.Generic.IList<MaterialColor> GetMaterialPaletteColors() => new System.Collections.Generic.List<MaterialColor>()
            {
                this.Black,
                this.White,
            };
    }
}
