namespace CyveZo.Fuse3.StandAlone
{
    /// <summary>
    /// Command-line switches for the stand-alone application.
    /// </summary>
    public static class ArgumentValues
    {
        /// <summary>
        /// Indicates that splash window should be disabled
        /// </summary>
        public const string NoSplash = "noSplash";

        /// <summary>
        /// Command-line switch name.
        /// </summary>
        public const string I_DEBUG = "IDebug";

    }
}
