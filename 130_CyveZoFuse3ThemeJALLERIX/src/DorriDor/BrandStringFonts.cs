/*
 * Holds three font strings beginning with #, plus this class's assembly obtained once through
 * GetTypeInfo. The values equal those in the GARRADEX class.
 */
using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.DorriDor
{
	public static class BrandStringFonts
	{
		public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;
		public static readonly string RegularFontString = "#Open Sans Light";
		public static readonly string MediumFontString = "#Open Sans";
		public static readonly string LightFontString = "#Open Sans";
	}
}
