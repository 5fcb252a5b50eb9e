namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    /// <summary>
    /// The view model of the screen SessionFailed, as its state's view takes it.
    /// </summary>
    public interface ISessionFailedViewModel : IErrorViewModel
    {
    }
}
