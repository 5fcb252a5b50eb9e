namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the MismatchingMarieReceiversView; the view takes it as its data context.
    /// </summary>
    public interface IMismatchingMarieReceiversViewModel
    {
    }
}
