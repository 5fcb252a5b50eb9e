/*
 * Exposes the assembly holding this class and a Brand string matching the namespace's last
 * segment.
 */
using System.Reflection;

namespace CyveZo.Fuse3.Theme.JALLERIX.DorriDor
{
	public static class BrandStringImages
	{
		public static readonly Assembly Assembly = typeof(BrandStringImages).GetTypeInfo().Assembly;
		public static readonly string Brand = "DorriDor";
	}
}
