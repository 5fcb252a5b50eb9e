/*
 * Holds the data for one chart menu entry: an ObjectName header, one of five ChartCommand values
 * and an Action to invoke.
 */
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Controls.Chart.Support {
	public class ChartContextMenuItem {
		#region Properties

		/// <summary>
		/// Because the enum is nested, code outside this class refers to it as
		/// ChartContextMenuItem.ChartCommand.
		/// </summary>
		public enum ChartCommand {
			Mark,
			MaskedNoResponse,
			NoResponse,
			RemovePoint,
			RemoveAllPoints
		}

		#endregion

		#region Properties

		public ObjectName Header { get; set; }
		public ChartCommand MenuChartCommand { get; set; }
		public Action MenuClickAction { get; set; }

		#endregion
	}
}
