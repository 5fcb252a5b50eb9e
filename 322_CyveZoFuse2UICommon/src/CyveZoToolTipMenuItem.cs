namespace CyveZo.Fuse2.UICommon;

public class CyveZoToolTipMenuItem : CyveZoMenuItem
{
    /// <summary>
    /// This hides the base ShowToolTipOnEnabled with a separate field; which one a caller sees
    /// depends on the static type used.
    /// </summary>
    private bool _ShowToolTipOnEnabled;

    public bool ShowToolTipOnEnabled
    {
        get { return _ShowToolTipOnEnabled; }
        set { SetProperty(ref _ShowToolTipOnEnabled, value); }
    }

    public CyveZoToolTipMenuItem()
    {
        // Tooltips show on enabled items by default.
        ShowToolTipOnEnabled = true;
    }
}
