/*
 * Renders a list of data points as a WPF pie chart on a canvas, with a selectable legend beside
 * it, and redraws from scratch whenever the control loads or is resized. Draw sums the Y values
 * and turns each positive share into a Slice, which holds its angles as points relative to the pie
 * centre. It then builds one Path per slice plus a centred name label. The Paths list and each
 * path's Tag slice are the shared state that legend selection, the public select and deselect
 * methods and the glow or shadow styling all work through. Legend selection changes and the
 * per-item legend button are re-raised as the chart's own events.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.ADLEVFTCommon;
using System.Windows.Shapes;

#endregion

namespace CyveZo.Fuse.UI.CustomControls
{
	/// <summary>
	/// Interaction logic for PieChart.xaml
	/// </summary>
	public partial class PieChart : ADLChartBase
	{
		#region Private Members

        /// <summary>
        /// Key passed to the string service for the text shown when there is nothing to draw.
        /// </summary>
        private const string NoData = "4037";
        /// <summary>
        /// Key passed to the string service for the legend header text.
        /// </summary>
        private const string strLegend = "5448";
        /// <summary>
        /// Set once in the constructor from the configuration singleton; Draw uses it for both
        /// label texts.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager = null;

		#endregion
		#region Public Properties
		/// <summary>
		/// Gets or sets the Slices.
		/// </summary>
		/// <value>The Slices.</value>
        public List<Slice> Slices { get; private set; }

	    #endregion

  		#region Public Events
        public delegate void DataPointLegendButtonClickedEventHandler(object sender, RoutedEventArgs e);

        /// <summary>
        /// Raised after the legend item's button has selected its data point in the legend.
        /// </summary>
        public event DataPointLegendButtonClickedEventHandler DataPointLegendButtonClicked;
        internal void DataPointLegendButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (DataPointLegendButtonClicked != null)
            {
                DataPointLegendButtonClicked(sender, e);
            }
        }

        public delegate void DataPointLegendSelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

        /// <summary>
        /// Raised after the chart has restyled the slices for a legend selection change, passing on
        /// the legend's own sender and arguments.
        /// </summary>
        public event DataPointLegendSelectionChangedEventHandler DataPointLegendSelectionChanged;
        internal void DataPointLegend_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataPointLegendSelectionChanged != null)
            {
                DataPointLegendSelectionChanged(sender, e);
            }
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Base distance in pixels that a slice is pushed outward along its bisector when
        /// ExtractSlices is on. Draw subtracts ten times the slice fraction from it, so larger
        /// slices move less.
        /// </summary>
        public static readonly DependencyProperty PopOutDistanceProperty = DependencyProperty.Register("PopOutDistance", typeof(int), typeof(PieChart), new UIPropertyMetadata(10));
        public int PopOutDistance
        {
            get { return (int)GetValue(PopOutDistanceProperty); }
            set
            {
                SetValue(PopOutDistanceProperty, value);
            }
        }

        /// <summary>
        /// When true, each new slice path gets the shared drop shadow effect as it is created.
        /// </summary>
        public static readonly DependencyProperty Is3DProperty = DependencyProperty.Register("Is3D", typeof(bool), typeof(PieChart), new UIPropertyMetadata(true));
        public bool Is3D
        {
            get { return (bool)GetValue(Is3DProperty); }
            set
            {
                SetValue(Is3DProperty, value);
            }
        }

        /// <summary>
        /// When true, slices and their name labels are offset by PopOutPoint, so the pie appears
        /// exploded.
        /// </summary>
        public static readonly DependencyProperty ExtractSlicesProperty = DependencyProperty.Register("ExtractSlices", typeof(bool), typeof(PieChart), new UIPropertyMetadata(true));
        public bool ExtractSlices
        {
            get { return (bool)GetValue(ExtractSlicesProperty); }
            set
            {
                SetValue(ExtractSlicesProperty, value);
            }
        }

        /// <summary>
        /// Read by Draw to size the legend column, so a change takes effect at the next redraw.
        /// </summary>
        public static readonly DependencyProperty IsLegendVisibleProperty = DependencyProperty.Register("IsLegendVisible", typeof(bool), typeof(PieChart), new UIPropertyMetadata(true));
        public bool IsLegendVisible
        {
            get { return (bool)GetValue(IsLegendVisibleProperty); }
            set
            {
                SetValue(IsLegendVisibleProperty, value);
            }
        }

        #endregion

        public PieChart()
        {
            InitializeComponent();
            // A fresh name scope lets CreateSlice register each slice path by name on this
            // control.
            NameScope.SetNameScope(this, new NameScope());

            // Bindings inside the grid resolve against the chart's own properties.
            mainGrid.DataContext = this;
            
            this.Loaded += new RoutedEventHandler(PieChart_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(PieChart_SizeChanged);
            Legend.SelectionChanged += new SelectionChangedEventHandler(Legend_SelectionChanged);

            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        /// <summary>
        /// One path per drawn slice, in drawing order, each tagged with its Slice; every Draw
        /// clears and refills it.
        /// </summary>
        public List<Path> Paths = new List<Path>();

        /// <summary>
        /// Mirrors the legend selection onto the pie. Paths whose slice belongs to a removed data
        /// point are restored and paths matching an added point are highlighted, then the change is
        /// forwarded. Items that are not ADLDataPoint are ignored.
        /// </summary>
        void Legend_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach( var o in e.RemovedItems)
            {
                ADLDataPoint dataPoint = o as ADLDataPoint;
                if( dataPoint != null )
                {
                    foreach (Path pth in Paths)
                    {
                        Slice s = pth.Tag as Slice;
                        if (s.ADLDataPoint == dataPoint)
                        {
                            DeselectPieSlice(pth, s);
                        }
                    }
                }
            }

            foreach( var o in e.AddedItems)
            {
                ADLDataPoint dataPoint = o as ADLDataPoint;
                if( dataPoint != null )
                {
                    foreach (Path pth in Paths)
                    {
                        Slice s = pth.Tag as Slice;
                        if (s.ADLDataPoint == dataPoint)
                        {
                            SelectPieSlice(pth, s);
                        }
                    }
                }
            }

            DataPointLegend_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Reused across redraws; Draw removes it from the grid first, so it is never added twice.
        /// </summary>
        Label _NoDataLabel = new Label();

        #region Public Methods

        /// <summary>
        /// Highlights the slice of the given path and moves the legend selection to its data point.
        /// The comparison avoids reassigning a selection that is already in place.
        /// </summary>
        public void SelectDataPoint(Path pth)
        {
            if (pth != null)
            {
                Slice s = pth.Tag as Slice;
                SelectPieSlice(pth, s);
                if (Legend.SelectedValue != s.ADLDataPoint)
                {
                    Legend.SelectedValue = s.ADLDataPoint;
                }
            }
        }

        private void SelectPieSlice(Path pth, Slice slice)
        {
            if (pth != null && slice != null)
            {
                // A gradient from white to the slice colour at 90 degrees marks the selected
                // state.
                pth.Fill = new LinearGradientBrush(System.Windows.Media.Colors.White, slice.ADLDataPoint.Color, 90);
                CreateOuterGlowEffect(pth);
            }
        }

        /// <summary>
        /// Restores the slice's plain look, and clears the legend selection only if it still points
        /// at this slice's data point.
        /// </summary>
        public void DeselectDataPoint(Path pth)
        {
            if (pth != null)
            {
                Slice s = pth.Tag as Slice;
                DeselectPieSlice(pth, s);
                if (Legend.SelectedValue == s.ADLDataPoint)
                {
                    Legend.SelectedValue = null;
                }
            }
        }

        private void DeselectPieSlice(Path pth, Slice slice)
        {
            if (pth != null && slice != null)
            {
                // Goes back to the plain fill the slice was created with.
                pth.Fill = new SolidColorBrush(slice.ADLDataPoint.Color);
                CreateDropShadowEffect(pth);
            }
        }

        #endregion

	    /// <summary>
	    /// Both handlers redraw everything; Draw itself ignores calls made before the control is
	    /// loaded.
	    /// </summary>
	    private void PieChart_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Draw();
		}

		private void PieChart_Loaded(object sender, RoutedEventArgs e)
		{
			Draw();
		}

		#region Pie Charting Methods

		/// <summary>
		/// Draws The Pie Chart
		/// </summary>
		public override void Draw()
		{
			// Without a loaded control and a laid-out canvas, there is no size to fit the pie
			// into.
			if (!this.IsLoaded || mainCanvas.ActualHeight <= 0)
			{
				return;
			}

            // Everything drawn earlier is discarded, including paths, labels and the no-data
            // label.
            Paths.Clear();
			mainCanvas.Children.Clear();
            if (mainGrid.Children.Contains(_NoDataLabel))
            {
                mainGrid.Children.Remove(_NoDataLabel);
            }

            // Detaching the legend first keeps it from showing stale items during the redraw.
            Legend.ItemsSource = null;
			
            double totalValue = 0;
            if (ADLDataPoints != null)
            {
                totalValue = ADLDataPoints.Aggregate(0, (sum, x) => sum + x.YValue);
            }

            // With nothing to divide by (a missing or empty list, or values summing to zero), the
            // no-data message spans the whole grid and the legend column is collapsed.
            if (ADLDataPoints == null || ADLDataPoints.Count == 0 || totalValue == 0)
            {
                mainGrid.ColumnDefinitions[1].Width = new GridLength(0);

                _NoDataLabel.FontSize = 14;
                _NoDataLabel.FontWeight = FontWeights.Bold;
                _NoDataLabel.Content = _StringServiceManager.GetString(NoData);
                _NoDataLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                _NoDataLabel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                _NoDataLabel.Measure(measureSize);
                mainGrid.Children.Add(_NoDataLabel);
                Grid.SetColumnSpan(_NoDataLabel, 2);
                Grid.SetRowSpan(_NoDataLabel, 3);
            }
            else
            {
                if (IsLegendVisible)
                {
                    mainGrid.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);
                    lbLegend.Content = _StringServiceManager.GetString(strLegend);
                }
                else
                {
                    mainGrid.ColumnDefinitions[1].Width = new GridLength(0);
                }

                Slices = new List<Slice>();
                // The radius comes from the smaller canvas side. A 300 by 200 canvas gives 200, so
                // slices get radius 90 and labels sit 70 from the centre.
                double pieSize = mainCanvas.ActualHeight > mainCanvas.ActualWidth ? mainCanvas.ActualWidth : mainCanvas.ActualHeight;
                double midwaySize = pieSize * 0.35;
                pieSize *= 0.45;

                // Running fraction of the circle already used. Angles go clockwise from the top,
                // so a point at fraction p lies at (r·sin 2πp, −r·cos 2πp) from the centre.
                double percentage = 0;
                int i = 0;
                foreach (ADLDataPoint dataPoint in ADLDataPoints)
                {
                    // Only points with a positive share get a slice; the others are skipped but
                    // still counted by i and still listed in the legend.
                    if ((dataPoint.YValue / totalValue) > 0)
                    {
                        Slice slice = new Slice();
                        slice.ADLDataPoint = dataPoint;
                        slice.Parent = this;

                        // A single point holding the whole total would make the arc start and end
                        // at the same point, which WPF draws as nothing. The slice is therefore
                        // kept just short of a full circle.
                        if (dataPoint.YValue == totalValue)
                        {
                            slice.Size = 0.999999;
                        }
                        else
                        {
                            slice.Size = dataPoint.YValue / totalValue;
                        }
                        slice.StartPoint = new Point(pieSize * Math.Sin(percentage * 2 * Math.PI), -pieSize * Math.Cos(percentage * 2 * Math.PI));
                        // Offset along the slice's bisector. With the default distance of 10 and a
                        // slice of size 0.25 starting at 0, it has length 7.5 at 45 degrees, about
                        // (5.3, −5.3).
                        slice.PopOutPoint = new Point((PopOutDistance - (slice.Size * 10)) * Math.Sin((percentage + slice.Size / 2) * 2 * Math.PI), -(PopOutDistance - (slice.Size * 10)) * Math.Cos((percentage + slice.Size / 2) * 2 * Math.PI));
                        slice.MidwayPoint = new Point(midwaySize * Math.Sin((percentage + slice.Size / 2) * 2 * Math.PI), -midwaySize * Math.Cos((percentage + slice.Size / 2) * 2 * Math.PI));
                        percentage += slice.Size;
                        // The arc end is taken after percentage advances, so the next slice starts
                        // exactly here.
                        slice.ArcPoint = new Point(pieSize * Math.Sin(percentage * 2 * Math.PI), -pieSize * Math.Cos(percentage * 2 * Math.PI));
                        Slices.Add(slice);
                        CreateSlice(slice, pieSize, i);

                        // The label is centred on the midway point and shifted with the slice when
                        // it is extracted.
                        double tbX = mainCanvas.ActualWidth / 2;
                        double tbY = mainCanvas.ActualHeight / 2;
                        if (ExtractSlices)
                        {
                            tbX += slice.PopOutPoint.X;
                            tbY += slice.PopOutPoint.Y;
                        }

                        TextBlock tb = new TextBlock();
                        tb.Text = dataPoint.Name.StringValue;
                        // Lets mouse events reach the slice path underneath.
                        tb.IsHitTestVisible = false;
                        tb.Measure(measureSize);
                        mainCanvas.Children.Add(tb);
                        Canvas.SetLeft(tb, tbX + slice.MidwayPoint.X - tb.DesiredSize.Width / 2);
                        Canvas.SetTop(tb, tbY + slice.MidwayPoint.Y - tb.DesiredSize.Height / 2);
                    }
                    // Counts every data point, so slice names follow positions in ADLDataPoints
                    // rather than the count of drawn slices.
                    i++;
                }
                // The legend receives all data points, including those without a slice.
                Legend.ItemsSource = ADLDataPoints;
            }
		}

		/// <summary>
		/// Builds the wedge in coordinates centred on the pie: an arc from StartPoint to ArcPoint,
		/// a line back to the centre, then a close back to the start. The large-arc flag is set for
		/// slices over half the circle so WPF takes the longer arc.
		/// </summary>
		private static void CreateSlicePath(Slice slice, Path pth, double pieSize)
		{
			PathGeometry pathGeometry = new PathGeometry();
			pth.Data = pathGeometry;

			PathFigure pathFigure = new PathFigure();
			pathFigure.IsClosed = true;
			pathFigure.StartPoint = slice.StartPoint;

			ArcSegment arcSegment = new ArcSegment(slice.ArcPoint, new Size(pieSize, pieSize), slice.Size * 2 * Math.PI, slice.Size > .5, SweepDirection.Clockwise, false);
			arcSegment.IsStroked = true;
			pathFigure.Segments.Add(arcSegment);

			LineSegment lineSegment = new LineSegment();
			lineSegment.Point = new Point(0, 0);
			pathFigure.Segments.Add(lineSegment);

			pathGeometry.Figures.Add(pathFigure);
		}

        /// <summary>
        /// Creates and places the path for one slice, wires its mouse handlers, tags it with the
        /// slice and registers it under "slice" plus the index.
        /// </summary>
        private void CreateSlice(Slice slice, double pieSize, int i)
        {
            Path pth = new Path();
            pth.Fill = new SolidColorBrush(slice.ADLDataPoint.Color);
            pth.Stroke = DataPointBorderBrush;
            pth.StrokeThickness = StrokeThickness;
            CreateSlicePath(slice, pth, pieSize);
            Paths.Add(pth);

            double pthY = 0;
            double pthX = 0;
            if (ExtractSlices)
            {
                pthY += slice.PopOutPoint.Y;
                pthX += slice.PopOutPoint.X;
            }

            // The geometry is centred on (0,0), so placing the path at the canvas centre plus any
            // pop-out offset puts the pie in the middle.
            double left = mainCanvas.ActualWidth / 2 + pthX;
            double top = mainCanvas.ActualHeight / 2 + pthY;

            mainCanvas.Children.Add(pth);
            Canvas.SetTop(pth, top);
            Canvas.SetLeft(pth, left);
            pth.MouseDown += DataPoint_MouseDown;
            pth.MouseEnter += DataPoint_MouseEnter;
            pth.MouseLeave += DataPoint_MouseLeave;
            pth.Tag = slice;
            pth.Name = "slice" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Redraws reuse the same names, and RegisterName fails for a name already in the
            // scope. Any earlier registration is therefore removed first, and the exception raised
            // when none exists is ignored.
            try
            {
                UnregisterName(pth.Name);
            }
            catch
            {
            }
            RegisterName(pth.Name, pth);

            // MoveSlice animates every path in this list.
            slice.Shadows.Add(pth);

            if (Is3D)
            {
                CreateDropShadowEffect(pth);
            }
        }

		/// <summary>
		/// Assigns the shared DropShadow effect. Deselection uses it too, whether or not Is3D is
		/// set.
		/// </summary>
		private void CreateDropShadowEffect(Path pth)
		{
            pth.Effect = DropShadow;
		}

        /// <summary>
        /// A zero-depth shadow in the slice's own colour blurs evenly around the edge, which gives
        /// the selected state a glow.
        /// </summary>
        private void CreateOuterGlowEffect(Path pth)
        {
            Slice s = pth.Tag as Slice;

            var outerGlow = new DropShadowEffect();
            outerGlow.ShadowDepth = 0;
            outerGlow.BlurRadius = 9;
            outerGlow.Color = s.ADLDataPoint.Color;

            pth.Effect = outerGlow;
        }

        /// <summary>
        /// Gives every path of the slice a new translation that starts at start and animates X and
        /// Y to end over the given time. SnapshotAndReplace takes over from any running animation
        /// on those properties.
        /// </summary>
        public static void MoveSlice(Slice slice, Point start, Point end, TimeSpan timeSpan)
        {
            foreach (Path pth in slice.Shadows)
            {
                TranslateTransform t = new TranslateTransform(start.X, start.Y);
                pth.RenderTransform = t;

                DoubleAnimation xValue = new DoubleAnimation(end.X, new Duration(timeSpan));
                t.BeginAnimation(TranslateTransform.XProperty, xValue, HandoffBehavior.SnapshotAndReplace);

                DoubleAnimation yValue = new DoubleAnimation(end.Y, new Duration(timeSpan));
                t.BeginAnimation(TranslateTransform.YProperty, yValue, HandoffBehavior.SnapshotAndReplace);
            }
        }

		#endregion

        /// <summary>
        /// The button's DataContext is its legend item. Selecting it in the legend also highlights
        /// the slice through Legend_SelectionChanged, and only then is the button event raised.
        /// </summary>
        private void btnDataPointMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ADLDataPoint dataPoint = button.DataContext as ADLDataPoint;
            Legend.SelectedValue = dataPoint;
            DataPointLegendButton_Clicked(sender, e);
        } 
	}
}
