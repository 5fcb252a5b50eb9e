using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Work items compare equal by Name alone, which lets the queue recognise back-to-back
    /// duplicate requests.
    /// </summary>
    public class DeviceWorkItem
    {
        public string Name { get; }
        public CancellationTokenSource CancellationTokenSource { get; set; }

        internal Task Task { get; }

        public bool IsWorkflowItem { get; set; }

        public DeviceWorkItem(string name, Action action, CancellationTokenSource cancellationTokenSource)
        {
            Name = name;
            CancellationTokenSource = cancellationTokenSource;
            // The task is created cold; the queue starts it, and a dropped item is run
            // synchronously instead.
            Task = new Task(() => Execute(action));
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            return (obj as DeviceWorkItem)?.Name == Name;
        }

        public override int GetHashCode()
        {
            return 31 * (Name?.GetHashCode() ?? 0);
        }

        public void Dispose()
        {
            if (CancellationTokenSource is not null)
            {
                CancellationTokenSource.Dispose();
                this.CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// A WorkFlowBusyException is retried up to 3 more times, 1 s apart, before it is rethrown,
        /// so at most 4 attempts are made over about 3 s of waiting.
        /// </summary>
        private void Execute(Action action, int retries = 3)
        {
            if (!(CancellationTokenSource?.IsCancellationRequested == true))
            {
                try
                {
                    action?.Invoke();
                }
                catch (WorkFlowBusyException)
                {
                    CyveZoLogger.Instance.Log("WorkFlowBusyException::", Category.Debug);
                    if (retries > 0)
                    {
                        Task.Delay(1000).Wait();
                        Execute(action, retries - 1);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Only the outermost call, where retries is still 3, disposes the token
                    // source, so nested retries can still read it.
                    if (retries == 3)
                    {
                        Dispose();
                    }
                }
            }
            else
            {
                // Once cancellation has been requested the action never runs; the item only
                // releases its token source.
                Dispose();
            }
        }
    }
}
