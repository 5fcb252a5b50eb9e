using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.TextBasedWizard
{
    /// <summary>
    /// The menus this module adds, as its menu provider registry takes them.
    /// </summary>
    public interface ITextBasedWizardMenuProvider : IMenuProvider
    {
    }
}
