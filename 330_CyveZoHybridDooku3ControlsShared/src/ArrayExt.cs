using System;

namespace CyveZo.Hybrid.Dooku3.Controls.Shared
{
    public static class ArrayExt
    {
        /// <summary>
        /// Return a subset of an array
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="data">The source array.</param>
        /// <param name="index">source index</param>
        /// <param name="length">number of elements to copy</param>
        /// <returns>The copied elements.</returns>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            // Throws ArgumentException when index plus length runs past the end of data; length
            // zero returns an empty array.
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
