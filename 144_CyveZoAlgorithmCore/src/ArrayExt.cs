/*
 * Copies length elements, starting at index, into a new array; Array.Copy throws if that range
 * runs past data.
 */
using System;

namespace CyveZo.Algorithm.Core
{
    public static class ArrayExt
    {
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
