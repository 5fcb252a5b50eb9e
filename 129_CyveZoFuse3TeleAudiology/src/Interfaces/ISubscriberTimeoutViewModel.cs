namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    /// <summary>
    /// The view model of the screen SubscriberTimeout, as its state's view takes it.
    /// </summary>
    public interface ISubscriberTimeoutViewModel : IErrorViewModel
    {
    }
}
