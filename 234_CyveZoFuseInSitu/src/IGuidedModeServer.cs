namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Defines a server API to use when executing guided measurement solutions.
    /// </summary>
    public interface IGuidedModeServer
    {
        #region [methods]
        /// <summary>
        /// Skips the current step.
        /// </summary>
        void Skip();

        /// <summary>
        /// Marks the current tone as heard.
        /// </summary>
        void Heard();

        /// <summary>
        /// Marks the current tone as missed.
        /// </summary>
        void Missed();

        /// <summary>
        /// Resets the server.
        /// </summary>
        void Reset();
        #endregion
    }
}
