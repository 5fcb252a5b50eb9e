/*
 * Adds a settable main content object to the full screen layout.
 */
using CyveZo.Fuse3.Component.Interfaces;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IFullContentScreenLayout : IFullScreenLayout
    {
        object MainContent { get; set; }
    }
}
