using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Windows.Data;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    public static class TickDrawTool
    {
        /// <summary>
        /// Static function to create the X Axis display.
        /// </summary>
        public static void CreateXAxisTicks(Canvas xTickScale, ChartAxisTick[] xTicks, ChartCtrlProperties props)
        {
            // The canvas is cleared first, so calling this again rebuilds the labels instead of
            // adding to them.
            xTickScale.Children.Clear();

            // converting double.NaN for initialization purposes
            double xPos = Double.NaN;
            for (int i = 0; i < xTicks.Length; i++)
            {
                // Null entries are allowed in the array and are skipped.
                if (xTicks[i] != null)
                {
                    // find the position of the text according to the original freq it self.
                    // done in order to make the text at the same place.
                    xPos = ChartMathLib.ConvertHzToX(xTicks[i].Value, props);

                    // if the tick should display in this axis line draw it (And a text)
                    if (xTicks[i].Display == ChartAxisTick.DisplayType.Solid)
                    {
                        TextBlock txt = new TextBlock();
                        txt.TextAlignment = TextAlignment.Center;

                        // if we choose to display on top, locate on top too.
                        if (props.XAxisLabelSide == XAxisDisplay.Top)
                            txt.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;//scale from botom
                        //if not, locate under the chart
                        else
                            txt.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                        txt.Text = xTicks[i].Name;
                        // Measured before placing, so DesiredSize is known for centring the label
                        // on its tick.
                        txt.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        xTickScale.Children.Add(txt);
                        double dTxtWidth = txt.DesiredSize.Width / 2;
                        // Half the label width is subtracted, so the label is centred on xPos.
                        Canvas.SetLeft(txt, xPos - dTxtWidth);
                    }
                }
            }
        }

        public static void CreateYAxisTicks(Canvas yTickScale, List<ChartAxisTick> yTicks, ChartCtrlProperties props, double tickColWidth)
        {
            // The y labels are rebuilt from scratch each call, as for the x axis.
            yTickScale.Children.Clear();
            double yPos;
            for (Int32 i = 0; i < yTicks.Count; i++)
            {
                // find the position of the text according to the original db intensity it self.
                // done in order to make the text at the same place.
                yPos = ChartMathLib.ConvertdBToY(yTicks[i].Value, props);

                // if the tick should display in this axis line draw it (And a text)
                if (yTicks[i].Display != ChartAxisTick.DisplayType.None)
                {
                    TextBlock txt = new TextBlock();
                    txt.Text = yTicks[i].Name;
                    // Adding a space for every tick to separate each one from the other
                    txt.Text = " " + txt.Text;
                    txt.Width = tickColWidth;
                    // if we choose to display on left, locate on left too.
                    if (props.YAxisLabelSide == YAxisDisplay.Left)
                    {
                        txt.TextAlignment = System.Windows.TextAlignment.Right;
                        txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    }
                    //if not, locate in the right side.
                    else
                    {
                        txt.TextAlignment = System.Windows.TextAlignment.Left;
                        txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        // Shift the display slightly towards the chart
                        txt.Margin = new Thickness(2,0,0,0);
                    }

                    txt.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    yTickScale.Children.Add(txt);
                    double dTxtHeightHalf = txt.DesiredSize.Height / 2;
                    // Half the label height is subtracted, so the label is centred vertically on
                    // the grid line.
                    Canvas.SetTop(txt, yPos - dTxtHeightHalf);
                }
            }
        }

        /// <summary>
        /// The main canvas is not cleared, so callers must remove old lines before calling again.
        /// </summary>
        public static void CreateVerticalGridLines(Canvas mainChartCanvas, ChartAxisTick[] xTicks, ChartCtrlProperties props, Brush lineColor, double lineThickness)
        {
            // converting double.NaN for initialization purposes
            double xPos = Double.NaN;
            for (int i = 0; i < xTicks.Length; i++)
            {
                if (xTicks[i] != null)
                {
                    // find the position of the text according to the original freq it self.
                    // done in order to make the text at the same place.
                    xPos = ChartMathLib.ConvertHzToX(xTicks[i].Value, props);
                    Rectangle rect = new Rectangle();
                    rect.Stroke = lineColor;
                    rect.Fill = lineColor;
                    rect.Width = lineThickness;//This is required as width is constant value at all thresholds
                    // Height is bound to the canvas ActualHeight, so the line keeps its full
                    // height on resize.
                    Binding binding = new Binding("ActualHeight");
                    binding.Source = mainChartCanvas;
                    rect.SetBinding(FrameworkElement.HeightProperty, binding);
                    //check for dashed measure
                    if (xTicks[i].Display == ChartAxisTick.DisplayType.Dashed)
                    {
                        DoubleCollection doubleColl = new DoubleCollection();
                        // A 4-unit dash followed by a 5-unit gap, both in multiples of the stroke
                        // thickness.
                        doubleColl.Add(4.0);
                        doubleColl.Add(5.0);
                        rect.StrokeDashArray = doubleColl;
                    }

                    // if the tick should display in this axis line draw it (And a text)
                    if (xTicks[i].Display != ChartAxisTick.DisplayType.None)
                    {
                        mainChartCanvas.Children.Add(rect);
                        Canvas.SetTop(rect, 0);
                        Canvas.SetLeft(rect, xPos);
                    }
                }
            }

        }

        public static void CreateHorizontalGridLines(Canvas mainChartCanvas, List<ChartAxisTick> yTicks, ChartCtrlProperties props, Brush lineColor, double lineThickness)
        {
            double yPos;
            // Every y tick gets a line, including ticks whose Display is None.
            for (Int32 i = 0; i < yTicks.Count; i++)
            {
                // find the position of the text according to the original db intensity it self.
                // done in order to make the text at the same place.
                yPos = ChartMathLib.ConvertdBToY(yTicks[i].Value, props);
                Rectangle rect = new Rectangle();
                rect.Stroke = lineColor;
                rect.Fill = lineColor;
                rect.Height = lineThickness;//This is required as height is constant value at all thresholds
                Binding binding = new Binding("ActualWidth");
                binding.Source = mainChartCanvas;
                rect.SetBinding(FrameworkElement.WidthProperty, binding);
                mainChartCanvas.Children.Add(rect);
                Canvas.SetTop(rect, yPos);
                Canvas.SetLeft(rect, 0);
            }
        }
    }
}
