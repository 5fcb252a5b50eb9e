namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokEventHandler(object sender, OpenTokEventArgs e);
}
