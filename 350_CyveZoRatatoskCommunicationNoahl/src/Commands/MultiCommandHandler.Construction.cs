using HI_I2C2Lib;
using NOAHlinkDRVLib;

namespace CyveZo.Ratatosk.Communication.Noahlink.Service.Commands;

partial class MultiCommandHandler
{
    public MultiCommandHandler(I2C2 noahLink, NOAHlink inner, byte noahLinkId)
    {
        this.noahLink = noahLink;
        this.inner = inner;
        this.noahLinkId = noahLinkId;
        noahLinkUserEventFired = new AutoResetEvent(false);
        inner.OnUserEvent += inner_OnUserEvent;
    }

    /// <summary>
    /// Ends an open multi-command, so every command added has run when the handler goes.
    /// </summary>
    public void Dispose()
    {
        Cleanup();
        inner.OnUserEvent -= inner_OnUserEvent;
        noahLinkUserEventFired.Dispose();
    }
}
