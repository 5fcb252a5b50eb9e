/*
 * Signals an event only when it is non-null and its handle is open and valid, returning false
 * rather than throwing if it was already disposed.
 */
using System;
using System.Threading;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    static class EventWaitHandleExtensions
    {
        public static bool SafeSet(this EventWaitHandle @event)
        {
            if (@event != null && !@event.SafeWaitHandle.IsClosed && !@event.SafeWaitHandle.IsInvalid)
            {
                try
                {
                    return @event.Set();
                }
                catch (ObjectDisposedException) { }
            }
            return false;
        }
    }
}
