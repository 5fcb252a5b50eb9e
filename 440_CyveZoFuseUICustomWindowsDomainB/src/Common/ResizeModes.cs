namespace CyveZo.Fuse.UI.CustomWindows.DomainBase.Common
{
    /// <summary>
    /// Whether the user may resize a dialog.
    /// </summary>
    public enum ResizeModes
    {
        NoResize,
        CanResize
    }
}
