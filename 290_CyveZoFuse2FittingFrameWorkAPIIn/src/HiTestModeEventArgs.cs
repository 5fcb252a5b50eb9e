using System;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Event payload pairing an ear side with the communication status reported for it while a hearing
/// instrument is in test mode.
/// </summary>
public class HiTestModeEventArgs : EventArgs
{
    /// <summary>
    /// Common message to send down to APP to convey communication status
    /// </summary>
    public CommunicationStatusMessage StatusMessage { get; set; }

    public EarSide Side { get; set; }
    
    /// <summary>
    /// Both values are stored as given; no null or range check is made, so a null status message
    /// reaches subscribers unchanged.
    /// </summary>
    public HiTestModeEventArgs(EarSide side, CommunicationStatusMessage statusMessage)
    {
        this.Side = side;
        this.StatusMessage = statusMessage;
    }
}
