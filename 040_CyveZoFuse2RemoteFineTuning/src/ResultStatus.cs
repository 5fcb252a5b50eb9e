namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Accepted is 0 and the rest follow implicitly as 1 to 3, so a default value reads as
    /// Accepted.
    /// </summary>
    public enum ResultStatus
    {
        /// <summary>
        /// Accepted
        /// </summary>
        Accepted = 0,
        /// <summary>
        /// Unauthorized
        /// </summary>
        Unauthorized,
        /// <summary>
        /// Blocked
        /// </summary>
        Blocked,
        /// <summary>
        /// Unreachable
        /// </summary>
        Unreachable
    }
}
