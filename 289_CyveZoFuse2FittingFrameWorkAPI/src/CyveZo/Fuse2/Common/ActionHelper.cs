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
                // Period -1 fires once; the function's task is not awaited here.
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (Interlocked.CompareExchange(ref _Timer, null, timer) != timer) return;
                    timer.Dispose();
                    function?.Invoke(param);
                }, null, -1, -1);
                _Timer = timer;
                timer.Change(interval, -1);
            }
        }

        public void Debounce(int interval, Action<object> action, object param = null)
        {
            _Timer?.Dispose();
            _Timer = null;

            Timer timer = null;
            timer = new Timer(s =>
            {
                if (Interlocked.CompareExchange(ref _Timer, null, timer) != timer) return;
                timer.Dispose();
                action(param);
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
