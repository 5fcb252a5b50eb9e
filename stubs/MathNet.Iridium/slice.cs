// Stand-in for the old non-generic linear-algebra API (see Vector.cs): a run of indexes, given as
// start, count and step (a negative step runs backwards), used to read or write part of a Vector.
using System;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    [Serializable]
    public class slice
    {
        public slice(int start, int count, int step)
        {
            Start = start;
            Count = count;
            Step = step;
        }

        public int Start { get; }

        public int Count { get; }

        public int Step { get; }

        public static slice init(int start, int count, int step) => new slice(start, count, step);

        internal int[] Indexes() => Enumerable.Range(0, Math.Max(0, Count)).Select(n => Start + n * Step).ToArray();
    }
}
