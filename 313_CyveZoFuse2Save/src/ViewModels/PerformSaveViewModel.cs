/*
 * Runs one save pass for the current fitting session and shows its progress on screen. After the
 * base class has set up the screen, InitializeAsync marks a critical operation as running and
 * prepares the session. It then runs Save on a worker thread, which writes to the host database,
 * then to the connected instruments and then to the cloud, each step only when the parameters
 * allow it. Every result is OR-ed into the SaveResult flags and shown through the per-side and
 * main progress views by posting to the main thread. Once the pass ends, the progress area is
 * replaced by a result summary, completion events are published, and the footer buttons become
 * enabled.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using IProgressViewModel = CyveZo.Fuse3.Component.Interfaces.IProgressViewModel;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Windows.Threading;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse3.Configuration.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Anonymization;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Automation.Save;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Summary.Interfaces;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.Helpers;
using Product = CyveZo.Fuse3.DomainSupport.Product;

namespace CyveZo.Fuse2.Save.ViewModels
{
    /// <summary>
    /// Results build up across the steps of a pass, so the order of the steps in Save matters: the
    /// database step assigns SaveResult outright, and every later step ORs its flag in.
    /// </summary>
    public class PerformSaveViewModel : StateMachineBaseViewModel, IPerformSaveViewModel
    {
        /// <summary>
        /// SetProperty raises change notification. Every footer command observes this property, so
        /// each flag change makes them re-evaluate CanInvokeFooterAction.
        /// </summary>
        public SaveResults SaveResult
        {
            get { return _SaveResult; }
            private set { SetProperty(ref _SaveResult, value); }
        }

        /// <summary>
        /// Each value is a lookup key passed to GetString, which resolves the displayed ObjectName.
        /// The values are keys, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string FullScreenTitle = "2184";

            public const string SaveToDatabase = "7641";
            public const string SavedToDatabase = "8354";
            public const string SaveToInstrument = "7642";
            public const string UploadToCloud = "9817";
            public const string UploadedToCloud = "9818";
            public const string InitialTitleText = "7636";
            public const string DatabaseInstrumentMessage = "7643";
            public const string DatabaseMessage = "7644";
            public const string InstrumentMessage = "7645";
            public const string CompleteFailedTitleText = "7864";
            public const string CompleteTitleText = "7637";
            public const string ExitFittingSoftware = "7647";
            public const string ContinueFitting = "7648";
            public const string SendPackage = "9299";
            public const string TakeBackBLEConnection = "10417";
            public const string TakeBackBLEMessage = "10418";
            public const string LowBatteryReminder = "9935";
            public const string LowBatteryLeftInstrument = "9931";
            public const string LowBatteryRightInstrument = "9932";
            public const string LowBatteryBothInstrument = "9936";
            public const string RemindClintMessage = "9937";
            public const string Cancel = "7600";
            public const string ContinueSaving = "9938";
        }

        /// <summary>
        /// Key given to the hidden Send Package footer item, so that ShowSendSettingsFooterItem can
        /// find it again later.
        /// </summary>
        private const string SendPackage = "SendPackage";
        /// <summary>
        /// Key given to the take-back footer item that is created only during a connected TA
        /// session.
        /// </summary>
        private const string TakeBackBLE = "TakeBackBLE";
        /// <summary>
        /// The comparisons are inclusive: a reported level of 3 counts as low and 4 does not.
        /// </summary>
        private const int _LowBatteryLevel = 3;

        private readonly IFittingAPISimulationHandler _SimulationHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPIDeviceSaveHandler _SaveHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        private readonly IFittingAPISpeechInNoiseConverterHandler _SpeechInNoiseHandler;
        private readonly ISaveSideProgressViewModel _LeftSaveProgressViewModel;
        private readonly ISaveSideProgressViewModel _RightSaveProgressViewModel;
        private readonly ICloudSaveHelper _CloudSaveHelper;
        private readonly IEventAggregator _EventAggregator;
        private readonly ISystemStateService _SystemStateService;
        private readonly ICyveZoLogger _Logger;
        private readonly IConfigMan _ConfigMan;
        private readonly IPreferenceService _PreferenceService;
        private readonly IAuthenticationServices _AuthenticationServices;
        private readonly AnonymizationService _AnonymizationService;
        private readonly ISummaryReportService _SummaryReportService;

        /// <summary>
        /// Created by CreateMainProgressContent. Each save step later sets its ProgressBar.Value,
        /// so it must exist before Save starts.
        /// </summary>
        private IBindableContentControlViewModel<IProgressViewModel> _MainProgressViewModel;
        /// <summary>
        /// Holds a value only while OnSaveCompleted is running anonymization, so the exit action
        /// can cancel it. Otherwise it is null.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;
        /// <summary>
        /// Starts from the CanSaveToCloud parameter and is then ANDed with user consent in
        /// InitializeParametersAsync.
        /// </summary>
        private bool _CanSaveToCloud;
        /// <summary>
        /// When true, no footer items are built and SetSaveResultComplete ends the screen on its
        /// own.
        /// </summary>
        private bool _WillExit;
        /// <summary>
        /// Taken from the SaveOptions parameter. It is forced to Database alone when no instrument
        /// is connected.
        /// </summary>
        private SaveOptions _SaveOption;
        /// <summary>
        /// The set of ear sides that have a product. It limits which side progress views are
        /// updated and which products are validated.
        /// </summary>
        private EarSide _SaveSide;
        /// <summary>
        /// Identifier returned by the cloud save. It is empty or null when the cloud save did not
        /// succeed, and it is passed on by the Send Package action.
        /// </summary>
        private string _RemoteFineTuningId;
        /// <summary>
        /// True when the host reports no valid fitting session before the save.
        /// </summary>
        private bool _IsFirstFitting;
        /// <summary>
        /// Read from the UserConsented parameter, and possibly replaced by a consent lookup when
        /// the user is signed in.
        /// </summary>
        private bool _UserConsented;
        private bool _WarningContentAdded;
        /// <summary>
        /// Backing field for SaveResult. It is written only through the property, so that change
        /// notification fires.
        /// </summary>
        private SaveResults _SaveResult;

        /// <summary>
        /// Stores the collaborators and tags the two side progress views with their sides. A null
        /// progress view is not tagged.
        /// </summary>
        public PerformSaveViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout fullscreenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IStatemachinePresentationFactory presentationFactory,
            ISaveSideProgressViewModel leftProgressViewModel,
            ISaveSideProgressViewModel rightProgressViewModel,
            IFittingAPIHostHandler hostHandler,
            IFittingAPILockUnlockHandler lockUnlockHandler,
            IFittingAPISpeechInNoiseConverterHandler speechInNoiseHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPISimulationHandler simulationHandler,
            IFittingAPIDeviceSaveHandler saveHandler,
            ICloudSaveHelper cloudSaveHelper,
            ISystemStateService systemStateService,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            IConfigMan configMan,
            AnonymizationService anonymizationService,
            IPreferenceService preferenceService,
            IAuthenticationServices authenticationServices,
            ISummaryReportService reportService)
            : base(stringService, cyvezoDialogService, fullscreenLayout, sideContentProvider, presentationFactory)
        {
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _SaveHandler = saveHandler;
            _CloudSaveHelper = cloudSaveHelper;
            _ConnectionHandler = connectionHandler;
            _SimulationHandler = simulationHandler;
            _LockUnlockHandler = lockUnlockHandler;
            _SpeechInNoiseHandler = speechInNoiseHandler;
            _EventAggregator = eventAggregator;
            _SystemStateService = systemStateService;
            _Logger = logger;
            _ConfigMan = configMan;
            _AnonymizationService = anonymizationService;
            _PreferenceService = preferenceService;
            _AuthenticationServices = authenticationServices;
            _SummaryReportService = reportService;

            _LeftSaveProgressViewModel = leftProgressViewModel;
            if (_LeftSaveProgressViewModel != null)
            {
                _LeftSaveProgressViewModel.Side = EarSide.Left;
            }

            _RightSaveProgressViewModel = rightProgressViewModel;
            if (_RightSaveProgressViewModel != null)
            {
                _RightSaveProgressViewModel.Side = EarSide.Right;
            }
        }

        /// <summary>
        /// Awaits the base initialization first, then drives the whole save pass. Whatever happens,
        /// it leaves SaveResult with Complete set and tries to clear the critical-operation flag.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            _LeftSaveProgressViewModel.Initialize();
            _RightSaveProgressViewModel.Initialize();

            // Computed before PrepareToSave and Save, because both use _SaveSide to pick which
            // products and progress views to touch.
            _SaveSide = GetSaveSide();
            var isFinished = false;
            // Tells other listeners that a critical operation is running, for the whole span of
            // preparing and saving.
            await NotifyCriticalOperationInProcess(true).ConfigureAwait(false);
            try
            {
                await PrepareToSave();
                // Save runs on a thread-pool thread. Its UI updates therefore all go through
                // PostOnMainThread.
                await Task.Run(Save).ConfigureAwait(false);
                // The flag is cleared before the result view is built, and isFinished records that
                // this has happened, so the finally block does not publish it again.
                await NotifyCriticalOperationInProcess(false).ConfigureAwait(false);
                await HandleSaveCompleted().ConfigureAwait(false);
                isFinished = true;
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
                await PostOnMainThread(() =>
                {
                    IsBusy = false;
                    SaveResult |= SaveResults.Complete;
                }).ConfigureAwait(false);
            }
            finally
            {
                // Covers a failure anywhere before isFinished was set, so a critical operation is
                // never left reported as running by this path.
                if (!isFinished)
                {
                    await NotifyCriticalOperationInProcess(false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The side progress content is added first and the main progress content last.
        /// ReplaceProgressWithSaveCompleteInformationContent later removes the last lower section,
        /// which is expected to be the main progress.
        /// </summary>
        protected override Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> contentCollection = new List<IInteractionContentPerSide>();

            contentCollection.Add(CreateSideSaveProgressContent());
            contentCollection.Add(CreateMainProgressContent());

            return Task.FromResult(contentCollection);
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.FullScreenTitle);
        }

        /// <summary>
        /// Builds the footer buttons. Each command's CanExecute is CanInvokeFooterAction, and each
        /// observes SaveResult and IsBusy, so all buttons stay disabled until the pass completes
        /// and the view is not busy.
        /// </summary>
        protected override IList<IBindableUIElementViewModel> GetFooterItems()
        {
            var result = new List<IBindableUIElementViewModel>();

            // When the screen is meant to exit by itself after saving, it shows no buttons at all.
            if (!_WillExit)
            {
                var isInTASession = IsInTASessionAndConnected();
                ICommand command;

                // Exit and take-back exclude each other: a connected TA session gets the take-back
                // button in place of Exit.
                if (!isInTASession)
                {
                    command = new AnalyticsDelegateCommand(
                            () => OnExitFittingSoftwareRequested().Await(),
                            CanInvokeFooterAction,
                            PerformSaveAutomationIds.ExitAction,
                            Category.Info,
                            null,
                            null)
                        .ObservesProperty(() => SaveResult)
                        .ObservesProperty(() => IsBusy);
                    result.Add(PresentationFactory.CreateFooterItem(command, GetString(RuntimeStrings.ExitFittingSoftware), null, null, PerformSaveAutomationIds.ExitAction, FooterButtonType.Secondary));
                }

                if (isInTASession)
                {
                    command = new AnalyticsDelegateCommand(
                            () => OnTakeBackBLERequested().Await(),
                            CanInvokeFooterAction,
                            PerformSaveAutomationIds.TakeBackAction,
                            Category.Info,
                            null,
                            null)
                        .ObservesProperty(() => SaveResult)
                        .ObservesProperty(() => IsBusy);
                    result.Add(PresentationFactory.CreateFooterItem(command, GetString(RuntimeStrings.TakeBackBLEConnection), null, TakeBackBLE, PerformSaveAutomationIds.TakeBackAction, FooterButtonType.Secondary));
                }

                // The Send Package button is always created but starts hidden.
                // ShowSendSettingsFooterItem reveals it only after a cloud-only save succeeds.
                command = new AnalyticsDelegateCommand(
                        () => OnSendRFTPackagedRequested().Await(),
                        CanInvokeFooterAction,
                        PerformSaveAutomationIds.SendPackage,
                        Category.Info,
                        null,
                        null)
                    .ObservesProperty(() => SaveResult)
                    .ObservesProperty(() => IsBusy);
                var sendPackageItem = PresentationFactory.CreateFooterItem(command, GetString(RuntimeStrings.SendPackage), null, SendPackage, PerformSaveAutomationIds.SendPackage, FooterButtonType.Secondary);
                sendPackageItem.IsVisible = false;
                result.Add(sendPackageItem);

                command = new AnalyticsDelegateCommand(
                        () => OnContinue().Await(),
                        CanInvokeFooterAction,
                        PerformSaveAutomationIds.ContinueAction,
                        Category.Info,
                        null,
                        null)
                    .ObservesProperty(() => SaveResult)
                    .ObservesProperty(() => IsBusy);
                result.Add(PresentationFactory.CreateFooterItem(command, GetString(RuntimeStrings.ContinueFitting), null, null, PerformSaveAutomationIds.ContinueAction, FooterButtonType.Secondary));
            }

            return result;
        }

        protected override IList<IBindableUIElementViewModel> GeSecondaryItems()
        {
            return new List<IBindableUIElementViewModel>();
        }

        /// <summary>
        /// Continuing just ends this state-machine context, and the fitting session goes on.
        /// </summary>
        protected override Task OnContinue()
        {
            return Context.RequestTermination();
        }

        /// <summary>
        /// Ends the context first and only then runs the base exit handling.
        /// </summary>
        protected override async Task OnExit()
        {
            await Context.RequestTermination();
            await base.OnExit();
        }

        /// <summary>
        /// Reads the pass parameters in a fixed order. Consent must be settled before
        /// _CanSaveToCloud is finalized, and the connection check must follow reading SaveOptions
        /// so that it can override it.
        /// </summary>
        protected override async Task InitializeParametersAsync()
        {
            // A missing Context or parameter collection gives false through the null-coalescing
            // default.
            _WillExit = Context?.Parameters?["WillExit"].GetValueAs<bool>() ?? default;
            _UserConsented = Context?.Parameters?["UserConsented"].GetValueAs<bool>() ?? default;
            _Logger.Log($"SaveParameter.UserConsented: {Context?.Parameters?["UserConsented"].GetValueAs<bool>() ?? false}");

            _CanSaveToCloud = Context?.Parameters?["CanSaveToCloud"].GetValueAs<bool>() ?? default;
            _Logger.Log($"SaveParameter.CanSaveToCloud: {_CanSaveToCloud}");

            // A fresh consent lookup happens only for a signed-in user who was not already marked
            // as consented. A null lookup result leaves _UserConsented false.
            if (!_UserConsented && _SessionHandler.IsUserSignedIn)
            {
                var result = await GetUserConsent();
                // userconsent status checks if the consentstatus is Consented or ConsentedDeclined
                _UserConsented = result?.Consent?.ConsentType == ConsentTypes.FittingSoftware && (result.Status == LegalConsentState.Accepted || result.Status == LegalConsentState.Rejected);
            }
            // A cloud save needs both the caller's permission and consent. For example,
            // CanSaveToCloud true with consent false gives false here.
            _CanSaveToCloud = _CanSaveToCloud && _UserConsented;
            _Logger.Log($"Final CanSaveToCloud: {_CanSaveToCloud}");
            _SaveOption = Context?.Parameters?["SaveOptions"].GetValueAs<SaveOptions>() ?? default;

            // Without a connected instrument, any Instrument flag is dropped, so only the database
            // is saved.
            if (!_ConnectionHandler.IsConnected)
            {
                _SaveOption = SaveOptions.Database;
            }

            // Copies the active product, device information and calibration into the header
            // product views for each side.
            SetProductInformation(EarSide.Left, LeftProductInformation);
            SetProductInformation(EarSide.Right, RightProductInformation);
        }

        private async Task<bool> CheckDeviceFittingMode(FittingSessionToken sessionToken, IActiveProduct activeProduct)
        {
            var result = true;
            if (sessionToken != null)
            {
                try
                {
                    var hiUniqueId = ConversionHelpers.GetBase64StringFromBytes(sessionToken.HIUniqueID);
                    _Logger.Log($"Calling CloudAgent.GetLastDeviceFittingMode({_SessionHandler.Patient.PatientCloudId}, {hiUniqueId})");
                    var deviceFittingMode = await CloudAgent.GetLastDeviceFittingMode(_SessionHandler.Patient.PatientCloudId, hiUniqueId);
                    if (deviceFittingMode != null)
                    {
                        var crosBiCrosMode = CrosBiCrosModes.Off;
                        switch (deviceFittingMode.DeviceFittingMode)
                        {
                            case DeviceFittingMode.Transmitter:
                                crosBiCrosMode = CrosBiCrosModes.Transmitter;
                                break;
                            case DeviceFittingMode.Receiver:
                                crosBiCrosMode = CrosBiCrosModes.Receiver;
                                break;
                        }
                        result = crosBiCrosMode == activeProduct.CrosBiCrosMode;
                        _Logger.Log($"Check DeviceFittingMode. Session: {activeProduct.CrosBiCrosMode}; Cloud: {deviceFittingMode.DeviceFittingMode}; Side: {activeProduct.EarSide}; Result: {result}");
                    }
                }
                catch (ServiceException serviceException)
                {
                    _Logger.LogXPlatformException(serviceException);
                    LogXPlatformErrors(serviceException.Errors);
                }
                catch (Exception ex)
                {
                    _Logger.LogException(ex);
                }
            }
            return result;
        }

        private void LogXPlatformErrors(IDictionary<string, string> errorDictionary)
        {
            try
            {
                if (errorDictionary != null)
                {
                    _Logger.Log("XPlatform Error List:");
                    foreach (var error in errorDictionary)
                    {
                        _Logger.Log("Error Code: " + error.Key + "; Message: " + error.Value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Published on the main thread at DataBind priority. The returned task completes after the
        /// dispatcher has run the publish.
        /// </summary>
        private Task NotifyCriticalOperationInProcess(bool status)
        {
            return PostOnMainThread(() => _EventAggregator.GetEvent<CriticalOperationInProcess>().Publish(status), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Gathers the instrument IDs, the market and the patient and store identities, and asks
        /// the authentication service for the patient's consent record.
        /// </summary>
        private async Task<ConsentResultModel> GetUserConsent()
        {
            // Either side's token may give no data model, and then that side's HIID is null.
            var hiidRight = _SessionHandler.GetSessionAuthenticationToken(EarSide.Right)
                .ToHearingInstrumentDataModel()?.HIID;
            var hiidLeft = _SessionHandler.GetSessionAuthenticationToken(EarSide.Left)
                .ToHearingInstrumentDataModel()?.HIID;

            // The market comes from the IXDETORCountryCode parameter when present. Otherwise it
            // falls back to the Market application preference.
            var market = Context.Parameters["IXDETORCountryCode"]?.Value?.ToString() ?? _ConfigMan.GetApplicationPreference("Market");

            var lastFittedInstrument = _SessionHandler.GetHostTimestamp();
            // The lookup runs only when the host timestamp exists and is non-zero. In every other
            // case null is returned and the caller treats consent as not given.
            if (lastFittedInstrument.HasValue && lastFittedInstrument.Value.ToUInt32() != 0)
            {
                // A patient without extended info, or without a last-fitted id, is looked up with
                // 0.
                var lastFitted = _SessionHandler.Patient.ExtendedInfo?.LastFittedId ?? 0;
                var patientCloudId = _SessionHandler.Patient.PatientCloudId;
                var token = await _AuthenticationServices.GetSerializedToken();
                var storeId = token?.StoreId;

                return await _AuthenticationServices.GetPatientConsentedInfoAsync(patientCloudId, storeId, hiidRight, hiidLeft, lastFitted, market, string.Empty, string.Empty);
            }
            return null;
        }

        /// <summary>
        /// Runs only when the config manager exposes an automated preference manager. It first
        /// records the current session settings and then applies any that have reached their
        /// threshold.
        /// </summary>
        private async Task HandleAutomatedPreferences()
        {
            if (_ConfigMan.AutomatedPrefServiceManager != null)
            {
                var automatedPreferences = GetAutomatedPreferenceData();
                await SaveAutomatedPreferenceData(automatedPreferences);
                await SaveModifiedPreferences(automatedPreferences);
            }
        }

        private string GetStartScreenID(string prefID)
        {
            var oldValueStartScrnNewFitting = _PreferenceService.GetValue<string>(prefID);
            var clickedNavigationID = NavigationItem.FirstClickNavigationID;
            if (clickedNavigationID == "Patient" ||
                clickedNavigationID == "Fitting")
            {
                string start = clickedNavigationID == "Patient" ? "Start" : "Fit";
                if (prefID == "StartScrn_NewFitting" && _IsFirstFitting ||
                    prefID == "StartScrn_FineTune" && !_IsFirstFitting)
                    return start;
            }
            return oldValueStartScrnNewFitting;
        }

        /// <summary>
        /// Snapshots the current session choices as strings keyed by preference name. Booleans go
        /// through ToString, so they arrive as True or False.
        /// </summary>
        private Dictionary<string, string> GetAutomatedPreferenceData()
        {
            Dictionary<string, string> automatedPreferences = new Dictionary<string, string>()
                {
                    { "CheckVentCorrection", _SessionHandler.DisplayVentOffsets.ToString() },
                    { "UseUCL", _SessionHandler.UseUCL.ToString() },
                    { "UseBoneConduction", _SessionHandler.UseBoneConduction.ToString() },
                    { "DFSGainClampingEnabled", _SessionHandler.UseGainClamping.ToString() },
                    { "BinauralCorrection", (_SessionHandler.AidQuantity == AidQuantities.Bilateral).ToString() },
                    { "PatientFineTuneInitialStatus", _SessionHandler.Patient.AllowRemoteFineTuning.ToString() },
                };
            return automatedPreferences;
        }

        /// <summary>
        /// Adds every snapshot entry to the automated preference store, then persists the store. A
        /// failure while saving is logged and not rethrown, so the save pass goes on.
        /// </summary>
        private async Task SaveAutomatedPreferenceData(Dictionary<string, string> automatedPreferences)
        {
            foreach (var preference in automatedPreferences)
            {
                _ConfigMan.AutomatedPrefServiceManager.AddToAutomatedPreferences(preference.Key, preference.Value);
            }

            try
            {
                await _ConfigMan.AutomatedPrefServiceManager.SaveAutomatedPreferences(String.Empty);
            }
            catch (UnauthorizedAccessException UnAuth)
            {
                LogExceptionFileInfo();
                _Logger.LogException(UnAuth);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }
        }
        /// <summary>
        /// Diagnostic logging only. Any error while reading the file attributes is swallowed, so it
        /// cannot hide the original exception.
        /// </summary>
        private void LogExceptionFileInfo()
        {
            try
            {
                FileInfo fileInfo = new FileInfo(_ConfigMan.AutomatedPrefServiceManager.FilePath);
                var fileAttributes = fileInfo.Attributes;
                _Logger.Log("UnAuthorizedAccessException: Unable to access file. ");
                if ((fileAttributes & FileAttributes.ReadOnly) > 0)
                {
                    _Logger.Log("The file is read-only.");
                }
            }
            catch (Exception)
            {
                // Ignore if unable to access the file
            }
        }

        /// <summary>
        /// For each snapshot entry whose threshold is reached, it stages the value on the matching
        /// preference. It saves the preferences and flags a change only when at least one staged
        /// value differs from the current one.
        /// </summary>
        private async Task SaveModifiedPreferences(Dictionary<string, string> automatedPreferences)
        {
            List<string> modifiedPreferences = new List<string>();
            foreach (var preference in automatedPreferences)
            {
                string newValue = preference.Value;
                // IsThresholdReached takes the value by ref and may replace it, so the staged
                // value is the one it returns, not the snapshot value.
                if (_ConfigMan.AutomatedPrefServiceManager.IsThresholdReached(preference.Key, ref newValue))
                {
                    Preference updPref = _PreferenceService.GetPreference(preference.Key);
                    // Boolean text is compared case-insensitively and staged as 1 or 0. For
                    // example, True becomes 1, and any other text is staged unchanged.
                    if (String.Equals(newValue, "true", StringComparison.OrdinalIgnoreCase))
                        updPref.EditValue = "1";
                    else if (String.Equals(newValue, "false", StringComparison.OrdinalIgnoreCase))
                        updPref.EditValue = "0";
                    else
                        updPref.EditValue = newValue;
                    // Only entries whose staged EditValue differs from the stored Value count as
                    // modified.
                    if (updPref.EditValue != updPref.Value)
                        modifiedPreferences.Add(preference.Key);
                }
            }

            // With no modified entries, nothing is saved and the changed flag is left as it was.
            if (modifiedPreferences.Count > 0)
            {
                await _PreferenceService.SavePreferences();
                await _ConfigMan.AutomatedPrefServiceManager.SetIsPreferencesChanged(true);
            }
        }

        /// <summary>
        /// Brings the session into a consistent state before anything is written: it synchronizes
        /// E2E data, resets the monaural partner address and validates remote-control names for
        /// each saved side. It then records whether this is a first fitting.
        /// </summary>
        private async Task PrepareToSave()
        {
            await _SessionHandler.SynchronizeE2EBeforeSave();

            _SessionHandler.ResetMonauralOtherNetworkAddress();

            if (_SaveSide.ContainsSide(EarSide.Left))
            {
                _SessionHandler.ValidateRemoteControlDisplayNames(_SessionHandler.LeftActiveProduct);
            }
            if (_SaveSide.ContainsSide(EarSide.Right))
            {
                _SessionHandler.ValidateRemoteControlDisplayNames(_SessionHandler.RightActiveProduct);
            }

            // With no host, the session counts as valid, so _IsFirstFitting becomes false.
            var validSession = await (_HostHandler.Host?.HasValidFittingSession() ?? Task.FromResult(true));
            _IsFirstFitting = !validSession;
            LogCrosState();
        }

        /// <summary>
        /// Logs the CROS state of both sides. A side without an ActiveProduct logs an empty value.
        /// </summary>
        private void LogCrosState()
        {
            var right = _SessionHandler.GetActiveProduct(EarSide.Right) as ActiveProduct;
            var left = _SessionHandler.GetActiveProduct(EarSide.Left) as ActiveProduct;
            _Logger.Log($"CROS:: Before Save. Cros State for Left = {left?.CrosBiCrosMode} and for Right = {right?.CrosBiCrosMode}");
        }

        /// <summary>
        /// The save sequence, run off the UI thread. It follows the order: start notice, cloud
        /// pairing, instrument preparation, anonymization start, database, instrument, cloud,
        /// waiting for anonymization, and completion.
        /// </summary>
        private async Task Save()
        {
            // Sets IsBusy and announces SaveStartedEvent on the main thread before any write
            // begins.
            await PostOnMainThread(OnSaveStarted).ConfigureAwait(false);

            _CloudSaveHelper.SaveSide = _SaveSide;
            if (_CanSaveToCloud)
            {
                // Pairing info is set up before the saves only when a cloud upload will follow.
                await _CloudSaveHelper.SetCallanoPairingInfo().ConfigureAwait(false);
            }

            // Lock and unlock values and device feature data are prepared before the database
            // save, so that both the host and the instruments receive them.
            if (_SaveOption.HasFlag(SaveOptions.Instrument))
            {
                _LockUnlockHandler.UpdateLockUnlockValues(_SaveSide);
                await _SaveHandler.SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(_SaveSide);
            }

            var anonymizationTask = Task.CompletedTask;
            // Anonymization runs in parallel with the saves and is awaited only at the end of the
            // pass.
            if (_PreferenceService.GetValue<bool>("EnableAnonymization"))
            {
                anonymizationTask = Task.Run(OnSaveCompleted);
            }

            LogDNRDataIfNeeded();

            // When Database is not selected, this returns true, so the instrument step still
            // treats the database as successful.
            bool successful = await PerformSaveToDatabase().ConfigureAwait(false);

            // The instrument step needs both the option and a session that may be modified.
            // Timestamp synchronization is requested only when the database is also being saved.
            if (_SaveOption.HasFlag(SaveOptions.Instrument) && _SessionHandler.CanModifySession)
            {
                await SaveToInstrument(_SaveOption.HasFlag(SaveOptions.Database), saveLockUnlockData: true, isSaveToDatabaseSuccessful: successful).ConfigureAwait(false);
                _LockUnlockHandler.UpdatePinCodeValues(_SaveSide);
            }

            if (_CanSaveToCloud)
            {
                await SaveToCloud().ConfigureAwait(false);
            }

            // Waits for anonymization before reporting completion, so Complete is never set while
            // it is still running.
            if (!anonymizationTask.IsCompleted)
            {
                _Logger.Log("Anonymization Task is not completed. Waiting...");
                await anonymizationTask;
            }

            // SetSaveResultComplete runs on the main thread, and its async work is awaited there
            // by Await.
            await PostOnMainThread(() => SetSaveResultComplete().Await()).ConfigureAwait(false);
        }

        /// <summary>
        /// Called with the default Both, it recurses once for Right and once for Left, and each
        /// monaural call logs that side's DNR data.
        /// </summary>
        private void LogDNRDataIfNeeded(EarSide side = EarSide.Both)
        {
            if (side.IsBinaural())
            {
                LogDNRDataIfNeeded(EarSide.Right);
                LogDNRDataIfNeeded(EarSide.Left);
            }
            if (side.IsMonaural())
            {
                var activeProduct = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
                _SpeechInNoiseHandler?.LogDNRData(activeProduct, "PerformSaveViewModel LogDNRData");
            }
        }

        /// <summary>
        /// Marks the pass complete for listeners of SaveCompletedEvent. Here a cloud failure also
        /// counts as a blocking issue and turns the message into GeneralError.
        /// </summary>
        private async Task SetSaveResultComplete()
        {
            IsBusy = false;
            SaveResult |= SaveResults.Complete;

            var hasBlockingIssue = SaveResult.HasFlag(SaveResults.DatabaseFailed) || SaveResult.HasFlag(SaveResults.InstrumentFailed) || SaveResult.HasFlag(SaveResults.CloudFailed);
            CommunicationStatusMessage message = hasBlockingIssue ? CommunicationStatusMessage.GeneralError : CommunicationStatusMessage.Success;

            _EventAggregator.GetEvent<SaveCompletedEvent>().Publish(new EventArgs<EarSide, CommunicationStatusMessage>(EarSide.Both, message));

            // A pass started with WillExit ends the context as soon as saving finishes, without
            // waiting for the user.
            if (_WillExit)
            {
                await Context.RequestTermination();
            }
        }

        /// <summary>
        /// Returns true when the database is not part of this pass, so later steps are not blocked
        /// by a save that was never attempted.
        /// </summary>
        private async Task<bool> PerformSaveToDatabase()
        {
            var successful = true;
            if (_SaveOption.HasFlag(SaveOptions.Database))
            {
                successful = await SaveToDatabase().ConfigureAwait(false) == CommunicationStatusMessage.Success;
            }
            return successful;
        }

        /// <summary>
        /// Builds the result view on the main thread at Normal priority, after the save work has
        /// finished.
        /// </summary>
        private Task HandleSaveCompleted()
        {
            return PostOnMainThread(HandleSaveCompletedAsync, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Saves the session to the host, then records the outcome in SaveResult, the side progress
        /// views and the main progress bar. Any exception is turned into GeneralError.
        /// </summary>
        private async Task<CommunicationStatusMessage> SaveToDatabase()
        {
            var signalMessage = CommunicationStatusMessage.GeneralError;

            // The side views show Database in progress before the host call starts.
            await UpdateSideProgress(SaveProgressTypes.Database, ProgressStates.Progress).ConfigureAwait(false);

            try
            {
                if (_SaveOption.HasFlag(SaveOptions.Database))
                {
                    // Only a StandAlone patient leads to a fast-view report being generated.
                    var hasLastFittedValidSession = _SessionHandler?.Patient?.PatientType == PatientType.StandAlone;
                    var fastViewFileName = await GetFastViewFileName(hasLastFittedValidSession);
                    // The fast-view file name is empty when no report was produced.
                    signalMessage = await _HostHandler.SaveToHost(_CanSaveToCloud, false, true, fastViewFileName).ConfigureAwait(false);

                    // Collects every Program from both active products, skipping a missing side,
                    // and refreshes its cached values after the host save.
                    var savedPrograms = new IActiveProduct[] { _SessionHandler.LeftActiveProduct, _SessionHandler.RightActiveProduct }.Where(x => x != null).SelectMany(x => x.AllPrograms).OfType<Program>().ToList();
                    savedPrograms.ForEach(x => x?.SetCacheValues());
                }
                else
                {
                    _HostHandler.SetTimeStampSave();
                    signalMessage = CommunicationStatusMessage.Success;
                }
            }
            catch (Exception e)
            {
                signalMessage = CommunicationStatusMessage.GeneralError;
                CyveZoLogger.Instance.LogException(e);
            }

            var successful = signalMessage == CommunicationStatusMessage.Success;
            // This is a plain assignment, not an OR, so it replaces any earlier flags. It relies
            // on the database step running first in Save.
            await PostOnMainThread(() => SaveResult = successful ? SaveResults.DatabaseSuccessful : SaveResults.DatabaseFailed).ConfigureAwait(false);
            await UpdateSideProgress(SaveProgressTypes.Database, successful ? ProgressStates.Good : ProgressStates.Error).ConfigureAwait(false);
            // The main bar moves from its starting 20 to 50 on success, or to 0 on failure.
            await PostOnMainThread(() => _MainProgressViewModel.Content.ProgressBar.Value = successful ? 50 : 0).ConfigureAwait(false);

            return signalMessage;
        }
        /// <summary>
        /// Returns a generated report file name only when the report service exists, the patient
        /// qualifies, EnableFastView is on and the chosen print section has data. Otherwise it
        /// returns an empty string.
        /// </summary>
        private async Task<string> GetFastViewFileName(bool isNoahPatient)
        {
            var fileName = string.Empty;
            if (_SummaryReportService != null && isNoahPatient)
            {
                if (_PreferenceService.GetValue<bool>("EnableFastView"))
                {
                    var reportPrintSettings = _SummaryReportService.GetPrintSettings(false);
                    // Missing print settings fall back to the default print section.
                    var printSection = reportPrintSettings?.PrintSection ?? default;

                    if (await _SummaryReportService.HasReportData(printSection))
                    {
                        fileName = await _SummaryReportService.GenerateReport(printSection, ReportGenerationType.Downloading, true);
                    }
                }
            }
            return fileName;
        }

        /// <summary>
        /// Programs the connected instruments and records the outcome the same way as the database
        /// step, adding its flag to SaveResult with an OR.
        /// </summary>
        private async Task<CommunicationStatusMessage> SaveToInstrument(
            bool synchronizeHostAndHiTimeStamps = true,
            bool saveLockUnlockData = true,
            bool isSaveToDatabaseSuccessful = true)
        {
            // A signed-in user's identity, store and country are passed to the save handler before
            // programming. Missing values become empty strings.
            if (_SessionHandler.IsUserSignedIn)
            {
                var token = await _AuthenticationServices.GetSerializedToken();
                _SaveHandler.HcpUserId = token?.StoredToken?.UserID ?? string.Empty;
                _SaveHandler.StoreId = token?.StoreId ?? string.Empty;
                _SaveHandler.CountryCode = Context.Parameters["IXDETORCountryCode"]?.Value?.ToString() ?? string.Empty;
            }

            SendSaveToInstrumentNotification(ActionInfoType.SaveStarted);
            await UpdateSideProgress(SaveProgressTypes.Instrument, ProgressStates.Progress).ConfigureAwait(false);

            var signalMessage = CommunicationStatusMessage.GeneralError;
            var successful = false;
            try
            {
                signalMessage = await _SaveHandler.DoFinalProgrammingOnInstruments(synchronizeHostAndHiTimeStamps, saveLockUnlockData, false).ConfigureAwait(false);
                successful = signalMessage == CommunicationStatusMessage.Success;
                // The last-fitted session info is stored only when both the instrument and the
                // database succeeded.
                if (successful == true && isSaveToDatabaseSuccessful == true)
                {
                    await _HostHandler.SaveLastFittedSessionInfo(_SaveSide);
                }
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);
            }
            // Listeners always get a start notice and a matching succeeded or failed notice, even
            // when programming threw.
            SendSaveToInstrumentNotification(successful ? ActionInfoType.SaveSucceeded : ActionInfoType.SaveFailed);

            await PostOnMainThread(() => SaveResult |= successful ? SaveResults.InstrumentSuccessful : SaveResults.InstrumentFailed).ConfigureAwait(false);
            await UpdateSideProgress(SaveProgressTypes.Instrument, successful ? ProgressStates.Good : ProgressStates.Error).ConfigureAwait(false);
            // The bar stops at 70 when a cloud step still follows, so that the cloud step can take
            // it to 100. Otherwise it ends at 100, or at 0 on failure.
            var saveProgressValue = _CanSaveToCloud ? 70 : 100;
            await PostOnMainThread(() => _MainProgressViewModel.Content.ProgressBar.Value = successful ? saveProgressValue : 0).ConfigureAwait(false);

            // Only after successful programming are the fitted display data saved and the cached
            // accessory reset side cleared.
            if (successful)
            {
                await _SessionHandler.SaveFittedDisplayOnConnectPlusProducts();
                _SessionHandler.CachedResetAccessoriesSide = EarSide.None;
            }

            return signalMessage;
        }

        /// <summary>
        /// Prepares the offline programming data, uploads to the cloud and keeps the returned id.
        /// An empty or null id counts as a failure.
        /// </summary>
        private async Task SaveToCloud()
        {
            if (_CanSaveToCloud)
            {
                await UpdateSideProgress(SaveProgressTypes.Cloud, ProgressStates.Progress).ConfigureAwait(false);
                await _SaveHandler.DoFinalProgrammingOfflineAsync().ConfigureAwait(false);
                var id = await _CloudSaveHelper.SaveToCloud().ConfigureAwait(false);
                _RemoteFineTuningId = id;
                var successful = !String.IsNullOrEmpty(_RemoteFineTuningId);
                await PostOnMainThread(() => SaveResult |= successful ? SaveResults.CloudSuccessful : SaveResults.CloudFailed).ConfigureAwait(false);
                await UpdateSideProgress(SaveProgressTypes.Cloud, successful ? ProgressStates.Good : ProgressStates.Error).ConfigureAwait(false);
                await PostOnMainThread(() => _MainProgressViewModel.Content.ProgressBar.Value = successful ? 100 : 0).ConfigureAwait(false);

                // A successful upload reveals Send Package only when the pass saved to the
                // database alone, with no instrument.
                if (successful && _SaveOption == SaveOptions.Database)
                {
                    await PostOnMainThread(ShowSendSettingsFooterItem).ConfigureAwait(false);
                }
            }
        }

        /// In cloud-only mode after successfully sending the file, "SendPackage" is unhidden to enable not only Exit button therefore enabling continue
        /// In cloud-only mode without "SendPackage", the only option will be Exit to keep the same process between connected and cloud-only.
        private void ShowSendSettingsFooterItem()
        {
            // When WillExit was set the footer was built empty, so no item is found and nothing
            // happens.
            var sendSetingsFooterItem = ScreenLayout.GetFooterItem(SendPackage, false);
            if (sendSetingsFooterItem != null)
            {
                sendSetingsFooterItem.IsVisible = true;
            }
        }

        /// <summary>
        /// Posted to the main thread. Each side's view is updated only when that side may show this
        /// progress type.
        /// </summary>
        private Task UpdateSideProgress(SaveProgressTypes progress, ProgressStates progressState)
        {
            return PostOnMainThread(() =>
            {
                if (CanUpdateProgressForSide(EarSide.Left, progress))
                    _LeftSaveProgressViewModel.UpdateProgress(progress, progressState);
                if (CanUpdateProgressForSide(EarSide.Right, progress))
                    _RightSaveProgressViewModel.UpdateProgress(progress, progressState);
            });
        }

        /// <summary>
        /// A side qualifies only when it is part of the save. Instrument progress also needs that
        /// side to be connected and the session to be modifiable. For example, a Both save with
        /// only Left connected skips Right for Instrument but not for Database.
        /// </summary>
        private bool CanUpdateProgressForSide(EarSide side, SaveProgressTypes progressType)
        {
            var result = false;
            if (_SaveSide.ContainsSide(side))
            {
                if (progressType == SaveProgressTypes.Instrument)
                {
                    result = _ConnectionHandler.ConnectedSide.ContainsSide(side) && _SessionHandler.CanModifySession;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from EarSide.None and includes each side for which HasProduct reports a product.
        /// </summary>
        private EarSide GetSaveSide()
        {
            var result = EarSide.None;
            result.IncludeIf(() => HasProduct(EarSide.Left), EarSide.Left);
            result.IncludeIf(() => HasProduct(EarSide.Right), EarSide.Right);

            return result;
        }

        /// <summary>
        /// Fills the product view only when the active product's store is a Product and the view
        /// exists. Otherwise the view is left untouched.
        /// </summary>
        private void SetProductInformation(EarSide side, ProductInformation productInformation)
        {
            var product = _SessionHandler.GetActiveProduct(side)?.ProductStore as Product;
            if (product != null && productInformation != null)
            {
                productInformation.Product = product;
                productInformation.DeviceInformation = _ConnectionHandler.GetDeviceInformation(side);
                productInformation.DeviceCalibration = product.CurrentDeviceCalibration;
            }
        }

        /// <summary>
        /// Builds the main progress view, keeps it in _MainProgressViewModel for the save steps,
        /// and adds a low-battery warning under it when needed.
        /// </summary>
        private IInteractionContentPerSide CreateMainProgressContent()
        {
            var interactionContents = PresentationFactory.CreateInteractionContentsPerSide();

            var contentControl = PresentationFactory.CreateProgressViewModelContentViewModel();
            contentControl.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.InitialTitleText), false, 100d, "");
            _MainProgressViewModel = contentControl;

            // The bar starts at 20 out of a maximum of 100 before any save step has reported.
            _MainProgressViewModel.Content.ProgressBar.Value = 20;

            var content = PresentationFactory.CreateObjectItemsViewModel();
            content.Orientation = ItemOrientation.Vertical;
            content.AddContent(_MainProgressViewModel);

            if (IsBatteryLow())
            {
                AddBatteryLowInteractionContents(content);
            }

            // Placed under Both, so it spans both sides and is not split per ear.
            interactionContents.Add(EarSide.Both, content);

            return interactionContents;
        }

        /// <summary>
        /// Builds the title, icon and message block for the final result. Error and Good follow
        /// AnySaveTypeFailed.
        /// </summary>
        private void AddSaveResultInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var resultMessageContent = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
                resultMessageContent.Title.Text = GetSaveResultTitle();
                resultMessageContent.Thumbnail.Content = AnySaveTypeFailed() ? ProgressStates.Error : ProgressStates.Good;
                var messageText = PresentationFactory.CreateTextViewModel(LayoutTypes.SubTitle);
                messageText.Text = GetSaveResultMessage();
                resultMessageContent.Content = messageText;

                var resultMessageContentControl = PresentationFactory.CreateBindableContentControlViewModel(resultMessageContent, true);
                itemsViewModel.AddContent(resultMessageContentControl);
            }
        }

        /// <summary>
        /// Builds the low-battery warning block with a warning icon and the reminder message.
        /// </summary>
        private void AddBatteryLowInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                var resultMessageContent = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
                resultMessageContent.Title.Text = GetLowBatteryTitle();
                resultMessageContent.Thumbnail.Content = Geometries.Warning;
                var messageText = PresentationFactory.CreateTextViewModel(LayoutTypes.SubTitle);
                messageText.Text = GetLowBatteryMessage();
                resultMessageContent.Content = messageText;

                var resultMessageContentControl = PresentationFactory.CreateBindableContentControlViewModel(resultMessageContent, true);
                itemsViewModel.AddContent(resultMessageContentControl);
            }
        }

        /// <summary>
        /// Both side views get the same set of progress types, so each side lists the same steps.
        /// </summary>
        private IInteractionContentPerSide CreateSideSaveProgressContent()
        {
            var interactionContents = PresentationFactory.CreateInteractionContentsPerSide();

            var progressTypes = GetSaveProgressTypes();
            interactionContents.Add(EarSide.Right, _RightSaveProgressViewModel.CreateProgressContent(progressTypes));
            interactionContents.Add(EarSide.Left, _LeftSaveProgressViewModel.CreateProgressContent(progressTypes));

            return interactionContents;
        }

        private IInteractionContentPerSide CreatePatientConsentWarningContent()
        {
            var interactionContents = PresentationFactory.CreateObjectItemsViewModel();

            var resultMessageContent = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Title);
            resultMessageContent.Title.Text = new ObjectName(-1, "Patient Consent Not Available");
            resultMessageContent.Thumbnail.Content = Geometries.Information;
            var messageText = PresentationFactory.CreateTextViewModel(LayoutTypes.SubTitle);
            messageText.Text = new ObjectName(-1, "Unable to save to cloud. Patient consent has not been accepted");
            resultMessageContent.Content = messageText;

            var resultMessageContentControl = PresentationFactory.CreateBindableContentControlViewModel(resultMessageContent, true);
            interactionContents.AddContent(resultMessageContentControl);

            var result = PresentationFactory.CreateInteractionContentsPerSide();
            result.HasPadding = false;
            result.Add(EarSide.Both, interactionContents);
            return result;
        }

        /// <summary>
        /// Converts SaveOptions straight into SaveProgressTypes by cast, so the two enums share
        /// flag values. For example, Database plus Instrument on a session that cannot be modified,
        /// with cloud allowed, gives Database plus Cloud.
        /// </summary>
        private SaveProgressTypes GetSaveProgressTypes()
        {
            var result = (SaveProgressTypes)_SaveOption;
            if (!_SessionHandler.CanModifySession)
            {
                result &= ~SaveProgressTypes.Instrument;
            }

            if (_CanSaveToCloud)
            {
                result |= SaveProgressTypes.Cloud;
            }

            return result;
        }

        /// <summary>
        /// Cancels and disposes any running anonymization before asking the system to shut down.
        /// </summary>
        private Task OnExitFittingSoftwareRequested()
        {
            if (this._CancellationTokenSource != null)
            {
                // Cancel anonymization only if it was not null
                this._CancellationTokenSource.Cancel();
                this._CancellationTokenSource.Dispose();
            }

            return _SystemStateService.RequestShutDown(false, true);
        }

        /// <summary>
        /// Passes the stored cloud id on to whatever handles this context's action.
        /// </summary>
        private Task OnSendRFTPackagedRequested()
        {
            var parameters = new ParameterCollection();
            parameters.Add("RemoteFinetuningId", this._RemoteFineTuningId);

            return Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// The take-back request is sent to the remote side only when neither the database nor the
        /// instrument failed. The context ends in either case.
        /// </summary>
        private Task OnTakeBackBLERequested()
        {
            if (!AnySaveTypeFailed())
            {
                _EventAggregator.GetEvent<TAWrappedActionEvent>().Publish(true);
                _EventAggregator.GetEvent<TeleAudiologySendRemoteDataEvent>().Publish(new EventArgs<DataChannel, object>(DataChannel.CommandRq, CommandType.TakeBackBLEConnection));
            }

            return Context.RequestTermination();
        }

        private async Task OnCloseLiveAssistRequested()
        {
            IsBusy = true;

            EarSide side = this._ConnectionHandler.ConnectedSide;

            await _ConnectionHandler.DisconnectAsync(side, true, true, true, false);
            _SimulationHandler.SimulateDeviceInformation(side);
            _SessionHandler.SetActiveProductsStateForSessionMisMatch(side);

            _ConnectionHandler.ClearLostConnectionSide();

            await Context.RequestTermination();
        }

        /// <summary>
        /// A side counts as low only when its product is rechargeable, connected and at or below
        /// the threshold. A null handler or product makes that side's check false.
        /// </summary>
        private bool IsBatteryLow()
        {
            var isLeftLow = _SessionHandler?.LeftActiveProduct?.IsRechargeable == true &&
                _SessionHandler?.LeftActiveProduct?.IsConnected == true &&
                _SessionHandler?.GetBatteryLevel(EarSide.Left) <= _LowBatteryLevel;

            var isRightLow = _SessionHandler?.RightActiveProduct?.IsRechargeable == true &&
                _SessionHandler?.RightActiveProduct?.IsConnected == true &&
                _SessionHandler?.GetBatteryLevel(EarSide.Right) <= _LowBatteryLevel;

            return isLeftLow || isRightLow;
        }

        /// <summary>
        /// Picks the warning title. A non-binaural session always gets the generic reminder. A
        /// binaural session names both sides, the left side or the right side, by comparing each
        /// level with the threshold.
        /// </summary>
        private ObjectName GetLowBatteryTitle()
        {
            var title = new ObjectName();

            if (!_SessionHandler.IsBinaural)
            {
                title = GetString(RuntimeStrings.LowBatteryReminder);
            }
            else
            {
                var leftBatteryLevel = _SessionHandler.GetBatteryLevel(EarSide.Left);
                var rightBatteryLevel = _SessionHandler.GetBatteryLevel(EarSide.Right);

                // Both levels must be at or below 3 for the title that names both instruments. If
                // neither is, the title stays an empty ObjectName.
                if (leftBatteryLevel <= _LowBatteryLevel && rightBatteryLevel <= _LowBatteryLevel)
                {
                    title = GetString(RuntimeStrings.LowBatteryBothInstrument);
                }
                else if (leftBatteryLevel <= _LowBatteryLevel)
                {
                    title = GetString(RuntimeStrings.LowBatteryLeftInstrument);
                }
                else if (rightBatteryLevel <= _LowBatteryLevel)
                {
                    title = GetString(RuntimeStrings.LowBatteryRightInstrument);
                }
            }

            return title;
        }

        private ObjectName GetLowBatteryMessage()
        {
            return GetString(RuntimeStrings.RemindClintMessage);
        }

        #region EventHandling
        /// <summary>
        /// The failed-title text is chosen when the database or the instrument failed.
        /// </summary>
        private ObjectName GetSaveResultTitle()
        {
            var runtimeString = AnySaveTypeFailed() ? RuntimeStrings.CompleteFailedTitleText : RuntimeStrings.CompleteTitleText;
            return GetString(runtimeString);
        }

        /// <summary>
        /// Returns null when something failed or when neither the database nor the instrument
        /// succeeded, which leaves the subtitle empty.
        /// </summary>
        private ObjectName GetSaveResultMessage()
        {
            string runtimeString = null;

            if (!AnySaveTypeFailed())
            {
                // HasFlag with OR-ed flags requires both to be set. For example,
                // DatabaseSuccessful alone fails this test and falls through to the database-only
                // message.
                if (SaveResult.HasFlag(SaveResults.DatabaseSuccessful | SaveResults.InstrumentSuccessful))
                {
                    // In a connected TA session, a full success shows the take-back message in
                    // place of the standard one.
                    runtimeString = IsInTASessionAndConnected() ? RuntimeStrings.TakeBackBLEMessage : RuntimeStrings.DatabaseInstrumentMessage;
                }
                else if (SaveResult.HasFlag(SaveResults.DatabaseSuccessful))
                {
                    runtimeString = RuntimeStrings.DatabaseMessage;
                }
                else if (SaveResult.HasFlag(SaveResults.InstrumentSuccessful))
                {
                    runtimeString = RuntimeStrings.InstrumentMessage;
                }
            }

            return runtimeString != null ? GetString(runtimeString) : null;
        }

        /// <summary>
        /// Only database and instrument failures are checked here. Cloud flags do not affect this
        /// result.
        /// </summary>
        private bool AnySaveTypeFailed() => SaveResult.HasFlag(SaveResults.DatabaseFailed) || SaveResult.HasFlag(SaveResults.InstrumentFailed);


        /// <summary>
        /// Runs on the main thread. The busy flag keeps the footer disabled while saving.
        /// </summary>
        private void OnSaveStarted()
        {
            IsBusy = true;
            _EventAggregator.GetEvent<SaveStartedEvent>().Publish(new EventArgs<EarSide>(EarSide.Both));
        }

        /// <summary>
        /// Runs anonymization with a new token source that stays stored while it runs, so the exit
        /// action can cancel it. Afterwards it disposes the source and clears the field.
        /// </summary>
        private async Task OnSaveCompleted()
        {
            _CancellationTokenSource = new CancellationTokenSource();
            await this._AnonymizationService.Anonymize(_CancellationTokenSource.Token);

            _CancellationTokenSource.Dispose();
            _CancellationTokenSource = null;
        }

        /// <summary>
        /// Runs on the main thread after Save. It swaps the progress area for the result summary
        /// and publishes SaveUICompletedEvent. It applies automated preferences only when nothing
        /// failed, cloud included.
        /// </summary>
        private async Task HandleSaveCompletedAsync()
        {
            var content = PresentationFactory.CreateObjectItemsViewModel();
            AddSaveResultInteractionContents(content);
            if (IsBatteryLow())
            {
                AddBatteryLowInteractionContents(content);
            }

            // The summary has to be in place before Complete is set, because setting it enables
            // the footer buttons.
            ReplaceProgressWithSaveCompleteInformationContent(content);
            SaveResult |= SaveResults.Complete;

            var hasBlockingIssue = SaveResult.HasFlag(SaveResults.DatabaseFailed) || SaveResult.HasFlag(SaveResults.InstrumentFailed) || SaveResult.HasFlag(SaveResults.CloudFailed);
            CommunicationStatusMessage message = hasBlockingIssue ? CommunicationStatusMessage.GeneralError : CommunicationStatusMessage.Success;

            _EventAggregator.GetEvent<SaveUICompletedEvent>().Publish(new EventArgs<EarSide, CommunicationStatusMessage>(EarSide.Both, message));

            // The coupler type and OES coupler preference are reset after every pass, whether it
            // succeeded or failed.
            _SessionHandler.SetCachedCouplerType(CouplerTypes.NotSpecified);
            _PreferenceService.SetIsPreferenceOESCouplerConvertedToDefault();
            if (!hasBlockingIssue)
            {
                await HandleAutomatedPreferences();
            }
        }

        /// <summary>
        /// Wraps the summary as a Both-side content and puts it in place of the last lower section,
        /// which is the main progress view added by CreateUserIteractionContentsCollection.
        /// </summary>
        private void ReplaceProgressWithSaveCompleteInformationContent(IObjectItemsViewModel interactionContent)
        {
            var productInformationMessage = PresentationFactory.CreateInteractionContentsPerSide();
            productInformationMessage.HasPadding = false;
            productInformationMessage.Add(EarSide.Both, interactionContent);

            var layout = ScreenLayout as IStateMachineScreenLayout;
            SectionItem warningLowerContent = null;

            if (_WarningContentAdded)
            {
                warningLowerContent = layout.LowerContentLayout.Sections.LastOrDefault();
                if (warningLowerContent != null)
                {
                    layout.LowerContentLayout.RemoveSection(warningLowerContent);
                    _WarningContentAdded = false;
                }
            }

            // With no lower section left, the summary is not added at all.
            SectionItem lowerContent = layout.LowerContentLayout.Sections.LastOrDefault();

            if (lowerContent != null)
            {
                layout.LowerContentLayout.RemoveSection(lowerContent);
                layout.AddUserIteractionContents(productInformationMessage);
            }
        }

        /// <summary>
        /// Footer actions are allowed only after Complete is set and while no operation is marking
        /// the view busy.
        /// </summary>
        private bool CanInvokeFooterAction()
        {
            return SaveResult.HasFlag(SaveResults.Complete) && !IsBusy;
        }

        /// <summary>
        /// A TA session counts here only while an instrument is connected.
        /// </summary>
        private bool IsInTASessionAndConnected() => _SessionHandler.IsTAInSession && _ConnectionHandler.IsConnected;

        /// <summary>
        /// Lock and unlock listeners are told only when the feature is supported, and the remote
        /// side is told only during a TA session. Both may receive the same notice.
        /// </summary>
        private void SendSaveToInstrumentNotification(ActionInfoType actionInfoType)
        {
            if (_LockUnlockHandler.IsLockUnlockSupported)
            {
                _EventAggregator.GetEvent<SaveToInstrumentEvent>().Publish(new EventArgs<object>(actionInfoType));
            }

            if (_SessionHandler.IsTAInSession)
            {
                _EventAggregator.GetEvent<TeleAudiologySendRemoteDataEvent>().Publish(new EventArgs<DataChannel, object>(DataChannel.ActionInfoMessage, actionInfoType));
            }
        }
        #endregion
    }
}
