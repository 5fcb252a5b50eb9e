// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the Cholesky factorisation
// of a symmetric matrix; IsSPD tells whether the matrix was positive definite.
using System;

namespace MathNet.Numerics.LinearAlgebra
{
    public class CholeskyDecomposition
    {
        private readonly Factorization.Cholesky<double> _cholesky;

        public CholeskyDecomposition(Matrix matrix)
        {
            try
            {
                _cholesky = matrix.Data.Cholesky();
            }
            catch (ArgumentException)
            {
                _cholesky = null;
            }
        }

        public bool IsSPD => _cholesky != null;

        /// <summary>Solves A X = B; throws when A is not positive definite.</summary>
        public Matrix Solve(Matrix b)
        {
            if (!IsSPD)
            {
                throw new InvalidOperationException("Matrix is not symmetric positive definite.");
            }
            return new Matrix(_cholesky.Solve(b.Data));
        }
    }
}
