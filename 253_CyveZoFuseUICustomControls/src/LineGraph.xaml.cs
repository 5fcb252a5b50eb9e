/*
 * Draws a line chart of the inherited ADLDataPoints onto canvases laid out in a three-by-three
 * grid from the XAML. Draw rebuilds everything from scratch: it clears the canvases, shows a
 * centered no-data label when there are no points, lays out the axis title, y tick labels and grid
 * lines, then places each point, its circle and its value text before adding the connecting
 * polyline last. It runs on Loaded and on every size change. The three dependency properties style
 * the polyline currently held in the field, and each Draw applies them again to a new polyline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for LineGraph.xaml
    /// </summary>
    public partial class LineGraph : ADLChartBase
    {
        /// <summary>
        /// String-service ID passed to GetStringValueByID; a point whose name equals the returned
        /// value gets no vertical line or x label.
        /// </summary>
        private const string SysStringDefault = "0";
        /// <summary>
        /// String-service ID for the text shown when there are no points.
        /// </summary>
        private const string NoData = "4037";

        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(LineGraph), new UIPropertyMetadata(Brushes.Black, OnLineBrushChanged));
        /// <summary>
        /// Draw replaces the polyline and copies this property again, so changing it between draws
        /// restyles the line already on the canvas.
        /// </summary>
        private static void OnLineBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LineGraph;
            if (control != null)
            {
                control.polyline.Stroke = (Brush)e.NewValue;
            }
        }

        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }
        public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(LineGraph), new UIPropertyMetadata(1d, OnLineThicknessChanged));
        private static void OnLineThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LineGraph;
            if (control != null)
            {
                control.polyline.StrokeThickness = (double)e.NewValue;
            }
        }     
        public PenLineJoin LineJoin
        {
            get { return (PenLineJoin)GetValue(LineJoinProperty); }
            set { SetValue(LineJoinProperty, value); }
        }
        public static readonly DependencyProperty LineJoinProperty = DependencyProperty.Register("LineJoin", typeof(PenLineJoin), typeof(LineGraph), new UIPropertyMetadata(PenLineJoin.Miter, OnLineJoinChanged));
        private static void OnLineJoinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LineGraph;
            if (control != null)
            {
                control.polyline.StrokeLineJoin = (PenLineJoin)e.NewValue;
            }
        }

        /// <summary>
        /// Replaced on every Draw; the property-changed callbacks always act on the instance most
        /// recently added to mainCanvas.
        /// </summary>
        private Polyline polyline = new Polyline();
        /// <summary>
        /// Created once and reused, so the Contains checks in Draw can tell whether the no-data
        /// state is already shown.
        /// </summary>
        Label _NoDataLabel = new Label();
        readonly IStringServiceManager _StringServiceManager;
        
        public LineGraph()
        {
            InitializeComponent();
            mainGrid.DataContext = this;
            Loaded += new RoutedEventHandler(LineGraph_Loaded);
            SizeChanged += new SizeChangedEventHandler(LineGraph_SizeChanged);
            // Read once at construction, so the string service must be configured before any
            // LineGraph is created.
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        void LineGraph_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Draw();
        }
        void LineGraph_Loaded(object sender, RoutedEventArgs e)
        {
            this.Draw();
        }

        /// <summary>
        /// Returns without drawing until the control is loaded and the canvas has height, because
        /// every position below is scaled by the ActualHeight and ActualWidth of the canvas and
        /// grid.
        /// </summary>
        public override void Draw()
        {
            if (this.IsLoaded && mainCanvas.ActualHeight > 0)
            {
                //clear chart area
                mainCanvas.Children.Clear();
                yLabel.Children.Clear();

                // On the first empty draw, the chart border is collapsed and a bold label spanning
                // all three rows and columns is added in its place. Every empty pass returns
                // early.
                if (ADLDataPoints == null || ADLDataPoints.Count == 0)
                {
                    // On the first empty draw, the chart border is collapsed and a bold label
                    // spanning all three rows and columns is added in its place. Every empty pass
                    // returns early.
                    if (!mainGrid.Children.Contains(_NoDataLabel))
                    {
                        mainBorder.Visibility = Visibility.Collapsed;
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
                else if (mainGrid.Children.Contains(_NoDataLabel))
                {
                    // Points have returned after an empty pass, so the label is removed and the
                    // chart border shown again.
                    mainGrid.Children.Remove(_NoDataLabel);
                    mainBorder.Visibility = Visibility.Visible;
                }

                if (XLabel.Length == 0)
                {
                    // Column 0 and row 2 are set only when the matching label is empty, or when
                    // the y label is present.
                    mainGrid.RowDefinitions[2].Height = new GridLength(0);
                }
                if (YLabel.Length == 0)
                {
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                }
                else
                {
                    TextBlock y = new TextBlock();
                    y.FontWeight = FontWeights.Bold;
                    y.Text = YLabel;
                    yLabel.Children.Add(y);
                    y.Measure(measureSize);
                    // After a 270-degree rotation the text runs bottom to top, so its measured
                    // height sets the column width and its measured width is its vertical extent,
                    // which SetBottom centers within the yLabel canvas.
                    RotateTransform r = new RotateTransform(270);
                    mainGrid.ColumnDefinitions[0].Width = new GridLength(y.DesiredSize.Height);
                    y.RenderTransform = r;
                    Canvas.SetBottom(y, (yLabel.ActualHeight - y.DesiredSize.Width) / 2);
                }

                //y-axis scale lables
                yScale.Children.Clear();
                for (int i = 0; i <= YTickCount; i++)
                {
                    TextBlock t = new TextBlock();
                    t.FontWeight = FontWeights.Bold;
                    // Tick values step evenly from YMin; with YMin -10, YMax 30 and YTickCount 4
                    // the labels read -10, 0, 10, 20, 30.
                    int tick = i * ((YMax - YMin) / YTickCount) + YMin;
                    if (tick < 0)
                    {
                        t.Foreground = NegativeNumberBrush;
                    }
                    t.Text = tick.ToString(CultureInfo.InvariantCulture);
                    yScale.Children.Add(t);
                    t.Measure(measureSize);
                    // Tick i sits i/YTickCount of the way up row 0, centered on its text; with a
                    // height of 200 and four ticks the top tick lands at -h/2 and is clamped to 0.
                    double y = mainGrid.RowDefinitions[0].ActualHeight - (i * (mainGrid.RowDefinitions[0].ActualHeight / YTickCount)) - t.DesiredSize.Height / 2;
                    if (y < 0)
                    {
                        y = 0;
                    }
                    Canvas.SetTop(t, y);
                    Canvas.SetLeft(t, yScale.ActualWidth - t.DesiredSize.Width);

                    //Draw Y Axis Horizontal Line
                    if (i < YTickCount)
                    {
                        Line l = new Line();
                        l.Stroke = Brushes.White;
                        l.StrokeThickness = 1;
                        l.X1 = 0;
                        l.X2 = mainCanvas.ActualWidth;
                        l.Y1 = l.Y2 = y;
                        mainCanvas.Children.Add(l);
                    }
                }

                //Draw x-axis data
                xScale.Children.Clear();
                polyline = new Polyline();
                polyline.StrokeLineJoin = LineJoin;
                polyline.Stroke = LineBrush;
                polyline.StrokeThickness = LineThickness;
                PointCollection points = new PointCollection();
                // Pixel offset of the value-zero line from the top of the canvas; with YMin -50,
                // YMax 50 and a height of 200 it is 100. When YMin is negative, the second
                // assignment replaces the first.
                double zero = 0;
                if (YMax < 0)
                {
                    zero = Math.Abs((double)(-YMax) / (double)(YMax - YMin)) * mainCanvas.ActualHeight;
                }
                if (YMin < 0)
                {
                    zero = Math.Abs((double)(YMax) / (double)(YMax - YMin)) * mainCanvas.ActualHeight;
                }
                double lblWidth = 0;
                string sValue = _StringServiceManager.GetStringValueByID(SysStringDefault);
                for (int i = 0; i < ADLDataPoints.Count; i++)
                {
                    //x scale lines
                    double x = (i + 1) * (mainGrid.ColumnDefinitions[2].ActualWidth / (ADLDataPoints.Count + 1));

                    // Only points with a non-empty name that differs from the default string get a
                    // vertical grid line and a label; the widest such label later sizes row 1.
                    if (ADLDataPoints[i].Name != null && ADLDataPoints[i].Name.StringValue.Length > 0 && sValue != ADLDataPoints[i].Name.StringValue)
                    {
                        Line l = new Line();
                        l.Stroke = Brushes.White;
                        l.StrokeThickness = 1;
                        l.Y1 = 0;
                        l.Y2 = mainCanvas.ActualHeight;
                        l.X1 = l.X2 = x;
                        mainCanvas.Children.Add(l);
                        
                        TextBlock t = new TextBlock();
                        t.FontWeight = FontWeights.Bold;
                        t.Text = ADLDataPoints[i].Name.StringValue;
                        xScale.Children.Add(t);
                        t.Measure(measureSize);
                        if (t.DesiredSize.Width > lblWidth)
                        {
                            lblWidth = t.DesiredSize.Width;
                        }
                        Canvas.SetLeft(t, Math.Max(x + 2, 0) - t.DesiredSize.Width / 2);
                    }
                    
                    //points for graph
                    double graphX = x;
                    // Distance of the value from zero in pixels; with YMin 0, YMax 100, a height
                    // of 200 and a value of 25, this is 50 and the final y is 200 - 50 = 150.
                    double graphY = Math.Abs(((ADLDataPoints[i].YValue * 100 / (YMax - YMin)) * mainCanvas.ActualHeight / 100));
                    // With YMin -50 and YMax 50, zero is at 100, so a value of 25 maps to 100 - 50
                    // = 50 and a value of -25 maps to 50 + 100 = 150.
                    if (YMin < 0)
                    {
                        if (ADLDataPoints[i].YValue <= 0)
                        {
                            graphY += zero;
                        }
                        else
                        {
                            graphY = zero - graphY;
                        }
                    }
                    else if (YMax < 0)
                    {
                        if (ADLDataPoints[i].YValue >= 0)
                        {
                            graphY += zero;
                        }
                        else
                        {
                            graphY = zero - graphY;
                        }
                    }
                    else
                    {
                        graphY = mainCanvas.ActualHeight - graphY;
                    }

                    // Values outside the range are pinned to the bottom or top edge instead of
                    // being drawn off the canvas.
                    if (ADLDataPoints[i].YValue < YMin)
                    {
                        graphY = mainCanvas.ActualHeight;
                    }
                    if (ADLDataPoints[i].YValue > YMax)
                    {
                        graphY = 0;
                    }
                    Point point = new Point(graphX, graphY);
                    points.Add(point);

                    //Draw data point circle
                    Ellipse c = new Ellipse();
                    c.Fill = Brushes.Black;
                    c.Width = ADLDataPoints[i].Width;
                    c.Height = ADLDataPoints[i].Height;
                    c.Tag = ADLDataPoints[i];
                    c.MouseDown += new System.Windows.Input.MouseButtonEventHandler(DataPoint_MouseDown);
                    c.MouseEnter += new System.Windows.Input.MouseEventHandler(DataPoint_MouseEnter);
                    c.MouseLeave += new System.Windows.Input.MouseEventHandler(DataPoint_MouseLeave);
                    mainCanvas.Children.Add(c);
                    Canvas.SetLeft(c, graphX - (c.Width / 2));
                    Canvas.SetTop(c, graphY - (c.Height / 2));

                    //Draw corresponding number for each point
                    TextBlock v = new TextBlock();
                    v.Text = ADLDataPoints[i].YValue.ToString(CultureInfo.InvariantCulture);
                    v.Measure(measureSize);
                    // The value text is centered on the point's x, but never starts left of the
                    // canvas edge.
                    x = Math.Max(x - v.DesiredSize.Width / 2, 0);
                    mainCanvas.Children.Add(v);
                    Canvas.SetLeft(v, x);
                    // Negative values put their text below the circle and others put it above;
                    // out-of-range values are then pinned inside the bottom or top edge, matching
                    // the clamped point.
                    if (ADLDataPoints[i].YValue < 0)
                    {
                        graphY = graphY + c.Height / 2;
                    }
                    else
                    {
                        graphY = graphY - c.Height / 2 - v.DesiredSize.Height;
                    }
                    if (ADLDataPoints[i].YValue < YMin)
                    {
                        graphY = mainCanvas.ActualHeight - v.DesiredSize.Height;
                    }

                    if (ADLDataPoints[i].YValue > YMax)
                    {
                        graphY = 0;
                    }
                    Canvas.SetTop(v, graphY);

                }

                //adjust starting point of y-axis
                mainGrid.RowDefinitions[1].Height = new GridLength(lblWidth * 0.9);

                polyline.Points = points;
                // A black zero line is drawn only when zero lies strictly inside the canvas, which
                // means the range crosses zero.
                if (zero != 0 && zero != mainCanvas.ActualHeight)
                {
                    Line l = new Line();
                    l.Stroke = Brushes.Black;
                    l.StrokeThickness = 1;
                    l.X1 = 0;
                    l.Y1 = l.Y2 = zero;
                    l.X2 = mainCanvas.ActualWidth;
                    mainCanvas.Children.Add(l);
                }
                // Added last so that, with equal z-index, the line renders above the grid lines,
                // circles and value text.
                mainCanvas.Children.Add(polyline);
            }
        }
    }
}
