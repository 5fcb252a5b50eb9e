using System;
using System.Threading;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    internal static class EventWaitHandleExtensions
    {
        #region Public Methods

        public static bool SafeSet(this EventWaitHandle @event)
        {
            // A null, closed or invalid handle reports false instead of throwing.
            if (@event == null || @event.SafeWaitHandle.IsClosed || @event.SafeWaitHandle.IsInvalid)
                return false;

            try
            {
                // The handle may be disposed between the check above and this call, so that
                // exception is still caught.
                return @event.Set();
            }
            catch (ObjectDisposedException)
            {
                // IGNORE - no need to check IsDisposed before Set - must be handled. It could be disposed between validating and setting, we therefore handle it.
            }

            return false;
        }

        #endregion Public Methods
    }
}
