using System.Windows.Media;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Defines a node shape that can be placed in a stateeditor
    /// </summary>
    public sealed class Node_BCMaskRight : NodeShape
    {
        /// <summary>
        /// Draws the geometry of your StateElement. Each StateElement must override this function
        /// to draw the geometry of its shape.
        /// </summary>
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // Mirror of the left mask: the right half of the cell, from x = GridScale to x =
            // GridScale / 2.
            var p0 = new System.Windows.Point(GridScale, 0);
            var p1 = new System.Windows.Point(GridScale / 2, 0);
            var p2 = new System.Windows.Point(GridScale / 2, GridScale);
            var p3 = new System.Windows.Point(GridScale, GridScale);

            // The figure is unfilled and closed, so the last edge runs back to the top right
            // corner and the outline is a full rectangle.
            context.BeginFigure(p0, true, false);
            context.LineTo(p1, true, true);
            context.LineTo(p2, true, true);
            context.LineTo(p3, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_BCMaskRight();
        }
    }
}
