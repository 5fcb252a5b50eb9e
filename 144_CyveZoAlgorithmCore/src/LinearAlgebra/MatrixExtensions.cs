/*
 * Wraps a two-dimensional double array in a MathNet Matrix through Matrix.Create.
 */
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Core.LinearAlgebra
{
    public static class MatrixExtensions
    {
        public static Matrix ToMatrix(this double[,] value)
        {
            return Matrix.Create(value);
        }
    }
}
