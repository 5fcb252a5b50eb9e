namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    /// <summary>
    /// The view model of the screen TeleAudiologySidebar, as its state's view takes it.
    /// </summary>
    public interface ITeleAudiologySidebarViewModel : CyveZo.Fuse3.Presentation.Interfaces.IBaseViewModel
    {
    }
}
