using System.Windows.Media;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Defines a node shape that can be placed in a stateeditor
    /// </summary>
    public sealed class Node_UCLLeftandRight : NodeShape
    {
        /// <summary>
        /// Draws the geometry of your StateElement. Each StateElement must override this function
        /// to draw the geometry of its shape.
        /// </summary>
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            var p0 = new System.Windows.Point(0, GridScale);
            var p1 = new System.Windows.Point(0, 0);
            var p2 = new System.Windows.Point(GridScale, 0);
            var p3 = new System.Windows.Point(GridScale, GridScale);

            // An open square with no bottom edge: up the left side, across the top, down the right
            // side.
            context.BeginFigure(p0, true, false);
            context.LineTo(p1, true, true);
            context.LineTo(p2, true, true);
            context.LineTo(p3, true, true);

            // A separate stroke from the middle of the top edge down to the cell centre; Close on
            // a two-point figure adds no visible edge.
            var p4 = new System.Windows.Point(GridScale / 2, 0);
            var p5 = new System.Windows.Point(GridScale / 2, GridScale / 2);

            context.BeginFigure(p4, true, false);
            context.LineTo(p5, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_UCLLeftandRight();
        }
    }
}
