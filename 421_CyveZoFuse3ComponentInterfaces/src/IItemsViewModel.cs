using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// How a list of items is laid out.
    /// </summary>
    public interface IItemsViewModel
    {
        ItemOrientation Orientation { get; set; }
        MaterialAllSizes Spacing { get; set; }
        PresentationBrush Background { get; set; }
        bool IsVisible { get; set; }
    }
}
