using System;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Value reads the same storage as InternalValue, so a handler that writes InternalValue
    /// changes what later readers of Value see.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) { InternalValue = value; }

        public T Value { get { return InternalValue; } }
        public T InternalValue { get; set; }
    }
}
