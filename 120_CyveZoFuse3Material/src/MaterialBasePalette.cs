using System.Windows;

namespace CyveZo.Fuse3.Material
{
    /// <summary>
    /// Defines basic colors for Primary, Secondary, Surface, Background, Warn.
    /// </summary>
    public class MaterialBasePalette
    {
        /// <summary>
        /// Shade 50.
        /// </summary>
        public MaterialColor Fifty { get; set; }

        /// <summary>
        /// Shade 100.
        /// </summary>
        public MaterialColor OneHundred { get; set; }

        /// <summary>
        /// Shade 200.
        /// </summary>
        public MaterialColor TwoHundred { get; set; }

        /// <summary>
        /// Shade 300.
        /// </summary>
        public MaterialColor ThreeHundred { get; set; }

        /// <summary>
        /// Shade 400.
        /// </summary>
        public MaterialColor FourHundred { get; set; }

        /// <summary>
        /// Shade 500.
        /// </summary>
        public MaterialColor FiveHundred { get; set; }

        /// <summary>
        /// Shade 600.
        /// </summary>
        public MaterialColor SixHundred { get; set; }

        /// <summary>
        /// Shade 700.
        /// </summary>
        public MaterialColor SevenHundred { get; set; }

        /// <summary>
        /// Shade 800.
        /// </summary>
        public MaterialColor EightHundred { get; set; }

        /// <summary>
        /// Shade 900.
        /// </summary>
        public MaterialColor NineHundred { get; set; }

        /// <summary>
        /// Gets the material palette colors used as part of color palettes.
        /// </summary>
        /// <returns>Material Palette Colors.</returns>
        public virtual System.Collections.Generic.IList<MaterialColor> GetMaterialPaletteColors() => new System.Collections.Generic.List<MaterialColor>()
            {
                this.Fifty,
                this.OneHundred,
                this.TwoHundred,
                this.ThreeHundred,
                this.FourHundred,
                this.FiveHundred,
                this.SixHundred,
                this.SevenHundred,
                this.EightHundred,
                this.NineHundred,
            };
    }
}
