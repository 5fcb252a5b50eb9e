// Stand-in for the old MathNet Iridium interpolation API (Interpolation.CreateLinearSpline and
// IInterpolationMethod) that the algorithm parts call; it hands the work to MathNet.Numerics.
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Numerics.Interpolation
{
    public interface IInterpolationMethod
    {
        double Interpolate(double t);
    }

    public static class Interpolation
    {
        public static IInterpolationMethod CreateLinearSpline(IList<double> points, IList<double> values)
        {
            return new LinearSplineMethod(LinearSpline.InterpolateSorted(points.ToArray(), values.ToArray()));
        }

        private class LinearSplineMethod : IInterpolationMethod
        {
            private readonly LinearSpline _spline;

            public LinearSplineMethod(LinearSpline spline)
            {
                _spline = spline;
            }

            public double Interpolate(double t) => _spline.Interpolate(t);
        }
    }
}
