namespace CyveZo.Fuse2.TSG.ViewModels
{
    /// <summary>
    /// The TSG link dialog's view model (no caller takes a member through it).
    /// </summary>
    public interface ITSGLinkDialogViewModel
    {
    }
}
