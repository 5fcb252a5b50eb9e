namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    /// <summary>
    /// The view model of the screen PublisherTimeout, as its state's view takes it.
    /// </summary>
    public interface IPublisherTimeoutViewModel : IErrorViewModel
    {
    }
}
