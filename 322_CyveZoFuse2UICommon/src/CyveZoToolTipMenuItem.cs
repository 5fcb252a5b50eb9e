namespace CyveZo.Fuse2.UICommon;

public class CyveZoToolTipMenuItem : CyveZoMenuItem
{
    /// <summary>
    /// This hides the base ShowToolTipOnEnabled and forwards to it, so a caller sees the same
    /// value whatever static type is used.
    /// </summary>
    private bool _ShowToolTipOnEnabled;

    public bool ShowToolTipOnEnabled
    {
        get { return base.ShowToolTipOnEnabled; }
        set { SetProperty(ref _ShowToolTipOnEnabled, value); base.ShowToolTipOnEnabled = value; }
    }

    public CyveZoToolTipMenuItem()
    {
        // Tooltips show on enabled items by default.
        ShowToolTipOnEnabled = true;
    }
}
