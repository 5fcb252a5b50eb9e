using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    /// <summary>
    /// The tick bar labels.
    /// </summary>
    public class TickBarLabels : ContentControl
    {
        /// <summary>
        /// The ellipses.
        /// </summary>
        private const string ELLIPSES = "...";

        /// <summary>
        /// The refresh threshold delta.
        /// </summary>
        private const double REFRESH_THRESHOLD_DELTA = 2.0d;

        /// <summary>
        /// The labels with positioning property key.
        /// </summary>
        private static readonly DependencyPropertyKey LabelsWithPositioningKey = DependencyProperty.RegisterReadOnly("LabelsWithPositioning", typeof(ObservableCollection<Tuple<ObjectName, Thickness, int, bool>>), typeof(TickBarLabels), new PropertyMetadata(null));

        /// <summary>
        /// The labels with positioning property.
        /// </summary>
        public static readonly DependencyProperty LabelsWithPositioningProperty = LabelsWithPositioningKey.DependencyProperty;

        /// <summary>
        /// The label space available property key.
        /// </summary>
        private static readonly DependencyPropertyKey AvailableSpacePerLabelKey = DependencyProperty.RegisterReadOnly("AvailableSpacePerLabel", typeof(double), typeof(TickBarLabels), new PropertyMetadata(0.0d));

        /// <summary>
        /// The available space per label property.
        /// </summary>
        public static readonly DependencyProperty AvailableSpacePerLabelProperty = AvailableSpacePerLabelKey.DependencyProperty;

        /// <summary>
        /// The labels property.
        /// </summary>
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register("Labels", typeof(ObservableCollection<ObjectName>), typeof(TickBarLabels), new PropertyMetadata(OnRefresh));

        /// <summary>
        /// The orientation property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(TickBarLabels), new PropertyMetadata(OnRefreshMaxSize));

        /// <summary>
        /// The minimum property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(TickBarLabels), new PropertyMetadata(0.0d, OnRefreshLabels, CoerceMinimum));

        /// <summary>
        /// The maximum property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(TickBarLabels), new PropertyMetadata(0.0d, OnRefreshLabels, CoerceMaximum));

        /// <summary>
        /// The tick frequency property.
        /// </summary>
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency", typeof(double), typeof(TickBarLabels), new PropertyMetadata(OnRefreshLabels));

        /// <summary>
        /// The maximum lines property.
        /// </summary>
        public static readonly DependencyProperty MaximumLinesProperty = DependencyProperty.Register("MaximumLines", typeof(int), typeof(TickBarLabels), new PropertyMetadata(2, OnRefreshMaxSize, CoerceMaximumLines));

        /// <summary>
        /// The bold value index property.
        /// </summary>
        public static readonly DependencyProperty BoldValueIndexProperty = DependencyProperty.Register("BoldValueIndex", typeof(int), typeof(TickBarLabels), new PropertyMetadata(OnRefreshLabels));

        /// <summary>
        /// This brush is registered with no metadata, so changing it triggers no refresh or
        /// relayout.
        /// </summary>
        public static readonly DependencyProperty ForegroundHoverProperty = DependencyProperty.Register(nameof(ForegroundHover), typeof(Brush), typeof(TickBarLabels));

        /// <summary>
        /// Initializes static members of the <see cref="TickBarLabels"/> class.
        /// </summary>
        static TickBarLabels()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TickBarLabels), new FrameworkPropertyMetadata(typeof(TickBarLabels)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TickBarLabels"/> class.
        /// </summary>
        public TickBarLabels()
            : base()
        {
            // Turning off pixel snapping and layout rounding keeps the fractional label offsets
            // computed below, so labels stay aligned with the ticks.
            this.SnapsToDevicePixels = false;
            this.UseLayoutRounding = false;

            // Layout work waits until the control is loaded, because every refresh path checks
            // IsLoaded and needs real ActualWidth and DPI values.
            this.Loaded += this.TickBarLabels_Loaded;
            this.Unloaded += this.TickBarLabels_Unloaded;
        }

        /// <summary>
        /// Gets or sets the labels with positioning.
        /// </summary>
        public ObservableCollection<Tuple<ObjectName, Thickness, int, bool>> LabelsWithPositioning
        {
            get
            {
                return (ObservableCollection<Tuple<ObjectName, Thickness, int, bool>>)this.GetValue(LabelsWithPositioningProperty);
            }

            protected set
            {
                this.SetValue(LabelsWithPositioningKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the available space per label.
        /// </summary>
        public double AvailableSpacePerLabel
        {
            get
            {
                return (double)this.GetValue(AvailableSpacePerLabelProperty);
            }

            protected set
            {
                this.SetValue(AvailableSpacePerLabelKey, value);
            }
        }

        /// <summary>
        /// Gets or sets labels.
        /// </summary>
        public ObservableCollection<ObjectName> Labels
        {
            get
            {
                return (ObservableCollection<ObjectName>)this.GetValue(LabelsProperty);
            }

            set
            {
                this.SetValue(LabelsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets orientation.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return (Orientation)this.GetValue(OrientationProperty);
            }

            set
            {
                this.SetValue(OrientationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets minimum.
        /// </summary>
        public double Minimum
        {
            get
            {
                return (double)this.GetValue(MinimumProperty);
            }

            set
            {
                this.SetValue(MinimumProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets maximum.
        /// </summary>
        public double Maximum
        {
            get
            {
                return (double)this.GetValue(MaximumProperty);
            }

            set
            {
                this.SetValue(MaximumProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets tick frequency.
        /// </summary>
        public double TickFrequency
        {
            get
            {
                return (double)this.GetValue(TickFrequencyProperty);
            }

            set
            {
                this.SetValue(TickFrequencyProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets maximum lines.
        /// </summary>
        public int MaximumLines
        {
            get
            {
                return (int)this.GetValue(MaximumLinesProperty);
            }

            set
            {
                this.SetValue(MaximumLinesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets bold value index.
        /// </summary>
        public int BoldValueIndex
        {
            get
            {
                return (int)this.GetValue(BoldValueIndexProperty);
            }

            set
            {
                this.SetValue(BoldValueIndexProperty, value);
            }
        }

        public Brush ForegroundHover
        {
            get
            {
                return (Brush)this.GetValue(ForegroundHoverProperty);
            }

            set
            {
                this.SetValue(ForegroundHoverProperty, value);
            }
        }

        /// <summary>
        /// On refresh.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnRefresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Labels is the only property that uses this callback, so replacing the collection
            // recomputes both the size cap and the positions. Changes to items inside the
            // collection do not raise it.
            if (d is TickBarLabels tickBarLabels)
            {
                tickBarLabels.Refresh();
            }
        }

        /// <summary>
        /// On refresh labels.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnRefreshLabels(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TickBarLabels tickBarLabels)
            {
                tickBarLabels.RefreshLabels();
            }
        }

        /// <summary>
        /// On refresh max size.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void OnRefreshMaxSize(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TickBarLabels tickBarLabels)
            {
                tickBarLabels.RefreshMaxSize();
            }
        }

        /// <summary>
        /// Coerce minimum.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object? CoerceMinimum(DependencyObject d, object value)
        {
            // If a new minimum exceeds the current maximum, the old minimum is kept instead of the
            // new value.
            var baseValue = (double)value;

            if (d is TickBarLabels tickbarLabels)
            {
                if (baseValue > tickbarLabels.Maximum)
                {
                    baseValue = tickbarLabels.Minimum;
                }
            }

            return baseValue;
        }

        /// <summary>
        /// Coerce maximum.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object? CoerceMaximum(DependencyObject d, object value)
        {
            var baseValue = (double)value;

            if (d is TickBarLabels tickbarLabels)
            {
                // If a new maximum is below the current minimum, the old maximum is kept.
                if (baseValue < tickbarLabels.Minimum)
                {
                    baseValue = tickbarLabels.Maximum;
                }
            }

            return baseValue;
        }

        /// <summary>
        /// Coerce maximum lines.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private static object CoerceMaximumLines(DependencyObject d, object value)
        {
            var baseValue = (int)value;

            // Negative line counts become 0, which would collapse the measured extent in
            // RefreshMaxSize to zero.
            if (baseValue < 0)
            {
                baseValue = 0;
            }

            return baseValue;
        }

        /// <summary>
        /// On render size changed.
        /// </summary>
        /// <param name="sizeInfo">
        /// Size info.
        /// </param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Only a change along the slider axis moves the labels. A change in the cross-axis
            // size is ignored.
            if ((this.Orientation == Orientation.Horizontal && sizeInfo.WidthChanged) || (this.Orientation == Orientation.Vertical && sizeInfo.HeightChanged))
            {
                this.RefreshLabels();
            }
        }

        /// <summary>
        /// Refresh.
        /// </summary>
        private void Refresh()
        {
            // Before Loaded this does nothing; the Loaded handler performs the first label pass.
            if (this.IsLoaded)
            {
                this.RefreshMaxSize();
                this.RefreshLabels();
            }
        }

        /// <summary>
        /// Refresh max size.
        /// </summary>
        private void RefreshMaxSize()
        {
            // All labels are joined and measured as one string, so the line height reflects the
            // whole set. Each null label contributes nothing to the joined text.
            if (this.IsLoaded && this.Labels != null && this.Labels.Count > 0)
            {
                var combinedString = new System.Text.StringBuilder();
                foreach (var label in this.Labels)
                {
                    combinedString.Append(label?.StringValue);
                }

                var textSize = this.GetTextSize(combinedString.ToString());

                if (this.Orientation == Orientation.Horizontal)
                {
                    this.MaxWidth = double.PositiveInfinity;
                    // The cap is line height times MaximumLines, rounded up. For example, a 15.96
                    // px line with 2 lines gives MaxHeight 32.
                    this.MaxHeight = Math.Ceiling(textSize.Height * this.MaximumLines);
                }
                else
                {
                    this.MaxWidth = Math.Ceiling(textSize.Width * this.MaximumLines);
                    this.MaxHeight = double.PositiveInfinity;
                }
            }
        }

        /// <summary>
        /// Refresh labels.
        /// </summary>
        private void RefreshLabels()
        {
            // Property changes and visibility events may arrive off the UI thread. The work is
            // re-posted to the dispatcher because measuring text and reading ActualWidth need the
            // owning thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(() => this.RefreshLabels());
                return;
            }

            if (this.IsLoaded && this.Labels != null && this.Labels.Count > 0)
            {
                var newLabelsWithPositioning = new ObservableCollection<Tuple<ObjectName, Thickness, int, bool>>();
                var thumbSize = this.GetThumbSize();
                var halfThumbWidth = thumbSize.IsEmpty ? 0 : thumbSize.Width * 0.5;
                // With n labels there are n-1 gaps. For example, 400 px and 5 labels give 100 px
                // between ticks; a single label gets 0.
                var seperatorLength = this.Labels.Count > 1 ? this.ActualWidth / (this.Labels.Count - 1) : 0;

                if (seperatorLength < 0)
                {
                    seperatorLength = 0;
                }

                // Each label gets its equal share minus 2 px per label as a margin. For example,
                // 400 px and 5 labels give floor(80 - 10) = 70 px.
                var horizontalSpacePerLabel = Math.Floor((this.ActualWidth / this.Labels.Count) - (this.Labels.Count * 2));

                if (horizontalSpacePerLabel < 0)
                {
                    horizontalSpacePerLabel = 0;
                }

                var lastLabelIndex = this.Labels.Count - 1;
                var needsToRefreshLabels = false;
                var index = 0;

                // tick advances by TickFrequency while index advances by 1, and index reads
                // Labels. A frequency above 1 skips ticks but not labels. The loop also stops once
                // index reaches the end of Labels, so a frequency of zero, below zero or below 1
                // cannot read past it.
                for (double tick = 0; tick < this.Labels.Count && index < this.Labels.Count; index++, tick = tick + this.TickFrequency)
                {
                    var name = this.Labels[index] ?? new ObjectName(-1, string.Empty);

                    var labelSize = this.GetTextSize(this.GetSubStringForWidth(name.StringValue, horizontalSpacePerLabel));

                    // The box width is clamped to the available space, so truncated text never
                    // reports a width wider than its slot.
                    if (horizontalSpacePerLabel < labelSize.Width)
                    {
                        labelSize.Width = horizontalSpacePerLabel;
                    }

                    double offsetLabelPosition;

                    // The first label is pinned to the left edge rather than centred, so it cannot
                    // overhang the start.
                    if (index == 0)
                    {
                        offsetLabelPosition = 0;
                    }
                    else if (index == lastLabelIndex)
                    {
                        // The last label is right-aligned against the end, inset by half a thumb
                        // width.
                        offsetLabelPosition = this.ActualWidth - labelSize.Width - halfThumbWidth;
                    }
                    else
                    {
                        // Middle labels are centred on their tick and nudged by half the thumb
                        // width. For example, with 100 px gaps at tick 2, a 40 px label and a 20
                        // px thumb, the offset is 200 - 10 = 190.
                        offsetLabelPosition = (seperatorLength * tick) - ((labelSize.Width * 0.5) - halfThumbWidth);
                    }

                    var newLabelWithPosition = new Tuple<ObjectName, Thickness, int, bool>(name, new Thickness(Math.Floor(offsetLabelPosition), 0, 0, 0), index, this.BoldValueIndex == index);

                    newLabelsWithPositioning.Add(newLabelWithPosition);

                    // A new collection is published only if some label moved more than
                    // REFRESH_THRESHOLD_DELTA px, changed its name or bold state, has no earlier
                    // entry, or the label count changed. This avoids rebinding for tiny resize
                    // jitter.
                    var previousLabelWithPosition = this.LabelsWithPositioning != null && index < this.LabelsWithPositioning.Count ? this.LabelsWithPositioning[index] : null;

                    if (!(previousLabelWithPosition == null || previousLabelWithPosition.Item2 == null))
                    {
                        if (!(Math.Abs(previousLabelWithPosition.Item2.Left - newLabelWithPosition.Item2.Left) > REFRESH_THRESHOLD_DELTA) && object.Equals(previousLabelWithPosition.Item1, newLabelWithPosition.Item1) && previousLabelWithPosition.Item4 == newLabelWithPosition.Item4)
                        {
                            continue;
                        }
                    }

                    needsToRefreshLabels = true;
                }

                if (this.LabelsWithPositioning == null || this.LabelsWithPositioning.Count != newLabelsWithPositioning.Count)
                {
                    needsToRefreshLabels = true;
                }

                // The space per label is published on every pass, even when the positions stay
                // unchanged.
                this.AvailableSpacePerLabel = horizontalSpacePerLabel;

                if (needsToRefreshLabels)
                {
                    this.LabelsWithPositioning = newLabelsWithPositioning;
                }
            }
        }

        /// <summary>
        /// Handles loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TickBarLabels_Loaded(object sender, RoutedEventArgs e)
        {
            this.Refresh();
            // The handler subscribes on Loaded and unsubscribes on Unloaded, so a reloaded control
            // does not end up with duplicate handlers.
            this.SubscribeToEvents();
        }

        /// <summary>
        /// Handles unloaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TickBarLabels_Unloaded(object sender, RoutedEventArgs e)
        {
            this.UnsubscribeToEvents();
        }

        /// <summary>
        /// Subscribe to events.
        /// </summary>
        private void SubscribeToEvents()
        {
            this.IsVisibleChanged += this.OnIsVisibleChanged;
        }

        /// <summary>
        /// Unsubscribe to events.
        /// </summary>
        private void UnsubscribeToEvents()
        {
            this.IsVisibleChanged -= this.OnIsVisibleChanged;
        }

        /// <summary>
        /// Gets thumb size.
        /// </summary>
        /// <returns>
        /// The <see cref="Size"/>.
        /// </returns>
        private Size GetThumbSize()
        {
            var size = Size.Empty;

            if (this.Parent is FrameworkElement frameworkElement)
            {
                // The thumb is found only when the parent is templated by a Slider. Otherwise
                // Size.Empty is returned, and its Width is negative infinity, not zero.
                if (frameworkElement.TemplatedParent is Slider slider)
                {
                    if (slider.Template.FindName("PART_Thumb", slider) is Thumb thumb)
                    {
                        size = new Size(thumb.ActualWidth, thumb.ActualHeight);
                    }
                }
            }

            return size;
        }

        /// <summary>
        /// Gets text size.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="Size"/>.
        /// </returns>
        private Size GetTextSize(string text)
        {
            // Only the width and height are used, so the brush passed here does not affect the
            // result.
            FormattedText formattedText = new FormattedText(text, System.Windows.Application.Current.Dispatcher.Thread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.BorderBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Gets sub string.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <param name="width">
        /// The width.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetSubStringForWidth(string text, double width)
        {
            var result = string.Empty;

            if (width > 0)
            {
                FormattedText ellipseText = new FormattedText(ELLIPSES, System.Windows.Application.Current.Dispatcher.Thread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                var appendedEllipses = false;
                // Characters are removed from the end one at a time until the text fits. Once
                // anything has been dropped, the fit test includes the ellipsis width.
                var index = text.Length;
                while (index > 0)
                {
                    result = text.Substring(0, index);

                    FormattedText formattedText = new FormattedText(result, System.Windows.Application.Current.Dispatcher.Thread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                    // If the full text fits, it is returned unchanged with no ellipsis.
                    if (!appendedEllipses && formattedText.Width <= width)
                    {
                        break;
                    }

                    if (appendedEllipses && formattedText.Width + (ellipseText.Width) <= width)
                    {
                        result = result + ELLIPSES;
                        break;
                    }

                    index--;
                    appendedEllipses = true;
                }
            }

            // The result is empty when the width is zero or below, or when even one character plus
            // the ellipsis does not fit. In that last case the loop exits with result still set to
            // the single leading character.
            return result;
        }

        /// <summary>
        /// Executes when IsVisibleChanged.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="DependencyPropertyChangedEventArgs"/>.
        /// </param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change from hidden to visible triggers a refresh, since layout done while
            // hidden may have used stale sizes. The refresh is deferred so that layout can run
            // first.
            if (e.OldValue is bool && e.NewValue is bool && !(bool)e.OldValue && (bool)e.NewValue)
            {
                this.Dispatcher.BeginInvoke(() => this.RefreshLabels());
            }
        }
    }
}
