namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Media Stopped event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokMediaStoppedEventHandler(object sender, OpenTokMediaStoppedEventArgs e);
}
