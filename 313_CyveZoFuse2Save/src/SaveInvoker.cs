/*
 * Gates saving and exiting a fitting session behind checks and dialogs. BeginSave hands off to the
 * save context only when no DFS calibration blocks it and no detectable receiver reports an error;
 * a calibration block shows a message instead, while a receiver error just stops. HandleSaveOnExit
 * prompts only when the session, the lock/unlock toggle or the host is dirty, then maps the
 * dialog's ButtonResult onto the caller's exit, save or continue delegate. When the cloud does not
 * support the device's major firmware, no save label is set and saving becomes a no-op.
 */
using System;
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Save.SaveStateMachine;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using DialogResult = Prism.Services.Dialogs.DialogResult;

namespace CyveZo.Fuse2.Save
{
    public class SaveInvoker : ISaveInvoker
    {
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        private readonly ISaveContext _SaveContext;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPIDfsCalibrationHandler _DfsCalibrationHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Ids passed to _StringService.GetString to fetch localized text; the values are lookup
        /// keys, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string UnSavedChangesTitle = "5867";
            public const string UnSavedChangesMessage = "6225";
            public const string SaveAndExit = "8873";
            public const string ContinueFitting = "9302";
            public const string ExitWithoutSaving = "9518";
            public const string CalibrationRequiredForMaRIEMessage = "10455";
            public const string CalibrRequiredMaRIETitle = "10485";
            public const string Exit = "8290";
            public const string CloudMajorFirmwareVersionNotSupportedInfo = "10749";
            public const string CurrentFirmwareVersion = "10748";
            public const string NewFirmwareVersion = "10747";
        }

        public SaveInvoker(ISaveContext saveContext,
            ICyveZoDialogService cyvezoDialogService,
            IStringServiceManager stringService,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIDfsCalibrationHandler dfsCalibrationHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPILockUnlockHandler lockUnlockHandler,
            IFittingAPIHostHandler hostHandler,
            DRANOZA.Fitting.Preferences.IPreferenceService preferenceService,
            ICyveZoLogger logger)
        {
            _SaveContext = saveContext;
            _CyveZoDialogService = cyvezoDialogService;
            _StringService = stringService;
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _DfsCalibrationHandler = dfsCalibrationHandler;
            _ConnectionHandler = connectionHandler;
            _PreferenceService = preferenceService;
            _LockUnlockHandler = lockUnlockHandler;
            _Logger = logger;
        }

        /// <summary>
        /// Passes no continue-fitting delegate, so on this path the calibration dialog's positive
        /// action is null.
        /// </summary>
        public Task BeginSave(SaveOptions saveOption = SaveOptions.SaveDfsCalibration, Func<Task> exitAction = null)
        {
            return BeginSaveInternal(saveOption, exitAction, null);
        }

        /// <summary>
        /// Calibration is checked first, and IsVAPreFit runs only when calibration is required
        /// because of the short-circuiting &amp;&amp;. The receiver check runs only when
        /// calibration does not block. If it finds an error, the method returns with neither a save
        /// nor a dialog.
        /// </summary>
        private async Task BeginSaveInternal(SaveOptions saveOption, Func<Task> exitAction, Func<Task> continueFitting)
        {
            //// If Dfs Required for fitting, stop save process, open dfs popup
            //// VA and PreFit has no requirement about DFS calibration
            if (_DfsCalibrationHandler.IsCalibrationRequired() && !IsVAPreFit())
            {
                await ShowMustCalibrateMessage(continueFitting);
            }
            else if (!HasDetectableReceiverError())
            {
                //// no need to do calibration for VA and PreFit, so just go on saving process
                await _SaveContext.BeginSave(saveOption, exitAction);
            }
        }

        private bool HasDetectableReceiverError()
        {
            // Errors count only when the session supports detectable receivers; the right side is
            // not queried if the left already reports an error.
            return _SessionHandler.IsDetectableReceiverSupported && (HasDetectableReceiverError(EarSide.Left) || HasDetectableReceiverError(EarSide.Right));
        }

