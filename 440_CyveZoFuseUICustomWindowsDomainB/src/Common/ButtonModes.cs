namespace CyveZo.Fuse.UI.CustomWindows.DomainBase.Common
{
    /// <summary>
    /// The buttons a dialog's view model offers. The two names of no buttons and of OK alone are
    /// one member each (the values are chosen here).
    /// </summary>
    public enum ButtonModes
    {
        None,
        Ok,
        OKCancel
    }
}
