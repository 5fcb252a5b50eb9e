namespace System.Threading.Tasks
{
    /// <summary>
    /// Lets a synchronous caller start a task without awaiting it; a fault is raised on the
    /// caller's synchronization context, where the program's exception handler sees it.
    /// </summary>
    public static class TaskExtensions
    {
        public static async void Await(this Task task)
        {
            await task;
        }

        /// <summary>
        /// Starts the task; a fault is raised as above, on the captured context when asked.
        /// </summary>
        public static void Await(this Task task, bool continueOnCapturedContext)
        {
            task.Await(null, null, continueOnCapturedContext);
        }

        /// <summary>
        /// Runs completed on the caller's synchronization context once the task has finished.
        /// </summary>
        public static async void Await(this Task task, Action completed)
        {
            await task;
            completed();
        }

        /// <summary>
        /// Hands the task's result to completed on the caller's synchronization context.
        /// </summary>
        public static async void Await<T>(this Task<T> task, Action<T> completed)
        {
            completed(await task);
        }

        /// <summary>
        /// Runs completed once the task has finished; a fault goes to error when one is given,
        /// else it is raised as above.
        /// </summary>
        public static async void Await(this Task task, Action completed, Action<Exception> error, bool continueOnCapturedContext)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception e) when (error != null)
            {
                error(e);
                return;
            }
            completed?.Invoke();
        }

        /// <summary>
        /// Hands the task's result to completed; a fault goes to error when one is given, else it
        /// is raised as above.
        /// </summary>
        public static async void Await<T>(this Task<T> task, Action<T> completed, Action<Exception> error, bool continueOnCapturedContext)
        {
            T result;
            try
            {
                result = await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception e) when (error != null)
            {
                error(e);
                return;
            }
            completed?.Invoke(result);
        }
    }
}
