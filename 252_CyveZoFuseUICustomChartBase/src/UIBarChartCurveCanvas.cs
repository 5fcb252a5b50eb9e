using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	/// <summary>
	/// An class that draws UI Curves as a "bar chart curve".
	/// </summary>
	public class UIBarChartCurveCanvas : ChartBaseCurveCanvas
	{
		#region Fields
		bool _DisplayBarChartCurveBottomUp;
		#endregion

		#region Constructors
		/// <summary>
		///  Initializes a new instance of the UIBarChartCurveCanvas class.
		/// </summary>
		/// <param name="uiCurve">UI Curve used to draw the curve.</param>
		/// <param name="displayBarChartCurveBottomUp">Determines whether the curve bars
		/// grow from the bottom of the graph or top.</param>
		public UIBarChartCurveCanvas(UICurve uiCurve, bool displayBarChartCurveBottomUp) : base(uiCurve)
		{
			this.DisableCurveBrush = false;
			this._DisplayBarChartCurveBottomUp = displayBarChartCurveBottomUp;
		}
		#endregion

		#region Property DisableCurveBrush
		/// <summary>
		/// Gets or sets a value indicating whether or not the color to be used as the curve brush.
		/// </summary>
		public bool DisableCurveBrush { get; set; }
		#endregion

		#region Method Draw()
		/// <summary>
		/// Draws the curve on the canvas.
		/// </summary>
		/// <param name="props">Properties used to draw the curve.</param>
		public override void Draw(ChartCtrlProperties props)
		{
			// Children are cleared before the display check, so a hidden canvas ends up empty
			// rather than keeping its last drawing.
			this.Children.Clear();
			if (!this.OkayToDraw())
				return;

			foreach (CyveZo.Fuse.UI.Support.UICurvePoint uiPoint in this._UICurve.UIPoints)
			{
				System.Windows.Point p = new Point();
				p.X = ChartMathLib.ConvertHzToX(uiPoint.Frequency, props);
				p.Y = ChartMathLib.ConvertdBToY(uiPoint.Intensity, props);

				Rectangle barChartRectangle = new Rectangle();

				// Each bar is half the frequency indent wide; the left offset of a quarter indent
				// below centres it on the point's frequency.
				barChartRectangle.Width = props.FrequencyIndent / 2d;

				// Bottom-up bars reach from the point down to the bottom axis, and the others
				// reach from the top axis down to the point; Math.Abs keeps the height
				// non-negative.
				if (this._DisplayBarChartCurveBottomUp)
					barChartRectangle.Height = Math.Abs(p.Y - ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props));
				else
					barChartRectangle.Height = Math.Abs(p.Y - ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props));

				barChartRectangle.Fill = GetFillColor();

				this.Children.Add(barChartRectangle);
				Canvas.SetLeft(barChartRectangle, (p.X - (props.FrequencyIndent / 4d)));

				// A bottom-up bar's top is the axis bottom less its height; e.g. with the bottom
				// at Y 300 and the point at Y 220, the height is 80 and the top is 220.
				if (this._DisplayBarChartCurveBottomUp)
					Canvas.SetTop(barChartRectangle, (ChartMathLib.ConvertdBToY
						(props.YAxis_Bottom_dB, props) - barChartRectangle.Height));
				else
					Canvas.SetTop(barChartRectangle, (ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props)));
			}
		}
		#endregion

		#region Method GetFillColor()
		private Brush GetFillColor()
		{
			// The disabled brush wins over the curve's stroke, with YellowGreen used only when the
			// curve gives no stroke.
			if(this.DisableCurveBrush)
				return SystemColors.InactiveBorderBrush;
			if ((object)this._UICurve.CurveStroke == null)
				return System.Windows.Media.Brushes.YellowGreen;
			return this._UICurve.CurveStroke;
		} 
		#endregion
	}
}
