/*
 * Draws a crosshair over a chart's plot area: a horizontal and a vertical line, each split into
 * two segments with a gap around a centre ellipse. The owning Chart supplies the plot area size
 * and turns data coordinates into screen coordinates. MoveToDataPoint converts the point,
 * optionally sets the ellipse tooltip, then hands off to MoveToScreenPoint, which clamps the point
 * and positions every part. The parts are found in OnApplyTemplate, so any part the template
 * lacks, or any move made before the template is applied, leaves that part untouched.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using OxyPlot;

namespace CyveZo.Fuse2.Controls.Chart
{
    [TemplatePart(Name = "PART_Canvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_HorizontalLine", Type = typeof(Line))]
    [TemplatePart(Name = "PART_VerticalLine", Type = typeof(Line))]
    [TemplatePart(Name = "PART_Ellipse", Type = typeof(Ellipse))]
    internal class CrossHairs : Control
    {
        /// <summary>
        /// Owning chart; when it is null, both move methods change nothing and return false.
        /// </summary>
        private readonly Chart _Chart;
        private Canvas _Canvas;
        private Line _HorizontalLineL;
        private Line _HorizontalLineR;
        private Line _VerticalLineT;
        private Line _VerticalLineB;
        private Ellipse _Ellipse;

        static CrossHairs()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CrossHairs), new FrameworkPropertyMetadata(typeof(CrossHairs)));
        }

        public CrossHairs(Chart chart)
        {
            _Chart = chart;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A part that is missing or has another type comes back as null, and the move methods
            // then skip it.
            this._HorizontalLineL = this.Template.FindName("PART_HorizontalLineL", this) as Line;
            this._HorizontalLineR = this.Template.FindName("PART_HorizontalLineR", this) as Line;
            this._VerticalLineT = this.Template.FindName("PART_VerticalLineT", this) as Line;
            this._VerticalLineB = this.Template.FindName("PART_VerticalLineB", this) as Line;
            this._Ellipse = this.Template.FindName("PART_Ellipse", this) as Ellipse;
            this._Canvas = this.Template.FindName("PART_Canvas", this) as Canvas;
        }
        internal bool MoveToDataPoint(DataPoint point, string crossHairTooltip = null)
        {
            if (_Chart is null)
            {
                return false;
            }

            // The format gets Y as {0} and X as {1}; an empty or whitespace format keeps the
            // current tooltip.
            if (!string.IsNullOrWhiteSpace(crossHairTooltip) && _Ellipse is not null)
            {
                _Ellipse.ToolTip = string.Format(crossHairTooltip, point.Y, point.X);
            }
            return this.MoveToScreenPoint(_Chart.DataPointToScreenPoint(point));
        }
        /// <summary>
        /// Returns true when the point lay outside the plot area and was clamped, false when it
        /// already fit.
        /// </summary>
        internal bool MoveToScreenPoint(ScreenPoint point)
        {
            if (_Chart is null)
            {
                return false;
            }

            // Clamps to [0, PlotAreaWidth]; with a width of 400, X = 450 becomes 400 and X = -10
            // becomes 0.
            var TempX = Math.Max(0, Math.Min(point.X, _Chart.PlotAreaWidth));
            var TempY = Math.Max(0, Math.Min(point.Y, _Chart.PlotAreaHeight));

            // Gap on each side of the centre: an ellipse 8 wide gives 6, so the left segment ends
            // at TempX - 6 and the right one starts at TempX + 6. Before layout, ActualWidth is 0,
            // so the segments meet at the point.
            var EllipseSize = (_Ellipse?.ActualWidth ?? 0) * 0.75;

            if (this._HorizontalLineL is not null)
            {
                this._HorizontalLineL.SetValue(Canvas.TopProperty, TempY + 0.5);
                this._HorizontalLineL.X1 = 0;
                this._HorizontalLineL.X2 = TempX - EllipseSize;
            };
            if (this._HorizontalLineR is not null)
            {
                this._HorizontalLineR.SetValue(Canvas.TopProperty, TempY + 0.5);
                this._HorizontalLineR.X1 = TempX + EllipseSize;
                this._HorizontalLineR.X2 = _Chart.PlotAreaWidth;
            };
            if (this._VerticalLineT is not null)
            {
                this._VerticalLineT.SetValue(Canvas.LeftProperty, TempX + 0.5);
                this._VerticalLineT.Y1 = 0;
                this._VerticalLineT.Y2 = TempY - EllipseSize;
            }
            if (this._VerticalLineB is not null)
            {
                this._VerticalLineB.SetValue(Canvas.LeftProperty, TempX + 0.5);
                this._VerticalLineB.Y1 = TempY + EllipseSize;
                this._VerticalLineB.Y2 = _Chart.PlotAreaHeight;
            };
            if (this._Ellipse is not null)
            {
                // Centres the ellipse on the point by moving it back half its width on both axes;
                // its width is also used for the vertical offset.
                this._Ellipse.SetValue(Canvas.TopProperty, TempY - this._Ellipse.ActualWidth / 2);
                this._Ellipse.SetValue(Canvas.LeftProperty, TempX - this._Ellipse.ActualWidth / 2);

            };
            return TempX != point.X || TempY != point.Y;
        }
    }
}
