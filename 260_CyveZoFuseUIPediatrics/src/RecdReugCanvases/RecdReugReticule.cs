using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Pediatrics.RecdReugCanvases
{
    /// <summary>
    /// A single-point curve that draws a target circle at (freq, intensity) with crosshairs running
    /// out to the chart edges.
    /// </summary>
    public class RecdReugReticule : ChartBaseCurveCanvas
    {
        private double _CenterDiameter;

        public RecdReugReticule(double freq, double intensity, ChartCanvasProperties canvasProps, double CenterTargetDiameter, EarSide side) 
            :base(new UICurve(new SysCurve(new SortedList<double, SysCurvePoint>() {{freq, new SysCurvePoint(freq, intensity)}}), side))
        {
            this.SetCanvasProperties(canvasProps);
            this._CenterDiameter = CenterTargetDiameter;
            // ReRouting all mouse interaction to MainCanvas/ReugReticuleCanvas
            this.IsHitTestVisible = false;
        }

        public override void Draw(ChartCtrlProperties props)
        {
            //remove all children
            this.Children.Clear();

            //perform draw pre-requisite, make sure ok to draw
            if (!this.OkayToDraw()) return;

            //get the baseline point and calculate x and y values from that
            double x = ChartMathLib.ConvertHzToX(this._UICurve.UIPoints[0].Frequency, props);
            // Only the first point is used; the constructor always creates exactly one.
            double y = ChartMathLib.ConvertdBToY(this._UICurve.UIPoints[0].Intensity, props);
            Point pt = new Point(x, y);

            DrawReticule(pt);
            DrawCrosshairs(pt, props);
        }

        private void DrawReticule(Point pt)
        {
            //create the ellipse
            var ellipse = new Ellipse();
            
            //set the canvases properties
            this.ApplyCanvasProperties(ellipse);

            //set the height and width
            ellipse.Height = ellipse.Width = this._CenterDiameter;

            ellipse.ClipToBounds = true;
            ellipse.ContextMenu = this.ContextMenu;
            ellipse.IsHitTestVisible = true;


            //add the point to the canvases children
            this.Children.Add(ellipse);

            //set its location based on the supplied point, note the offset to center the point so that it is in the middle of the mouse
            Canvas.SetTop(ellipse, pt.Y - (ellipse.Height / 2));
            Canvas.SetLeft(ellipse, pt.X - (ellipse.Width / 2));
        }

        private void DrawCrosshairs(Point pt, ChartCtrlProperties props)
        {
            //  need to add a line from 0 to the left edge of the reticule, from the right edge of the reticule to the right edge 
            //      of the chart, from the top of the chart to the reticule,
            //      and from the bottom of the reticule
            var lineLeft = new Line();
            var lineRight = new Line();
            var lineTop = new Line();
            var lineBottom = new Line();

            this.ApplyCanvasProperties(lineLeft);
            this.ApplyCanvasProperties(lineRight);
            this.ApplyCanvasProperties(lineTop);
            this.ApplyCanvasProperties(lineBottom);

            lineLeft.Y1 = lineLeft.Y2 = pt.Y;
            lineRight.Y1 = lineRight.Y2 = pt.Y;
            lineLeft.X1 = 0;
            // The lines stop at the circle's edge so they do not cross the centre. For example,
            // x=100 and d=10 give a left line from 0 to 95 and a right line from 105 to
            // MainChartWidth.
            lineLeft.X2 = pt.X - (this._CenterDiameter/2);
            lineRight.X1 = pt.X + (this._CenterDiameter / 2);
            lineRight.X2 = props.MainChartWidth;

            lineTop.X1 = lineTop.X2 = pt.X;
            lineBottom.X1 = lineBottom.X2 = pt.X;
            lineTop.Y1 = 0;
            lineTop.Y2 = pt.Y - (this._CenterDiameter / 2);
            lineBottom.Y1 = pt.Y + (this._CenterDiameter / 2);
            lineBottom.Y2 = props.MainChartHeight;

            this.Children.Add(lineLeft);
            this.Children.Add(lineRight);
            this.Children.Add(lineTop);
            this.Children.Add(lineBottom);
        }

        private void ApplyCanvasProperties(Shape shape)
        {
            shape.Stroke = this.Stroke;
            shape.StrokeThickness = this.StrokeThickness;
            // The dash array object is assigned to all four lines and to the ellipse, so every
            // shape uses the same instance.
            shape.StrokeDashArray = this.StrokeDashArray;
            shape.Fill = this.Fill;
            shape.ToolTip = this.ToolTip;
            shape.Opacity = this.Opacity;

        }
    }
}
