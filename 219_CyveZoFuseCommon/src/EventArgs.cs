/*
 * Generic event arguments that carry either one typed value or a new value paired with the value
 * it replaced.
 */
using System;

namespace CyveZo.Fuse.Common
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) { InternalValue = value; }

        /// <summary>
        /// Value is a read-only view of InternalValue, which keeps a public setter, so a handler
        /// can replace what later handlers and the raiser read from the same instance.
        /// </summary>
        public T Value { get { return InternalValue; } }
        public T InternalValue { get; set; }
    }

    /// <summary>
    /// A change from OldValue to Value.
    /// </summary>
    public class EventArgs<T1, T2> : EventArgs
    {
        public EventArgs(T1 value, T2 oldValue)
        {
            Value = value;
            OldValue = oldValue;
        }

        public T1 Value { get; private set; }
        public T2 OldValue { get; private set; }
    }
}
