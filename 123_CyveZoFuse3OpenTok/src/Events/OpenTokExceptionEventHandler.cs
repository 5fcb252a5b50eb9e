namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok exception event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokExceptionEventHandler(object sender, OpenTokExceptionEventArgs e);
}
