/*
 * Shows a warning image on a chart canvas and swaps between a grayscale and a colour version as
 * the mouse moves over it. Setting either image property wraps the image in a fixed-size content
 * control and moves the mouse handlers onto the new controls. Draw picks the chart corner where
 * the image goes, and DrawExclamationPoint places one of the two controls there and records that
 * position. The mouse handlers redraw at the recorded position, so hovering only works after at
 * least one draw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Fuse.UI.CustomChartBase;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramCanvases
{
    public class ExclamationPoint : ChartBaseCanvas
    {
        #region Constructor

        /// <summary>
        /// The handler delegates are kept in fields so that RemoveHandlers can detach the same
        /// instances later.
        /// </summary>
        public ExclamationPoint()
        {
            _ExclamationGray_MouseEnter = new RoutedEventHandler(this.ExclamationPoint_ExclamationGray_MouseEnter);
            _ExclamationColor_MouseLeave = new RoutedEventHandler(this.ExclamationPoint_ExclamationColor_MouseLeave);

            // Both image fields are still null here, so this attaches nothing; handlers are
            // attached once an image property is set.
            AddHandlers();
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsDrawnInColorProperty =
            DependencyProperty.Register("IsDrawnInColor", typeof (Boolean), typeof (ExclamationPoint),
                                        new FrameworkPropertyMetadata(false));

        public Boolean IsDrawnInColor
        {
            get { return (Boolean) GetValue(IsDrawnInColorProperty); }
            set { SetValue(IsDrawnInColorProperty, value); }
        }

        public static readonly DependencyProperty ExclamationPointImageGrayscaleProperty =
             DependencyProperty.Register("ExclamationPointImageGrayscale", typeof(DrawingImage), typeof(ExclamationPoint),
                                         new FrameworkPropertyMetadata(null, OnDependencyPropertyChanged));

        public DrawingImage ExclamationPointImageGrayscale
        {
            get { return (DrawingImage)GetValue(ExclamationPointImageGrayscaleProperty); }
            set { SetValue(ExclamationPointImageGrayscaleProperty, value); }
        }

        public static readonly DependencyProperty ExclamationPointImageColorProperty =
             DependencyProperty.Register("ExclamationPointImageColor", typeof(DrawingImage), typeof(ExclamationPoint),
                                         new FrameworkPropertyMetadata(null, OnDependencyPropertyChanged));

        public DrawingImage ExclamationPointImageColor
        {
            get { return (DrawingImage)GetValue(ExclamationPointImageColorProperty); }
            set { SetValue(ExclamationPointImageColorProperty, value); }
        }

        /// <summary>
        /// Rebuilds the wrapper for whichever image changed. Handlers are detached first and
        /// reattached last, so the replaced control keeps no handler. A null new value returns
        /// early and leaves the previous wrapper in place.
        /// </summary>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExclamationPoint exclamationPoint = d as ExclamationPoint;
            if (exclamationPoint == null)
                return;

            if(e.NewValue == null || e.NewValue.ToString() == "IsDrawnInColor")
                return;

            exclamationPoint.RemoveHandlers();
                
            switch (e.Property.Name)
            {
                case "ExclamationPointImageColor":
                    // The tooltip is copied when the image is set, so a later ToolTip change does
                    // not reach this control.
                    exclamationPoint._ColorExclamationPointImage = new ContentControl {Width = 23, Height = 27, Content = new Image {Source = e.NewValue as DrawingImage}, ToolTip = exclamationPoint.ToolTip};
                    break;

                case "ExclamationPointImageGrayscale":
                    exclamationPoint._GrayscaleExclamationPointImage = new ContentControl { Width = 23, Height = 27, Content = new Image { Source = e.NewValue as DrawingImage }, ToolTip = exclamationPoint.ToolTip };
                    break;
            }

            exclamationPoint.AddHandlers();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Leaving the colour image redraws the grayscale one at the last position.
        /// </summary>
        private void ExclamationPoint_ExclamationColor_MouseLeave(object sender, RoutedEventArgs e)
        {
            DrawExclamationPoint(false, _LastXPos, _LastYPos);
        }

        /// <summary>
        /// Entering the grayscale image redraws the colour one, which gives the hover highlight.
        /// </summary>
        private void ExclamationPoint_ExclamationGray_MouseEnter(object sender, RoutedEventArgs e)
        {
            DrawExclamationPoint(true, _LastXPos, _LastYPos);
        }

        #endregion

        #region Draw Implementation

        public override void Draw(ChartCtrlProperties props)
        {
            if (props.MainChartWidth == 0)
            {
                return;
            }

            Children.Clear();

            if (!OkayToDraw())
            {
                return;
            }

            // The image sits at the lowest frequency, on the left edge of the plot.
            double xPos = ChartMathLib.ConvertHzToX((double)props.MinFrequency, props);

            // use the min/max intensity values to decide which is on top and which is on bottom
            bool Inverted = ChartMathLib.ConvertdBToY(props.MaxIntensity, props) <
                            ChartMathLib.ConvertdBToY(props.MinIntensity, props);

            // The image is placed on the edge away from the x-axis labels. For example, with
            // labels at the bottom and MaxIntensity drawn above MinIntensity, it takes
            // MaxIntensity's y, which is the top edge. With labels at the top and MaxIntensity
            // drawn below, it takes MaxIntensity's y again, which is now the bottom edge.
            double yPos = ((props.XAxisLabelSide == XAxisDisplay.Bottom && Inverted) ||
                           (props.XAxisLabelSide == XAxisDisplay.Top && !Inverted))
                              ? ChartMathLib.ConvertdBToY(props.MaxIntensity, props)
                              : ChartMathLib.ConvertdBToY(props.MinIntensity, props);

            DrawExclamationPoint(IsDrawnInColor, xPos, yPos);
        }
        #endregion

        #region Override Methods

        protected override bool OkayToDraw()
        {
            if (!base.OkayToDraw()) return false;
            // Both images are needed because hovering swaps between them.
            if (_ColorExclamationPointImage == null || _GrayscaleExclamationPointImage == null) return false;

            return true;
        }

        #endregion

        #region Private Methods

        private void DrawExclamationPoint(Boolean inColor, Double? xPos, Double? yPos)
        {
            // A null position means nothing has been drawn yet, so mouse events before the first
            // Draw do nothing.
            if (!xPos.HasValue || !yPos.HasValue)
                return;

            // Both wrappers are removed before one is added, so only one image is ever shown, and
            // an element is never added to Children twice.
            RemoveExistingImages();

            _LastXPos = xPos;
            _LastYPos = yPos;

            UIElement theImage = inColor ? _ColorExclamationPointImage : _GrayscaleExclamationPointImage;

            Children.Add(theImage);
            // The position is the image's top-left corner, so the 23 by 27 control extends right
            // and down from it.
            Canvas.SetLeft(theImage, xPos.Value);
            Canvas.SetTop(theImage, yPos.Value);
            // The high z-index keeps the image above the other shapes on this canvas.
            Panel.SetZIndex(theImage, int.MaxValue - 1000);
        }

        private void RemoveExistingImages()
        {
            Children.Remove(_GrayscaleExclamationPointImage);
            Children.Remove(_ColorExclamationPointImage);
        }

        private void AddHandlers()
        {
            if (_ColorExclamationPointImage != null)
                _ColorExclamationPointImage.AddHandler(Mouse.MouseLeaveEvent, _ExclamationColor_MouseLeave);

            if (_GrayscaleExclamationPointImage != null)
                _GrayscaleExclamationPointImage.AddHandler(Mouse.MouseEnterEvent, _ExclamationGray_MouseEnter);
        }

        private void RemoveHandlers()
        {
            if (_ColorExclamationPointImage != null)
                _ColorExclamationPointImage.RemoveHandler(Mouse.MouseLeaveEvent, _ExclamationColor_MouseLeave);

            if (_GrayscaleExclamationPointImage != null)
                _GrayscaleExclamationPointImage.RemoveHandler(Mouse.MouseEnterEvent, _ExclamationGray_MouseEnter);
        }

        #endregion

        #region Private Members

        // set to NULL to signify no last known position
        private Double? _LastXPos;
        /// <summary>
        /// Recorded on every placement so that the hover handlers can redraw at the same spot.
        /// </summary>
        private Double? _LastYPos;
        private UIElement _ColorExclamationPointImage;
        private UIElement _GrayscaleExclamationPointImage;
        RoutedEventHandler _ExclamationGray_MouseEnter;
        RoutedEventHandler _ExclamationColor_MouseLeave;

        #endregion
    }
}
