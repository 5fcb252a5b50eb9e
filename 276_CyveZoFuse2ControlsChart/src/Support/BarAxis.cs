using System;

namespace CyveZo.Fuse2.Controls.Chart.Support {

	internal class BarAxis : OxyPlot.Axes.CategoryAxis {

		#region Constructor

		/// <summary>
		/// The frequency arguments are not used. The axis range is always fixed by Initialize.
		/// </summary>
		internal BarAxis(short minimumFrequency, short maximumFrequency) {
			Initialize();
		}

		#endregion

		#region Properties

		public double Base { get; set; }

		public bool PowerPadding { get; set; }

		#endregion

		#region Initialization

		private void Initialize() {
			Position = OxyPlot.Axes.AxisPosition.Bottom;
			Minimum = 0;
			Maximum = 10;
			// The view is padded half a unit beyond each end, -0.5 to 10.5, so the first and last
			// categories are not cut off at the edges.
			ViewMaximum = 10.5;
			ViewMinimum = -0.5;
			MinorGridlineStyle = OxyPlot.LineStyle.Dash;
			MajorGridlineStyle = OxyPlot.LineStyle.Solid;
			IsZoomEnabled = false;
			IsPanEnabled = false;
			AxislineColor = OxyPlot.OxyColor.FromArgb(50, 224, 224, 224);
			Title = "Hz";
			TitlePosition = 1d;
			TickStyle = OxyPlot.Axes.TickStyle.None;
			LabelFormatter = new Func<double, string>(x => {
				// Values of 1000 and above get a K suffix, so 2000 is shown as "2K" and 500 as
				// "500".
				return x >= 1000 ? (x / 1000) + "K" : x.ToString();
			});
		}

		#endregion

		#region Overrides

		public override bool IsXyAxis() {
			return true;
		}

		#endregion
	}
}
