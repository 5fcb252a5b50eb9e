/*
 * Extends the base Chart with per-curve visibility for gain curves at three input levels, a hover
 * info icon drawn as an OxyPlot image annotation, and a timed highlight band over a frequency
 * range. Nine bool dependency properties feed two paths: CanPlotModelAddPoint, installed as the
 * plot model's point filter in InitializeChart, drops points of hidden curves as they arrive,
 * while HandleCurveVisibleChanged flips series visibility when a flag or the Curves collection
 * changes. The info icon is rendered once to PNG bytes shared by all instances, created lazily
 * through ChartInfo, repositioned when the plot area resizes or its location changes, and made
 * fully opaque while hovered. Setting HighLightedFrequencies draws a translucent Border overlay
 * over that range and removes it when the animator completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Controls.Chart
{
    /// <summary>
    /// Gain chart whose series visibility is driven by dependency properties rather than by direct
    /// series manipulation; callers set the Is...CurveVisible flags and the chart reconciles its
    /// series in OnPropertyChanged.
    /// </summary>
    public class FittingChart : Chart
    {
        #region Fields

        public static readonly DependencyProperty IsResponseSoftCurveVisibleProperty = DependencyProperty.Register("IsResponseSoftCurveVisible", typeof(bool), typeof(FittingChart), new PropertyMetadata(default(bool) || true));// Default to visible.
        public static readonly DependencyProperty IsResponseMediumCurveVisibleProperty = DependencyProperty.Register("IsResponseMediumCurveVisible", typeof(bool), typeof(FittingChart), new PropertyMetadata(default(bool) || true));// Default to visible.
        public static readonly DependencyProperty IsResponseLoudCurveVisibleProperty = DependencyProperty.Register("IsResponseLoudCurveVisible", typeof(bool), typeof(FittingChart), new PropertyMetadata(default(bool) || true));// Default to visible.
        
        public static readonly DependencyProperty IsTargetSoftCurveVisibleProperty = DependencyProperty.Register("IsTargetSoftCurveVisible", typeof(bool), typeof(FittingChart));// Default to Not visible.
        public static readonly DependencyProperty IsTargetMediumCurveVisibleProperty = DependencyProperty.Register("IsTargetMediumCurveVisible", typeof(bool), typeof(FittingChart));// Default to Not visible.
        public static readonly DependencyProperty IsTargetLoudCurveVisibleProperty = DependencyProperty.Register("IsTargetLoudCurveVisible", typeof(bool), typeof(FittingChart));// Default to Not visible.

        public static readonly DependencyProperty IsSatisfyLoudCurveVisibleProperty = DependencyProperty.Register("IsSatisfyLoudCurveVisible", typeof(bool), typeof(FittingChart), new PropertyMetadata(default(bool) || true));// Default to visible.
        public static readonly DependencyProperty IsSatisfyMediumCurveVisibleProperty = DependencyProperty.Register("IsSatisfyMediumCurveVisible", typeof(bool), typeof(FittingChart));// Default to Not visible.
        public static readonly DependencyProperty IsSatisfySoftCurveVisibleProperty = DependencyProperty.Register("IsSatisfySoftCurveVisible", typeof(bool), typeof(FittingChart), new PropertyMetadata(default(bool) || true));// Default to visible.

        /// <summary>
        /// Default fill for the highlight band; the low alpha byte keeps the curves underneath
        /// readable through the overlay.
        /// </summary>
        public static readonly DependencyProperty CurveHighLightBrushProperty = DependencyProperty.Register("CurveHighLightBrush", typeof(SolidColorBrush), typeof(FittingChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0x32, 0xff, 0x99, 0x99))));
        /// <summary>
        /// The default List instance comes from the property metadata, so it is the same object for
        /// every chart that never assigns its own list.
        /// </summary>
        public static readonly DependencyProperty HighLightedFrequenciesProperty = DependencyProperty.Register("HighLightedFrequencies", typeof(List<int>), typeof(FittingChart), new PropertyMetadata(new List<int>()));
        /// <summary>
        /// Null means no info icon at all; ChartInfo returns null and UpdateChartInfoPosition exits
        /// early while this is unset.
        /// </summary>
        public static readonly DependencyProperty ChartInfoLocationProperty = DependencyProperty.Register("ChartInfoLocation", typeof(Direction?), typeof(FittingChart), new PropertyMetadata(null));
        /// <summary>
        /// Set by OnMouseMove while the pointer is over the info icon and reset by OnMouseLeave, so
        /// bindings can show or hide a details panel.
        /// </summary>
        public static readonly DependencyProperty DisplayChartInfoProperty = DependencyProperty.Register("DisplayChartInfo", typeof(bool), typeof(FittingChart), new PropertyMetadata(false));
        /// <summary>
        /// Master switch for the info icon; when false the ChartInfo getter never creates the
        /// annotation.
        /// </summary>
        public static readonly DependencyProperty ShowChartInfoProperty = DependencyProperty.Register("ShowChartInfo", typeof(bool), typeof(FittingChart), new PropertyMetadata(true));
        /// <summary>
        /// Output of UpdateChartInfoPosition, in this control's coordinates, for placing the info
        /// panel next to the icon; width and height are clamped to zero or more.
        /// </summary>
        public static readonly DependencyProperty ChartInfoPlacementRectangleProperty = DependencyProperty.Register("ChartInfoPlacementRectangle", typeof(Rect), typeof(FittingChart), new PropertyMetadata(default(Rect)));

        /// <summary>
        /// Pixel size of the square info icon bitmap, used for both the layout container and the
        /// RenderTargetBitmap.
        /// </summary>
        private const int _ChartInfoSize = 25;
        /// <summary>
        /// Resting opacity of the info icon; OnMouseMove raises it to 1 while the pointer is over
        /// the icon and drops it back here otherwise.
        /// </summary>
        private const double ChartInfoOpacity = 0.4;
        /// <summary>
        /// Static cache of the encoded icon, filled on first access of ChartInfoImage and reused by
        /// every instance.
        /// </summary>
        private static byte[] _ChartInfoImage = null;
        /// <summary>
        /// Extra width added to the highlight band, split evenly so the band extends 15 pixels past
        /// each end frequency.
        /// </summary>
        private const double _HighlightAnimationWidth = 30;
        /// <summary>
        /// Per-instance annotation created by the ChartInfo getter and discarded by
        /// HandleChartInfoLocation and Dispose.
        /// </summary>
        private ImageAnnotation _ChartInfo;
        #endregion
        #region Propertys
        public bool IsResponseSoftCurveVisible
        {
            get => (bool)this.GetValue(IsResponseSoftCurveVisibleProperty);
            set => this.SetValue(IsResponseSoftCurveVisibleProperty, value);
        }

        public bool IsResponseMediumCurveVisible
        {
            get => (bool)this.GetValue(IsResponseMediumCurveVisibleProperty);
            set => this.SetValue(IsResponseMediumCurveVisibleProperty, value);
        }

        public bool IsResponseLoudCurveVisible
        {
            get => (bool)this.GetValue(IsResponseLoudCurveVisibleProperty);
            set => this.SetValue(IsResponseLoudCurveVisibleProperty, value);
        }

        public bool IsTargetSoftCurveVisible
        {
            get => (bool)this.GetValue(IsTargetSoftCurveVisibleProperty);
            set => this.SetValue(IsTargetSoftCurveVisibleProperty, value);
        }

        public bool IsTargetMediumCurveVisible
        {
            get => (bool)this.GetValue(IsTargetMediumCurveVisibleProperty);
            set => this.SetValue(IsTargetMediumCurveVisibleProperty, value);
        }

        public bool IsTargetLoudCurveVisible
        {
            get => (bool)this.GetValue(IsTargetLoudCurveVisibleProperty);
            set => this.SetValue(IsTargetLoudCurveVisibleProperty, value);
        }

        public bool IsSatisfyLoudCurveVisible
        {
            get => (bool)this.GetValue(IsSatisfyLoudCurveVisibleProperty);
            set => this.SetValue(IsSatisfyLoudCurveVisibleProperty, value);
        }

        public bool IsSatisfyMediumCurveVisible
        {
            get => (bool)this.GetValue(IsSatisfyMediumCurveVisibleProperty);
            set => this.SetValue(IsSatisfyMediumCurveVisibleProperty, value);
        }

        public bool IsSatisfySoftCurveVisible
        {
            get => (bool)this.GetValue(IsSatisfySoftCurveVisibleProperty);
            set => this.SetValue(IsSatisfySoftCurveVisibleProperty, value);
        }

        public SolidColorBrush CurveHighLightBrush
        {
            get => (SolidColorBrush)this.GetValue(CurveHighLightBrushProperty);
            set => this.SetValue(CurveHighLightBrushProperty, value);
        }

        public List<int> HighLightedFrequencies
        {
            get => (List<int>)this.GetValue(HighLightedFrequenciesProperty);
            set => this.SetValue(HighLightedFrequenciesProperty, value);
        }

        public Direction? ChartInfoLocation
        {
            get => (Direction?)this.GetValue(ChartInfoLocationProperty);
            set => this.SetValue(ChartInfoLocationProperty, value);
        }

        public bool DisplayChartInfo
        {
            get => (bool)this.GetValue(DisplayChartInfoProperty);
            set => this.SetValue(DisplayChartInfoProperty, value);
        }

        public bool ShowChartInfo
        {
            get => (bool)GetValue(ShowChartInfoProperty);
            set => SetValue(ShowChartInfoProperty, value);
        }
        
        public Rect ChartInfoPlacementRectangle
        {
            get => (Rect)GetValue(ChartInfoPlacementRectangleProperty);
            set => this.SetValue(ChartInfoPlacementRectangleProperty, value);
        }
        #endregion
        #region Properties
        
        /// <summary>
        /// Builds the icon once: lays out a 25 by 25 Grid holding the Information geometry in
        /// black, paints it through a VisualBrush into a DrawingVisual, renders that into a 96 dpi
        /// Pbgra32 bitmap and encodes it as PNG bytes for OxyImage.
        /// </summary>
        private static byte[] ChartInfoImage
        {
            get
            {
                if (_ChartInfoImage == null)
                {
                    // Arrange without a parent window gives the detached Grid a real size; without
                    // it the VisualBrush would have nothing laid out to paint.
                    Grid container = new Grid { Width = _ChartInfoSize, Height = _ChartInfoSize };
                    container.Children.Add(new ContentControl { Content = Geometries.Information, Foreground = new SolidColorBrush(Colors.Black) });
                    container.BeginInit();
                    container.Arrange(new Rect(0, 0, _ChartInfoSize, _ChartInfoSize));
                    container.UpdateLayout();
                    container.EndInit();
                    RenderTargetBitmap bmp = new RenderTargetBitmap(_ChartInfoSize, _ChartInfoSize, 96, 96, PixelFormats.Pbgra32);
                    
                    VisualBrush sourceBrush = new VisualBrush(container);
                    if (sourceBrush == null)
                    {
                        throw new Exception("VisualBrush is null");
                    }
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();
                    drawingContext.DrawRectangle(sourceBrush, null, new Rect(0, 0, _ChartInfoSize, _ChartInfoSize));
                    drawingContext.Close();
                    bmp.Render(drawingVisual);

                    // OxyPlot's OxyImage takes encoded image bytes, so the WPF bitmap is converted
                    // to PNG rather than handed over directly.
                    var png = new PngBitmapEncoder();
                    using (MemoryStream imageStreamSource = new MemoryStream())
                    {
                        png.Frames.Add(BitmapFrame.Create(bmp));
                        png.Save(imageStreamSource);
                        _ChartInfoImage = imageStreamSource.ToArray();
                    }
                }

                return _ChartInfoImage;
            }
        }

        /// <summary>
        /// Getter with a side effect: on the first call with a location set and ShowChartInfo true
        /// it creates the annotation at the plot area's top-left and adds it to PlotModel; later
        /// calls return the cached instance.
        /// </summary>
        public ImageAnnotation ChartInfo
        {
            get
            {
                // Returns the cached value, which may be null, when there is no location, the icon
                // already exists or the icon is switched off.
                if (ChartInfoLocation == null || _ChartInfo != null || !ShowChartInfo)
                {
                    return _ChartInfo;
                }

                _ChartInfo = new ImageAnnotation
                {
                    ImageSource = new OxyImage(ChartInfoImage),
                    X = new PlotLength(0, PlotLengthUnit.RelativeToPlotArea),
                    Y = new PlotLength(0, PlotLengthUnit.RelativeToPlotArea),
                    Opacity = ChartInfoOpacity
                };
                // If PlotModel is null at this moment the annotation is still cached but belongs
                // to no model.
                PlotModel?.Annotations.Add(_ChartInfo);

                return _ChartInfo;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Runs once per chart thanks to IsChartInitialized; after base setup it syncs series
        /// visibility to the current flags and installs the point filter.
        /// </summary>
        internal override void InitializeChart()
        {
            if (!this.IsChartInitialized)
            {
                base.InitializeChart();

                this.RefreshCurvesVisibility();
                
                if (PlotModel != null)
                {
                    // From here on each point added to a series passes through
                    // CanPlotModelAddPoint, so hidden curves receive no points.
                    PlotModel.PreviewAddPoint = this.CanPlotModelAddPoint;
                }
            }
        }
        /// <summary>
        /// Point filter for the plot model: returns the point to keep it or null to drop it. Only
        /// GainSeries whose level and curve type match one of the nine flags are filtered; every
        /// other series, level or type keeps its points. Example: a Soft Target series with
        /// IsTargetSoftCurveVisible at its default false gets null for each point.
        /// </summary>
        private DataPoint? CanPlotModelAddPoint(LineSeries series, DataPoint point)
        {
            bool canAdd = true;
            var gainSeries = series as GainSeries;
            if (gainSeries != null)
            {
                if (gainSeries.InputLevel == InputLevel.Soft)
                {
                    if (gainSeries.CurveType == CurveType.ResponseCurve)
                    {
                        canAdd = this.IsResponseSoftCurveVisible;
                    }
                    else if (gainSeries.CurveType == CurveType.Target)
                    {
                        canAdd = this.IsTargetSoftCurveVisible;
                    }
                    else if (gainSeries.CurveType == CurveType.SatisfyGains)
                    {
                        canAdd = this.IsSatisfySoftCurveVisible;
                    }
                }
                else if (gainSeries.InputLevel == InputLevel.Medium)
                {
                    if (gainSeries.CurveType == CurveType.ResponseCurve)
                    {
                        canAdd = this.IsResponseMediumCurveVisible;
                    }
                    else if (gainSeries.CurveType == CurveType.Target)
                    {
                        canAdd = this.IsTargetMediumCurveVisible;
                    }
                    else if (gainSeries.CurveType == CurveType.SatisfyGains)
                    {
                        canAdd = this.IsSatisfyMediumCurveVisible;
                    }
                }
                else if (gainSeries.InputLevel == InputLevel.Loud)
                {
                    if (gainSeries.CurveType == CurveType.ResponseCurve)
                    {
                        canAdd = this.IsResponseLoudCurveVisible;
                    }
                    else if (gainSeries.CurveType == CurveType.Target)
                    {
                        canAdd = this.IsTargetLoudCurveVisible;
                    }
                    else if (gainSeries.CurveType == CurveType.SatisfyGains)
                    {
                        canAdd = this.IsSatisfyLoudCurveVisible;
                    }
                }
            }

            // The nullable result is how the plot model tells a kept point from a rejected one.
            return canAdd ? point : (DataPoint?)null;
        }

        /// <summary>
        /// Reconciles every curve's series with its visibility flag and refreshes the plot once at
        /// the end instead of per curve.
        /// </summary>
        protected void RefreshCurvesVisibility()
        {
            bool hasChanged = this.HandleCurveVisibleChanged(
                                                             this.IsResponseLoudCurveVisible,
                                                             CurveType.ResponseCurve,
                                                             InputLevel.Loud);

            // The call sits left of || hasChanged so it always runs; with the operands swapped, C#
            // short-circuiting would skip the remaining curves once one had changed.
            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsResponseMediumCurveVisible,
                                                        CurveType.ResponseCurve,
                                                        InputLevel.Medium) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsResponseSoftCurveVisible,
                                                        CurveType.ResponseCurve,
                                                        InputLevel.Soft) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsTargetLoudCurveVisible,
                                                        CurveType.Target,
                                                        InputLevel.Loud) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsTargetMediumCurveVisible,
                                                        CurveType.Target,
                                                        InputLevel.Medium) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsTargetSoftCurveVisible,
                                                        CurveType.Target,
                                                        InputLevel.Soft) || hasChanged;

            // The Satisfy curves are passed through HandleCurveVisibleChanged several times; after
            // the first pass the series already matches its flag, so later passes find nothing to
            // change.
            hasChanged = this.HandleCurveVisibleChanged(
                                                               this.IsSatisfyLoudCurveVisible,
                                                               CurveType.SatisfyGains,
                                                               InputLevel.Loud) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsSatisfyMediumCurveVisible,
                                                        CurveType.SatisfyGains,
                                                        InputLevel.Medium) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsSatisfySoftCurveVisible,
                                                        CurveType.SatisfyGains,
                                                        InputLevel.Soft) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                               this.IsSatisfyLoudCurveVisible,
                                                               CurveType.SatisfyGains,
                                                               InputLevel.Loud) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsSatisfyMediumCurveVisible,
                                                        CurveType.SatisfyGains,
                                                        InputLevel.Medium) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsSatisfySoftCurveVisible,
                                                        CurveType.SatisfyGains,
                                                        InputLevel.Soft) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                               this.IsSatisfyLoudCurveVisible,
                                                               CurveType.SatisfyGains,
                                                               InputLevel.Loud) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsSatisfyMediumCurveVisible,
                                                        CurveType.SatisfyGains,
                                                        InputLevel.Medium) || hasChanged;

            hasChanged = this.HandleCurveVisibleChanged(
                                                        this.IsSatisfySoftCurveVisible,
                                                        CurveType.SatisfyGains,
                                                        InputLevel.Soft) || hasChanged;

            // If any curve's visibility is changed, we need to refresh the chart
            if (hasChanged && this.IsLoaded)
                this.PlotModel?.Refresh();
        }

        /// <summary>
        /// Returns true only when a series actually changed state. It finds the first DomainCurve
        /// of the given type and input level, gets its series from the plot model, and treats the
        /// series as visible only if it is marked visible and also has points.
        /// </summary>
        private bool HandleCurveVisibleChanged(bool makeVisible, CurveType curveType, InputLevel inputLevel)
        {
            bool hasChanged = false;

            // With no Curves or no matching curve the method returns false and nothing changes.
            var curve = this.Curves?.OfType<DomainCurve>().FirstOrDefault(x => x.CurveType.Equals(curveType) && (x.SoundInputLevel == inputLevel));
            if (curve != null)
            {
                // GetCurveSeriesFromPlotModel returns null in this class, so here the method only
                // changes series when a subclass overrides that lookup.
                var gainSeries = this.GetCurveSeriesFromPlotModel(curve);
                if (gainSeries != null)
                {
                    bool hasChartSerieSomePoints = gainSeries.Points.Any();
                    // An empty series counts as hidden even if IsVisible is true, so showing a
                    // curve whose points were filtered out earlier still triggers a fill.
                    bool isSeriesVisible = gainSeries.IsVisible && hasChartSerieSomePoints;
                    if (isSeriesVisible != makeVisible)
                    {
                        // Points are loaded only on the way to visible; hiding an empty series
                        // finds isSeriesVisible already false and does nothing.
                        if (!hasChartSerieSomePoints)
                        {
                            this.AddCurvePointsToCorrespondingSeriesFor(curve);
                        }

                        gainSeries.IsVisible = makeVisible;
                        hasChanged = true;
                    }
                }
            }

            return hasChanged;
        }

        #region ChartInfoPosition
        /// <summary>
        /// Drops any existing icon so the ChartInfo getter rebuilds it for the new location, or
        /// returns null if the location is now null.
        /// </summary>
        protected virtual void HandleChartInfoLocation()
        {
            if (_ChartInfo != null)
            {
                PlotModel?.Annotations.Remove(_ChartInfo);
                _ChartInfo = null;
            }
            UpdateChartInfoPosition();
        }

        /// <summary>
        /// Places the icon one radius in from the plot area's top-left corner, then computes
        /// ChartInfoPlacementRectangle from a point 12.5 pixels left of and below the icon
        /// position, translated into this control's coordinates.
        /// </summary>
        private void UpdateChartInfoPosition()
        {
            var chartInfo = ChartInfo;
            var plotModel = PlotModel;
            if (chartInfo == null || plotModel == null)
            {
                // No icon or no plot model means nothing to place, and ChartInfoPlacementRectangle
                // keeps its last value.
                return;
            }

            bool isLeft = ChartInfoLocation.Value.Equals(Direction.Left);
            // 12.5 is half the 25-pixel icon size. Example: CornerRadius 5 and PlotAreaLeft 40
            // give radius 17.5 and x 57.5.
            double radius = CornerRadius + 12.5;
            double x = PlotAreaLeft + radius;
            double y = PlotAreaTop + radius;

            // The annotation is removed, moved and re-added with a forced refresh only when its
            // position actually differs, avoiding a redraw on every resize event.
            if (chartInfo.X.Value != x || chartInfo.Y.Value != y)
            {
                plotModel.Annotations.Remove(chartInfo);
                chartInfo.X = new PlotLength(x, PlotLengthUnit.RelativeToPlotArea);
                chartInfo.Y = new PlotLength(y, PlotLengthUnit.RelativeToPlotArea);
                plotModel.Annotations.Add(chartInfo);
                plotModel.Refresh(true);
            }
            
            double buffer = 12.5;
            x -= buffer;
            y += buffer;
            // If PlotView is not a FrameworkElement the translated point falls back to (0, 0).
            Point point = (PlotView as FrameworkElement)?.TranslatePoint(new Point(x, y), this) ?? default(Point);
            double displayRectLeft;
            double displayRectWidth;
            double displayRectTop = 0;
            double displayRectHeight = ActualHeight - point.Y;

            // For the left location the width bands choose the rectangle's X (stored in
            // displayRectTop). Example: point.X 40 and ActualWidth 800 give X = 40 + 400 - 12.5 =
            // 427.5 and width 760; ActualWidth 400 gives X 252.5 through the middle band.
            if (isLeft)
            {
                displayRectLeft = point.X;
                displayRectWidth = ActualWidth;
                if (displayRectWidth > 600)
                {
                    displayRectTop = displayRectLeft + displayRectWidth / 2 - buffer;
                }
                else if (displayRectWidth > 300)
                {
                    displayRectTop = displayRectLeft + displayRectWidth / 2 + buffer;
                }
                else
                {
                    displayRectTop = displayRectLeft * 2 + displayRectWidth / 2 + buffer;
                }
            }
            else
            {
                // For any other location the rectangle starts at the left edge and its width
                // reaches the icon's translated X.
                displayRectLeft = 0;
                displayRectWidth = point.X;
            }
            // Math.Max keeps width and height from going negative when the icon point lies outside
            // the control's actual size.
            ChartInfoPlacementRectangle = new Rect(displayRectTop, point.Y, Math.Max(0, displayRectWidth - displayRectLeft), Math.Max(0, displayRectHeight));
        }
        #endregion

        /// <summary>
        /// Returns null when ChartSeries is null; otherwise the GainSeries whose CurveType equals
        /// the given one.
        /// </summary>
        protected IEnumerable<LineSeries> GetGainChartSeries(CurveType curveType)
        {
            return ChartSeries?.OfType<GainSeries>().Where(s => curveType.Equals(s?.CurveType ?? 0));
        }

        /// <summary>
        /// A null list yields an empty sequence rather than an exception, because the Contains call
        /// falls back to false.
        /// </summary>
        protected IEnumerable<LineSeries> GetGainChartSeries(List<CurveType> curveTypes)
        {
            return ChartSeries?.OfType<GainSeries>().Where(s => curveTypes?.Contains(s?.CurveType ?? 0) ?? false);
        }

        /// <summary>
        /// Routes property changes: Curves goes to the base first and then resyncs visibility, each
        /// flag resyncs only its own curve, plot-area size and icon location move the icon, and
        /// unlisted properties go to the base. The listed non-Curves cases do not forward to
        /// base.OnPropertyChanged.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            bool hasChanged = false;
            switch (e.Property.Name)
            {
                case "Curves":
                    // The base handles the new curve set first so the series exist before
                    // visibility is reconciled against them.
                    base.OnPropertyChanged(e);

                    this.RefreshCurvesVisibility();
                    break;
                    
                case "HighLightedFrequencies":
                    // This path refreshes nothing itself; the highlight is a WPF overlay, not part
                    // of the plot model.
                    this.HighLightFrequencies();
                    break;

                case "IsResponseLoudCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsResponseLoudCurveVisible, CurveType.ResponseCurve, InputLevel.Loud);
                    break;

                case "IsResponseMediumCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsResponseMediumCurveVisible, CurveType.ResponseCurve, InputLevel.Medium);
                    break;

                case "IsResponseSoftCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsResponseSoftCurveVisible, CurveType.ResponseCurve, InputLevel.Soft);
                    break;

                case "IsTargetLoudCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsTargetLoudCurveVisible, CurveType.Target, InputLevel.Loud);
                    break;

                case "IsTargetMediumCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsTargetMediumCurveVisible, CurveType.Target, InputLevel.Medium);
                    break;

                case "IsTargetSoftCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsTargetSoftCurveVisible, CurveType.Target, InputLevel.Soft);
                    break;

                case "IsSatisfyLoudCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfyLoudCurveVisible, CurveType.SatisfyGains, InputLevel.Loud);
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfyLoudCurveVisible, CurveType.SatisfyGains, InputLevel.Loud) || hasChanged;
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfyLoudCurveVisible, CurveType.SatisfyGains, InputLevel.Loud) || hasChanged;
                    break;

                case "IsSatisfyMediumCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfyMediumCurveVisible, CurveType.SatisfyGains, InputLevel.Medium);
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfyMediumCurveVisible, CurveType.SatisfyGains, InputLevel.Medium) || hasChanged;
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfyMediumCurveVisible, CurveType.SatisfyGains, InputLevel.Medium) || hasChanged;
                    break;

                case "IsSatisfySoftCurveVisible":
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfySoftCurveVisible, CurveType.SatisfyGains, InputLevel.Soft);
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfySoftCurveVisible, CurveType.SatisfyGains, InputLevel.Soft) || hasChanged;
                    hasChanged = this.HandleCurveVisibleChanged(this.IsSatisfySoftCurveVisible, CurveType.SatisfyGains, InputLevel.Soft) || hasChanged;
                    break;
                case "PlotAreaHeight":
                case "PlotAreaWidth":
                    UpdateChartInfoPosition();
                    break;
                case "ChartInfoLocation":
                    this.HandleChartInfoLocation();
                    break;
                default:
                    base.OnPropertyChanged(e);
                    break;
            }

            // Only the visibility cases set hasChanged; the refresh is skipped before the control
            // is loaded.
            if (hasChanged && IsLoaded)
            {
                PlotModel?.Refresh();
            }
        }

        /// <summary>
        /// Left empty so this chart builds no series of its own in the base chart's setup.
        /// </summary>
        internal override void BuildChartSeries()
        {
        }

        /// <summary>
        /// Returning null makes HandleCurveVisibleChanged find no series for any curve at this
        /// level.
        /// </summary>
        internal override LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
        {
            return null;
        }

        /// <summary>
        /// Left empty so the base setup creates no plot model here.
        /// </summary>
        internal override void InitializePlotModel()
        {
        }

        /// <summary>
        /// Hit-tests the icon under the pointer with zero tolerance, sets DisplayChartInfo, and
        /// redraws only when the opacity actually changes, so plain mouse movement away from the
        /// icon costs no refresh.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (ChartInfoLocation == null || _ChartInfo == null)
            {
                return;
            }
            
            // The position is taken relative to PlotView so it is in the same pixel space OxyPlot
            // uses for ScreenPoint hit tests.
            var position = e.GetPosition(PlotView as FrameworkElement);
            var hit = _ChartInfo.HitTest(new HitTestArguments(new OxyPlot.ScreenPoint(position.X, position.Y), 0));

            DisplayChartInfo = hit?.Element == _ChartInfo;
            
            double newOpacity = DisplayChartInfo ? 1 : ChartInfoOpacity;
            if (_ChartInfo.Opacity != newOpacity)
            {
                _ChartInfo.Opacity = newOpacity;
                PlotModel?.Refresh();
            }
        }
        
        /// <summary>
        /// Clears DisplayChartInfo when the pointer leaves, since OnMouseMove is no longer called
        /// to do it.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            DisplayChartInfo = false;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// An empty or null list removes any current overlay; otherwise the band runs from the
        /// lowest frequency of at least 125 to the highest frequency. Example: {100, 250, 4000}
        /// gives 250 to 4000, with 100 ignored for the start.
        /// </summary>
        private void HighLightFrequencies()
        {
            if (HighLightedFrequencies == null || HighLightedFrequencies.Count == 0)
            {
                ClearOverlay();
                return;
            }

            // At least one entry must be 125 or more, because Min over an empty sequence throws
            // InvalidOperationException.
            short startFrequency = (short)HighLightedFrequencies.Where(x => x >= 125).Min();
            short endFrequency = (short)HighLightedFrequencies.Max();
            PerformHighlightAnimation(startFrequency, endFrequency);
        }

        /// <summary>
        /// Converts both frequencies to screen X and widens the span by the padding. Example:
        /// screen X 100 and 400 give width 300 + 30 = 330 and left 100 - 15 = 85. With no PlotModel
        /// nothing is drawn.
        /// </summary>
        private void PerformHighlightAnimation(short startFrequency, short endFrequency)
        {
            if (this.PlotModel != null)
            {
                var start = DataPointToScreenPoint(new DataPoint(startFrequency, 0));
                var end = DataPointToScreenPoint(new DataPoint(endFrequency, 0));
                double width = Math.Abs(end.X - start.X) + _HighlightAnimationWidth;
                double left = start.X - _HighlightAnimationWidth / 2;

                Border highLightBorder = CreateHighLightBorder(width, left);
                AddOverlay(highLightBorder);

                HighLightAnimator animator = new HighLightAnimator { AnimationTarget = highLightBorder };
                animator.Complete += Animator_Complete;
                animator.Animate();
            }
        }

        /// <summary>
        /// Unsubscribes first so the animator is not kept alive by this chart, then removes the
        /// overlay and empties the list.
        /// </summary>
        private void Animator_Complete(object sender, EventArgs e)
        {
            HighLightAnimator animator = sender as HighLightAnimator;
            animator.Complete -= Animator_Complete;
            ClearOverlay();
            // Clearing in place does not reassign the property, so no property change fires and
            // HighLightFrequencies is not re-entered.
            HighLightedFrequencies?.Clear();
        }

        /// <summary>
        /// Left alignment plus a TranslateTransform positions the band by pixel offset; with no
        /// Height set the Border takes the height its container gives it.
        /// </summary>
        private Border CreateHighLightBorder(double width, double left)
        {
            return new Border
            {
                Width = width,
                Background = CurveHighLightBrush,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                RenderTransform = new TranslateTransform(left, 0)
            };
        }
        
        /// <summary>
        /// Releases the reference after base cleanup; the next ChartInfo access may create a new
        /// annotation.
        /// </summary>
        public override void Dispose()
        {   
            base.Dispose();
            _ChartInfo = null;
        }
        #endregion
    }
}
