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
}
