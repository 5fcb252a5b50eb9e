using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Common
{
    public class ActionHelper : IDisposable
    {
        private Timer _Timer;

        public async Task Debounce(int interval, Func<object, Task> function, object param = null)
        {
            // Disposing the pending timer cancels its queued call, so a burst of requests runs
            // only the last one.
            _Timer?.Dispose();
            _Timer = null;

            // A zero or negative interval runs the function at once and awaits it.
            if (interval <= 0)
                await (function?.Invoke(param) ?? Task.CompletedTask);
            else
            {
                // The function's task is not awaited here.
                Schedule(interval, () => function?.Invoke(param));
            }
        }

        public void Debounce(int interval, Action<object> action, object param = null)
        {
            _Timer?.Dispose();
            _Timer = null;

            Schedule(interval, () => action(param));
        }

        /// <summary>
        /// Creates the timer disarmed, stores it in _Timer, then arms it. Period -1 fires once, and
        /// run is skipped when a later request or Dispose has replaced or cleared _Timer.
        /// </summary>
        private void Schedule(int interval, Action run)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (Interlocked.CompareExchange(ref _Timer, null, timer) != timer) return;
                timer.Dispose();
                run();
            }, null, -1, -1);
            _Timer = timer;
            timer.Change(interval, -1);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool isDisposing) //true: safe to free managed resources
        {
            if (isDisposing)
            {
                _Timer?.Dispose();
                _Timer = null;
            }
        }
    }
}
