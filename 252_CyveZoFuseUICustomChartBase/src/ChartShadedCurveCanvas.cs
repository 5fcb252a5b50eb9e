using System;
using System.Windows;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	/// <summary>
	/// An abstract class that its descendant classes in turn use to draw curves 
	/// shaded upwards from a curve to "max  intensity" for display on a chart control.
	/// </summary>
	public abstract class ChartShadedCurveCanvas : ChartBaseCurveCanvas
	{
		#region Fields
		private bool _ContinueSlope;
		/// <summary>
		/// Direction in which to shade from UI Curve.
		/// </summary>
		protected ShadeDirection _Direction = ShadeDirection.ShadeToMaxIntensity;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the ChartShadedCurveCanvas class.
		/// </summary>
		/// <param name="uiCurve">The Real-ear (UI) Curve to be used to generate the shaded curve.</param>
		/// <param name="direction">Direction in which to shade the curve.</param>
		public ChartShadedCurveCanvas(CyveZo.Fuse.UI.Support.UICurve uiCurve, ShadeDirection direction) : base(uiCurve)
		{
			_Direction = direction;
		}
		/// <summary>
		/// Initializes a new instance of the ChartShadedCurveCanvas class.
		/// </summary>
		/// <param name="uiCurve">The Real-ear (UI) Curve to be used to generate the shaded curve.</param>
		/// <param name="direction">Direction in which to shade the curve.</param>
		/// <param name="ContinueSlopeToGraphSides">Specifies whether the curve should slope forever to the left
		/// and right of the graph.</param>
		public ChartShadedCurveCanvas(CyveZo.Fuse.UI.Support.UICurve uiCurve, ShadeDirection direction, bool ContinueSlopeToGraphSides) : this(uiCurve, direction)
		{
			_ContinueSlope = ContinueSlopeToGraphSides;
		}

		#endregion

		#region Method GetCurveArea()
		/// <summary>
		/// Gets a shaded UI or Fit curve.
		/// </summary>
		/// <param name="uiCurve">The UICurve to use.</param>
		/// <param name="props">The chart properties used to display the curve.</param>
		/// <param name="direction">The direction in which to shade the curve.</param>
		/// <returns>The shaded curve as a polygon.</returns>
		/// <remarks>Note that the method must remain virtual as it is overridden by
		/// ChartShadedNoResponseCurveCanvas.</remarks>
		public virtual Polygon GetCurveArea(CyveZo.Fuse.UI.Support.UICurve uiCurve, ChartCtrlProperties props, ShadeDirection direction)
		{
			Polygon pg = new Polygon();
			// The clone keeps the caller's curve unchanged when the slope points are added below.
			SysCurve curve = uiCurve.GetBaseSysCurve().Clone();

			if (this._ContinueSlope)
			{
				double maxFreq = 1d;
				double minFreq = 16000d;

				// The end frequencies of 1 and 16000 Hz are added only when absent, so an existing
				// measurement at either frequency is never replaced.
				if (!curve.AssignedFrequencies.Contains(maxFreq))
				{
					curve.Pairs.Add(maxFreq, new SysCurvePoint(maxFreq));
				}
				if (!curve.AssignedFrequencies.Contains(minFreq))
				{
					curve.Pairs.Add(minFreq, new SysCurvePoint(minFreq));
				}
				// Prepare runs after both additions so the new points join the curve before its UI
				// points are built.
				curve.Prepare();
			}
			UICurve tempUiCurve = new UICurve(curve, uiCurve.Side);

			foreach (CyveZo.Fuse.UI.Support.UICurvePoint curvePoint in tempUiCurve.UIPoints)
			{
				double hzToX = ChartMathLib.ConvertHzToX(curvePoint.Frequency, props);
				double dBToY = ChartMathLib.ConvertdBToY(curvePoint.Intensity, props);
				Point p = new Point(hzToX, dBToY);
				pg.Points.Add(p);
			}

			// The closing edge lies at the max or min intensity according to the direction passed
			// in, not the _Direction field.
			double leftYCoordinate = ChartMathLib.ConvertdBToY(direction == ShadeDirection.ShadeToMaxIntensity ? props.MaxIntensity :
				props.MinIntensity, props);

			Point startPoint = new Point(0, leftYCoordinate);
			Point endPoint = new Point(props.MainChartWidth, leftYCoordinate);

			// End is added before start, so the outline runs from the curve's last point to the
			// right edge, back to the left edge, and closes onto the first curve point.
			pg.Points.Add(endPoint);
			pg.Points.Add(startPoint);

			ApplyCanvasProperties(pg);

			return pg;
		}
		#endregion

		#region Method ApplyCanvasProperties()
		/// <summary>
		/// Applies common, shared, drawing properties to all UI and Fit curves.
		/// </summary>
		/// <param name="pg">The polygon on which to apply the properties.</param>
		protected void ApplyCanvasProperties(Polygon pg)
		{
			// Every polygon takes the canvas's own stroke, fill, opacity and tooltip, so the
			// shading is styled by setting them on the canvas.
			pg.Stroke = this.Stroke;
			pg.Fill = this.Fill;
			pg.Opacity = this.Opacity;
			pg.ToolTip = this.ToolTip;
		}
		#endregion
	}
}
