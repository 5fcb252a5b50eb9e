using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Boolean event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void BooleanEventHandler(object sender, EventArgs<bool> e);
}
