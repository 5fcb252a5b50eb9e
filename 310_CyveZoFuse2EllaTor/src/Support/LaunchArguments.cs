namespace CyveZo.Fuse2.EllaTor.Support
{
    // Arguments that can be passed to JALLERIX.exe on the command line
    // Typically used for manual testing of the different start flavors
    public static class LaunchArguments
    {
        #region Public Fields

        /// <summary>
        /// Either prefix character may start an argument, as in -w or /w.
        /// </summary>
        public const char LaunchArgumentPrefixOne = '-';
        public const char LaunchArgumentPrefixTwo = '/';
        public const string StandAloneArgument = "s";
        /// <summary>
        /// This is the argument that picks the web-update start.
        /// </summary>
        public const string WebUpdateArgument = "w";
        public const string PeerIdArgument = "peerId";

        #endregion Public Fields
    }
}
