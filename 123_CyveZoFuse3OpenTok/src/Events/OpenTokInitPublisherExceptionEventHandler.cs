namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok Init publisher exception event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokInitPublisherExceptionEventHandler(object sender, OpenTokInitPublisherExceptionEventArgs e);
}
