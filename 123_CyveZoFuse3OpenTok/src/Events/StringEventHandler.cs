using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// String event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void StringEventHandler(object sender, EventArgs<string> e);
}
