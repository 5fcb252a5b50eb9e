/*
 * Produces a smooth curve through a list of points by joining each consecutive pair with a cubic
 * segment whose end tangents follow the neighbouring points, a cardinal spline. The screen-point
 * overload does all the work. The DataPoint overload converts to it and back, so its tolerance is
 * in data units. Each segment is sampled at a density set by the tolerance and appended to one
 * result list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
  internal class SplineHelper
  {
    internal static List<DataPoint> CreateSpline(List<DataPoint> points, double tension, IList<double> tensions, bool isClosed,
                                                 double tolerance)
    {
      List<ScreenPoint> screenPoints = points.Select(p => new ScreenPoint(p.X, p.Y)).ToList();
      List<ScreenPoint> returnPoints = CreateSpline(screenPoints, tension, tensions, isClosed, tolerance);

      List<DataPoint> returnDataPoints = new List<DataPoint>(returnPoints.Count);
      foreach (ScreenPoint scrpoint in returnPoints)
      {
        returnDataPoints.Add(new DataPoint(scrpoint.X, scrpoint.Y));
      }

      return returnDataPoints;
    }

    internal static List<ScreenPoint> CreateSpline(IList<ScreenPoint> points, double tension, IList<double> tensions,
                                                   bool isClosed, double tolerance)
    {
      List<ScreenPoint> result = new List<ScreenPoint>();

      if (points == null)
      {
        return result;
      }

      // A null or empty list gives an empty result, and a single point is returned unchanged.
      int n = points.Count;
      if (n < 1)
      {
        return result;
      }

      if (n < 2)
      {
        result.AddRange(points);
        return result;
      }

      // With two points, each end point doubles as its own neighbour. A closed pair also adds the
      // return segment from the second point back to the first.
      if (n == 2)
      {
        if (!isClosed)
        {
          Segment(result, points[0], points[0], points[1], points[1], tension, tension, tolerance);
        }
        else
        {
          Segment(result, points[1], points[0], points[1], points[0], tension, tension, tolerance);
          Segment(result, points[0], points[1], points[0], points[1], tension, tension, tolerance);
        }
      }
      else
      {
        bool hasTensions = tensions != null && tensions.Count > 0;
        for (int i = 0; i < n; i++)
        {
          // Segment i uses tensions[i % count] at its start and tensions[(i + 1) % count] at its
          // end. With 2 tensions, segment 3 uses entries 1 and 0.
          double t1 = hasTensions ? tensions[i % tensions.Count] : tension;
          double t2 = hasTensions ? tensions[(i + 1) % tensions.Count] : tension;
          if (i == 0)
          {
            // An open curve repeats the first point as its own left neighbour, while a closed
            // curve uses the last point.
            Segment(result, isClosed ? points[n - 1] : points[0], points[0], points[1], points[2], t1, t2, tolerance);
          }
          else if (i == n - 2)
          {
            Segment(result, points[i - 1], points[i], points[i + 1], isClosed ? points[0] : points[i + 1], t1, t2, tolerance);
          }
          else if (i == n - 1)
          {
            // Only a closed curve gets the wrapping segment from the last point back to the first.
            if (isClosed)
            {
              Segment(result, points[i - 1], points[i], points[0], points[1], t1, t2, tolerance);
            }
          }
          else
          {
            Segment(result, points[i - 1], points[i], points[i + 1], points[i + 2], t1, t2, tolerance);
          }
        }
      }
      return result;
    }

    private static void Segment(IList<ScreenPoint> points, ScreenPoint pt0, ScreenPoint pt1, ScreenPoint pt2, ScreenPoint pt3, double t1,
                                double t2, double tolerance)
    {
      // The tangents at pt1 and pt2 are the tension times the chord between their neighbours. A
      // tension of 0.5 gives Catmull-Rom tangents.
      double m1x = t1*(pt2.X - pt0.X);
      double m1y = t1*(pt2.Y - pt0.Y);
      double m2x = t2*(pt3.X - pt1.X);
      double m2y = t2*(pt3.Y - pt1.Y);

      // These are cubic Hermite coefficients: x(t) = a t³ + c t² + f t + h, which equals pt1 at t
      // = 0 and pt2 at t = 1.
      double a = m1x + m2x + 2*pt1.X - 2*pt2.X;
      double b = m1y + m2y + 2*pt1.Y - 2*pt2.Y;
      double c = -2*m1x - m2x - 3*pt1.X + 3*pt2.X;
      double d = -2*m1y - m2y - 3*pt1.Y + 3*pt2.Y;

      double f = m1x;
      double g = m1y;
      double h = pt1.X;
      double j = pt1.Y;

      // The step count is the Manhattan length divided by the tolerance, truncated. From (0,0) to
      // (3,1) with tolerance 1 this gives 4 steps, sampled at t = 1/3, 2/3 and 1. pt1 itself is
      // not added, and fewer than 2 steps add nothing.
      int steps = (int) ((Math.Abs(pt1.X - pt2.X) + Math.Abs(pt1.Y - pt2.Y))/tolerance);
      for (int i = 1; i < steps; i++)
      {
        double t = (double) i/(steps - 1);
        ScreenPoint newPoint = new ScreenPoint(
          a*t*t*t + c*t*t + f*t + h,
          b*t*t*t + d*t*t + g*t + j);
        points.Add(newPoint);
      }
    }
  }
}
