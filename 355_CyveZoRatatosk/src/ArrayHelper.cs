using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Helper routines for working with arrays.
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// Fetches a column of a matrix.
        /// </summary>
        /// <typeparam name="T">Type of array</typeparam>
        /// <param name="matrix">The matrix</param>
        /// <param name="index">Index of column</param>
        /// <returns>The column</returns>
        public static T[] FetchColumn<T>(T[,] matrix, int index)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }

            // Valid column indexes are 0 to GetLength(1) - 1.
            if (index < 0 || index >= matrix.GetLength(1))
            {
                throw new ArgumentOutOfRangeException("index");
            }

            var resultLength = matrix.GetLength(0);
            var result = new T[resultLength];
            for (var i = 0; i < resultLength; i++)
            {
                result[i] = matrix[i, index];
            }

            return result;
        }

        /// <summary>
        /// Fetch a row of a matrix.
        /// </summary>
        /// <typeparam name="T">Type of array</typeparam>
        /// <param name="matrix">The matrix</param>
        /// <param name="index">Index of the row</param>
        /// <returns>Array containing the row</returns>
        public static T[] FetchRow<T>(T[,] matrix, int index)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }

            // An index equal to the row count passes this check and then fails on the matrix
            // access.
            if (index < 0 || index > matrix.GetLength(0))
            {
                throw new ArgumentOutOfRangeException("index");
            }

            var resultLength = matrix.GetLength(1);
            var result = new T[resultLength];
            for (var i = 0; i < resultLength; i++)
            {
                result[i] = matrix[index, i];
            }

            return result;
        }

        /// <summary>
        /// Merges two rows to a 2 x n matrix.
        /// There must be the same number of elements in both rows.
        /// </summary>
        /// <typeparam name="T">Type of arrays</typeparam>
        /// <param name="xs">The first row</param>
        /// <param name="ys">The second row</param>
        /// <returns>Resulting matrix</returns>
        public static T[,] MergeRows<T>(T[] xs, T[] ys)
        {
            if (xs == null)
            {
                throw new ArgumentNullException("xs");
            }

            if (ys == null)
            {
                throw new ArgumentNullException("ys");
            }

            if (xs.Length != ys.Length)
            {
                throw new ArgumentException("Must have same lengths.");
            }

            var l = xs.Length;

            // Row 0 holds xs and row 1 holds ys, e.g. {1,2} and {3,4} give [[1,2],[3,4]].
            var result = new T[2, l];
            for (var i = 0; i < l; i++)
            {
                result[0, i] = xs[i];
                result[1, i] = ys[i];
            }

            return result;
        }

        /// <summary>
        /// Transposes a matrix.
        /// </summary>
        /// <typeparam name="T">Type of the matrix</typeparam>
        /// <param name="matrix">The original matrix</param>
        /// <returns>The transposed matrix</returns>
        public static T[,] Transpose<T>(T[,] matrix)
        {
            if (matrix == null)
            {
                return null;
            }

            var width = matrix.GetLength(0);
            var height = matrix.GetLength(1);

            // A 2 x 3 input yields a 3 x 2 result with result[j, i] = matrix[i, j].
            var result = new T[height, width];
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    result[j, i] = matrix[i, j];
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a m x n array to a jagged array
        /// </summary>
        /// <typeparam name="T">Type of the matrix</typeparam>
        /// <param name="matrix">The original array</param>
        /// <returns>Converted array in jagged format</returns>
        public static T[][] ToJaggedArray<T>(this T[,] matrix)
        {
            if (matrix == null)
            {
                return null;
            }

            var columns = new List<T[]>();

            // Despite the variable names, each iteration takes a row, so the jagged array is
            // row-major: result[i][j] = matrix[i, j].
            for (int col = 0; col < matrix.GetLength(0); col++)
            {
                var column = FetchRow(matrix, col);
                columns.Add(column);
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Converts a jagged array to a m x n array
        /// </summary>
        /// <typeparam name="T">Type of the matrix</typeparam>
        /// <param name="array">The original array</param>
        /// <returns>Converted array in 2d format</returns>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Doesn't make sense to have an array class")]
        public static T[,] To2dArray<T>(this T[][] array)
        {
            if (array == null)
            {
                return null;
            }
            if (array.Length == 0)
            {
                // An empty jagged array becomes a 0 x 0 matrix instead of null.
                return new T[0, 0];
            }

            // The first row sets the column count; any row of a different length throws, and a
            // null row throws NullReferenceException.
            int firstArraySize = array[0].Length;

            var result = new T[array.Length, firstArraySize];

            for (var row = 0; row < array.Length; row++)
            {
                var arrayRow = array[row];

                if (arrayRow.Length != firstArraySize)
                {
                    throw new ArgumentException("All arrays must be the same length");
                }

                for (var col = 0; col < arrayRow.Length; col++)
                {
                    result[row, col] = arrayRow[col];
                }
            }

            return result;
        }
    }
}