        private bool HasDetectableReceiverError(EarSide side)
        {
            // A side is treated as error-free when there is no connection handler, when it is not
            // connected, or when one side is connected and the other simulated and this side is
            // not the connected one.
            if (_ConnectionHandler == null || !_ConnectionHandler.IsConnected || (_SessionHandler.IsOneSideConnectedOneSideSimulated() && !_SessionHandler.GetConnectedSide().ContainsSide(side)))
            {
                return false;
            }

            var detectableReceiverData = _ConnectionHandler.GetDetectedReceiver(side);
            // A null receiver result counts as no error; otherwise an invalid attached receiver or
            // a changed side is an error.
            return detectableReceiverData != null && (!detectableReceiverData.IsValidReceiverAttached() || detectableReceiverData.IsSideChanged());
        }

        private Task ShowMustCalibrateMessage(Func<Task> continueFitting)
        {
            // Because the positive action also fires on close, dismissing the dialog behaves the
            // same as pressing its button.
            var messageVM = new MessageViewParameter
            {
                Message = _StringService.GetString(RuntimeStrings.CalibrationRequiredForMaRIEMessage),
                Thumbnail = ProgressStates.Warning,
                PositiveLabel = _StringService.GetString("2197"),
                PositiveAction = continueFitting,
                IsPositiveActionTriggeredOnCloseAction = true
            };
            DialogParameters dialogParameters = new DialogParameters
            {
                {
                    "Title",
                    _StringService.GetString(RuntimeStrings.CalibrRequiredMaRIETitle)
                },
                {
                    "MessageViewParameter",
                    messageVM
                },
            };
            // With no dialog service, no dialog is shown and the returned task is already
            // complete.
            return _CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.CompletedTask;
        }

        public async Task HandleSaveOnExit(Func<Task> saveAction, Func<Task> exitAction, Func<Task> continueFittingAction, ExitOptions exitOptions)
        {
            // When nothing is dirty the method returns without invoking any of the three
            // delegates, so the caller must handle a clean exit itself.
            if (_SessionHandler.IsSessionDirty() || _LockUnlockHandler.IsLockUnlockToggleManuallyChanged || _HostHandler.IsHostDirty())
            {
                await ShowExitingPrompt(_SessionHandler, saveAction, exitAction, continueFittingAction, exitOptions);
            }
        }

