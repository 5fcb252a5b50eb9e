using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures
{
    /// <summary>
    /// The menus this module adds, as its menu provider registry takes them.
    /// </summary>
    public interface IAdvancedFeaturesMenuProvider : IMenuProvider
    {
    }
}
