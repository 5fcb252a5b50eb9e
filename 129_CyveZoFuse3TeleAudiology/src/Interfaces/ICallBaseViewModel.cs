/*
 * Extends the browser view model with content-control hosts for call actions, chat and stats.
 * SetStatsRuns takes whether the view is docked.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface ICallBaseViewModel : ICefSharpBaseExViewModel
{
    #region ViewModels

    IBindableContentControlViewModel<ICallActionsViewModel> CallActionsViewModel { get; }

    IBindableContentControlViewModel<IChatViewModel> ChatViewModel { get; }

    IBindableContentControlViewModel<IStatsViewModel> StatsViewModel { get; }

    #endregion ViewModels

    #region Methods

    void SetStatsRuns(bool isDocked);

    #endregion Methods
}
