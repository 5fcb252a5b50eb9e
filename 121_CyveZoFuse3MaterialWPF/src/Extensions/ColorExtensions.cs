/*
 * Converts palette and color model objects into WPF Color values. Each palette overload creates a
 * new result object and fills every shade by calling the single-color overload on the matching
 * source property, so all channel copying happens in one place. A null palette returns a result
 * whose colors this code never assigns, instead of throwing.
 */
using System.Windows.Media;
using CyveZo.Fuse3.Material.WPF.Colors;

namespace CyveZo.Fuse3.Material.WPF.Extensions
{
	public static class ColorExtensions
	{
		/// <summary>
		/// Copies the alpha, red, green and blue channels unchanged. For example, Alpha 255 and Red
		/// 0 give an opaque Color with R 0.
		/// </summary>
		public static System.Windows.Media.Color ConvertToColor(this MaterialColor materialColor)
		{
			return new System.Windows.Media.Color
			{
				A = materialColor.Alpha,
				R = materialColor.Red,
				G = materialColor.Green,
				B = materialColor.Blue
			};
		}

		public static MaterialNeutralPaletteColor ConvertToColor(this MaterialNeutralPalette materialPalette)
		{
			var result = new MaterialNeutralPaletteColor();
			// Guards only the palette itself; the shade properties are read without a null check.
			if (materialPalette != null)
			{
				result.BlackColor = materialPalette.Black.ConvertToColor();
				result.WhiteColor = materialPalette.White.ConvertToColor();
			}
			return result;
		}

		/// <summary>
		/// Maps the ten numbered shades, from Fifty through NineHundred, onto the matching Color
		/// properties.
		/// </summary>
		public static MaterialBasePaletteColor ConvertToColor(this MaterialBasePalette materialPalette)
		{
			var result = new MaterialBasePaletteColor();
			if (materialPalette != null)
			{
				result.FiftyColor = materialPalette.Fifty.ConvertToColor();
				result.OneHundredColor = materialPalette.OneHundred.ConvertToColor();
				result.TwoHundredColor = materialPalette.TwoHundred.ConvertToColor();
				result.ThreeHundredColor = materialPalette.ThreeHundred.ConvertToColor();
				result.FourHundredColor = materialPalette.FourHundred.ConvertToColor();
				result.FiveHundredColor = materialPalette.FiveHundred.ConvertToColor();
				result.SixHundredColor = materialPalette.SixHundred.ConvertToColor();
				result.SevenHundredColor = materialPalette.SevenHundred.ConvertToColor();
				result.EightHundredColor = materialPalette.EightHundred.ConvertToColor();
				result.NineHundredColor = materialPalette.NineHundred.ConvertToColor();
			}
			return result;
		}

		/// <summary>
		/// Maps the same ten numbered shades plus the four A-prefixed shades, fourteen in all. The
		/// compiler picks the overload from the static type of the receiver.
		/// </summary>
		public static MaterialPaletteColor ConvertToColor(this MaterialPalette materialPalette)
		{
			var result = new MaterialPaletteColor();
			if (materialPalette != null)
			{
				result.FiftyColor = materialPalette.Fifty.ConvertToColor();
				result.OneHundredColor = materialPalette.OneHundred.ConvertToColor();
				result.TwoHundredColor = materialPalette.TwoHundred.ConvertToColor();
				result.ThreeHundredColor = materialPalette.ThreeHundred.ConvertToColor();
				result.FourHundredColor = materialPalette.FourHundred.ConvertToColor();
				result.FiveHundredColor = materialPalette.FiveHundred.ConvertToColor();
				result.SixHundredColor = materialPalette.SixHundred.ConvertToColor();
				result.SevenHundredColor = materialPalette.SevenHundred.ConvertToColor();
				result.EightHundredColor = materialPalette.EightHundred.ConvertToColor();
				result.NineHundredColor = materialPalette.NineHundred.ConvertToColor();
				result.AOneHundredColor = materialPalette.AOneHundred.ConvertToColor();
				result.ATwoHundredColor = materialPalette.ATwoHundred.ConvertToColor();
				result.AFourHundredColor = materialPalette.AFourHundred.ConvertToColor();
				result.ASevenHundredColor = materialPalette.ASevenHundred.ConvertToColor();
			}
			return result;
		}
	}
}
