/*
 * Audiogram marker shapes drawn inside a GridScale-by-GridScale box. They are an X, a circle, a
 * square and a triangle for air conduction, and angle brackets for bone conduction. Each
 * no-response variant adds a second open figure, a diagonal arrow leaving from a corner or from
 * the circle's edge that reaches outside the box. Every Clone returns a fresh instance of its own
 * class.
 */
namespace CyveZo.Fuse.Common
{
    using System.Windows;
    using System.Windows.Media;

    public sealed class Node_ACLeft : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // Two separate open figures, one on each diagonal of the box, cross to form an X.
            Point pointA = new Point(0, 0);
            Point pointB = new Point(GridScale, GridScale);
            Point pointC = new Point(0, GridScale);
            Point pointD = new Point(GridScale, 0);

            context.BeginFigure(pointA, true, false);
            context.LineTo(pointB, true, true);
            context.BeginFigure(pointC, true, false);
            context.LineTo(pointD, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACLeft();
        }
    }

    #region AC Right

    public sealed class Node_ACRight : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // These four points are the midpoints of the box sides. Four clockwise arcs of radius
            // GridScale / 2 through them trace the circle inscribed in the box.
            Point pointLeft = new Point(0, GridScale / 2);
            Point pointTop = new Point(GridScale / 2, 0);
            Point pointRight = new Point(GridScale, GridScale / 2);
            Point pointBottom = new Point(GridScale / 2, GridScale);

            context.BeginFigure(pointLeft, true, true);
            context.ArcTo(pointTop, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointRight, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointBottom, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointLeft, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACRight();
        }
    }

    #endregion

    #region AC Left - No Response

    public sealed class Node_ACLeftNoResponse : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            Point pointA = new Point(0, 0);
            Point pointB = new Point(GridScale, GridScale);
            Point pointC = new Point(0, GridScale);
            Point pointD = new Point(GridScale, 0);

            // Same X as Node_ACLeft; the arrow below is a third figure.
            context.BeginFigure(pointA, true, false);
            context.LineTo(pointB, true, true);
            context.BeginFigure(pointC, true, false);
            context.LineTo(pointD, true, true);

            // Arrow
            var arrowWidth = GridScale * 0.75;

            // The arrow runs from the bottom-right corner diagonally down and right by 0.75 ×
            // GridScale. Its two head points lie 0.6 × GridScale above and to the left of the tip.
            // Example with GridScale 8: tip (14, 14), head points (14, 9.2) and (9.2, 14).
            Point pointDEnd = new Point(pointB.X + arrowWidth, pointB.Y + arrowWidth);
            Point pointDMid = new Point(pointDEnd.X, pointDEnd.Y - (arrowWidth * 0.8));
            Point pointDUp = new Point(pointDEnd.X - (arrowWidth * 0.8), pointDEnd.Y);
            
            context.BeginFigure(pointB, true, false);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDMid, true, true);
            // The path goes back to the tip before the second head stroke, so both head strokes
            // start at the tip.
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDUp, true, true);

            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACLeftNoResponse();
        }
    }

    #endregion

    #region AC Right - No Response

    public sealed class Node_ACRightNoResponse : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            Point pointLeft = new Point(0, GridScale / 2);
            Point pointTop = new Point(GridScale / 2, 0);
            Point pointRight = new Point(GridScale, GridScale / 2);
            Point pointBottom = new Point(GridScale / 2, GridScale);

            // Same inscribed circle as Node_ACRight, begun as a closed figure.
            context.BeginFigure(pointLeft, true, true);
            context.ArcTo(pointTop, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointRight, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointBottom, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);
            context.ArcTo(pointLeft, new Size(GridScale / 2, GridScale / 2), 0, false, SweepDirection.Clockwise, true, true);

            // Build No Response Arc
            Point pointArcInitial = ChartSymbols.GetACRightNoResponseArcPoint(GridScale); 

            // Arrow
            var arrowWidth = GridScale * 0.75;

            // Mirrored arrow: it leaves the circle's lower-left point and runs down and left, with
            // head points above the tip and to its right. Example with GridScale 10: start (1.464,
            // 8.536), tip (−6.036, 16.036), head points (−6.036, 10.036) and (−0.036, 16.036).
            Point pointDEnd = new Point(pointArcInitial.X - arrowWidth, pointArcInitial.Y + arrowWidth);
            Point pointDMid = new Point(pointDEnd.X, pointDEnd.Y - (arrowWidth * 0.8));
            Point pointDUp = new Point(pointDEnd.X + (arrowWidth * 0.8), pointDEnd.Y);
            
            context.BeginFigure(pointArcInitial, true, false);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDMid, true, true);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDUp, true, true);

            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACRightNoResponse();
        }
    }

    #endregion

    #region AC Mask Left

    public sealed class Node_ACMaskLeft : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // Square outline, taken counter-clockwise from the top-left corner. It returns to A
            // explicitly because the figure is begun as not closed.
            Point A = new Point(0, 0);
            Point B = new Point(0, GridScale);
            Point C = new Point(GridScale, GridScale);
            Point D = new Point(GridScale, 0);

            context.BeginFigure(A, true, false);
            context.LineTo(B, true, true);
            context.LineTo(C, true, true);
            context.LineTo(D, true, true);
            context.LineTo(A, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACMaskLeft();
        }
    }

    #endregion

    #region AC Mask Right

    public sealed class Node_ACMaskRight : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // Triangle with its apex at the top centre and its base along the bottom edge, closed
            // by the explicit line back to A.
            Point A = new Point(0, GridScale);
            Point B = new Point(GridScale / 2, 0);
            Point C = new Point(GridScale, GridScale);

            context.BeginFigure(A, true, false);
            context.LineTo(B, true, true);
            context.LineTo(C, true, true);
            context.LineTo(A, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACMaskRight();
        }
    }

        #endregion

        #region AC Mask Left - No Response

    public sealed class Node_ACMaskLeftNoResponse : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            Point A = new Point(0, 0);
            Point B = new Point(0, GridScale);
            Point C = new Point(GridScale, GridScale);
            Point D = new Point(GridScale, 0);

            context.BeginFigure(A, true, false);
            context.LineTo(B, true, true);
            context.LineTo(C, true, true);
            context.LineTo(D, true, true);
            context.LineTo(A, true, true);

            // Arrow
            var arrowWidth = GridScale * 0.75;

            // Square as in Node_ACMaskLeft, with the same down-right arrow as
            // Node_ACLeftNoResponse leaving the bottom-right corner C.
            Point pointDEnd = new Point(C.X + arrowWidth, C.Y + arrowWidth);
            Point pointDMid = new Point(pointDEnd.X, pointDEnd.Y - (arrowWidth * 0.8));
            Point pointDUp = new Point(pointDEnd.X - (arrowWidth * 0.8), pointDEnd.Y);
            
            context.BeginFigure(C, true, false);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDMid, true, true);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDUp, true, true);

            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACMaskLeftNoResponse();
        }
    }

    #endregion

    #region AC Mask Right - No Response

    public sealed class Node_ACMaskRightNoResponse : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            Point A = new Point(0, GridScale);
            Point B = new Point(GridScale / 2, 0);
            Point C = new Point(GridScale, GridScale);

            context.BeginFigure(A, true, false);
            context.LineTo(B, true, true);
            context.LineTo(C, true, true);
            context.LineTo(A, true, true);

            // Arrow
            var arrowWidth = GridScale * 0.75;

            // Triangle as in Node_ACMaskRight, with a down-left arrow from the bottom-left corner
            // A; its head points lie 0.6 × GridScale above the tip and to its right.
            Point pointDEnd = new Point(A.X - arrowWidth, A.Y + arrowWidth);
            Point pointDMid = new Point(pointDEnd.X, pointDEnd.Y - (arrowWidth * 0.8));
            Point pointDUp = new Point(pointDEnd.X + (arrowWidth * 0.8), pointDEnd.Y);
            
            context.BeginFigure(A, true, false);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDMid, true, true);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDUp, true, true);

            context.Close();
        }

        public override object Clone()
        {
            return new Node_ACMaskRightNoResponse();
        }
    }

    #endregion

    #region BC Left

    public sealed class Node_BCLeft : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // Two lines meet at the box centre from points at 0.1875 × GridScale on the top and
            // bottom edges, forming an open ">" shape. Example with GridScale 8: (1.5, 0), (4, 4),
            // (1.5, 8).
            Point A = new Point(0.1875 * GridScale, 0);
            Point B = new Point(GridScale / 2, GridScale / 2);
            Point C = new Point(0.1875 * GridScale, GridScale);

            context.BeginFigure(A, true, false);
            context.LineTo(B, true, true);
            context.LineTo(C, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_BCLeft();
        }
    }

    #endregion

    #region BC Right

    public sealed class Node_BCRight : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            // Mirror of Node_BCLeft about the vertical centre line, since 0.8125 = 1 − 0.1875,
            // giving an open "<" shape.
            Point A = new Point(0.8125 * GridScale, 0);
            Point B = new Point(GridScale / 2, GridScale / 2);
            Point C = new Point(0.8125 * GridScale, GridScale);

            context.BeginFigure(A, true, false);
            context.LineTo(B, true, true);
            context.LineTo(C, true, true);
            context.Close();
        }

        public override object Clone()
        {
            return new Node_BCRight();
        }
    }

    #endregion

    #region BC Left - No Response

    public sealed class Node_BCLeftNoResponse : NodeShape
    {
        protected override void InternalDrawGeometry(StreamGeometryContext context)
        {
            Point A = new Point(0.1875 * GridScale, 0);
            Point B = new Point(GridScale / 2, GridScale / 2);
            Point C = new Point(0.1875 * GridScale, GridScale);

            context.BeginFigure(A, true, false);
            context.LineTo(B, true, true);
            context.LineTo(C, true, true);

            // Arrow
            var arrowWidth = GridScale * 0.75;

            // Same bracket as Node_BCLeft, plus a down-right arrow from its lower end C, built
            // like the one in Node_ACLeftNoResponse.
            Point pointDEnd = new Point(C.X + arrowWidth, C.Y + arrowWidth);
            Point pointDMid = new Point(pointDEnd.X, pointDEnd.Y - (arrowWidth * 0.8));
            Point pointDUp = new Point(pointDEnd.X - (arrowWidth * 0.8), pointDEnd.Y);
            
            context.BeginFigure(C, true, false);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDMid, true, true);
            context.LineTo(pointDEnd, true, true);
            context.LineTo(pointDUp, true, true);

            context.Close();
        }

        public override object Clone()
        {
            return new Node_BCLeftNoResponse();
        }
    }

    #endregion
}
