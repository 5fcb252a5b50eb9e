using System;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Event data carrying one value of the given type.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// Event data carrying a value and a second value, the value before the change or the detail
    /// that goes with it (the feature name, the program index).
    /// </summary>
    public class EventArgs<T1, T2> : EventArgs
    {
        public EventArgs(T1 value, T2 oldValue)
        {
            Value = value;
            OldValue = oldValue;
        }

        public T1 Value { get; }

        public T2 OldValue { get; }
    }
}
