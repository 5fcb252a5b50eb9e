using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// View model for span element
    /// </summary>
    public interface ISpanViewModel :
        IBindableSpanViewModel, ITextElementViewModel
    {
    }
}
