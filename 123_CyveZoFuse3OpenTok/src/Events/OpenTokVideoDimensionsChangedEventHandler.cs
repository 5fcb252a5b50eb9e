namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Video dimensions changed event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokVideoDimensionsChangedEventHandler(
        object sender,
        OpenTokVideoDimensionsChangedEventArgs e)
        ;
}
