/*
 * Holds the bindable icons and progress status for one hearing-instrument side. Each icon property
 * and Status raise PropertyChanged through BindableBase.SetProperty only when the value differs,
 * while Side is a plain auto-property without notification.
 */
using Prism.Mvvm;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels;

public class InstrumentIconViewModel : BindableBase, IInstrumentIconViewModel
{
    #region Fields

    /// <summary>
    /// Defaults in effect before any assignment: filled instrument icon, volume-off mute icon,
    /// linked status icon and Good status.
    /// </summary>
    private IconTypes _HearingInstrumentIcon = IconTypes.HiFilled;
    private IconTypes _MuteIcon = IconTypes.VolumeOff;
    private IconTypes _StatusIcon = IconTypes.Linked;
    private ProgressStates _Status = ProgressStates.Good;

    #endregion Fields

    #region Properties

    public EarSide Side { get; set; }

    public IconTypes HearingInstrumentIcon
    {
        get
        {
            return _HearingInstrumentIcon;
        }

        set
        {
            SetProperty(ref _HearingInstrumentIcon, value);
        }
    }

    public IconTypes MuteIcon
    {
        get
        {
            return _MuteIcon;
        }

        set
        {
            SetProperty(ref _MuteIcon, value);
        }
    }

    public IconTypes StatusIcon
    {
        get
        {
            return _StatusIcon;
        }

        set
        {
            SetProperty(ref _StatusIcon, value);
        }
    }

    public ProgressStates Status
    {
        get
        {
            return _Status;
        }

        set
        {
            SetProperty(ref _Status, value);
        }
    }

    #endregion Properties
}
