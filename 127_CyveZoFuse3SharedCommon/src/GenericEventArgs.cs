using System;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Event data carrying one value.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T valueOne)
        {
            ValueOne = valueOne;
        }

        public T ValueOne { get; }
    }

    /// <summary>
    /// Event data carrying three values, in the order they are given.
    /// </summary>
    public class GenericEventArgs<T1, T2, T3> : EventArgs
    {
        public GenericEventArgs(T1 valueOne, T2 valueTwo, T3 valueThree)
        {
            ValueOne = valueOne;
            ValueTwo = valueTwo;
            ValueThree = valueThree;
        }

        public T1 ValueOne { get; }

        public T2 ValueTwo { get; }

        public T3 ValueThree { get; }
    }

    /// <summary>
    /// Event data carrying four values, in the order they are given.
    /// </summary>
    public class GenericEventArgs<T1, T2, T3, T4> : GenericEventArgs<T1, T2, T3>
    {
        public GenericEventArgs(T1 valueOne, T2 valueTwo, T3 valueThree, T4 valueFour)
            : base(valueOne, valueTwo, valueThree)
        {
            ValueFour = valueFour;
        }

        public T4 ValueFour { get; }
    }
}
