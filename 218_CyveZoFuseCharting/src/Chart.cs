/*
 * A WPF items control that places its items in a single Grid and converts pointer positions over a
 * templated plot area into chart coordinates. Axis ranges, mapping modes and orientations are
 * dependency properties whose callbacks keep them consistent: changing a mapping mode re-coerces
 * that axis's minimum, and changing a minimum re-coerces the maximum. When the template supplies
 * an element named PART_PlotArea, OnApplyTemplate hooks its enter and leave events. The mouse
 * overrides then call GetLogicalPoint, which configures a linear or logarithmic axis for each
 * direction and converts the pointer position before bubbling routed events are raised. Mouse
 * tracking also stores the last converted position in the read-only MouseOverX and MouseOverY
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CyveZo.Fuse.Charting
{
    /// <summary>
    /// Declares the template contract: a control template may provide a FrameworkElement named
    /// PART_PlotArea. Without it the chart still renders its items, but no plot-area or logical
    /// mouse events are raised, because every mouse override checks for this element first.
    /// </summary>
    [TemplatePart(Name = PlotAreaName, Type = typeof (FrameworkElement))]
    public class Chart : ItemsControl, IPlottable
    {
        /// <summary>
        /// Part name looked up in OnApplyTemplate. Protected so derived charts and their templates
        /// refer to the same name.
        /// </summary>
        protected const string PlotAreaName = "PART_PlotArea";

        /// <summary>
        /// Plot area taken from the current template. It stays null until a template containing the
        /// part is applied, and the mouse overrides test for null before using it.
        /// </summary>
        private FrameworkElement _PlotArea;
        /// <summary>
        /// Four axis objects, one linear and one logarithmic per direction, are created once per
        /// chart. GetLogicalPoint picks one of each pair by mapping mode and rewrites its bounds on
        /// every call, so these objects hold no lasting state of their own.
        /// </summary>
        private readonly IRangeAxis _LinearXAxis;
        private readonly IRangeAxis _LinearYAxis;
        private readonly IRangeAxis _LogarithmicXAxis;
        private readonly IRangeAxis _LogarithmicYAxis;

        /// <summary>
        /// Bubbling event raised from OnMouseMove with the pointer position already converted to
        /// logical x and y. It is raised only while IsMouseTrackingEnabled is true and the pointer
        /// is over the plot area.
        /// </summary>
        public static readonly RoutedEvent MouseTrackingEvent =
            EventManager.RegisterRoutedEvent("MouseTracking", RoutingStrategy.Bubble,
                                             typeof (LogicalMouseEventHandler),
                                             typeof (Chart));

        /// <summary>
        /// Bubbling event for a button released over the plot area, carrying the button and the
        /// logical coordinates. Unlike MouseTracking it does not depend on IsMouseTrackingEnabled.
        /// </summary>
        public static readonly RoutedEvent LogicalMouseButtonUpEvent =
            EventManager.RegisterRoutedEvent("LogicalMouseButtonUp", RoutingStrategy.Bubble,
                                             typeof (LogicalMouseButtonEventHandler),
                                             typeof (Chart));

        /// <summary>
        /// Bubbling event for a button pressed over the plot area. It is raised from OnMouseDown
        /// under the same conditions as LogicalMouseButtonUp.
        /// </summary>
        public static readonly RoutedEvent LogicalMouseButtonDownEvent =
            EventManager.RegisterRoutedEvent("LogicalMouseButtonDown", RoutingStrategy.Bubble,
                                             typeof (LogicalMouseButtonEventHandler),
                                             typeof (Chart));

        /// <summary>
        /// Uses the plain MouseEventHandler, so handlers receive ordinary mouse arguments with no
        /// logical coordinates. The event is raised when the pointer enters PART_PlotArea.
        /// </summary>
        public static readonly RoutedEvent PlotAreaMouseEnterEvent =
            EventManager.RegisterRoutedEvent("PlotAreaMouseEnter", RoutingStrategy.Bubble,
                                             typeof (MouseEventHandler),
                                             typeof (Chart));

        /// <summary>
        /// Counterpart of PlotAreaMouseEnter, raised when the pointer leaves PART_PlotArea.
        /// </summary>
        public static readonly RoutedEvent PlotAreaMouseLeaveEvent =
            EventManager.RegisterRoutedEvent("PlotAreaMouseLeave", RoutingStrategy.Bubble,
                                             typeof (MouseEventHandler),
                                             typeof (Chart));

        /// <summary>
        /// Lower bound of the y axis, with a default of 0. Its change callback re-coerces YMaximum,
        /// and its coerce callback raises non-positive values to 1 while the y axis is logarithmic.
        /// </summary>
        public static readonly DependencyProperty YMinimumProperty =
            DependencyProperty.Register("YMinimum",
                                        typeof (double),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(0.0,
                                                                      OnYMinimumChanged,
                                                                      CoerceYMinimumValue));

        /// <summary>
        /// Upper bound of the y axis, with a default of 100. It has no change callback, so setting
        /// it never affects YMinimum. Its coerce callback only keeps it from falling below
        /// YMinimum.
        /// </summary>
        public static readonly DependencyProperty YMaximumProperty =
            DependencyProperty.Register("YMaximum",
                                        typeof (double),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(100.0,
                                                                      null,
                                                                      CoerceYMaximumValue));

        /// <summary>
        /// Default is Linear. A change re-coerces YMinimum, which may in turn re-coerce YMaximum.
        /// </summary>
        public static readonly DependencyProperty YMappingModeProperty =
            DependencyProperty.Register("YMappingMode",
                                        typeof (MappingMode),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(MappingMode.Linear,
                                                                      OnYMappingModeChanged));

        /// <summary>
        /// Default is BottomToTop. The coerce callback turns horizontal orientations into vertical
        /// ones, so the y axis always holds a vertical direction.
        /// </summary>
        public static readonly DependencyProperty YOrientationProperty =
            DependencyProperty.Register("YOrientation",
                                        typeof (AxisOrientation),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(AxisOrientation.BottomToTop,
                                                                      null,
                                                                      CoerceYOrientationValue));

        /// <summary>
        /// Lower bound of the x axis. It mirrors YMinimum, with its own change and coerce callbacks
        /// tied to XMappingMode and XMaximum.
        /// </summary>
        public static readonly DependencyProperty XMinimumProperty =
            DependencyProperty.Register("XMinimum",
                                        typeof (double),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(0.0,
                                                                      OnXMinimumChanged,
                                                                      CoerceXMinimumValue));

        /// <summary>
        /// Upper bound of the x axis. Like YMaximum, it is only clamped so it never falls below
        /// XMinimum.
        /// </summary>
        public static readonly DependencyProperty XMaximumProperty =
            DependencyProperty.Register("XMaximum",
                                        typeof (double),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(100.0,
                                                                      null,
                                                                      CoerceXMaximumValue));

        /// <summary>
        /// Default is Linear. A change re-coerces XMinimum, and through it XMaximum.
        /// </summary>
        public static readonly DependencyProperty XMappingModeProperty =
            DependencyProperty.Register("XMappingMode",
                                        typeof (MappingMode),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(MappingMode.Linear,
                                                                      OnXMappingModeChanged));

        /// <summary>
        /// Default is LeftToRight. Coercion turns vertical orientations into horizontal ones.
        /// </summary>
        public static readonly DependencyProperty XOrientationProperty =
            DependencyProperty.Register("XOrientation",
                                        typeof (AxisOrientation),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(AxisOrientation.LeftToRight,
                                                                      null,
                                                                      CoerceXOrientationValue));

        /// <summary>
        /// Each gridline property gets its own empty collection that has been frozen. A frozen
        /// collection cannot be changed, so calling Add on the default throws; assign a new
        /// DoubleCollection instead. No code in this class reads these positions.
        /// </summary>
        public static readonly DependencyProperty MajorGridlinesXProperty =
            DependencyProperty.Register("MajorGridlinesX",
                                        typeof (DoubleCollection),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(GetFrozenDoubleCollection()));

        public static readonly DependencyProperty MajorGridlinesYProperty =
            DependencyProperty.Register("MajorGridlinesY",
                                        typeof (DoubleCollection),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(GetFrozenDoubleCollection()));

        public static readonly DependencyProperty MinorGridlinesXProperty =
            DependencyProperty.Register("MinorGridlinesX",
                                        typeof (DoubleCollection),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(GetFrozenDoubleCollection()));

        public static readonly DependencyProperty MinorGridlinesYProperty =
            DependencyProperty.Register("MinorGridlinesY",
                                        typeof (DoubleCollection),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(GetFrozenDoubleCollection()));

        /// <summary>
        /// Brushes.Gray is a frozen shared brush, so it can safely serve as a default value for
        /// every chart instance.
        /// </summary>
        public static readonly DependencyProperty MajorGridlinesStrokeProperty =
            DependencyProperty.Register("MajorGridlinesStroke",
                                        typeof (Brush),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(Brushes.Gray));

        public static readonly DependencyProperty MajorGridlinesStrokeThicknessProperty =
            DependencyProperty.Register("MajorGridlinesStrokeThickness",
                                        typeof (double),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// The empty default dash array makes WPF draw a solid line for any stroke bound to it.
        /// </summary>
        public static readonly DependencyProperty MajorGridlinesStrokeDashArrayProperty =
            DependencyProperty.Register("MajorGridlinesStrokeDashArray",
                                        typeof (DoubleCollection),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(GetFrozenDoubleCollection()));

        public static readonly DependencyProperty MinorGridlinesStrokeProperty =
            DependencyProperty.Register("MinorGridlinesStroke",
                                        typeof (Brush),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(Brushes.Gray));

        public static readonly DependencyProperty MinorGridlinesStrokeThicknessProperty =
            DependencyProperty.Register("MinorGridlinesStrokeThickness",
                                        typeof (double),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(1.0));

        public static readonly DependencyProperty MinorGridlinesStrokeDashArrayProperty =
            DependencyProperty.Register("MinorGridlinesStrokeDashArray",
                                        typeof (DoubleCollection),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(GetFrozenDoubleCollection()));

        /// <summary>
        /// Both label collections default to null, and this class never enumerates them. Code that
        /// consumes them must handle the null case.
        /// </summary>
        public static readonly DependencyProperty XAxisLabelsProperty =
            DependencyProperty.Register("XAxisLabels",
                                        typeof (IEnumerable<AxisLabel>), typeof (Chart),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty YAxisLabelsProperty =
            DependencyProperty.Register("YAxisLabels",
                                        typeof(IEnumerable<AxisLabel>), typeof (Chart),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Templates for rendering axis labels. Both are null by default and are not applied
        /// anywhere in this class.
        /// </summary>
        public static readonly DependencyProperty XAxisLabelTemplateProperty =
            DependencyProperty.Register("XAxisLabelTemplate",
                                        typeof(DataTemplate), typeof (Chart),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty YAxisLabelTemplateProperty =
            DependencyProperty.Register("YAxisLabelTemplate",
                                        typeof(DataTemplate), typeof(Chart),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Axis titles are whole elements rather than strings, so any content can be supplied. Both
        /// default to null.
        /// </summary>
        public static readonly DependencyProperty XAxisTitleProperty =
            DependencyProperty.Register("XAxisTitle",
                                        typeof (FrameworkElement), typeof (Chart),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty YAxisTitleProperty =
            DependencyProperty.Register("YAxisTitle",
                                        typeof (FrameworkElement), typeof (Chart),
                                        new FrameworkPropertyMetadata(null));


        /// <summary>
        /// Legend elements for each axis, with a default of null. This class does not read them.
        /// </summary>
        public static readonly DependencyProperty XAxisLegendProperty =
            DependencyProperty.Register("XAxisLegend",
                                        typeof(FrameworkElement), typeof(Chart),
                                        new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty YAxisLegendProperty =
            DependencyProperty.Register("YAxisLegend",
                                        typeof(FrameworkElement), typeof(Chart),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Plain boolean property with no callbacks, defaulting to false. Nothing in this class
        /// reads it.
        /// </summary>
        public static readonly DependencyProperty IsNordicProperty =
            DependencyProperty.Register("IsNordic",
                                        typeof(bool),
                                        typeof(Chart),
                                        new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The key is private, so only this class and its subclasses (through SetMouseOverX) can
        /// write the value. The NaN default means no position has been recorded yet.
        /// </summary>
        private static readonly DependencyPropertyKey MouseOverXPropertyKey =
            DependencyProperty.RegisterReadOnly("MouseOverX",
                                                typeof (double),
                                                typeof (Chart),
                                                new FrameworkPropertyMetadata(double.NaN));

        /// <summary>
        /// Public read-only identifier that outside code can read or bind to, but not write.
        /// </summary>
        public static readonly DependencyProperty MouseOverXProperty = MouseOverXPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey MouseOverYPropertyKey =
            DependencyProperty.RegisterReadOnly("MouseOverY",
                                                typeof (double),
                                                typeof (Chart),
                                                new FrameworkPropertyMetadata(double.NaN));

        /// <summary>
        /// Same pattern as MouseOverX. It stays NaN until the first tracked move over the plot
        /// area.
        /// </summary>
        public static readonly DependencyProperty MouseOverYProperty = MouseOverYPropertyKey.DependencyProperty;

        /// <summary>
        /// Default is false. It gates only OnMouseMove: the tracking event and the
        /// MouseOverX/MouseOverY updates. Button and enter/leave events are raised regardless.
        /// </summary>
        public static readonly DependencyProperty IsMouseTrackingEnabledProperty =
            DependencyProperty.Register("IsMouseTrackingEnabled",
                                        typeof (bool),
                                        typeof (Chart),
                                        new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Holds a crosshairs object for the template to use. Its default is null and this class
        /// does not read it.
        /// </summary>
        public static readonly DependencyProperty CrosshairsProperty =
            DependencyProperty.Register("Crosshairs",
                                        typeof (Crosshairs),
                                        typeof (Chart), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Default is Hidden, so crosshairs are not visible until a style or caller changes it.
        /// This class does not read the value.
        /// </summary>
        public static readonly DependencyProperty CrosshairsVisibilityProperty =
            DependencyProperty.Register("CrosshairsVisibility",
                                        typeof (Visibility), typeof (Chart),
                                        new FrameworkPropertyMetadata(Visibility.Hidden));

        /// <summary>
        /// Type-level metadata overrides are set once, before the first Chart is created.
        /// </summary>
        static Chart()
        {
            // Makes WPF look up the theme style keyed by the Chart type. That style is where
            // PART_PlotArea and the rest of the template come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (Chart), new FrameworkPropertyMetadata(typeof (Chart)));

            // Removes the chart itself from keyboard Tab navigation, though focusable children
            // inside it can still receive focus.
            IsTabStopProperty.OverrideMetadata(typeof (Chart), new FrameworkPropertyMetadata(false));

            // With no row or column definitions, the Grid places every item in the same cell, so
            // items are drawn on top of one another over the full panel area.
            var template = new ItemsPanelTemplate(new FrameworkElementFactory(typeof (Grid)));
            // The template is sealed so that one read-only instance can be shared as the default
            // value for every chart.
            template.Seal();

            // Replaces the items panel that ItemsControl uses by default with the overlapping Grid
            // built above.
            ItemsPanelProperty.OverrideMetadata(typeof (Chart), new FrameworkPropertyMetadata(template));
        }

        /// <summary>
        /// The instance constructor only creates the axis helpers; all other state comes from the
        /// dependency properties and the template.
        /// </summary>
        public Chart()
        {
            _LinearXAxis = new LinearAxis();
            _LinearYAxis = new LinearAxis();
            _LogarithmicXAxis = new LogarithmicAxis();
            _LogarithmicYAxis = new LogarithmicAxis();
        }

        /// <summary>
        /// CLR wrapper that routes subscriptions through the routed-event system, so handlers on
        /// ancestors also receive the bubbling event.
        /// </summary>
        public event LogicalMouseEventHandler MouseTracking
        {
            add { AddHandler(MouseTrackingEvent, value); }
            remove { RemoveHandler(MouseTrackingEvent, value); }
        }

        /// <summary>
        /// Builds the arguments with the already converted logical coordinates and sets RoutedEvent
        /// before raising, because RaiseEvent needs to know which event to route. Virtual so
        /// subclasses can change or suppress the event.
        /// </summary>
        protected virtual void RaiseMouseTrackingEvent(MouseDevice mouse, int timestamp, double x, double y)
        {
            var args = new LogicalMouseEventArgs(mouse, timestamp, x, y) {RoutedEvent = MouseTrackingEvent};
            RaiseEvent(args);
        }

        /// <summary>
        /// Overload used when the input came from a stylus, so the stylus device is passed on to
        /// handlers.
        /// </summary>
        protected virtual void RaiseMouseTrackingEvent(MouseDevice mouse, int timestamp, StylusDevice stylusDevice, double x, double y)
        {
            var args = new LogicalMouseEventArgs(mouse, timestamp, stylusDevice, x, y) { RoutedEvent = MouseTrackingEvent };
            RaiseEvent(args);
        }

        public event LogicalMouseButtonEventHandler LogicalMouseButtonUp
        {
            add { AddHandler(LogicalMouseButtonUpEvent, value); }
            remove { RemoveHandler(LogicalMouseButtonUpEvent, value); }
        }

        /// <summary>
        /// Raises LogicalMouseButtonUp for mouse input, carrying the changed button and the logical
        /// coordinates.
        /// </summary>
        protected virtual void RaiseLogicalMouseButtonUpEvent(MouseDevice mouse, int timestamp, MouseButton button, double x, double y)
        {
            var args = new LogicalMouseButtonEventArgs(mouse, timestamp, button, x, y) {RoutedEvent = LogicalMouseButtonUpEvent};
            RaiseEvent(args);
        }

        /// <summary>
        /// Stylus variant of the button-up raise, chosen by OnMouseUp when the event carries a
        /// StylusDevice.
        /// </summary>
        protected virtual void RaiseLogicalMouseButtonUpEvent(MouseDevice mouse, int timestamp, MouseButton button, StylusDevice stylusDevice, double x, double y)
        {
            var args = new LogicalMouseButtonEventArgs(mouse, timestamp, button, stylusDevice, x, y) { RoutedEvent = LogicalMouseButtonUpEvent };
            RaiseEvent(args);
        }

        public event LogicalMouseButtonEventHandler LogicalMouseButtonDown
        {
            add { AddHandler(LogicalMouseButtonDownEvent, value); }
            remove { RemoveHandler(LogicalMouseButtonDownEvent, value); }
        }

        /// <summary>
        /// Raises LogicalMouseButtonDown for mouse input. The pattern matches the button-up raise.
        /// </summary>
        protected virtual void RaiseLogicalMouseButtonDownEvent(MouseDevice mouse, int timestamp, MouseButton button, double x, double y)
        {
            var args = new LogicalMouseButtonEventArgs(mouse, timestamp, button, x, y) {RoutedEvent = LogicalMouseButtonDownEvent};
            RaiseEvent(args);
        }

        /// <summary>
        /// Stylus variant of the button-down raise.
        /// </summary>
        protected virtual void RaiseLogicalMouseButtonDownEvent(MouseDevice mouse, int timestamp, MouseButton button, StylusDevice stylusDevice, double x, double y)
        {
            var args = new LogicalMouseButtonEventArgs(mouse, timestamp, button, stylusDevice, x, y) { RoutedEvent = LogicalMouseButtonDownEvent };
            RaiseEvent(args);
        }

        public event MouseEventHandler PlotAreaMouseEnter
        {
            add { AddHandler(PlotAreaMouseEnterEvent, value); }
            remove { RemoveHandler(PlotAreaMouseEnterEvent, value); }
        }

        /// <summary>
        /// Unlike the logical-event raisers, this method is not virtual. The arguments contain only
        /// device information, with no position.
        /// </summary>
        protected void RaisePlotAreaMouseEnterEvent(MouseDevice mouse, int timestamp, StylusDevice stylusDevice)
        {
            var args = new MouseEventArgs(mouse, timestamp, stylusDevice) {RoutedEvent = PlotAreaMouseEnterEvent};
            RaiseEvent(args);
        }

        protected void RaisePlotAreaMouseEnterEvent(MouseDevice mouse, int timestamp)
        {
            var args = new MouseEventArgs(mouse, timestamp) {RoutedEvent = PlotAreaMouseEnterEvent};
            RaiseEvent(args);
        }

        public event MouseEventHandler PlotAreaMouseLeave
        {
            add { AddHandler(PlotAreaMouseLeaveEvent, value); }
            remove { RemoveHandler(PlotAreaMouseLeaveEvent, value); }
        }

        /// <summary>
        /// Leave counterpart of the enter raise, kept in the same two overloads for stylus and
        /// mouse input.
        /// </summary>
        protected void RaisePlotAreaMouseLeaveEvent(MouseDevice mouse, int timestamp, StylusDevice stylusDevice)
        {
            var args = new MouseEventArgs(mouse, timestamp, stylusDevice) {RoutedEvent = PlotAreaMouseLeaveEvent};
            RaiseEvent(args);
        }

        protected void RaisePlotAreaMouseLeaveEvent(MouseDevice mouse, int timestamp)
        {
            var args = new MouseEventArgs(mouse, timestamp) {RoutedEvent = PlotAreaMouseLeaveEvent};
            RaiseEvent(args);
        }

        public double YMinimum
        {
            get { return (double) GetValue(YMinimumProperty); }
            set { SetValue(YMinimumProperty, value); }
        }

        /// <summary>
        /// Runs after YMinimum's effective value changes. It re-coerces YMaximum so the range never
        /// ends up inverted, for example when the minimum is raised above the current maximum.
        /// </summary>
        private static void OnYMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plottable = d as IPlottable;
            if (plottable == null)
            {
                return;
            }

            // Coercion reapplies YMaximum's requested value against the new minimum. Example: the
            // maximum was requested as 50 and the minimum moves from 0 to 80, so the maximum
            // becomes 80. If the minimum later drops back to 0, the maximum returns to 50.
            d.CoerceValue(YMaximumProperty);
        }

        /// <summary>
        /// Coerce callback for YMinimum. It casts the target straight to IPlottable, so any type
        /// that shares this property through AddPropertyOwner must implement IPlottable.
        /// </summary>
        private static object CoerceYMinimumValue(DependencyObject d, object value)
        {
            var plottable = (IPlottable) d;
            // A logarithmic axis cannot cover zero or negative values. Such a minimum is replaced
            // with 1.0 while the requested value is kept. Example: with a minimum of 0, switching
            // to Logarithmic gives an effective minimum of 1, and switching back to Linear
            // restores 0.
            if (plottable.YMappingMode == MappingMode.Logarithmic && (double) value <= 0.0)
            {
                return (double) 1.0;
            }

            return value;
        }

        public double YMaximum
        {
            get { return (double) GetValue(YMaximumProperty); }
            set { SetValue(YMaximumProperty, value); }
        }

        /// <summary>
        /// Clamps the requested maximum to the current effective minimum. Example: a minimum of 10
        /// and a requested maximum of 5 give an effective maximum of 10. The 5 is kept, so lowering
        /// the minimum to 2 later yields 5.
        /// </summary>
        private static object CoerceYMaximumValue(DependencyObject d, object value)
        {
            var plottable = (IPlottable) d;
            double yMinimum = plottable.YMinimum;
            if ((double) value < yMinimum)
            {
                return yMinimum;
            }

            return value;
        }

        public MappingMode YMappingMode
        {
            get { return (MappingMode) GetValue(YMappingModeProperty); }
            set { SetValue(YMappingModeProperty, value); }
        }

        /// <summary>
        /// Runs after the y mapping mode changes. Only the minimum needs re-coercing here, because
        /// its own change callback then re-coerces the maximum.
        /// </summary>
        private static void OnYMappingModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plottable = d as IPlottable;
            if (plottable == null)
            {
                return;
            }

            // Example chain: minimum 0, maximum 0.5, mode set to Logarithmic. The minimum is
            // coerced to 1, which triggers OnYMinimumChanged, and the maximum is then coerced from
            // 0.5 up to 1.
            d.CoerceValue(YMinimumProperty);
        }

        public AxisOrientation YOrientation
        {
            get { return (AxisOrientation) GetValue(YOrientationProperty); }
            set { SetValue(YOrientationProperty, value); }
        }

        /// <summary>
        /// Maps horizontal orientations onto vertical ones so the y axis never gets a left/right
        /// direction. LeftToRight becomes TopToBottom, RightToLeft becomes BottomToTop, and
        /// vertical values pass through unchanged.
        /// </summary>
        private static object CoerceYOrientationValue(DependencyObject d, object value)
        {
            var orientation = (AxisOrientation) value;
            if (orientation == AxisOrientation.LeftToRight)
            {
                return AxisOrientation.TopToBottom;
            }
            if (orientation == AxisOrientation.RightToLeft)
            {
                return AxisOrientation.BottomToTop;
            }

            return value;
        }

        public double XMinimum
        {
            get { return (double) GetValue(XMinimumProperty); }
            set { SetValue(XMinimumProperty, value); }
        }

        /// <summary>
        /// X-axis counterpart of OnYMinimumChanged. It keeps XMaximum at or above the new minimum.
        /// </summary>
        private static void OnXMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plottable = d as IPlottable;
            if (plottable == null)
            {
                return;
            }

            d.CoerceValue(XMaximumProperty);
        }

        /// <summary>
        /// Same rule as the y minimum: while the x axis is logarithmic, a minimum at or below 0
        /// becomes 1. It also casts the target directly to IPlottable.
        /// </summary>
        private static object CoerceXMinimumValue(DependencyObject d, object value)
        {
            var plottable = (IPlottable) d;
            if (plottable.XMappingMode == MappingMode.Logarithmic && (double) value <= 0.0)
            {
                return (double) 1.0;
            }

            return value;
        }

        public double XMaximum
        {
            get { return (double) GetValue(XMaximumProperty); }
            set { SetValue(XMaximumProperty, value); }
        }

        /// <summary>
        /// Same rule as the y maximum. Example: a minimum of 20 and a requested maximum of 15 give
        /// 20.
        /// </summary>
        private static object CoerceXMaximumValue(DependencyObject d, object value)
        {
            var plottable = (IPlottable) d;
            double xMinimum = plottable.XMinimum;
            if ((double) value < xMinimum)
            {
                return xMinimum;
            }

            return value;
        }

        public MappingMode XMappingMode
        {
            get { return (MappingMode) GetValue(XMappingModeProperty); }
            set { SetValue(XMappingModeProperty, value); }
        }

        /// <summary>
        /// Re-coerces XMinimum when the x mapping mode changes, which in turn re-coerces XMaximum.
        /// </summary>
        private static void OnXMappingModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var plottable = d as IPlottable;
            if (plottable == null)
            {
                return;
            }

            d.CoerceValue(XMinimumProperty);
        }

        public AxisOrientation XOrientation
        {
            get { return (AxisOrientation) GetValue(XOrientationProperty); }
            set { SetValue(XOrientationProperty, value); }
        }

        /// <summary>
        /// Mirror of the y orientation rule: TopToBottom becomes LeftToRight, BottomToTop becomes
        /// RightToLeft, and horizontal values pass through.
        /// </summary>
        private static object CoerceXOrientationValue(DependencyObject d, object value)
        {
            var orientation = (AxisOrientation) value;
            if (orientation == AxisOrientation.TopToBottom)
            {
                return AxisOrientation.LeftToRight;
            }
            if (orientation == AxisOrientation.BottomToTop)
            {
                return AxisOrientation.RightToLeft;
            }

            return value;
        }

        public DoubleCollection MajorGridlinesX
        {
            get { return (DoubleCollection) GetValue(MajorGridlinesXProperty); }
            set { SetValue(MajorGridlinesXProperty, value); }
        }

        public DoubleCollection MajorGridlinesY
        {
            get { return (DoubleCollection) GetValue(MajorGridlinesYProperty); }
            set { SetValue(MajorGridlinesYProperty, value); }
        }

        public DoubleCollection MinorGridlinesX
        {
            get { return (DoubleCollection) GetValue(MinorGridlinesXProperty); }
            set { SetValue(MinorGridlinesXProperty, value); }
        }

        public DoubleCollection MinorGridlinesY
        {
            get { return (DoubleCollection) GetValue(MinorGridlinesYProperty); }
            set { SetValue(MinorGridlinesYProperty, value); }
        }

        public Brush MajorGridlinesStroke
        {
            get { return (Brush) GetValue(MajorGridlinesStrokeProperty); }
            set { SetValue(MajorGridlinesStrokeProperty, value); }
        }

        public double MajorGridlinesStrokeThickness
        {
            get { return (double) GetValue(MajorGridlinesStrokeThicknessProperty); }
            set { SetValue(MajorGridlinesStrokeThicknessProperty, value); }
        }

        public DoubleCollection MajorGridlinesStrokeDashArray
        {
            get { return (DoubleCollection) GetValue(MajorGridlinesStrokeDashArrayProperty); }
            set { SetValue(MajorGridlinesStrokeDashArrayProperty, value); }
        }

        public Brush MinorGridlinesStroke
        {
            get { return (Brush) GetValue(MinorGridlinesStrokeProperty); }
            set { SetValue(MinorGridlinesStrokeProperty, value); }
        }

        public double MinorGridlinesStrokeThickness
        {
            get { return (double) GetValue(MinorGridlinesStrokeThicknessProperty); }
            set { SetValue(MinorGridlinesStrokeThicknessProperty, value); }
        }

        public DoubleCollection MinorGridlinesStrokeDashArray
        {
            get { return (DoubleCollection) GetValue(MinorGridlinesStrokeDashArrayProperty); }
            set { SetValue(MinorGridlinesStrokeDashArrayProperty, value); }
        }

        public IEnumerable<AxisLabel> XAxisLabels
        {
            get { return (IEnumerable<AxisLabel>)GetValue(XAxisLabelsProperty); }
            set { SetValue(XAxisLabelsProperty, value); }
        }

        public IEnumerable<AxisLabel> YAxisLabels
        {
            get { return (IEnumerable<AxisLabel>) GetValue(YAxisLabelsProperty); }
            set { SetValue(YAxisLabelsProperty, value); }
        }

        public DataTemplate XAxisLabelTemplate
        {
            get { return (DataTemplate) GetValue(XAxisLabelTemplateProperty); }
            set { SetValue(XAxisLabelTemplateProperty, value); }
        }

        public DataTemplate YAxisLabelTemplate
        {
            get { return (DataTemplate) GetValue(YAxisLabelTemplateProperty); }
            set { SetValue(YAxisLabelTemplateProperty, value); }
        }

        public FrameworkElement XAxisTitle
        {
            get { return (FrameworkElement) GetValue(XAxisTitleProperty); }
            set { SetValue(XAxisTitleProperty, value); }
        }

        public FrameworkElement YAxisTitle
        {
            get { return (FrameworkElement) GetValue(YAxisTitleProperty); }
            set { SetValue(YAxisTitleProperty, value); }
        }

        public FrameworkElement XAxisLegend
        {
            get { return (FrameworkElement)GetValue(XAxisLegendProperty); }
            set { SetValue(XAxisLegendProperty, value); }
        }

        public FrameworkElement YAxisLegend
        {
            get { return (FrameworkElement)GetValue(YAxisLegendProperty); }
            set { SetValue(YAxisLegendProperty, value); }
        }

        public bool IsNordic
        {
            get { return (bool)GetValue(IsNordicProperty); }
            set { SetValue(IsNordicProperty, value); }
        }

        /// <summary>
        /// Logical x of the last tracked pointer position over the plot area. It is NaN until
        /// tracking first records a value, and nothing in this class clears it when the pointer
        /// leaves.
        /// </summary>
        public double MouseOverX
        {
            get { return (double) GetValue(MouseOverXProperty); }
        }

        /// <summary>
        /// Writes through the private key, which is the only way to change this read-only property.
        /// Protected so subclasses can reset or set it.
        /// </summary>
        protected void SetMouseOverX(double value)
        {
            SetValue(MouseOverXPropertyKey, value);
        }

        public double MouseOverY
        {
            get { return (double) GetValue(MouseOverYProperty); }
        }

        /// <summary>
        /// Same as SetMouseOverX, for the y coordinate.
        /// </summary>
        protected void SetMouseOverY(double value)
        {
            SetValue(MouseOverYPropertyKey, value);
        }

        public bool IsMouseTrackingEnabled
        {
            get { return (bool) GetValue(IsMouseTrackingEnabledProperty); }
            set { SetValue(IsMouseTrackingEnabledProperty, value); }
        }

        public Crosshairs Crosshairs
        {
            get { return (Crosshairs) GetValue(CrosshairsProperty); }
            set { SetValue(CrosshairsProperty, value); }
        }

        public Visibility CrosshairsVisibility
        {
            get { return (Visibility) GetValue(CrosshairsVisibilityProperty); }
            set { SetValue(CrosshairsVisibilityProperty, value); }
        }

        /// <summary>
        /// Creates a new empty collection on each call and freezes it. WPF will not accept a
        /// thread-bound Freezable as a default value shared by all instances, and freezing also
        /// makes the shared instance read-only.
        /// </summary>
        private static DoubleCollection GetFrozenDoubleCollection()
        {
            var col = new DoubleCollection();
            col.Freeze();
            return col;
        }

        /// <summary>
        /// Lets another type become an owner of an existing property, reusing its default value and
        /// its change and coerce callbacks while supplying its own metadata options. Null arguments
        /// throw before any registration happens.
        /// </summary>
        internal static DependencyProperty AddPropertyOwner(Type owner, DependencyProperty property,
                                                            FrameworkPropertyMetadataOptions options = FrameworkPropertyMetadataOptions.None)
        {
            if (null == owner)
            {
                throw new ArgumentNullException("owner");
            }
            if (null == property)
            {
                throw new ArgumentNullException("property");
            }

            // Copies the default value and callbacks from the property's default metadata. The
            // options supplied to AddPropertyOwner are the only part that differs, so consistency
            // rules such as the minimum/maximum coercion still apply to the new owner.
            var metadata = new FrameworkPropertyMetadata(property.DefaultMetadata.DefaultValue, options,
                                                         property.DefaultMetadata.PropertyChangedCallback,
                                                         property.DefaultMetadata.CoerceValueCallback);
            // Returns the same DependencyProperty identifier. Values set through it on the new
            // owner are the same property as on Chart.
            return property.AddOwner(owner, metadata);
        }

        /// <summary>
        /// Called each time a template is applied. It swaps the tracked plot area and moves the
        /// enter and leave handlers to the new one.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The result is null when the template has no such part or the part is not a
            // FrameworkElement. In that case the previously hooked plot area, if any, is kept
            // unchanged.
            var plotArea = GetTemplateChild(PlotAreaName) as FrameworkElement;
            if (plotArea != null)
            {
                // Handlers are removed from the old element first. Otherwise a replaced plot area
                // would keep raising enter and leave events, and re-applying a template with the
                // same element would attach the handlers twice.
                if (_PlotArea != null)
                {
                    _PlotArea.MouseEnter -= PlotArea_MouseEnter;
                    _PlotArea.MouseLeave -= PlotArea_MouseLeave;
                }

                _PlotArea = plotArea;
                _PlotArea.MouseEnter += PlotArea_MouseEnter;
                _PlotArea.MouseLeave += PlotArea_MouseLeave;
            }
        }

        /// <summary>
        /// Converts a point in plot-area pixels into chart coordinates using the current range,
        /// mapping mode and orientation of each axis. The axis objects are reconfigured on every
        /// call, so the result always reflects the property values at that moment.
        /// </summary>
        private Point GetLogicalPoint(Point physicalPoint, double physicalWidth, double physicalHeight)
        {
            // If either size or either coordinate is NaN, the method returns the default Point,
            // (0,0), instead of passing NaN to the axes.
            if (physicalWidth.IsNaN() || physicalHeight.IsNaN() || physicalPoint.X.IsNaN() || physicalPoint.Y.IsNaN())
            {
                return new Point();
            }

            // Chooses the axis implementation from the current mapping mode. Any mode other than
            // Linear uses the logarithmic axis.
            var xAxis = (XMappingMode == MappingMode.Linear ? _LinearXAxis : _LogarithmicXAxis);
            var yAxis = (YMappingMode == MappingMode.Linear ? _LinearYAxis : _LogarithmicYAxis);

            // The logical range comes from the already coerced properties, so in logarithmic mode
            // the minimum is at least 1. Example: XMinimum 0, XMaximum 100 and a plot area 400
            // wide give an axis spanning logical 0 to 100 over physical 0 to 400.
            xAxis.LogicalMinimum = XMinimum;
            xAxis.LogicalMaximum = XMaximum;
            xAxis.PhysicalMinimum = 0.0;
            xAxis.PhysicalMaximum = physicalWidth;
            xAxis.Orientation = XOrientation;

            // The physical range starts at 0 because Mouse.GetPosition measures from the plot
            // area's top-left corner, with y growing downward. The axis receives YOrientation
            // along with the bounds.
            yAxis.LogicalMinimum = YMinimum;
            yAxis.LogicalMaximum = YMaximum;
            yAxis.PhysicalMinimum = 0.0;
            yAxis.PhysicalMaximum = physicalHeight;
            yAxis.Orientation = YOrientation;

            // Each coordinate is converted independently by its own axis.
            double x = xAxis.PhysicalToLogical(physicalPoint.X);
            double y = yAxis.PhysicalToLogical(physicalPoint.Y);
            return new Point(x, y);
        }

        /// <summary>
        /// Pointer moves are converted and reported only while tracking is enabled, a plot area
        /// exists, and the pointer is over it. Moves elsewhere on the chart are ignored here.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (IsMouseTrackingEnabled && _PlotArea != null && _PlotArea.IsMouseOver)
            {
                // The position is taken relative to the plot area, not the chart, so it matches
                // the physical range of 0 to ActualWidth and 0 to ActualHeight used in
                // GetLogicalPoint.
                var position = Mouse.GetPosition(_PlotArea);
                double width = _PlotArea.ActualWidth;
                double height = _PlotArea.ActualHeight;
                var point = GetLogicalPoint(position, width, height);

                // The stylus overload is chosen whenever the event carries a stylus device, so
                // handlers can tell pen input from mouse input.
                if (e.StylusDevice != null)
                {
                    RaiseMouseTrackingEvent(e.MouseDevice, e.Timestamp, e.StylusDevice, point.X, point.Y);
                }
                else
                {
                    RaiseMouseTrackingEvent(e.MouseDevice, e.Timestamp, point.X, point.Y);
                }

                // The MouseOver properties are written after the event is raised. MouseTracking
                // handlers that read MouseOverX or MouseOverY therefore see the previous position,
                // and should use the coordinates in the event arguments instead.
                SetMouseOverX(point.X);
                SetMouseOverY(point.Y);
            }
        }

        /// <summary>
        /// Converts a button press over the plot area into a LogicalMouseButtonDown event. It is
        /// not gated by IsMouseTrackingEnabled and does not touch the MouseOver properties.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Presses on other parts of the chart, such as axis titles or labels outside the plot
            // area, raise no logical event.
            if (_PlotArea != null && _PlotArea.IsMouseOver)
            {
                var position = Mouse.GetPosition(_PlotArea);
                double width = _PlotArea.ActualWidth;
                double height = _PlotArea.ActualHeight;
                var point = GetLogicalPoint(position, width, height);

                if (e.StylusDevice != null)
                {
                    RaiseLogicalMouseButtonDownEvent(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice, point.X, point.Y);
                }
                else
                {
                    RaiseLogicalMouseButtonDownEvent(e.MouseDevice, e.Timestamp, e.ChangedButton, point.X, point.Y);
                }
            }
        }

        /// <summary>
        /// Converts a button release over the plot area into LogicalMouseButtonUp. A release that
        /// happens after the pointer has left the plot area raises nothing.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (_PlotArea != null && _PlotArea.IsMouseOver)
            {
                var position = Mouse.GetPosition(_PlotArea);
                double width = _PlotArea.ActualWidth;
                double height = _PlotArea.ActualHeight;
                var point = GetLogicalPoint(position, width, height);

                if (e.StylusDevice != null)
                {
                    RaiseLogicalMouseButtonUpEvent(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice, point.X, point.Y);
                }
                else
                {
                    RaiseLogicalMouseButtonUpEvent(e.MouseDevice, e.Timestamp, e.ChangedButton, point.X, point.Y);
                }
            }
        }

        /// <summary>
        /// Forwards the plot area's MouseEnter as PlotAreaMouseEnter raised from the chart, so
        /// listeners can subscribe on the chart or its ancestors without reaching into the
        /// template.
        /// </summary>
        private void PlotArea_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                RaisePlotAreaMouseEnterEvent(e.MouseDevice, e.Timestamp, e.StylusDevice);
            }
            else
            {
                RaisePlotAreaMouseEnterEvent(e.MouseDevice, e.Timestamp);
            }
        }

        /// <summary>
        /// Forwards the plot area's MouseLeave as PlotAreaMouseLeave. It does not reset MouseOverX
        /// or MouseOverY, which keep their last tracked values.
        /// </summary>
        private void PlotArea_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                RaisePlotAreaMouseLeaveEvent(e.MouseDevice, e.Timestamp, e.StylusDevice);
            }
            else
            {
                RaisePlotAreaMouseLeaveEvent(e.MouseDevice, e.Timestamp);
            }
        }
    }
}
