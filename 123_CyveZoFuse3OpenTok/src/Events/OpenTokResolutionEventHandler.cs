using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Models;
using OpenTokResolution = CyveZo.Fuse3.OpenTok.Models.OpenTokResolution;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.OpenTok.Events
{
    /// <summary>
    /// OpenTok Resolution event handler
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event arguments</param>
    public delegate void OpenTokResolutionEventHandler(object sender, EventArgs<OpenTokResolution> e);
}
