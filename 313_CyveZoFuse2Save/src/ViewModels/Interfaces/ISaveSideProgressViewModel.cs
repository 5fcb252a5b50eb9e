/*
 * Declares the view model for one ear side's save progress. It builds progress content for a given
 * progress type and updates that type's state while the save runs.
 */
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Save.ViewModels.Interfaces
{
  public interface ISaveSideProgressViewModel : IBaseViewModel, IStringServiceViewModel, IDisposable, ILazyInitializable, ICyveZoDialogAware, ILoading
  {
    EarSide Side { get; set; }

    IObjectItemsViewModel CreateProgressContent(SaveProgressTypes saveProgressType);

    void UpdateProgress(SaveProgressTypes progress, ProgressStates progressState);
  }
}
