using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.HITest
{
    /// <summary>
    /// Menu provider of the module: the module registers it with the menu provider registry, which calls SetupMenus.
    /// </summary>
    public interface IHITestMenuProvider : IMenuProvider
    {
    }
}
