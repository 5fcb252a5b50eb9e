using System.Collections.Generic;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Device collection event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokDeviceCollectionEventHandler(object sender, EventArgs<List<OpenTokDevice>> e);
}
