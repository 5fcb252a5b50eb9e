namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    /// <summary>
    /// The view model of the screen ConsentFailed, as its state's view takes it.
    /// </summary>
    public interface IConsentFailedViewModel : IErrorViewModel
    {
    }
}
