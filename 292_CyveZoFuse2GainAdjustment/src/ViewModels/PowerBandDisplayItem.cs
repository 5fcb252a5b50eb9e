using Prism.Mvvm;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels;

public class PowerBandDisplayItem : BindableBase
{
    #region Constructors

    /// <summary>
    /// Bands start enabled, not in output mode and checked; only availability is chosen by the
    /// caller.
    /// </summary>
    public PowerBandDisplayItem(bool isBandAvailable = true)
    {
        _IsEnabled = true;
        _IsOutputMode = false;
        _IsBandAvailable = isBandAvailable;
        _IsBandChecked = true;
    }
    #endregion Constructors

    #region Public_Properties

    /// <summary>
    ///  Indicates whether this item is enabled (can be the slight difference from IsBandChecked that might be the result of a default value)
    /// </summary>
    public bool IsEnabled
    {
        get => _IsEnabled;
        set
        {
            if (SetProperty(ref _IsEnabled, value))
            {
                //Also update the IsBandChecked property
                RaisePropertyChanged(nameof(IsBandChecked));
            }
        }
    }

    /// <summary>
    /// Indicates whether this item is in output mode
    /// </summary>
    public bool IsOutputMode
    {
        get => _IsOutputMode;
        set
        {
            if (SetProperty(ref _IsOutputMode, value))
            {
                // Output mode itself does not enter the IsBandChecked getter, yet both dependent
                // names are raised so bindings refresh together.
                RaisePropertyChanged(nameof(IsBandAvailable));
                RaisePropertyChanged(nameof(IsBandChecked));
            }
        }
    }

    /// <summary>
    ///  Indicates whether this item is available
    /// </summary>
    public bool IsBandAvailable
    {
        get => _IsBandAvailable;
        set
        {
            if (SetProperty(ref _IsBandAvailable, value))
            {
                //Also update the IsBandChecked property
                RaisePropertyChanged(nameof(IsBandChecked));
            }
        }
    }

    /// <summary>
    /// Indicates whether this item is in checked or not
    /// </summary>
    public bool IsBandChecked
    {
        // The stored checked value is kept while the band is unavailable or disabled, so it
        // reappears once both become true again.
        get
        {
            if (!IsBandAvailable || !IsEnabled)
            {
                return false;
            }
            return _IsBandChecked;
        }
        // Setting checked while unavailable or disabled stores the value but the getter still
        // reports false.
        set => SetProperty(ref _IsBandChecked, value);
    }

    /// <summary>
    /// The name of this item
    /// </summary>
    public ObjectName Name { get; set; }

    #endregion Public_Properties

    private bool _IsEnabled;
    private bool _IsOutputMode;
    private bool _IsBandAvailable;
    private bool _IsBandChecked;
}
