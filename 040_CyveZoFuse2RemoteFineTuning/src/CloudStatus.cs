namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Defines the different cloud statuses.
    /// </summary>
    public enum CloudStatus
    {
        /// <summary>
        /// The cloud status has not been checked yet or could not be determined.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Cloud is up and reachable.
        /// </summary>
        Up,

        /// <summary>
        /// Cloud is down or unreachable.
        /// </summary>
        Down,

        /// <summary>
        /// Signifying that a network requesting authentication
        /// Valid for only Windows
        /// </summary>
        AuthenticationRequired,

        /// <summary>
        /// The session has the remote service switched off, so the cloud is not asked.
        /// </summary>
        ServicesDisabled,

        // The names the timeline uses for the states above.
    }
}
