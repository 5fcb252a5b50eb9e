namespace CyveZo.Fuse2.EarToEarCommunication.ViewModels
{
    /// <summary>
    /// View model of the EarToEarCommunicationView; the view takes it as its data context.
    /// </summary>
    public interface IEarToEarCommunicationViewModel
    {
    }
}
