namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Stream event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokStreamEventHandler(object sender, OpenTokStreamEventArgs e);
}
