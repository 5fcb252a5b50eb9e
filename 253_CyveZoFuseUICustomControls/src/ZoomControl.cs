/*
 * Turns a control's content into a zoom and pan viewer. When the template is applied, Setup moves
 * the original content into a new grid next to a zoom slider and a reset button, and gives it a
 * scale-then-translate render transform. ZoomFactor holds the zoom level: the slider binds to it,
 * the wheel and Reset set it, and its change callback animates the scale. Dragging with a mouse
 * button held pans the content by animating the translation, clamped to the content's bounds.
 * Escape or the reset button returns to scale 1 at offset 0. The input handlers are attached only
 * in Setup, so input has no effect before the template is applied.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.Library.StringService;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public class ZoomControl : ContentControl
    {
        /// <summary>
        /// The original Content after Setup moves it into the grid; it carries the transforms and
        /// its size drives the pan limits.
        /// </summary>
        private System.Windows.FrameworkElement source;

        /// <summary>
        /// Screen point and translate offset captured at mouse down; MouseMove adds the mouse
        /// travel since ScreenStartPoint to TranslateStartPoint.
        /// </summary>
        private Point ScreenStartPoint = new Point();
        private Point TranslateStartPoint = new Point();
        private TranslateTransform translateTransform;
        /// <summary>
        /// The scale is added to the group before the translate, so the translate offsets are in
        /// screen units and are not scaled.
        /// </summary>
        private ScaleTransform zoomTransform;
        private TransformGroup transformGroup;
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// The zoom step applied per mouse wheel notch.
        /// </summary>
        public double DefaultZoomFactor { get; set; }

        /// <summary>
        /// The Maximum Zoom Factor value.
        /// </summary>
        public double MaxZoomFactor { get; set; }

        /// <summary>
        /// The Minimum Zoom Factor value.
        /// </summary>
        public double MinZoomFactor { get; set; }

        /// <summary>
        /// Takes a ControlTemplate that specifies the look of a button.
        /// </summary>
        public ControlTemplate ButtonTemplate { get; set; }

        /// <summary>
        /// The reset button tooltip.
        /// </summary>
        public string ResetTip { get; set; }

        /// <summary>
        /// Changing the value starts the scale animation in OnZoomFactorChange. DoZoom and Reset
        /// write it, and so does the slider binding, because RangeBase.Value binds two-way by
        /// default.
        /// </summary>
        public static DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(double), typeof(ZoomControl), new PropertyMetadata(new PropertyChangedCallback(OnZoomFactorChange)));

        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// Animates ScaleX and ScaleY from their current values to the new ZoomFactor over 500 ms.
        /// </summary>
        public static void OnZoomFactorChange(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ZoomControl control = source as ZoomControl;
            // Setting ZoomFactor in the constructor runs this before initialization, when
            // zoomTransform does not exist yet. The null check skips the animation until the
            // template has been applied.
            if (control.zoomTransform != null)
            {
                control.zoomTransform.BeginAnimation(ScaleTransform.ScaleXProperty, control.CreateZoomAnimation(control.ZoomFactor));
                control.zoomTransform.BeginAnimation(ScaleTransform.ScaleYProperty, control.CreateZoomAnimation(control.ZoomFactor));
            }
        }

        /// <summary>
        /// Take one of the VerticalAlignment values indicating 
        /// the placement of the Zoom slider.
        /// </summary>
        public VerticalAlignment ZoomControlVerticalAlignment { get; set; }

        /// <summary>
        /// Takes one of the HorizontalAlignment values indicating 
        /// the placement of the Zoom slider.
        /// </summary>
        public HorizontalAlignment ZoomControlHorizontalAlignment { get; set; }

        /// <summary>
        /// Takes in one of the orientation values indicating
        /// the orientation of the slider. Values can be a horizontal
        /// or a vertical slider.
        /// </summary>
        public Orientation ZoomControlOrientation { get; set; }

        /// <summary>
        /// With these defaults each wheel notch scales by 1.4 in or 1/1.4 out, within 0.5 to 3. The
        /// slider copies its limits and layout only once, in Setup, while DoZoom reads the limits
        /// on each call.
        /// </summary>
        public ZoomControl()
        {
            DefaultZoomFactor = 1.4;
            MaxZoomFactor = 3;
            MinZoomFactor = 0.5;
            ZoomFactor = 1;
            ResetTip = string.Empty;
            ZoomControlOrientation = Orientation.Vertical;
            ZoomControlHorizontalAlignment = HorizontalAlignment.Left;
            ZoomControlVerticalAlignment = VerticalAlignment.Stretch;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Builds the layout, transforms and input handlers each time a template is applied.
            Setup(this);
        }

        private void Setup(FrameworkElement control)
        {
            // Content must be a FrameworkElement here. It is cleared before being added to the
            // grid, because an element can have only one logical parent.
            this.source = Content as FrameworkElement;
            source.Cursor = Cursors.ScrollAll;
            Content = null;

            Grid gridRoot = new Grid();

            Slider slider = new Slider();
            slider.Maximum = MaxZoomFactor;
            slider.Minimum = MinZoomFactor;
            slider.Orientation = ZoomControlOrientation;
            slider.HorizontalAlignment = ZoomControlHorizontalAlignment;
            slider.VerticalAlignment = ZoomControlVerticalAlignment;

            slider.AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.BottomRight;
            slider.AutoToolTipPrecision = 2;
            // ZIndex 20 keeps the slider and the reset button above the content, which is added to
            // the grid last and would otherwise draw over them.
            slider.SetValue(Panel.ZIndexProperty, 20);


            slider.Cursor = Cursors.Hand;
            slider.DataContext = this;
            slider.Margin = new Thickness(2, 10, 2, 10);
            // Because the DataContext is this control, the path binds to ZoomFactor, and the
            // slider range clamps dragged values to MinZoomFactor through MaxZoomFactor.
            slider.SetBinding(RangeBase.ValueProperty, "ZoomFactor");
            // Gives the slider the same Escape handler, so Reset also works while the slider has
            // keyboard focus.
            slider.KeyDown += new KeyEventHandler(source_KeyDown);

            Button resetZoomButton = new Button();
            resetZoomButton.Click += OnResetClick;

            resetZoomButton.Cursor = Cursors.Hand;

            resetZoomButton.SetValue(Panel.ZIndexProperty, 20);
            // An empty ResetTip falls back to the text looked up by the id in LocalStrings.
            resetZoomButton.ToolTip = ResetTip == string.Empty ? _StringServiceManager.GetString(LocalStrings.ResetToFullToolTip).ToString() : ResetTip;
            
            resetZoomButton.Foreground = slider.Foreground;
            resetZoomButton.Background = Brushes.White;
            resetZoomButton.BorderBrush = Brushes.LightBlue;
            resetZoomButton.BorderThickness = new Thickness(2);
            resetZoomButton.Height = 12;
            resetZoomButton.Width = 12;
            resetZoomButton.Margin = new Thickness(6, 0, 0, 0);
                     
            if (ButtonTemplate != null)
            {
                resetZoomButton.Template = ButtonTemplate;
            }

            // With a vertical slider the button sits at the bottom on the slider's side; with a
            // horizontal slider it sits at the right, vertically centred.
            if (ZoomControlOrientation == Orientation.Vertical)
            {
                resetZoomButton.HorizontalAlignment =
                    ZoomControlHorizontalAlignment;
                resetZoomButton.VerticalAlignment = VerticalAlignment.Bottom;
            }
            else
            {
                resetZoomButton.HorizontalAlignment = HorizontalAlignment.Right;
                resetZoomButton.VerticalAlignment = VerticalAlignment.Center;
            }

            gridRoot.Children.Add(slider);
            gridRoot.Children.Add(resetZoomButton);
            gridRoot.Children.Add(source);

            Content = gridRoot;

            translateTransform = new TranslateTransform();
            zoomTransform = new ScaleTransform();

            transformGroup = new TransformGroup();
            transformGroup.Children.Add(zoomTransform);
            transformGroup.Children.Add(translateTransform);
            source.RenderTransform = transformGroup;

            // Focusable lets the control itself receive the Escape key.
            this.Focusable = true;
            this.KeyDown += new KeyEventHandler(source_KeyDown);
            this.MouseMove += new MouseEventHandler(control_MouseMove);
            this.MouseDown += new MouseButtonEventHandler(source_MouseDown);
            this.MouseUp += new MouseButtonEventHandler(source_MouseUp);
            this.MouseWheel += new MouseWheelEventHandler(source_MouseWheel);
        }

        /// <summary>
        /// This method is called when Reset button is clicked.
        /// </summary>
        /// <param name="sender">Reset button.</param>
        /// <param name="e">The Routedeventargs of Reset click.</param>
        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        void source_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Reset();
            }
        }

        void source_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //
            // centered on the mouse
            //
            double zoom = DefaultZoomFactor;
            if (e.Delta <= 0)
                zoom = 1d / DefaultZoomFactor;
            Point physicalPoint = e.GetPosition(this);
            DoZoom(zoom, transformGroup.Inverse.Transform(physicalPoint), physicalPoint);
        }

        void source_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the pan started in source_MouseDown; MouseMove stops panning once capture is
            // gone.
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();
        }

        void source_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button starts a pan. The offsets read here are the current animated
            // values, because the translate transform only moves through HoldEnd animations.
            ScreenStartPoint = e.GetPosition(this);
            TranslateStartPoint = new Point(translateTransform.X, translateTransform.Y);
            this.CaptureMouse();
            this.Cursor = Cursors.ScrollAll;
        }

        void control_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Point mousePosition = e.GetPosition(this);
                //
                // bounding rectangle, width and height are the previous size.
                //
                Rect elementBounds = source.RenderTransform.TransformBounds(new Rect(source.RenderSize));

                //
                // new, width and height
                // 
                double controlWidth = elementBounds.Width / zoomTransform.ScaleX;
                // Dividing the scaled bounds by the current scale gives the unscaled content size,
                // which is the visible area the content must cover.
                double controlHeight = elementBounds.Height / zoomTransform.ScaleY;


                //
                // new x, and y
                //
                double x = TranslateStartPoint.X + (mousePosition.X - ScreenStartPoint.X);
                double y = TranslateStartPoint.Y + (mousePosition.Y - ScreenStartPoint.Y);

                // Example with width 200 at scale 2, giving scaled width 400 and controlWidth 200:
                // x is kept within -200..0, so a drag to -250 stops at -200. At scale 0.5 the
                // scaled width is 100, and the second check wins, pinning x to 100.
                if (x > 0)
                    x = 0;
                if (x + elementBounds.Width < controlWidth)
                    x = controlWidth - elementBounds.Width;
                if (y > 0)
                    y = 0;
                if (y + elementBounds.Height < controlHeight)
                    y = controlHeight - elementBounds.Height;

                translateTransform.BeginAnimation(TranslateTransform.XProperty, CreatePanAnimation(x));
                translateTransform.BeginAnimation(TranslateTransform.YProperty, CreatePanAnimation(y));
            }
        }

        private DoubleAnimation CreatePanAnimation(double toValue)
        {
            // Over 300 ms the motion mostly decelerates. HoldEnd keeps the final offset after the
            // animation ends, and Freeze makes the animation read-only.
            DoubleAnimation panAnimation = new DoubleAnimation(toValue, new Duration(TimeSpan.FromMilliseconds(300)));
            panAnimation.AccelerationRatio = 0.1;
            panAnimation.DecelerationRatio = 0.9;
            panAnimation.FillBehavior = FillBehavior.HoldEnd;
            panAnimation.Freeze();
            return panAnimation;
        }

        private DoubleAnimation CreateZoomAnimation(double toValue)
        {
            // The same curve as panning, but 500 ms long; it is used for the scale and for the
            // offsets that go with a zoom or reset.
            DoubleAnimation zoomAnimation = new DoubleAnimation(toValue, new Duration(TimeSpan.FromMilliseconds(500)));
            zoomAnimation.AccelerationRatio = 0.1;
            zoomAnimation.DecelerationRatio = 0.9;
            zoomAnimation.FillBehavior = FillBehavior.HoldEnd;
            zoomAnimation.Freeze();
            return zoomAnimation;
        }

        public void DoZoom(double deltaZoom, Point mousePosition, Point physicalPosition)
        {
            // The new scale is the current animated ScaleX times deltaZoom, clamped to the min and
            // max; for example 2.5 × 1.4 = 3.5 is clamped to 3. The offset becomes
            // physicalPosition − mousePosition × zoom. Starting at scale 1, offset 0 and cursor
            // (100, 50), zooming by 1.4 moves the offset to (−40, −20), and 100 × 1.4 − 40 = 100
            // keeps the point under the cursor.
            double zoom = zoomTransform.ScaleX;
            zoom *= deltaZoom;
            zoom = Math.Max(zoom, MinZoomFactor);
            zoom = Math.Min(zoom, MaxZoomFactor);

            translateTransform.BeginAnimation(TranslateTransform.XProperty,
                CreateZoomAnimation(-1 * ((mousePosition.X) * zoom - physicalPosition.X)));
            translateTransform.BeginAnimation(TranslateTransform.YProperty,
                CreateZoomAnimation(-1 * ((mousePosition.Y) * zoom - physicalPosition.Y)));

            // Starts the matching scale animation through OnZoomFactorChange, in step with the two
            // offset animations.
            ZoomFactor = zoom;
        }

        /// <summary>
        /// Reset the ZoomFactor to its initial value of 1.
        /// </summary>
        public void Reset()
        {
            ZoomFactor = 1;
            // Offsets return to 0 over the same 500 ms as the scale, so the content realigns with
            // the top-left corner.
            translateTransform.BeginAnimation(TranslateTransform.XProperty, CreateZoomAnimation(0));
            translateTransform.BeginAnimation(TranslateTransform.YProperty, CreateZoomAnimation(0));
        }

        /// <summary>
        /// Numbered id for the reset tooltip, passed to _StringServiceManager.GetString.
        /// </summary>
        private class LocalStrings
        {
            public const string ResetToFullToolTip = "5536";
        }
    }
}