        private async Task ShowExitingPrompt(IFittingAPISessionPropertiesHandler sessionHandler, Func<Task> saveAction, Func<Task> exitAction, Func<Task> continueFittingAction, ExitOptions exitOptions)
        {
            //// Display MessageView alert message if Cloud supported Hi Main major firmware does not match the Hi firmware.
            var isCloudMajorFirmwareVersionSupported = _SessionHandler.IsCloudMajorFirmwareVersionSupported();
            var messageViewParameter = new MessageViewParameter
            {
                Thumbnail = ProgressStates.Error,
                IsNeutralActionTriggeredOnCloseAction = true
            };
            // The firmware-mismatch branch replaces the normal unsaved-changes text and labels
            // entirely.
            if (!isCloudMajorFirmwareVersionSupported)
            {
                // Swapping in a no-op means a No result, which OnDialogClosed routes to this
                // delegate, does nothing instead of saving.
                saveAction = () => Task.CompletedTask;
                messageViewParameter.Message = GetCloudMajorFirmwareVersionNotSupportedInfo();
                messageViewParameter.PositiveLabel = _StringService.GetString(RuntimeStrings.Exit);
                // During a forced Noah shutdown the continue label is left unset so the user
                // cannot stay in fitting.
                if (!_SessionHandler.IsForcedNoahShutDown)
                {
                    messageViewParameter.NeutralLabel = _StringService.GetString(RuntimeStrings.ContinueFitting);
                }
            }
            else
            {
                messageViewParameter.Message = _StringService.GetString(RuntimeStrings.UnSavedChangesMessage);
                // ExitOptions.None sets all three labels, and in that case the forced-shutdown
                // check below is not applied. With explicit flags, for example ExitWithoutSaving |
                // ContinueFitting, only the positive and neutral labels are set.
                if (exitOptions == ExitOptions.None || exitOptions.HasFlag(ExitOptions.ExitWithoutSaving))
                {
                    messageViewParameter.PositiveLabel = _StringService.GetString(RuntimeStrings.ExitWithoutSaving);
                }

                if (exitOptions == ExitOptions.None || exitOptions.HasFlag(ExitOptions.SaveAndExit))
                {
                    messageViewParameter.NegativeLabel = _StringService.GetString(RuntimeStrings.SaveAndExit);
                }

                if (exitOptions == ExitOptions.None || (exitOptions.HasFlag(ExitOptions.ContinueFitting) && !_SessionHandler.IsForcedNoahShutDown))
                {
                    messageViewParameter.NeutralLabel = _StringService.GetString(RuntimeStrings.ContinueFitting);
                }
            }

            var dialogParameters = new DialogParameters
            {
                {
                    "Title",
                    _StringService.GetString(RuntimeStrings.UnSavedChangesTitle)
                },
                {
                    "MessageViewParameter",
                    messageViewParameter
                },
            };

            // A missing dialog service yields ButtonResult.None, which OnDialogClosed treats as
            // continue fitting.
            var dialogResult = await (_CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters) ?? Task.FromResult((IDialogResult)new DialogResult(ButtonResult.None)));
            await OnDialogClosed(dialogResult.Result, exitAction, saveAction, continueFittingAction);
        }

        /// <summary>
        /// Maps OK and Yes to exit, No to the save (negative) delegate, and None, Cancel or Ignore
        /// to continue. Any other result, such as Abort or Retry, runs nothing.
        /// </summary>
        private Task OnDialogClosed(ButtonResult result, Func<Task> exitAction, Func<Task> negativeAction, Func<Task> continueAction)
        {
            switch (result)
            {
                case ButtonResult.OK:
                case ButtonResult.Yes:
                    return exitAction();
                case ButtonResult.No:
                    return negativeAction();
                case ButtonResult.None:
                case ButtonResult.Cancel:
                case ButtonResult.Ignore:
                    return continueAction();
                default:
                    return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Returns null when the reported side is neither monaural nor binaural.
        /// </summary>
        private ObjectName GetCloudMajorFirmwareVersionNotSupportedInfo()
        {
            ObjectName message = null;
            EarSide cloudMajorFirmwareVersionNotSupportedSide = _SessionHandler.GetCloudMajorFirmwareVersionNotSupportedSide();
            // For one side, the message adds new and current firmware versions; for both sides,
            // only the base text is used.
            if (cloudMajorFirmwareVersionNotSupportedSide.IsMonaural())
            {
                // For example, if Left is reported, LeftCloudHIFirmwareVersion and the device
                // version for Left are compared. The larger is shown as the new version and the
                // smaller as the current one.
                var hiFirmwareVersion = cloudMajorFirmwareVersionNotSupportedSide == EarSide.Left ? _SessionHandler.LeftCloudHIFirmwareVersion : _SessionHandler.RightCloudHIFirmwareVersion;
                var noahFirmwareVersion = _SessionHandler.GetDeviceFirmwareVersion(cloudMajorFirmwareVersionNotSupportedSide);
                var addSpace = " ";
                var newLine = Environment.NewLine;
                message = _StringService.GetString(
                    _StringService.GetString(RuntimeStrings.CloudMajorFirmwareVersionNotSupportedInfo),
                    newLine,
                    newLine,
                    _StringService.GetString(RuntimeStrings.NewFirmwareVersion),
                    addSpace,
                    new ObjectName(-1, (_SessionHandler.GetMaximumFirmwareVersion(hiFirmwareVersion, noahFirmwareVersion)).ToString()),
                    newLine,
                    _StringService.GetString(RuntimeStrings.CurrentFirmwareVersion),
                    addSpace,
                    new ObjectName(-1, (_SessionHandler.GetMinimumFirmwareVersion(hiFirmwareVersion, noahFirmwareVersion)).ToString()));
            }
            else if (cloudMajorFirmwareVersionNotSupportedSide.IsBinaural())
            {
                message = _StringService.GetString(RuntimeStrings.CloudMajorFirmwareVersionNotSupportedInfo);
            }

            return message;
        }

        /// <summary>
        /// True only when the session reads on connect and the SaveVAPreFit preference is true; in
        /// that case DFS calibration does not block saving.
        /// </summary>
        private bool IsVAPreFit()
        {
            var isVA = _SessionHandler.ReadOnConnect;
            var pref = _PreferenceService.GetPreference("SaveVAPreFit");
            // A missing preference is only logged; the value is still read below.
            if(pref is null)
            {
                _Logger.Log("ISaveVAPreFit preference is NULL !!", Category.Error);
            }
            var isSaveVAPreFitEnabled = _PreferenceService.GetValue<bool>("SaveVAPreFit");
            _Logger.Log($"Is VA = {isVA}; SaveVAPreFit Value = {isSaveVAPreFitEnabled}", Category.Error);
            return _SessionHandler.ReadOnConnect && isSaveVAPreFitEnabled;
        }
    }
}
