// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the vector of booleans.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    [Serializable]
    public class BoolVector : IVector<bool>
    {
        private readonly bool[] _data;

        public BoolVector(bool[] values)
        {
            _data = (bool[])values.Clone();
        }

        public int Length => _data.Length;

        public bool this[int index]
        {
            get => _data[index];
            set => _data[index] = value;
        }

        public int CountTrue => _data.Count(b => b);

        public static BoolVector operator &(BoolVector a, BoolVector b) => new BoolVector(a.Zip(b, (x, y) => x && y).ToArray());
        public static BoolVector operator |(BoolVector a, BoolVector b) => new BoolVector(a.Zip(b, (x, y) => x || y).ToArray());
        public static BoolVector operator !(BoolVector a) => new BoolVector(a.Select(x => !x).ToArray());

        public IEnumerator<bool> GetEnumerator() => ((IEnumerable<bool>)_data).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
