/*
 * A per-ear save progress view model. It builds progress content for a SaveProgressTypes value and
 * updates that type's progress state, and it also implements ILazyInitializable.
 */
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces
{
    public interface ISaveSideProgressViewModel : IBaseViewModel,IStringServiceViewModel, ILazyInitializable
    {
        IObjectItemsViewModel CreateProgressContent(SaveProgressTypes saveProgressType);
        void UpdateProgress(SaveProgressTypes progress, ProgressStates progressState);
        EarSide Side  { get; set; }
    }
}
