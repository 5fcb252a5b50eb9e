/*
 * Describes one axis tick: a label, a value that defaults to NaN, and a line style.
 */
using System;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	public class ChartAxisTick
	{
		public string Name = String.Empty;
		public double Value = Double.NaN;
		public DisplayType Display = DisplayType.None;

		public enum DisplayType
		{
			Solid,
			Dashed,
			None
		}
	}
}
