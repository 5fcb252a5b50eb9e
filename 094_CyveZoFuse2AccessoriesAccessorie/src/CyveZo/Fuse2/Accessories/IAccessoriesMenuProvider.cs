using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Accessories
{
    /// <summary>
    /// Menu provider of the module: the module registers it with the menu provider registry, which calls SetupMenus.
    /// </summary>
    public interface IAccessoriesMenuProvider : IMenuProvider
    {
    }
}
