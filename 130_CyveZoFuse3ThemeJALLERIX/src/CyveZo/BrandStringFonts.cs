/*
 * Holds three font strings, each starting with #, plus the assembly that contains this class, read
 * once through GetTypeInfo.
 */
using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.CyveZo
{
	public static class BrandStringFonts
	{
		public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
		public static readonly string RegularFontString = "#GN Elliot Light";
		public static readonly string MediumFontString = "#GN Elliot";
		public static readonly string LightFontString = "#GN Elliot";
	}
}
