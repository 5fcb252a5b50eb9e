/*
 * Contract for the full-screen restore layout, which receives close and restore commands and the
 * content view model, and exposes sectioned main content.
 */
using System.Windows.Input;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;

namespace Cyvezo.Fuse2.Instruments.ViewModels.Interfaces
{
    public interface IRestoreInstrumentsLayout : IFullScreenLayout
    {
        ISectionedLayout MainContent { get; }

        void Initialize(ICommand closeCommand, ICommand restoreCommand, IRestoreContentViewModel restoreContentViewModel);
    }
}
