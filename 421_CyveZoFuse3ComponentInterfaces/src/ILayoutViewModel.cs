using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Layout block of a thumbnail and a title.
    /// </summary>
    public interface ILayoutViewModel
    {
        IMaterialItem Thumbnail { get; }
        ITextViewModel Title { get; }
        bool IsThumbnailSizeRestrictedToTitle { get; set; }
        MaterialAllSizes ThumbnailTitleSpacing { get; set; }
        string TitleSharedSizeGroup { get; set; }
        bool IsActionItemWithContetViewModel { get; }
    }
}
