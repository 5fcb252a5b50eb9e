using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Progress bar in a material item, with a title.
    /// </summary>
    public interface IProgressViewModel : IBindableProgressBarViewModel
    {
        IMaterialItem MaterialItem { get; }
        IBindableProgressBarViewModel ProgressBar { get; }
        ITextViewModel Title { get; }
    }
}
