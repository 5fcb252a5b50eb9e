namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    /// <summary>
    /// The view model of the screen SignIn, as its state's view takes it.
    /// </summary>
    public interface ISignInViewModel : IStartViewModel
    {
    }
}
