using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok Device event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokDeviceEventHandler(object sender, EventArgs<OpenTokDevice> e);
}
