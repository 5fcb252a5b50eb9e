namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok Signal event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokSignalEventHandler(object sender, OpenTokSignalEventArgs e);
}
