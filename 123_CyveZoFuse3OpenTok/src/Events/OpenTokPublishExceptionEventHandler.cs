namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok publish exception event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokPublishExceptionEventHandler(object sender, OpenTokPublishExceptionEventArgs e);
}
