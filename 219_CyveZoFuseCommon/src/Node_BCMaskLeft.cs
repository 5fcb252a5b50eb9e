using System.Windows.Media;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Defines a node shape that can be placed in a stateeditor
    /// </summary>
    public sealed class Node_BCMaskLeft : NodeShape
    {
        /// <summary>
        /// Draws the geometry of your StateElement. Each StateElement must override this function
        /// to draw the geometry of its shape.
        /// </summary>
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // The left half of the cell; with GridScale 16 the corners are (0,0), (8,0), (8,16),
            // (0,16).
            var p0 = new System.Windows.Point(0, 0);
            var p1 = new System.Windows.Point(GridScale / 2, 0);
            var p2 = new System.Windows.Point(GridScale / 2, GridScale);
            var p3 = new System.Windows.Point(0, GridScale);

            // The figure is unfilled and closed, so the last edge runs back to (0,0) and the
            // outline is a full rectangle.
            context.BeginFigure(p0, true, false);
            context.LineTo(p1, true, true);
            context.LineTo(p2, true, true);
            context.LineTo(p3, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_BCMaskLeft();
        }
    }
}
