using System.Windows.Input;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Layout block with a hyperlink below its title.
    /// </summary>
    public interface ILayoutHyperlinkViewModel : ILayoutViewModel
    {
        MaterialAllSizes TitleHyperlinkSpacing { get; set; }
        string SpacingSharedSizeGroup { get; set; }
        ITextViewModel HyperlinkText { get; set; }
        ICommand HyperlinkCommand { get; set; }
    }
}
