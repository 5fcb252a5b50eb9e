using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// View model for run element
    /// </summary>
    public interface IRunViewModel :
        IBindableRunViewModel, ITextElementViewModel
    {
    }
}
