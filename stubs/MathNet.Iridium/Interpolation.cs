// Stand-in for the old MathNet Iridium interpolation API (Interpolation.CreateLinearSpline,
// Interpolation.CreateHermiteSpline and IInterpolationMethod) that the algorithm parts call; it
// hands the work to MathNet.Numerics.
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

        /// <summary>
        /// The piecewise cubic Hermite spline of MATLAB's interp1 'cubic' (pchip), which the
        /// frequency lowering's handle-to-band interpolation names.
        /// </summary>
        public static IInterpolationMethod CreateHermiteSpline(IList<double> points, IList<double> values)
        {
            return new HermiteSplineMethod(CubicSpline.InterpolatePchipSorted(points.ToArray(), values.ToArray()));
        }

        private class HermiteSplineMethod : IInterpolationMethod
        {
            private readonly CubicSpline _spline;

            public HermiteSplineMethod(CubicSpline spline)
            {
                _spline = spline;
            }

            public double Interpolate(double t) => _spline.Interpolate(t);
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
