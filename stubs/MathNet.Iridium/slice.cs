// Stand-in for the old non-generic linear-algebra API (see Vector.cs): a run of indexes, given as
// start, count and step (a negative step runs backwards), used to read or write part of a Vector. The default
// value, stride 0, is the unset slice.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    [Serializable]
    public struct slice : IEnumerable<int>
    {
        public slice(int start, int count, int step)
        {
            this.start = start;
            size = count;
            stride = step;
        }

        public int start { get; }

        public int size { get; }

        public int stride { get; }

        /// <summary>The index at position n of the run.</summary>
        public int this[int n] => start + n * stride;

        public static slice init(int start, int count, int step) => new slice(start, count, step);

        internal int[] Indexes()
        {
            var first = start;
            var step = stride;
            return Enumerable.Range(0, Math.Max(0, size)).Select(n => first + n * step).ToArray();
        }

        public IEnumerator<int> GetEnumerator() => ((IEnumerable<int>)Indexes()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The run of count indexes from start, step 1.</summary>
        public static slice init(int start, int count) => new slice(start, count, 1);
    }
}
