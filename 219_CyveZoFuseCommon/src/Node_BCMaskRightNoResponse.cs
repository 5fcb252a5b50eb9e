using System.Windows.Media;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Defines a node shape that can be placed in a stateeditor
    /// </summary>
    public sealed class Node_BCMaskRightNoResponse : NodeShape
    {
        /// <summary>
        /// Draws the geometry of your StateElement. Each StateElement must override this function
        /// to draw the geometry of its shape.
        /// </summary>
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            var p0 = new System.Windows.Point(GridScale, 0);
            var p1 = new System.Windows.Point(GridScale / 2, 0);
            var p2 = new System.Windows.Point(GridScale / 2, GridScale);
            var p3 = new System.Windows.Point(GridScale, GridScale);

            // Open bracket on the right half; Close applies only to the arrow figure begun later,
            // so this edge stays open.
            context.BeginFigure(p0, true, false);
            context.LineTo(p1, true, true);
            context.LineTo(p2, true, true);
            context.LineTo(p3, true, true);

            // The arrow leaves from the lower inner corner down and to the left, mirroring the
            // left variant; with GridScale 16 it runs from (8,16) to (-4,28).
            var size = GridScale * 0.75;
            var p4 = new System.Windows.Point(p2.X - size, p2.Y + size);
            var p5 = new System.Windows.Point(p4.X, p4.Y - size * 0.8);
            var p6 = new System.Windows.Point(p4.X + size * 0.8, p4.Y);

            context.BeginFigure(p2, true, false);
            context.LineTo(p4, true, true);
            context.LineTo(p5, true, true);
            // Returning to the tip lets both barbs start from the same point.
            context.LineTo(p4, true, true);
            context.LineTo(p6, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_BCMaskRightNoResponse();
        }
    }
}
