using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Common
{
    public class ActionHelper: IDisposable
    {
        /// <summary>
        /// Each call cancels the pending timer, so only the last call within the interval runs the
        /// function.
        /// </summary>
        public async Task Debounce(int interval, Func<object, Task> function, object param = null)
        {
            _Timer?.Dispose();
            _Timer = null;
            // Set interval to 0 for immediate execution when necessary (e.g. app exit)
            if (interval <= 0)
            {
                // Interval 0 or less runs the function right away and awaits it, with no timer
                // left pending.
                await (function?.Invoke(param) ?? Task.CompletedTask);
            }
            else
            {
                // Runs on a thread-pool thread, not the caller's context.
                Schedule(interval, () => function?.Invoke(param).Await());
            }
        }

        public void Debounce(int interval, Action<object> action, object param = null)
        {
            _Timer?.Dispose();
            _Timer = null;
            // A zero interval still goes through the timer here, firing almost at once on the
            // thread pool.
            Schedule(interval, () => action.Invoke(param));
        }

        /// <summary>
        /// Creates the timer disarmed, stores it in _Timer, then arms it. run is called on the
        /// timer's thread-pool thread.
        /// </summary>
        private void Schedule(int interval, Action run)
        {
            Timer timer = null;
            timer = new System.Threading.Timer(Callback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _Timer = timer;
            timer.Change(interval, System.Threading.Timeout.Infinite);
            void Callback(object s)
            {
                // A call or Dispose that replaces or nulls the field before the timer fires stops
                // this callback from running.
                if (Interlocked.CompareExchange(ref _Timer, null, timer) != timer)
                {
                    return; //Debouce timer may already be cancelled by dispatcher
                }
                timer.Dispose();
                run();
            }
        }

        Timer _Timer;

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _Timer?.Dispose();
                _Timer = null;
            }
        }
        #endregion
    }
}
