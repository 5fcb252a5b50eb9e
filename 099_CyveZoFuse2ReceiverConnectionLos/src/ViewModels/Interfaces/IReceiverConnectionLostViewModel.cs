namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the ReceiverConnectionLostView; the view takes it as its data context.
    /// </summary>
    public interface IReceiverConnectionLostViewModel
    {
    }
}
