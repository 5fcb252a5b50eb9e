namespace CyveZo.Talrelio
{
    /// <summary>
    /// The IDs media players register under with the session's MediaPlayerManager.
    /// </summary>
    public static class MediaPlayerIds
    {
        /// <summary>
        /// The main page's player.
        /// </summary>
        public const int Default = 0;
    }
}
