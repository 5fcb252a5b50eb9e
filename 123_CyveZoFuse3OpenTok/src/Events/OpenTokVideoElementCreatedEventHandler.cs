namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok video element created event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokVideoElementCreatedEventHandler(object sender, OpenTokVideoElementCreatedEventArgs e);
}
