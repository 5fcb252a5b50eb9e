using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.EVFT
{
    /// <summary>
    /// The menus this module adds, as its menu provider registry takes them.
    /// </summary>
    public interface IEVFTMenuProvider : IMenuProvider
    {
    }
}
