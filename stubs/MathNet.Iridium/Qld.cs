// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the quadratic programming
// solver. Solve minimises 0.5 x'Hx + c'x within the bounds xl <= x <= xu by an active-set method
// on the bounds; H must be positive semidefinite (a singular H gets a ridge of 1e-12 of its
// largest diagonal element), otherwise X stays empty (null).
using System;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public class Qld
    {
        public Vector X { get; private set; }

        public Vector x => X;

        /// <summary>
        /// Minimises 0.5 x'Hx + c'x subject to xl &lt;= x &lt;= xu. The general constraints
        /// (A, b, meq) are not called with anything but none.
        /// </summary>
        public void Solve(Matrix h, Vector c, Matrix a, Vector b, int meq, Vector xl, Vector xu)
        {
            X = null;
            if (a != null && a.RowCount > 0)
            {
                throw new NotSupportedException("General linear constraints are not supported.");
            }

            var hessian = h.Data;
            var n = c.Length;
            if (!new CholeskyDecomposition(h).IsSPD)
            {
                if (hessian.Evd(Symmetricity.Symmetric).EigenValues.Any(e => e.Real < -1e-10 * hessian.Diagonal().AbsoluteMaximum()))
                {
                    return;
                }
                hessian = hessian + Matrix<double>.Build.DenseIdentity(n) * (1e-12 * hessian.Diagonal().AbsoluteMaximum());
            }
            var lower = xl?.CopyToArray() ?? Enumerable.Repeat(double.NegativeInfinity, n).ToArray();
            var upper = xu?.CopyToArray() ?? Enumerable.Repeat(double.PositiveInfinity, n).ToArray();
            // Start from the unconstrained minimum clipped into the box.
            var current = hessian.Cholesky().Solve(-c.Data);
            for (var i = 0; i < n; i++)
            {
                current[i] = Math.Min(upper[i], Math.Max(lower[i], current[i]));
            }

            for (var iteration = 0; iteration < 10 * n + 10; iteration++)
            {
                var gradient = hessian * current + c.Data;
                // A variable at a bound stays fixed while the gradient pushes it outwards.
                var free = Enumerable.Range(0, n).Where(i =>
                    !((current[i] <= lower[i] && gradient[i] >= 0) || (current[i] >= upper[i] && gradient[i] <= 0))).ToArray();
                if (free.Length == 0)
                {
                    break;
                }

                // Newton step on the free variables, the fixed ones held.
                var hFree = Matrix<double>.Build.Dense(free.Length, free.Length, (r, k) => hessian[free[r], free[k]]);
                var gFree = Vector<double>.Build.Dense(free.Length, r => gradient[free[r]]);
                var step = hFree.Cholesky().Solve(-gFree);
                if (step.InfinityNorm() <= 1e-14 * (1 + current.InfinityNorm()))
                {
                    break;
                }

                // Go as far along the step as the bounds allow.
                var length = 1.0;
                for (var r = 0; r < free.Length; r++)
                {
                    var i = free[r];
                    if (step[r] > 0 && current[i] + step[r] > upper[i])
                    {
                        length = Math.Min(length, (upper[i] - current[i]) / step[r]);
                    }
                    else if (step[r] < 0 && current[i] + step[r] < lower[i])
                    {
                        length = Math.Min(length, (lower[i] - current[i]) / step[r]);
                    }
                }
                for (var r = 0; r < free.Length; r++)
                {
                    var i = free[r];
                    current[i] = Math.Min(upper[i], Math.Max(lower[i], current[i] + length * step[r]));
                }
            }

            X = new Vector(current);
        }
    }
}
