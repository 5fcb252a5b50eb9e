namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok connect exception event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokConnectExceptionEventHandler(object sender, OpenTokConnectExceptionEventArgs e);
}
