namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Signal exception event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokSignalExceptionEventHandler(object sender, OpenTokSignalExceptionEventArgs e);
}
