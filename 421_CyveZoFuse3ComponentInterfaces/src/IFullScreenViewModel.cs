using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    public interface IFullScreenViewModel : IBaseViewModel
    {
        IFullScreenLayout ScreenLayout { get; }
    }
}
