namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Video enabled changed event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokVideoEnabledChangedEventHandler(object sender, OpenTokVideoEnabledChangedEventArgs e);
}
