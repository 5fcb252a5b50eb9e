/*
 * Marker for response and gain curves. It joins the four side midpoints of its GridScale box with
 * clockwise minor arcs of radius GridScale, twice the circle's radius, so the arcs are flatter and
 * form a diamond with gently curved sides.
 */
namespace CyveZo.Fuse.Common
{
    using System.Windows;
    using System.Windows.Media;

    public sealed class Node_Gain : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            Point pointTop = new Point(0, GridScale / 2);
            Point pointBottom = new Point(GridScale / 2, 0);
            Point pointLeft = new Point(GridScale, GridScale / 2);
            Point pointRight = new Point(GridScale / 2, GridScale);

            // The point names do not match their positions: pointTop is the left midpoint, then
            // the path runs through the top, right and bottom midpoints and back to the start.
            context.BeginFigure(pointTop, true, true);
            context.ArcTo(pointBottom, new Size(GridScale, GridScale), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointLeft, new Size(GridScale, GridScale), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointRight, new Size(GridScale, GridScale), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointTop, new Size(GridScale, GridScale), 0, false, SweepDirection.Clockwise, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_Gain();
        }
    }
}
