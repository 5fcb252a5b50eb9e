namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Subscribe exception event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokSubscribeExceptionEventHandler(object sender, OpenTokSubscribeExceptionEventArgs e);
}
