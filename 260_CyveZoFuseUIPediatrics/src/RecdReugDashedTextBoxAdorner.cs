using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace CyveZo.Fuse.UI.Pediatrics {
    /// <summary>
    /// The border follows the adorned element's desired size, not its arranged size, so it can
    /// differ from what is on screen.
    /// </summary>
    public class RecdReugDashedTextBoxAdorner : Adorner {
        // The settings used to draw the dashed border.
        private Brush _Stroke;
        private DoubleCollection _StrokeDashArray;
        private double _StrokeThickness;
               
        // Create an adorner to display the drawing.
        public RecdReugDashedTextBoxAdorner(UIElement adornedElement, Brush stroke, DoubleCollection strokeDashArray, double strokeThickness)
        : base(adornedElement) {
            _Stroke = stroke;
            _StrokeDashArray = strokeDashArray;
            _StrokeThickness = strokeThickness;
        }

        // Override the OnRender method to draw a dashed line around the adorned element.
        protected override void OnRender(DrawingContext drawingContext) {            
            // Create a rectangle with the coordonates of the AdornedElement.
            Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);

            // Some arbitrary drawing implements.
            Pen renderPen = new Pen(_Stroke, _StrokeThickness);
            // Dashes are in multiples of the pen thickness, so a dash array of 2,2 with thickness
            // 1.5 gives 3-unit dashes and gaps. The caller's collection is used directly, so later
            // edits to it can change the drawn pattern.
            renderPen.DashStyle = new DashStyle() { Dashes = _StrokeDashArray };

            // Draw a dashed rectangle around the adorned element.
            drawingContext.DrawRectangle(null, renderPen, adornedElementRect);
        }
    }
}
