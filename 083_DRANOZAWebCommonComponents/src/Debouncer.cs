/*
 * Wraps an action so that a burst of calls runs it once, after the last call plus the delay. Each
 * Debounce call builds its own CancellationTokenSource variable, captured by the returned
 * delegate. Each new call cancels and disposes the pending source and starts a fresh delay. The
 * synchronous overloads schedule the action through ContinueWith. The async overloads await it.
 */
namespace DRANOZA.Web.CommonComponents
{
    public static class Debouncer
    {
        /// <summary>
        /// For example, with a delay of 300, calls at 0 ms and 100 ms cancel the first wait, so the
        /// action runs once, at about 400 ms.
        /// </summary>
        public static Action Debounce(Action action, int delay = 300)
        {
            CancellationTokenSource? cancellationTokenSource = null;

            return () =>
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                }

                // The local copy lets the continuation check and dispose its own source even after
                // the shared variable has been replaced by a later call.
                var source = cancellationTokenSource = new CancellationTokenSource();
                Task.Delay(delay, source.Token).ContinueWith(task =>
                {
                    // ContinueWith runs after cancellation as well, so a canceled delay must not
                    // invoke the action.
                    if (!task.IsCanceled)
                    {
                        action.Invoke();
                    }

                    // A canceled source was already disposed by the call that replaced it, so only
                    // an uncanceled one is disposed and cleared here.
                    if (!(source.IsCancellationRequested))
                    {
                        source.Dispose();
                        cancellationTokenSource = null;
                    }
                });
            };
        }

        /// <summary>
        /// Works the same as the parameterless overload. The args of the latest call are the ones
        /// passed to the action.
        /// </summary>
        public static Action<object[]> Debounce(Action<object[]> action, int delay = 300)
        {
            CancellationTokenSource? cancellationTokenSource = null;

            return (args) =>
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                }

                var source = cancellationTokenSource = new CancellationTokenSource();
                Task.Delay(delay, source.Token).ContinueWith(task =>
                {
                    if (!task.IsCanceled)
                    {
                        action.Invoke(args);
                    }

                    if (!(source.IsCancellationRequested))
                    {
                        source.Dispose();
                        cancellationTokenSource = null;
                    }
                });
            };
        }


        public static Func<object[], Task> Debounce(Func<object[], Task> action, int delay = 300)
        {
            CancellationTokenSource? cancellationTokenSource = null;

            return async (args) =>
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                }

                cancellationTokenSource = new CancellationTokenSource();
                // A call replaced by a newer one has its delay canceled, so its awaiting caller
                // sees a canceled task instead of a normal return.
                await Task.Delay(delay, cancellationTokenSource.Token);
                // This reads the shared variable, not a source kept by this call.
                if (!(cancellationTokenSource?.IsCancellationRequested ?? false))
                {
                    await action.Invoke(args);
                    // The source is disposed and cleared only after the awaited action finishes.
                    cancellationTokenSource?.Dispose();
                    cancellationTokenSource = null;
                }
            };
        }

        /// <summary>
        /// Async parameterless variant with the same cancel-and-restart behavior as the overload
        /// above.
        /// </summary>
        public static Func<Task> Debounce(Func<Task> action, int delay = 300)
        {
            CancellationTokenSource? cancellationTokenSource = null;

            return async () =>
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                }

                cancellationTokenSource = new CancellationTokenSource();
                await Task.Delay(delay, cancellationTokenSource.Token);
                if (!(cancellationTokenSource?.IsCancellationRequested ?? false))
                {
                    await action.Invoke();
                    cancellationTokenSource?.Dispose();
                    cancellationTokenSource = null;
                }
            };
        }
    }
}
