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
    }
}
