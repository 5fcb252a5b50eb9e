using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.BeepsVC
{
    /// <summary>
    /// The menus this module adds, as its menu provider registry takes them.
    /// </summary>
    public interface IBeepsVCMenuProvider : IMenuProvider
    {
    }
}
