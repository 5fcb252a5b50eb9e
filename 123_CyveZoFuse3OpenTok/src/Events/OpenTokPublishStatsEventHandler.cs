using System.Collections.Generic;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok Publisher Stats event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokPublisherStatsEventHandler(object sender, EventArgs<List<OpenTokPublisherStats>> e);
}
