namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    /// <summary>
    /// The RECD page's view model (RemDataType.RECD) over the shared RECD/REUG base.
    /// </summary>
    public interface IRECDViewModel : IRECDREUGBaseViewModel
    {
    }

    /// <summary>
    /// The REUG page's view model (RemDataType.REUG) over the shared RECD/REUG base.
    /// </summary>
    public interface IREUGViewModel : IRECDREUGBaseViewModel
    {
    }
}
