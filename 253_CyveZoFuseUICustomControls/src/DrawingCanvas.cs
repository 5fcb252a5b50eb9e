/*
 * An ink canvas that switches between freehand pen strokes and drag-drawn ellipses, and keeps one
 * undo history for both. The ToolType property sets the base EditingMode. With Pen, the InkCanvas
 * collects strokes itself. With Ellipse, editing stays off, so the mouse overrides capture a drag,
 * show a dashed preview and, on release, add a final Ellipse child. Ellipses are pushed onto the
 * shared undo stack on mouse-up and strokes through the StrokesChanged handler, so Undo pops
 * whichever element was added last. Clone replays that stack, oldest first, onto a new canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class DrawingCanvas : InkCanvas, ICloneable
    {
        public DrawingCanvas()
        {
            //Default is no editing mode.
            this.EditingMode = InkCanvasEditingMode.None;
            // A null rubberBand means no ellipse preview is on screen; the mouse handlers depend
            // on this.
            rubberBand = null;

            //Prevent figures to be printed beyond the limits of the DrawingCanvas.
            this.ClipToBounds = true;

            // Holds Stroke and Ellipse objects mixed together, which is why the element type is
            // object.
            undoStack = new Stack<object>();

            //these are properties available in the designer.
            //The width and height can be only adjusted thin in order not to print large dotted areas that will cover the background.
            DefaultDrawingAttributes.Width = 1;
            DefaultDrawingAttributes.Height = 1;

            // Every stroke added to this collection, whether collected by the pen or added by
            // Clone, reaches the undo stack through this handler.
            this.Strokes.StrokesChanged += StrokesChanged;
        }

        /// <summary>
        /// Each change runs OnToolTypeChanged, which maps the tool to an InkCanvasEditingMode.
        /// </summary>
        public static readonly DependencyProperty ToolTypeProperty = DependencyProperty.Register("ToolType", typeof(ToolType),
            typeof(DrawingCanvas),
            new FrameworkPropertyMetadata(ToolType.None, OnToolTypeChanged));

        public ToolType ToolType
        {
            get { return (ToolType)GetValue(ToolTypeProperty); }
            set { SetValue(ToolTypeProperty, value); }
        }

        /// <summary>
        /// The callback copies the color into the ink attributes; ellipses read LineColor directly
        /// when they are created.
        /// </summary>
        public static readonly DependencyProperty LineColorProperty = DependencyProperty.Register("LineColor", typeof(Color), typeof(DrawingCanvas),
            new FrameworkPropertyMetadata(Colors.Black, OnLineColorChanged));

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        /// <summary>
        /// The default of 1 matches the pen size set in the constructor.
        /// </summary>
        public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double),
            typeof(DrawingCanvas),
            new FrameworkPropertyMetadata((double)1, LineThicknessChanged));

        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        public event EventHandler ToolTypeChanged;
        public event EventHandler DrawingElementAdded;

        /// <summary>
        /// Ensures that the given point lies within the rendered area of the canvas.
        /// </summary>
        /// <param name="point">Point to clip, specified in device independent pixels.</param>
        private Point ClipToCanvas(Point point)
        {
            //checks the passed point is inside the container dimmensions
            return new Point(Math.Max(Math.Min(point.X, this.ActualWidth), 0d),
                             Math.Max(Math.Min(point.Y, this.ActualHeight), 0d));
        }

        /// <summary>
        /// The start point is recorded only when capture begins, so a repeated button-down during a
        /// drag keeps the original anchor; capture is also taken in Pen mode and released on
        /// button-up.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (IsEnabled && ToolType != ToolType.None)
            {
                if (!this.IsMouseCaptured)
                {
                    mouseLeftDownPoint = e.GetPosition(this);
                    this.CaptureMouse();
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Clamping keeps the preview inside the canvas, e.g. with ActualWidth 200 an X of 250
            // becomes 200 and an X of -10 becomes 0.
            Point pt = ClipToCanvas(e.GetPosition(this));

            // Pen strokes are drawn by the base InkCanvas, so only an Ellipse drag gets a preview
            // here.
            if (this.IsMouseCaptured && ToolType != ToolType.Pen)
            {
                if (ToolType != ToolType.Ellipse)
                    return;

                // The preview is created on the first move, so a click without movement leaves
                // rubberBand null and adds no ellipse on release.
                if (rubberBand == null)
                {   //use ellipse
                    rubberBand = new Ellipse();
                    rubberBand.Stroke = new SolidColorBrush(LineColor);
                    // The preview uses half the line thickness and a 4,3 dash pattern, scaled by
                    // that thickness, to set it apart from a finished ellipse.
                    rubberBand.StrokeThickness = 0.5 * LineThickness;
                    rubberBand.StrokeDashArray = new System.Windows.Media.DoubleCollection { 4, 3 };
                    Children.Add(rubberBand);
                }

                // Absolute differences and minimums let the drag go in any direction, e.g. down at
                // (50,40) and now at (20,90) gives width 30, height 50, left 20, top 40.
                var width = Math.Abs(mouseLeftDownPoint.X - pt.X);
                var height = Math.Abs(mouseLeftDownPoint.Y - pt.Y);
                var left = Math.Min(mouseLeftDownPoint.X, pt.X);
                var top = Math.Min(mouseLeftDownPoint.Y, pt.Y);

                rubberBand.Width = width;
                rubberBand.Height = height;
                SetLeft(rubberBand, left);
                SetTop(rubberBand, top);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (this.IsMouseCaptured)
            {
                // No preview means a pen stroke or a click without movement, so capture is
                // released and nothing is added.
                if (rubberBand == null)
                {
                    this.ReleaseMouseCapture();
                    return;
                }

                // The preview is removed and cleared before the final ellipse is built, so the
                // next drag starts a fresh preview.
                Children.Remove(rubberBand);
                rubberBand = null;

                this.ReleaseMouseCapture();

                // The size is taken from the release position rather than copied from the preview.
                Point pt = ClipToCanvas(e.GetPosition(this));

                var width = Math.Abs(mouseLeftDownPoint.X - pt.X);
                var height = Math.Abs(mouseLeftDownPoint.Y - pt.Y);
                var left = Math.Min(mouseLeftDownPoint.X, pt.X);
                var top = Math.Min(mouseLeftDownPoint.Y, pt.Y);

                Ellipse ellipse = new Ellipse();
                ellipse.Width = width;
                ellipse.Height = height;
                ellipse.Fill = Brushes.Transparent;
                ellipse.Stroke = new SolidColorBrush(LineColor);
                ellipse.StrokeThickness = LineThickness;
                SetLeft(ellipse, left);
                SetTop(ellipse, top);
                Children.Add(ellipse);

                // Ellipses are not strokes, so StrokesChanged never sees them and they must be
                // pushed here to be undoable.
                undoStack.Push(ellipse);
                
                InvokeDrawingElementAdded();
            }
        }

        /// <summary>
        /// Ink strokes raise DrawingElementAdded here; ellipses raise it on mouse-up.
        /// </summary>
        protected override void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            base.OnStrokeCollected(e);

            InvokeDrawingElementAdded();
        }

        private void InvokeToolTypeChanged()
        {
            if (this.ToolTypeChanged != null)
                this.ToolTypeChanged(this, EventArgs.Empty);
        }

        private void InvokeDrawingElementAdded()
        {
            if (this.DrawingElementAdded != null)
                this.DrawingElementAdded(this, EventArgs.Empty);
        }

        /// <summary>
        /// This pops only the most recent element and does nothing when the canvas is disabled or
        /// the stack is empty. Removing a stroke raises StrokesChanged with only removed items, so
        /// nothing is pushed back.
        /// </summary>
        public void Undo()
        {
            if (IsEnabled)
            {
                if (undoStack.Count > 0)
                {
                    object obj = undoStack.Pop();
                    if (obj != null)
                    {
                        Stroke stroke = obj as Stroke;
                        if (stroke != null)
                        {
                            this.Strokes.Remove(stroke);
                        }
                        else
                        {
                            Ellipse ellipse = obj as Ellipse;
                            if (ellipse != null)
                            {
                                Children.Remove(ellipse);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The strokes, the child elements and the history are cleared together, so Undo cannot
        /// later try to remove an element that is no longer there.
        /// </summary>
        public void ClearAll()
        {
            if (IsEnabled)
            {
                this.Strokes.Clear();
                Children.Clear();
                undoStack.Clear();
            }
        }

        /// <summary>
        /// Ellipse maps to None so the InkCanvas collects no ink while the mouse overrides draw the
        /// shape. Any unmatched value leaves the mode as it was but still raises ToolTypeChanged.
        /// </summary>
        private static void OnToolTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var myUserControl = o as DrawingCanvas;

            if (myUserControl != null)
            {
                switch ((ToolType)e.NewValue)
                {
                    case ToolType.None: myUserControl.EditingMode = InkCanvasEditingMode.None; break;
                    case ToolType.Pen: myUserControl.EditingMode = InkCanvasEditingMode.Ink; break;
                    case ToolType.Ellipse: myUserControl.EditingMode = InkCanvasEditingMode.None; break;
                    default: break;
                }

                myUserControl.InvokeToolTypeChanged();
            }
        }

        /// <summary>
        /// Only ink needs updating here, because each ellipse reads LineColor when it is created.
        /// </summary>
        private static void OnLineColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var myUserControl = o as DrawingCanvas;

            if (myUserControl != null)
            {
                var myValue = (Color)e.NewValue;//my new color
                myUserControl.DefaultDrawingAttributes.Color = myValue;//new color in drawing area
            }
        }

        /// <summary>
        /// The pen tip gets the same width and height, so a thickness of 3 gives a 3 by 3 tip.
        /// </summary>
        private static void LineThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var myUserControl = o as DrawingCanvas;

            if (myUserControl != null)
            {
                var myValue = (double)e.NewValue;
                myUserControl.DefaultDrawingAttributes.Width = myValue;
                myUserControl.DefaultDrawingAttributes.Height = myValue;
            }
        }

        /// <summary>
        /// Only e.Added is read, so the removals made by Undo and ClearAll never add entries to the
        /// history.
        /// </summary>
        private void StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            foreach (var item in e.Added)
            {
                undoStack.Push(item);
            }
        }
        /// <summary>
        /// The drag anchor is set on button-down and used by both the preview and the final
        /// ellipse.
        /// </summary>
        private Point mouseLeftDownPoint;
        private Shape rubberBand;
        private Stack<object> undoStack;

        /// <summary>
        /// Only elements still in the undo stack are copied, so undone elements are left out.
        /// Property values such as ToolType, LineColor and LineThickness are not copied, and the
        /// clone starts with the defaults.
        /// </summary>
        public object Clone()
        {
            DrawingCanvas clonedCanvas = new DrawingCanvas();

            foreach (var item in undoStack.Reverse())//undoStack is a LIFO stack but the items are added to the canvas in reverse order in order to rebuild in the appropriate order the drawing
            {
                // Exact type equality is used, so only items whose type is exactly Ellipse or
                // Stroke are copied and anything else is skipped.
                Type t = item.GetType();

                if (typeof(Ellipse) == t)
                {
                    Ellipse ellipse = item as Ellipse;

                    Ellipse newEllipse = new Ellipse();
                    newEllipse.Width = ellipse.Width;
                    newEllipse.Height = ellipse.Height;
                    newEllipse.Fill = Brushes.Transparent;
                    // The brush is cloned so that the new canvas does not share a brush instance
                    // with this one.
                    newEllipse.Stroke = ellipse.Stroke.Clone();
                    newEllipse.StrokeThickness = ellipse.StrokeThickness;
                    SetLeft(newEllipse, GetLeft(ellipse));
                    SetTop(newEllipse, GetTop(ellipse));
                    clonedCanvas.Children.Add(newEllipse);

                    // Children.Add does not go through StrokesChanged, so the ellipse is pushed by
                    // hand to keep the clone's undo order.
                    clonedCanvas.undoStack.Push(newEllipse);
                }
                else if (typeof(Stroke) == t)
                {
                    Stroke stroke = item as Stroke;

                    // Stroke.Clone gives the new canvas its own copy of the points and drawing
                    // attributes.
                    Stroke newStroke = stroke.Clone();
                    if (newStroke != null)
                    {
                        // StrokesChanged pushes newStroke onto clonedCanvas.undoStack.
                        clonedCanvas.Strokes.Add(newStroke);
                    }
                }
            }

            // The clone's undo stack lists elements in the same order as this one, so Undo on the
            // clone removes the same element last drawn here.
            return clonedCanvas;
        }
    }
}
