namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Stream property changed event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokStreamPropertyChangedEventHandler(
        object sender,
        OpenTokStreamPropertyChangedEventArgs e)
        ;
}
