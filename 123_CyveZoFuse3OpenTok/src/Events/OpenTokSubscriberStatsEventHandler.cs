using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// Open Tok subscriber stats event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokSubscriberStatsEventHandler(object sender, EventArgs<OpenTokSubscriberStat> e);
}
