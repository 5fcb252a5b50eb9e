/*
 * Contract for the restore screen's content: it reports the ear side the user picked and displays
 * a restore progress state.
 */
using CyveZo.Fuse2.Instruments.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace Cyvezo.Fuse2.Instruments.ViewModels.Interfaces
{
    public interface IRestoreContentViewModel : IBaseViewModel, ILazyInitializable
    {
        EarSide GetSelectedEarSide();

        void SetRestoreProgressStatus(RestoreProgressStatus progressStatus);
    }
}
