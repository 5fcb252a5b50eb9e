using System.Windows.Media;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Defines a node shape that can be placed in a stateeditor
    /// </summary>
    public sealed class Node_MCLLeftandRight : NodeShape
    {
        /// <summary>
        /// Draws the geometry of your StateElement. Each StateElement must override this function
        /// to draw the geometry of its shape.
        /// </summary>
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // An open M: up the left side, down to the centre, up to the top right, down the right
            // side; the bottom edge is drawn only by Close.
            var p0 = new System.Windows.Point(0, GridScale);
            var p1 = new System.Windows.Point(0, 0);
            var p2 = new System.Windows.Point(GridScale / 2, GridScale / 2);
            var p3 = new System.Windows.Point(GridScale, 0);
            var p4 = new System.Windows.Point(GridScale, GridScale);

            context.BeginFigure(p0, true, false);
            context.LineTo(p1, true, true);
            context.LineTo(p2, true, true);
            context.LineTo(p3, true, true);
            context.LineTo(p4, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_MCLLeftandRight();
        }
    }
}
