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
        /// As Await, then runs completed on the caller's synchronization context.
        /// </summary>
        public static async void Await(this Task task, Action completed)
        {
            await task;
            completed?.Invoke();
        }

        /// <summary>
        /// As Await, then hands the task's result to completed.
        /// </summary>
        public static async void Await<T>(this Task<T> task, Action<T> completed)
        {
            T result = await task;
            completed?.Invoke(result);
        }
    }
}
