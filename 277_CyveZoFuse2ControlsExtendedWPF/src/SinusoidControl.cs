/*
 * Lets the user mark a range over a canvas with the mouse and reports it as fractions of the
 * canvas width. A left press anchors the selection rectangle at the pointer and starts following
 * MouseMove, and moves widen the rectangle. The release converts the rectangle's left edge and
 * width into SelectionStartPoint and SelectionEndPoint. A right press, or IsTimeLineCompleted
 * becoming true, clears the rectangle and all three position values. SinusoidWidth follows the
 * canvas's nonzero width, and canvas events are hooked on Loaded and released on Unloaded or
 * Dispose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    [TemplatePart(Name = PART_TimeSelection, Type = typeof(Rectangle))]
    [TemplatePart(Name = PART_SinusoidCanvas, Type = typeof(Canvas))]
    public class SinusoidControl : Control, IDisposable
    {
        private const string PART_TimeSelection = "PART_TimeSelection";
        private const string PART_SinusoidCanvas = "PART_SinusoidCanvas";

        /// <summary>
        /// True between a left press and its release. It stops a second press from re-anchoring the
        /// rectangle and gates the move and release handlers.
        /// </summary>
        private bool _IsSelecting;
        private Canvas _SinusoidCanvas;
        private Rectangle _TimeSelection;

        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(PointCollection), typeof(SinusoidControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty FFTProgressProperty =
            DependencyProperty.Register("FFTProgress", typeof(double), typeof(SinusoidControl),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty SinusoidStartProperty =
            DependencyProperty.Register("SinusoidStart", typeof(double), typeof(SinusoidControl),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty FFTProgressWidthProperty =
            DependencyProperty.Register("FFTProgressWidth", typeof(double), typeof(SinusoidControl),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty SelectionStartPointProperty =
            DependencyProperty.Register("SelectionStartPoint", typeof(double), typeof(SinusoidControl),
                new PropertyMetadata(0d));

        public static readonly DependencyProperty SelectionEndPointProperty =
            DependencyProperty.Register("SelectionEndPoint", typeof(double), typeof(SinusoidControl),
                new PropertyMetadata(0d));

        /// <summary>
        /// The callback runs only when the value changes, so the press handler sets it back to
        /// false to let a later true trigger another reset.
        /// </summary>
        public static readonly DependencyProperty IsTimeLineCompletedProperty =
            DependencyProperty.Register("IsTimeLineCompleted", typeof(bool), typeof(SinusoidControl),
                new PropertyMetadata(false, TimeLineCompleted));

        public static readonly DependencyProperty SelectionFillBrushProperty =
            DependencyProperty.Register("SelectionFillBrush",typeof(Brush), typeof(SinusoidControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SinusoidWidthProperty =
            DependencyProperty.Register("SinusoidWidth", typeof(double), typeof(SinusoidControl),
                new PropertyMetadata(0.0d));

        public PointCollection Points
        {
            get{return (PointCollection)GetValue(PointsProperty);}
            set{SetValue(PointsProperty, value);}
        }

        public double FFTProgress
        {
            get { return (double)GetValue(FFTProgressProperty);}
            set { SetValue(FFTProgressProperty, value); }
        }

        public double SinusoidStart
        {
            get {return (double)GetValue(SinusoidStartProperty);}
            set {SetValue(SinusoidStartProperty, value);}
        }

        public double FFTProgressWidth
        {
            get {return (double)GetValue(FFTProgressWidthProperty);}
            set {SetValue(FFTProgressWidthProperty, value);}
        }

        public double SelectionStartPoint
        {
            get {return (double)GetValue(SelectionStartPointProperty);}
            set {SetValue(SelectionStartPointProperty, value);}
        }

        public double SelectionEndPoint
        {
            get {return (double)GetValue(SelectionEndPointProperty);}
            set {SetValue(SelectionEndPointProperty, value);}
        }

        public bool IsTimeLineCompleted
        {
            get {return (bool)GetValue(IsTimeLineCompletedProperty);}
            set {SetValue(IsTimeLineCompletedProperty, value);}
        }

        public Brush SelectionFillBrush
        {
            get {return (Brush)GetValue(SelectionFillBrushProperty);}
            set {SetValue(SelectionFillBrushProperty,value);}
        }

        public double SinusoidWidth
        {
            get {return (double)GetValue(SinusoidWidthProperty);}
            set {SetValue(SinusoidWidthProperty, value);}
        }

        static SinusoidControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SinusoidControl), new FrameworkPropertyMetadata(typeof(SinusoidControl)));
        }

        public SinusoidControl()
        {
            Loaded += SinusoidControl_Loaded;
            Unloaded += SinusoidControl_Unloaded;
        }

        private void SinusoidControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooks the canvas found in OnApplyTemplate, then takes its current width, since
            // SizeChanged may already have fired before the handler existed.
            SubscribeToEvents();
            SetSinusoidWidth();
        }

        private void SinusoidControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            if(_SinusoidCanvas != null)
            {
                _SinusoidCanvas.SizeChanged += SinusoidCanvas_SizeChanged;
                _SinusoidCanvas.MouseLeftButtonDown += OnTimeSelectionStart;
                _SinusoidCanvas.MouseLeftButtonUp += OnTimeSelectionEnd;
                _SinusoidCanvas.MouseRightButtonDown += SinusoidCanvas_MouseRightButtonDown;
                _SinusoidCanvas.IsVisibleChanged += SinusoidCanvas_IsVisibleChanged;
            }
        }

        private void UnsubscribeToEvents()
        {
            if(_SinusoidCanvas != null)
            {
                _SinusoidCanvas.SizeChanged -= SinusoidCanvas_SizeChanged;
                _SinusoidCanvas.MouseLeftButtonDown -= OnTimeSelectionStart;
                _SinusoidCanvas.MouseLeftButtonUp -= OnTimeSelectionEnd;
                _SinusoidCanvas.MouseRightButtonDown -= SinusoidCanvas_MouseRightButtonDown;
                _SinusoidCanvas.IsVisibleChanged -= SinusoidCanvas_IsVisibleChanged;
                // MouseMove is removed here as well, because a press subscribes it and an unload
                // during a drag would otherwise leave it attached.
                _SinusoidCanvas.MouseMove -= OnTimelineSelecting;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _TimeSelection = Template.FindName(PART_TimeSelection, this) as Rectangle;
            _SinusoidCanvas = Template.FindName(PART_SinusoidCanvas, this) as Canvas;

            // A template without either part, or with one of a different type, throws here.
            if (_TimeSelection == null)
                throw new ArgumentNullException(nameof(_TimeSelection),"TimeSelection Template Part not available");

            if (_SinusoidCanvas == null)
                throw new ArgumentNullException(nameof(_SinusoidCanvas),"Sinusoid Template Part not available");

            // Starts with an empty selection so nothing is drawn before the first drag.
            _TimeSelection.Width = 0;
        }

        private static void TimeLineCompleted(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SinusoidControl sinusoidControl = d as SinusoidControl;
            // Only the change to true resets; setting false does nothing here.
            if(sinusoidControl.IsTimeLineCompleted)
            {
                sinusoidControl.ResetStart();
            }
        }

        private void SinusoidCanvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetSinusoidWidth();
        }

        private void SinusoidCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSinusoidWidth();
        }

        void SetSinusoidWidth()
        {
            // A width of zero, as when the canvas is collapsed or not yet laid out, is ignored so
            // that SinusoidWidth keeps its last real value.
            if(_SinusoidCanvas.ActualWidth > 0)
            {
                SinusoidWidth = _SinusoidCanvas.ActualWidth;
            }
        }

        void ResetStart()
        {
            if(_TimeSelection != null)
            {
                _TimeSelection.Width = 0;
            }
            SinusoidStart = 0;
            SelectionStartPoint = 0;
            SelectionEndPoint = 0;
        }

        private void OnTimeSelectionEnd(object sender, MouseButtonEventArgs e)
        {
            // Runs only for a release that ends a selection begun on this canvas. The move handler
            // is removed first so the rectangle stops following the pointer.
            if(_IsSelecting)
            {
                _SinusoidCanvas.MouseMove -= OnTimelineSelecting;

                if(_SinusoidCanvas.ActualWidth > 0)
                {
                    _IsSelecting = false;
                    var timeSelectionStart = (double)_TimeSelection.GetValue(Canvas.LeftProperty);
                    // Positions are divided by the canvas width to give fractions from 0 to 1.
                    // With a canvas 400 wide, a rectangle at left 100 that is 100 wide gives 0.25
                    // and 0.5. A zero-width rectangle, from a plain click or a drag of 5 pixels or
                    // less, gives a single point with start and end both 0.25.
                    if(_TimeSelection.Width > 0)
                    {
                        SelectionStartPoint = timeSelectionStart / _SinusoidCanvas.ActualWidth;
                        SelectionEndPoint = (timeSelectionStart + _TimeSelection.Width) / _SinusoidCanvas.ActualWidth;
                    }
                    else
                    {
                        SelectionStartPoint = timeSelectionStart / _SinusoidCanvas.ActualWidth;
                        SelectionEndPoint = SelectionStartPoint;
                    }
                }
            }
            // Marks the event handled so the press and release do not bubble to parent elements.
            e.Handled = true;
        }

        private void OnTimeSelectionStart(object sender, MouseButtonEventArgs e)
        {
            if(!_IsSelecting)
            {
                IsTimeLineCompleted = false;
                _IsSelecting = true;
                _TimeSelection.Width = 0;
                // The anchor is the pointer's x position in canvas coordinates, stored as the
                // rectangle's Canvas.Left.
                _TimeSelection.SetValue(Canvas.LeftProperty, e.GetPosition(_SinusoidCanvas).X);
                // Removing before adding keeps exactly one MouseMove subscription even if one was
                // left from an earlier drag.
                _SinusoidCanvas.MouseMove -= OnTimelineSelecting;
                _SinusoidCanvas.MouseMove += OnTimelineSelecting;
            }
            e.Handled = true;
        }

        void OnTimelineSelecting(object sender, MouseEventArgs e)
        {
            // Without a SelectionFillBrush the drag does nothing, so the rectangle stays at zero
            // width and the release reports a single point.
            if(_IsSelecting && SelectionFillBrush != null)
            {
                var p = e.GetPosition(_SinusoidCanvas);
                var selectionBoxLeft = (double)_TimeSelection.GetValue(Canvas.LeftProperty);

                // The rectangle only grows rightward and only past a 5-pixel threshold. Anchored
                // at 100, a pointer at 140 gives width 40 and SinusoidStart 100. A pointer at 103,
                // or anywhere left of 100, collapses it to width 0 and SinusoidStart 0.
                if(p.X - selectionBoxLeft > 5)
                {
                    _TimeSelection.Width = p.X - selectionBoxLeft;
                    SinusoidStart = selectionBoxLeft;
                }
                else
                {
                    _TimeSelection.Width = 0;
                    SinusoidStart = 0;
                }
            }
        }

        private void SinusoidCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press cancels any selection by clearing the rectangle and the three position
            // values.
            ResetStart();
            e.Handled = true;
        }

        public void Dispose()
        {
            // Detaches the canvas handlers, the same work Unloaded does.
            UnsubscribeToEvents();
        }
    }
}
