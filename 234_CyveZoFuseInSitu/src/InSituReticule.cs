using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
	public class InSituReticule : ChartBaseCurveCanvas
	{
		private double _CenterDiameter;

		/// <summary>
		/// The curve is built with exactly one point at the given frequency and level, which is why
		/// Draw reads only index 0.
		/// </summary>
		public InSituReticule(double freq, double intensity, ChartCanvasProperties canvasProps, double CenterTargetDiameter, EarSide side) :
			base(new UICurve(new SysCurve(new SortedList<double, SysCurvePoint>() { { freq, new SysCurvePoint(freq, intensity) } }), side))
		{
			SetCanvasProperties(canvasProps);
			_CenterDiameter = CenterTargetDiameter;
		}

		#region ChartBaseControl Overrides

		public override void Draw(ChartCtrlProperties props)
		{
			// Clearing first keeps redraws from stacking extra circles and lines, and leaves the
			// canvas empty when drawing is skipped.
			Children.Clear();
			if (!OkayToDraw())
				return;
			// Only getting points from the 0th index because we force the Curve in the constructor to have only one curve point
			double targetX = ChartMathLib.ConvertHzToX(_UICurve.UIPoints[0].Frequency, props);
			double targetY = ChartMathLib.ConvertdBToY(_UICurve.UIPoints[0].Intensity, props);
			Point targetPoint = new Point(targetX, targetY);
			DrawReticule(targetPoint);
			DrawCrosshairs(targetPoint, props);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Draws the Reticule circle on the chart
		/// </summary>
		/// <param name="pt">The location to draw the reticule</param>
		private void DrawReticule(Point pt)
		{
			Ellipse reticule = new Ellipse();
			ApplyCanvasProperties(reticule);
			reticule.Height = reticule.Width = _CenterDiameter;
			// Clipping keeps the fill and stroke inside the circle's own bounds.
			reticule.ClipToBounds = true;
			reticule.ContextMenu = this.ContextMenu;
			Children.Add(reticule);
			// Offsetting by half the diameter centres the circle on the target point, e.g.
			// diameter 10 at (100, 50) gives top-left (95, 45).
			SetTop(reticule, pt.Y - reticule.Height / 2);
			SetLeft(reticule, pt.X - reticule.Width / 2);
		}

		/// <summary>
		/// Draws the crosshairs at a specific point on a chart
		/// </summary>
		/// <param name="pt">The location to draw the reticle</param>
		/// <param name="props">The chart properties</param>
		private void DrawCrosshairs(Point pt, ChartCtrlProperties props)
		{
			// Crosshairs can be drawn as lines going off to each of the axis
			Line topRight = new Line();
			Line bottomLeft = new Line();
			Line topLeft = new Line();
			Line bottomRight = new Line();
			ApplyCanvasProperties(topRight);
			ApplyCanvasProperties(bottomLeft);
			ApplyCanvasProperties(topLeft);
			ApplyCanvasProperties(bottomRight);

			// The horizontal lines
			topRight.Y1 = topRight.Y2 = pt.Y;
			bottomLeft.Y1 = bottomLeft.Y2 = pt.Y;
			topRight.X1 = 0;
			// Each line stops half a diameter from the centre so the crosshairs leave the circle
			// clear instead of crossing it.
			topRight.X2 = pt.X - _CenterDiameter / 2;
			bottomLeft.X1 = pt.X + _CenterDiameter / 2;
			bottomLeft.X2 = props.MainChartWidth;

			// The vertical lines
			topLeft.X1 = topLeft.X2 = pt.X;
			bottomRight.X1 = bottomRight.X2 = pt.X;
			topLeft.Y1 = 0;
			topLeft.Y2 = pt.Y - _CenterDiameter / 2;
			bottomRight.Y1 = pt.Y + _CenterDiameter / 2;
			// The lines reach from the chart edges to the circle, so with a point outside the
			// chart the far segments run backwards.
			bottomRight.Y2 = props.MainChartHeight;

			Children.Add(topRight);
			Children.Add(bottomLeft);
			Children.Add(topLeft);
			Children.Add(bottomRight);
		}

		/// <summary>
		/// Applies all of the ChartBaseCanvas's visible properties to a child shape
		/// </summary>
		/// <param name="shape"></param>
		private void ApplyCanvasProperties(Shape shape)
		{
			shape.Stroke = Stroke;
			shape.StrokeThickness = StrokeThickness;
			shape.StrokeDashArray = StrokeDashArray;
			shape.Fill = Fill;
			shape.ToolTip = ToolTip;
			shape.Opacity = Opacity;
		}
		#endregion
	}
}
