using CyveZo.Fuse3.Material;

namespace CyveZo.Fuse3.Component.Interfaces
{
    /// <summary>
    /// Layout block with content below its title.
    /// </summary>
    public interface ILayoutContentViewModel : ILayoutViewModel
    {
        MaterialAllSizes TitleContentSpacing { get; set; }
        string SpacingSharedSizeGroup { get; set; }
    }
}
