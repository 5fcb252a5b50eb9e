using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse.UI.CustomChartBase;

namespace CyveZo.Fuse.InSitu
{
	/// <summary>
	/// Highlights the extended range of a chart by drawing a polygon across the whole frequency range,
	/// from the given intensity up to the maximum intensity of the chart.
	/// </summary>
	public class ExtendedRangeCanvas : ChartBasePolygonCanvas
	{
		#region Private Variables
		private double _Intensity;
		#endregion

		#region Constructor
		public ExtendedRangeCanvas(double intensity, ChartCanvasProperties canvasProps) : base(new PointCollection())
		{
			_Intensity = intensity;
			SetCanvasProperties(canvasProps);
		}
		#endregion

		#region ChartBaseControl Overrides
		public override void Draw(ChartCtrlProperties props)
		{
			// Returns before clearing, so the last drawn band stays visible while the chart has no
			// width yet.
			if (props.MainChartWidth == 0)
				return;
			Children.Clear();
			BuildPointCollection(props);
			if (!OkayToDraw())
				return;
			// OkayToDraw is checked only after the corners are rebuilt, so it sees the current
			// points.
			Children.Add(ConvertPointCollectionToPolygon(props, _PC));
		}
		#endregion

		#region Private Methods
		private void BuildPointCollection(ChartCtrlProperties props)
		{
			double initial = props.InitialFrequency;
			double final = props.FinalFrequency;
			double maxdB = props.MaxIntensity;
			PointCollection PC = new PointCollection();
			// The corners are in chart units (Hz, dB) and are converted later. They run clockwise:
			// both ends at the given level, then both ends at the maximum level.
			PC.Add(new Point(initial, _Intensity));
			PC.Add(new Point(final, _Intensity));
			PC.Add(new Point(final, maxdB));
			PC.Add(new Point(initial, maxdB));
			_PC = PC;
		}
		#endregion
	}
}
