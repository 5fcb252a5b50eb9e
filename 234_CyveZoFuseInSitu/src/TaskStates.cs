namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Progress states of a task; NotStarted is the default value.
    /// </summary>
    public enum TaskStates
    {
        /// <summary>
        /// Idle state
        /// </summary>
        NotStarted, Running, Failed, Warning, Success
    }
}
