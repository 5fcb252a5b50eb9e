/*
 * View-model contract for a progress dialog: the base, string-service and dialog-aware contracts
 * plus a text view-model and a progress bar view-model.
 */
namespace CyveZo.Fuse3.Dialogs.Interfaces
{
  using Bindable.Interfaces;
  using Presentation.Interfaces;

  public interface IProgressViewModel : IBaseViewModel, IStringServiceViewModel,
                                        ICyveZoDialogAware
  {
    #region Properties

    ITextViewModel TextViewModel { get; }

    IBindableProgressBarViewModel ProgressBarViewModel { get; }

    #endregion
  }
}
