using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// View model for hyperlink element
    /// </summary>
    public interface IHyperlinkViewModel :
        IBindableHyperlinkViewModel, ITextElementViewModel
    {
    }
}
