namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok getstats exception event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokGetStatsExceptionEventHandler(object sender, OpenTokGetStatsExceptionEventArgs e);
}
