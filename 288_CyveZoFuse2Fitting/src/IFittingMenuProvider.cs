using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Fitting
{
    /// <summary>
    /// The menus this module adds, as its menu provider registry takes them.
    /// </summary>
    public interface IFittingMenuProvider : IMenuProvider
    {
    }
}
