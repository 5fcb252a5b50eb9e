using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Codec event handler
    /// </summary>
    /// <param name="sender">Sendet</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokCodecEventHandler(object sender, EventArgs<OpenTokCodecEventArgs> e);
}
