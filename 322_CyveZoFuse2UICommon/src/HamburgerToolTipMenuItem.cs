namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Adds nothing of its own. It matches the CyveZoToolTipMenuItem check in
    /// HamburgerItemTemplateSelector.
    /// </summary>
    public class HamburgerToolTipMenuItem : CyveZoToolTipMenuItem
    {
    }
}
