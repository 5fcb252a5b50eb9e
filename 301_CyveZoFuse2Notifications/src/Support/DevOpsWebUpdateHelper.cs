/*
 * Runs a web update check when a WebUpdateCheck event is published. If the fitting session has
 * unsaved changes, the user is first asked whether to save. Answering Yes starts a save and defers
 * the update dialog until SaveUICompletedEvent arrives; answering No, or closing the prompt, opens
 * the dialog directly. The update dialog is shown only when the EnableWebUpdates preference is
 * true, and a result carrying a Shutdown key triggers a shutdown request.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Threading;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Unity.Resolution;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Notifications.Support;

public class DevOpsWebUpdateHelper : IDisposable
{
    #region Static Variables

    /// <summary>
    /// Static, so it is shared by every instance: once any instance has called Initialize,
    /// Initialize on another instance subscribes nothing.
    /// </summary>
    private static bool _IsInitialized = false;

    #endregion

    #region Private Variables

    private readonly ICyveZoLogger _Logger;
    private readonly IEventAggregator _EventAggregator;
    private readonly IPreferenceService _PreferenceService;
    private readonly IStringServiceManager _StringService;
    private readonly ICyveZoDialogService _CyveZoDialogService;
    private readonly ISystemStateService _SystemStateService;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private bool _IsDisposed;
    /// <summary>
    /// Set only by the Yes action of the save prompt, and cleared by OnSaveUICompleted after it
    /// handles one event.
    /// </summary>
    private bool _ShowWebUpdateDialogAfterSave;

    #endregion

    public DevOpsWebUpdateHelper(ICyveZoLogger logger, IEventAggregator eventAggregator, 
        IPreferenceService preferenceService, IStringServiceManager stringServiceManager, 
        ICyveZoDialogService cyveZoDialogService, ISystemStateService systemStateService, 
        IFittingAPISessionPropertiesHandler sessionProperties)
    {
        _Logger = logger;
        _EventAggregator = eventAggregator;
        _PreferenceService = preferenceService;
        _StringService = stringServiceManager;
        _CyveZoDialogService = cyveZoDialogService;
        _SystemStateService = systemStateService;
        _SessionHandler = sessionProperties;
    }

    #region Public Methods

    public void Initialize()
    {
        if (_IsInitialized == false)
        {
            // Passing true to Prism's Subscribe keeps a strong reference to this handler, so the
            // subscription stays alive until it is explicitly removed.
            _EventAggregator?.GetEvent<WebUpdateCheck>()?.Subscribe(OnWebUpdateCheck, true);
            _IsInitialized = true;
        }
    }

    #endregion
    
    #region Private Methods

    private void OnWebUpdateCheck()
    {
        // Moves the check onto a thread-pool task and discards the task. OnCheckUpdatesRequested
        // catches and logs its own exceptions.
        _ = Task.Run(async () =>
        {
            await OnCheckUpdatesRequested();
        });
    }

    /// <summary>
    /// Handles only the first SaveUICompletedEvent after it is subscribed, then unsubscribes
    /// itself. The dialog opens only if the save was started from the prompt and OldValue is
    /// Success.
    /// </summary>
    private void OnSaveUICompleted(EventArgs<EarSide, CommunicationStatusMessage> args)
    {
        if (_ShowWebUpdateDialogAfterSave && args.OldValue == CommunicationStatusMessage.Success)
        {
            // The event can arrive off the UI thread, so the dialog is marshalled to the
            // dispatcher.
            RunOnUIThread(() => ShowWebUpdateDialog().Await());
        }

        _ShowWebUpdateDialogAfterSave = false;
        // Unsubscribing here makes each subscription one-shot, whatever the save outcome was.
        _EventAggregator.GetEvent<SaveUICompletedEvent>().Unsubscribe(OnSaveUICompleted);
    }
    
    #endregion
    
    #region IDisposable

    protected virtual void Dispose(bool disposing)
    {
        if (!_IsDisposed)
        {
            if (disposing)
            {
                _EventAggregator?.GetEvent<WebUpdateCheck>()?.Unsubscribe(OnWebUpdateCheck);
            }

            _IsDisposed = true;
        }
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// When called on the dispatcher thread, the action runs synchronously. Otherwise BeginInvoke
    /// queues it and returns without waiting for it. A null action is ignored.
    /// </summary>
    private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.DataBind)
    {
        if (action != null)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action, priority);
            }
        }
    }

    private async Task OnCheckUpdatesRequested()
    {
        _Logger.Log("Workflow:: Check web updates", Category.Info);

        try
        {
            // A clean session skips the prompt and goes straight to the update dialog.
            if (_SessionHandler.IsSessionDirty())
            {
                var saveInvoker = ContainerLocator.Container.Resolve<ISaveInvoker>();
                Func<Task> negativeAction = () => ShowWebUpdateDialog();
                Func<Task> positiveAction = () =>
                {
                    _ShowWebUpdateDialogAfterSave = true;
                    return saveInvoker?.BeginSave(SaveOptions.Database | SaveOptions.Instrument);
                };
        
                // Removing the handler before adding it means repeated checks never leave more
                // than one OnSaveUICompleted subscription.
                _EventAggregator.GetEvent<SaveUICompletedEvent>().Unsubscribe(OnSaveUICompleted);
                _EventAggregator.GetEvent<SaveUICompletedEvent>().Subscribe(OnSaveUICompleted);
                
                var messageViewParameter = new MessageViewParameter()
                {
                    Message = _StringService.GetString(StringIDs.PromptToSave),
                    Thumbnail = ProgressStates.Pair,
                    PositiveLabel = _StringService.GetString(StringIDs.Yes),
                    NegativeLabel = _StringService.GetString(StringIDs.No),
                    PositiveAction = positiveAction,
                    NegativeAction = negativeAction,
                    IsNegativeActionTriggeredOnCloseAction = true
                };
                var navigationParameters = new DialogParameters
                {
                    {"Title", _StringService.GetString(StringIDs.SaveTitle)},
                    {"MessageViewParameter", messageViewParameter}
                };
                // If there is no dialog service, a completed task is awaited and no prompt
                // appears.
                await (_CyveZoDialogService?.ShowDialogAsync("MessageView", navigationParameters) ?? Task.CompletedTask);
            }
            else
            {
                await ShowWebUpdateDialog();
            }
        }
        catch (Exception e)
        {
            _Logger.LogException(e);
        }
    }

    private async Task ShowWebUpdateDialog()
    {
        try
        {
            // A missing preference service is treated as false, so nothing is shown.
            var enableWebUpdates = _PreferenceService?.GetValue<bool>("EnableWebUpdates") ?? false;

            if (enableWebUpdates)
            {
                DialogParameters navigationParameters = new DialogParameters
                {
                    { "Title", _StringService.GetString(StringIDs.WebUpdater) }
                };

                var dialogResult =
                    await (_CyveZoDialogService?.ShowDialogAsync("WebUpdateDialog", navigationParameters) ?? Task.FromResult<IDialogResult>(new DialogResult()));

                await WebUpdateDialogResult(dialogResult);
            }
        }
        catch (Exception e)
        {
            _Logger?.LogException(e);
        }
    }

    private async Task WebUpdateDialogResult(IDialogResult dialogResult)
    {
        // Only the presence of the Shutdown key matters here; its value is never read.
        if (dialogResult.Parameters.ContainsKey(@"Shutdown"))
        {
            _Logger.Log("Requesting shutdown...", Category.Info);
            await _SystemStateService.RequestShutDown(true, true);
        }
    }

    #endregion

    /// <summary>
    /// IDs passed to IStringServiceManager.GetString to fetch the dialog texts.
    /// </summary>
    private static class StringIDs
    {
        public const string WebUpdater = "3573";
        public const string PromptToSave = "10708";
        public const string Yes = "843";
        public const string No = "841";
        public const string SaveTitle = "9680";
    }
}
