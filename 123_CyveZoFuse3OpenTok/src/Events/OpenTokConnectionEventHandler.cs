namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Connection event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokConnectionEventHandler(object sender, OpenTokConnectionEventArgs e);
}
