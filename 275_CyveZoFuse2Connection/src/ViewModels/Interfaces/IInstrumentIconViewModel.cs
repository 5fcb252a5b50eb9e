using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels.Interfaces;

/// <summary>
/// View Model definition for the InstrumentInfo icons displayed on the InstrumentInfo view
/// </summary>
public interface IInstrumentIconViewModel
{
    EarSide Side { get; set; }

    /// <summary>
    /// Only this icon lacks a setter. The other icons and Status are assigned by callers.
    /// </summary>
    IconTypes HearingInstrumentIcon { get; }
    IconTypes MuteIcon { get; set; }
    IconTypes StatusIcon { get; set; }
    ProgressStates Status { get; set; }
}
