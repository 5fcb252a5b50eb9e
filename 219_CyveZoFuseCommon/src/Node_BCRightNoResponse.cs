using System.Windows.Media;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Defines a node shape that can be placed in a stateeditor
    /// </summary>
    public sealed class Node_BCRightNoResponse : NodeShape
    {
        /// <summary>
        /// Draws the geometry of your StateElement. Each StateElement must override this function
        /// to draw the geometry of its shape.
        /// </summary>
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // The chevron runs from the top edge at x = 0.8125 of the cell to the centre and back
            // to the bottom edge; with GridScale 16 that is (13,0), (8,8), (13,16).
            var p1 = new System.Windows.Point(GridScale * 0.8125, 0);
            var p2 = new System.Windows.Point(GridScale / 2, GridScale / 2);
            var p3 = new System.Windows.Point(GridScale * 0.8125, GridScale);

            context.BeginFigure(p1, true, false);
            context.LineTo(p2, true, true);
            context.LineTo(p3, true, true);

            // The arrow is three quarters of the cell and starts at the chevron's lower end, so it
            // reaches outside the cell, down and to the left.
            var size = GridScale * 0.75;
            var p4 = new System.Windows.Point(p3.X - size, p3.Y + size);
            var p5 = new System.Windows.Point(p4.X, p4.Y - size * 0.8);
            var p6 = new System.Windows.Point(p4.X + size * 0.8, p4.Y);

            // A second figure, so the arrow is stroked separately from the open chevron.
            context.BeginFigure(p3, true, false);
            context.LineTo(p4, true, true);
            context.LineTo(p5, true, true);
            // Going back to p4 draws both arrowhead barbs from the tip without lifting the pen.
            context.LineTo(p4, true, true);
            context.LineTo(p6, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_BCRightNoResponse();
        }
    }
}
