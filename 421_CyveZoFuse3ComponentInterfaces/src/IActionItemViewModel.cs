using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Item with a title, a title thumbnail and a content thumbnail.
    /// </summary>
    public interface IActionItemViewModel
    {
        ITextViewModel Title { get; }
        IMaterialItem TitleThumbnail { get; }
        IMaterialItem ContentThumbnail { get; }
        bool IsTitleThumbnailSizeRestrictedToTitle { get; set; }
        bool IsContentThumbnailSizeRestrictedToTitle { get; set; }
        bool IsActionItemWithContetViewModel { get; }
        bool IsContentThumbnailVisible { get; set; }
        bool UseContentThumbnailMargins { get; set; }
    }
}
