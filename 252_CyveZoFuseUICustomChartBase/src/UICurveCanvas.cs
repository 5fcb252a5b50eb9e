using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomChartBase
{
  /// <summary>
  /// A class that its descendant classes in turn use to draw curves 
  /// for display on a chart control.
  /// </summary>
  public class UICurveCanvas : ChartBaseCurveCanvas
  {
    #region Constructors

    /// <summary>
    /// Consructs an instance of this class.
    /// </summary>
    /// <param name="uiCurve">UICurve to be drawn on the chart.</param>
    public UICurveCanvas(UICurve uiCurve) : base(uiCurve)
    {
      this.DisableCurveBrush = false;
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
    /// <param name="props">Properties needed for drawing the graph.</param>
    public override void Draw(ChartCtrlProperties props)
    {
      // Children are cleared before the display check, so a hidden canvas ends up empty.
      this.Children.Clear();
      if (!this.OkayToDraw())
        return;
      
      Polyline polyline = new Polyline();
      bool clearPreviousPoint = true;

      polyline.StrokeDashArray = this._UICurve.CurveStrokeDashArray;
      polyline.StrokeThickness = this._UICurve.CurveStrokeThickness;
      polyline.Opacity = 0.9;

			// With no curve stroke, a default brush for the curve type is used and thickness is
			// forced to 2.
			if(this._UICurve.CurveStroke == null)
			{
				polyline.Stroke = ChartSymbols.GetDefaultCurveStroke(this._UICurve.Type,
					this._UICurve.SoundInputLevel, EarSide.BOTH_EARS);
				polyline.StrokeThickness = 2;
      }
      else
      {
				polyline.Stroke = this._UICurve.CurveStroke;
				polyline.StrokeThickness = this._UICurve.CurveStrokeThickness;
      }
      // A zero thickness would make the line invisible, so it falls back to 2.
      if (polyline.StrokeThickness == 0d)
        polyline.StrokeThickness = 2d;

      if (DisableCurveBrush)
       polyline.Stroke = SystemColors.InactiveBorderBrush;

      System.Windows.Point previousPoint = new Point(Double.NaN, Double.NaN);

      foreach (CyveZo.Fuse.UI.Support.UICurvePoint uiPoint in this._UICurve.UIPoints)
      {
				// Points whose intensity is double.MinValue are skipped and neither join the line
				// nor show a symbol.
				if (uiPoint.Intensity > double.MinValue)
				{
					Point curvePoint = new Point();
					curvePoint.X = ChartMathLib.ConvertHzToX(uiPoint.Frequency, props);
					curvePoint.Y = ChartMathLib.ConvertdBToY(uiPoint.Intensity, props);
					polyline.Points.Add(curvePoint);
					// Symbols are placed only at chart node frequencies; the clone lets one symbol
					// template serve many points.
					if (ChartMathLib.IsChartNodeFrequency(uiPoint.Frequency, props) && uiPoint.Symbol != null)
					{
						NodeShape symbol = null;
						symbol = (NodeShape)uiPoint.Symbol.Clone();
						symbol.Stroke = polyline.Stroke;
						symbol.StrokeThickness = polyline.StrokeThickness;
						symbol.Fill = new SolidColorBrush(Colors.Transparent);
						// Now that we are re-using symbols (e.g., uc45 for REUG, UCL), we need to set the tooltip on the
						// symbol.
						Binding b = new Binding("Intensity");
						b.Source = uiPoint;
						symbol.SetBinding(Shape.ToolTipProperty, b);

						double left = curvePoint.X;
						double top = curvePoint.Y;
						// Shifting by half the grid scale centres the symbol on the point.
						left -= symbol.GridScale / 2d;
						    top -= symbol.GridScale / 2d;
            // Bone conduction symbols for the left and right ear move a full grid scale right and
            // left respectively, so two symbols at one frequency do not overlap.
            if (_UICurve.Type == CurveTypes.BoneConduction)
            {
              if (symbol.GetType() == typeof(Node_BCLeft) || symbol.GetType() == typeof(Node_BCMaskLeft))
                left += symbol.GridScale;
              if (symbol.GetType() == typeof(Node_BCRight) || symbol.GetType() == typeof(Node_BCMaskRight))
                left -= symbol.GridScale;

            }
            if (this._UICurve.DisplaySymbols)
						{
							this.Children.Add(symbol);
							Canvas.SetLeft(symbol, left);
							Canvas.SetTop(symbol, top);

							if (this._UICurve.DisplayCurveLine)
							{
								// A no-response point resets the previous point, so no segment
								// joins it to its neighbours.
								if (uiPoint.IsNoResponse)
								{
									previousPoint = new Point(Double.NaN, Double.NaN);
									clearPreviousPoint = false;
								}
								else
								{
									// A segment is drawn only when a previous point exists, from
									// the end points supplied by GetSegmentPoints.
									if (!Double.IsNaN(previousPoint.X))
									{
										Line segment = new Line();
										Point start, end;
										ChartMathLib.GetSegmentPoints(curvePoint, previousPoint, out start, out end);
										segment.X1 = start.X;
										segment.Y1 = start.Y;
										segment.X2 = end.X;
										segment.Y2 = end.Y;
										segment.Stroke = polyline.Stroke;
										segment.StrokeThickness = polyline.StrokeThickness;
										segment.StrokeDashArray = polyline.StrokeDashArray;
										// Once any segment is drawn or a no-response point is
										// seen, the plain polyline is left out, since the segments
										// stand in for it.
										clearPreviousPoint = false;
										this.Children.Add(segment);
									}
									previousPoint = new Point(curvePoint.X, curvePoint.Y);
								}
							}
						}
          }
        }
      }
      // The polyline is drawn only when no segment was drawn and no no-response point was seen,
      // e.g. when symbols are hidden.
      if (this._UICurve.DisplayCurveLine & clearPreviousPoint)
        this.Children.Add(polyline);
    }
    #endregion

  }
}
