using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.TSG
{
    /// <summary>
    /// The menus this module adds, as its menu provider registry takes them.
    /// </summary>
    public interface ITSGMenuProvider : IMenuProvider
    {
    }
}
