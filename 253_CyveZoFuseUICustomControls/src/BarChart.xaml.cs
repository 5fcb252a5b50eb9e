/*
 * Draws a bar chart from the base class's data points and integer Y range onto the canvases of a
 * XAML grid, clearing and rebuilding every element on each call. Draw runs when the control loads
 * and again on each size change after that, and it returns early until the canvas has a height.
 * With no points it shows a centered text message over the whole grid in place of the chart.
 * Otherwise it builds the rotated axis title, the Y ticks with their gridlines, and then one bar
 * per point with a name label below it and a value label, all placed relative to a zero level
 * worked out from YMin and YMax. Positions come from the ActualWidth and ActualHeight of grid
 * rows, columns and canvases, so a layout pass must have happened first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Config;
using System.Windows.Shapes;
using System.Globalization;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart : ADLChartBase
    {
        /// <summary>
        /// Bars are clamped to between MIN_Width and MAX_Width pixels wide, whatever the slot
        /// width.
        /// </summary>
        private const double MIN_Width = 20;
        private const double MAX_Width = 60;
        /// <summary>
        /// Key passed to the string service to get the empty-chart message.
        /// </summary>
        private const string NoData = "4037";
        /// <summary>
        /// One label instance is reused, so repeated draws with no data never add a second copy to
        /// the grid.
        /// </summary>
        private Label _NoDataLabel = new Label();
        private readonly IStringServiceManager _StringServiceManager;

        public BarChart()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against the control itself.
            mainGrid.DataContext = this;
            Loaded += BarChart_Loaded;
            SizeChanged += BarChart_SizeChanged;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        void BarChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes before load are ignored, because Loaded triggers the first draw.
            if (IsLoaded)
                Draw();
        }

        void BarChart_Loaded(object sender, RoutedEventArgs e)
        {
            Draw();
        }

        public override void Draw()
        {     
            // Before layout the canvas height is 0, and every position below divides or scales by
            // the measured sizes.
            if (!IsLoaded || mainCanvas.ActualHeight <= 0)
                return;


            mainCanvas.Children.Clear();
            yLabel.Children.Clear();
            yScale.Children.Clear();
            xScale.Children.Clear();

            if (ADLDataPoints == null || ADLDataPoints.Count == 0)
            {
                // The message spans the 3 rows and 3 columns of the grid so it sits centered over
                // the whole chart area.
                if (!mainGrid.Children.Contains(_NoDataLabel))
                {
                    _NoDataLabel.FontSize = 14;
                    _NoDataLabel.FontWeight = FontWeights.Bold;
                    _NoDataLabel.Content = _StringServiceManager.GetString(NoData);
                    _NoDataLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    _NoDataLabel.VerticalAlignment = VerticalAlignment.Center;
                    _NoDataLabel.Measure(measureSize);
                    mainGrid.Children.Add(_NoDataLabel);
                    Grid.SetColumnSpan(_NoDataLabel, 3);
                    Grid.SetRowSpan(_NoDataLabel, 3);
                }
                return;
            }

            if (mainGrid.Children.Contains(_NoDataLabel))
            {
                mainGrid.Children.Remove(_NoDataLabel);
            }

            if (YLabel.Length > 0)
            {
                TextBlock YtextBlock = new TextBlock();
                YtextBlock.FontWeight = FontWeights.Bold;
                YtextBlock.Text = YLabel;
                yLabel.Children.Add(YtextBlock);
                YtextBlock.Measure(this.measureSize);

                RotateTransform rt = new RotateTransform(270.0);
                // After the 270 degree turn, the text's height becomes its horizontal extent, so
                // column 0 is sized to that height.
                mainGrid.ColumnDefinitions[0].Width = new GridLength(YtextBlock.DesiredSize.Height);
                YtextBlock.RenderTransform = rt;
                // Centers the turned title along the height of its panel, using the unrotated
                // width as its vertical length.
                Canvas.SetBottom(YtextBlock, (double)(yLabel.ActualHeight - YtextBlock.DesiredSize.Width) / 2.0);
            }
            else
            {
                mainGrid.ColumnDefinitions[0].Width = new GridLength(0);
            }

            for (int i = 0; i <= YTickCount; ++i)
            {
                TextBlock textBlock = new TextBlock();
                // Integer division truncates the step. For example, YMax 100, YMin -50 and 4 ticks
                // give a step of 37 and labels -50, -13, 24, 61 and 98, so the top label can fall
                // short of YMax.
                int val = (i * ((YMax - YMin) / YTickCount) + YMin);
                textBlock.Text = val.ToString(CultureInfo.InvariantCulture);

                if (val < 0)
                    textBlock.Foreground = NegativeNumberBrush;

                textBlock.FontWeight = FontWeights.Bold;
                yScale.Children.Add(textBlock);
                textBlock.Measure(this.measureSize);
                // Ticks are spaced evenly from the bottom of row 0 upward and centered on their
                // mark. A label that would poke above the top is pinned at 0.
                double top = (mainGrid.RowDefinitions[0].ActualHeight - ((mainGrid.RowDefinitions[0].ActualHeight / YTickCount) * i)) - (textBlock.DesiredSize.Height / 2.0);
                if (top < 0)
                    top = 0;

                Canvas.SetTop(textBlock, top);
                // Right-aligns each tick label against the canvas edge.
                Canvas.SetLeft(textBlock, yScale.ActualWidth - textBlock.DesiredSize.Width);

                Line line = new Line()
                {
                    Stroke = i == 0 ? InnerBorderBrush : Brushes.Black,
                    StrokeThickness = i == 0 ? 2 : .5,
                    X1 = 4,
                    X2 = mainCanvas.ActualWidth,
                };
                // The gridline is drawn at the centre of the tick label, so it follows the label
                // when a top label is pinned.
                line.Y1 = line.Y2 = top + (textBlock.DesiredSize.Height / 2) + line.StrokeThickness;

                mainCanvas.Children.Add(line);

            }
           
            // Distance of the value-zero line from the canvas bottom. With YMax 100, YMin -50 and
            // a 300 pixel canvas, the YMin branch gives 50/150*300 = 100.
            double lineHeight = 0;           

            if (YMax < 0)
                lineHeight = Math.Abs((double)((-YMax)/ (double)(YMax - YMin)) * mainCanvas.ActualHeight);
            // This runs after the YMax check, so when YMin is negative its result is the one kept:
            // the zero level measured from the bottom, above the canvas when YMax is negative.
            if (YMin < 0)
                lineHeight = Math.Abs((double)((-YMin)/ (double)(YMax - YMin)) * mainCanvas.ActualHeight);

            for (int index = 0; index < ADLDataPoints.Count; index++)
            {
                // The column is split into Count+1 equal slots, with bars centered on the inner
                // boundaries. With 600 pixels and 5 points, the slot is 100 and the width is 80,
                // clamped to 60.
                double width = (mainGrid.ColumnDefinitions[2].ActualWidth / (ADLDataPoints.Count + 1)) - MIN_Width;
                width = Math.Max(Math.Min(MAX_Width, width), MIN_Width);

                TextBlock xtextBlock = new TextBlock();
                xtextBlock.Margin = new Thickness(0, 4, 0, 0);
                xtextBlock.FontSize = 9;
                xtextBlock.TextAlignment = TextAlignment.Center;
                xtextBlock.FontWeight = FontWeights.Bold;

                xtextBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                xtextBlock.Text = ADLDataPoints[index].Name.StringValue;

                xScale.Children.Add(xtextBlock);
                // Names wrap once they are 15 pixels wider than the bar.
                xtextBlock.MaxWidth = width + 15;
                xtextBlock.Measure(measureSize);

                double left = (index + 1) * (mainGrid.ColumnDefinitions[2].ActualWidth / (ADLDataPoints.Count + 1));   

                Canvas.SetLeft(xtextBlock, Math.Max(left - (xtextBlock.DesiredSize.Width / 2), 0));
                                     
                Rectangle rectangle = new Rectangle()
                {
                    Stroke = DataPointBorderBrush,
                    StrokeThickness = StrokeThickness,
                    Tag = ADLDataPoints[index]
                };

                rectangle.MouseDown += DataPoint_MouseDown;
                rectangle.MouseEnter += DataPoint_MouseEnter;
                rectangle.MouseLeave += DataPoint_MouseLeave;

                rectangle.Fill = new SolidColorBrush(ADLDataPoints[index].Color);
                rectangle.Effect = DropShadow;

                // The height is the value's share of the full Y range, applied to the canvas
                // height. On a 150 range and a 300 pixel canvas, a value of 75 gives 150 pixels,
                // and the sign is dropped here.
                double height = Math.Abs(ADLDataPoints[index].YValue * 100 / (YMax - YMin)) * (mainCanvas.ActualHeight) / 100;

                if (height > mainCanvas.ActualHeight)
                    height = mainCanvas.ActualHeight;

                rectangle.Height = height;

                rectangle.Width = width;
                mainCanvas.Children.Add(rectangle);
                rectangle.Measure(measureSize);

                Canvas.SetLeft(rectangle, Math.Max(left - (rectangle.DesiredSize.Width / 2), 0));

                TextBlock textBlock = new TextBlock();
                textBlock.Background = Brushes.White;
                textBlock.FontSize = 10;
                textBlock.Padding = new Thickness(2, 0, 2, 0);
                textBlock.Text = (ADLDataPoints[index].YValue.ToString(CultureInfo.InvariantCulture));

                textBlock.Measure(measureSize);
                Canvas.SetLeft(textBlock, Math.Max(left - (textBlock.DesiredSize.Width / 2), 0));

                // With YMin at 0 the bars stand on the bottom edge and the value label sits 4
                // pixels above the bar, kept inside the canvas.
                if (YMin == 0)
                {
                    Canvas.SetBottom(rectangle, 0);
                    Canvas.SetBottom(textBlock, Math.Min(rectangle.Height, mainCanvas.ActualHeight - textBlock.DesiredSize.Height) + 4);
                }
                else if (YMax == 0)
                {
                    Canvas.SetBottom(rectangle, Math.Max(mainCanvas.ActualHeight - rectangle.Height, 0));
                    Canvas.SetBottom(textBlock, Math.Max((mainCanvas.ActualHeight - rectangle.Height) - textBlock.DesiredSize.Height, 0) + 4);
                }
                else
                {
                    if (YMax > 0 && ADLDataPoints[index].YValue >= 0)
                    {
                        Canvas.SetBottom(rectangle, lineHeight);

                        // A positive bar is trimmed so that it never rises past the canvas top
                        // from the zero line.
                        if ((rectangle.Height + lineHeight) > mainCanvas.ActualHeight)
                        {
                            rectangle.Height = mainCanvas.ActualHeight - lineHeight;
                        }

                        Canvas.SetBottom(textBlock, Math.Min((lineHeight + rectangle.Height), mainCanvas.ActualHeight - textBlock.DesiredSize.Height) + 4);
                    }
                    else
                    {
                        // Bars for negative values, or any bar when YMax is not positive, hang
                        // from the zero line, lineHeight above the bottom, and are cut to at most
                        // lineHeight tall.
                        Canvas.SetTop(rectangle, mainCanvas.ActualHeight - lineHeight);

                        if ((lineHeight - rectangle.Height) < 0)
                        {
                            rectangle.Height = lineHeight;
                        }

                        // The label sits 4 pixels below the hanging bar, but never under the
                        // canvas bottom.
                        Canvas.SetBottom(textBlock, Math.Max((lineHeight - rectangle.Height) - textBlock.DesiredSize.Height - 4, 0)); 
                    }
                }

                mainCanvas.Children.Add(textBlock);
            }           

            // The zero line is only drawn when it lies strictly inside the canvas, not on the
            // bottom axis or the top edge.
            if (lineHeight != 0 && lineHeight != mainCanvas.ActualHeight)
            {
                Line line = new Line() { Stroke = Brushes.Black, StrokeThickness = 1, X1 = 4 };
                // Canvas Y grows downward, so the zero level is converted from a distance above
                // the bottom.
                line.Y1 = line.Y2 = mainCanvas.ActualHeight - lineHeight;
                line.X2 = mainCanvas.ActualWidth;
                mainCanvas.Children.Add(line);
            }
        }    
    }
}
