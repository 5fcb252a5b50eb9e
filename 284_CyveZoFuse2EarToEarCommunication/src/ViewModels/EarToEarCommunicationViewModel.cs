/*
 * Drives a dialog that shows the ear-to-ear feature list and lets the user switch ear-to-ear on or
 * off, then save or cancel. InitializeAsync registers strings, builds the always-on and available
 * feature collections from the ear-to-ear service, reads the current synced state, and sets the
 * title and animation flags. E2EOnOffCommand routes to RequestE2EOn or RequestE2EOff. Switching
 * off from a state that started enabled opens a confirmation dialog, whose answer sets
 * UseE2EFeature and EnableSave. SaveCommand can run only while EnableSave is true; it disables or
 * enables ear-to-ear through the service and then closes the dialog. The OnPropertyChanged
 * override keeps both animation flags tied to UseE2EFeature, and _OriginalStateWasDisabled, set
 * during initialization, must be in place before any toggle runs.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.EarToEarCommunication.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.EarToEarCommunication.ViewModels
{
    public class EarToEarCommunicationViewModel : BaseViewModel, IEarToEarCommunicationViewModel
    {
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Read from the framework's EarToEar member, so it is null whenever no framework object is
        /// supplied.
        /// </summary>
        private readonly IFittingAPIEarToEarHandler _E2EService;
        private readonly IFittingFrameWorkAPI _FittingFramework;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandlerHandler;
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Set once in EvaluateEarToEarState as the inverse of the synced program state at start;
        /// the toggle handlers compare against it to decide whether Save is offered and whether
        /// confirmation is asked.
        /// </summary>
        private bool _OriginalStateWasDisabled;
        private bool _UseE2EFeature = true;

        private bool _UseProgramAnimation = true;
        private bool _UseVolumeAnimation = true;

        /// <summary>
        /// Both collections stay null until EvaluateFeatures fills them, and SetE2EStatusOn
        /// iterates them directly, so EvaluateFeatures has to run first.
        /// </summary>
        private ObservableCollection<E2EFeatureStatus>? _AlwaysOnFeatures;
        private ObservableCollection<E2EFeatureStatus>? _AvailableFeatures;

        public ICommand CancelCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        /// <summary>
        /// Receives the requested state as a boxed bool parameter and is disabled while the session
        /// fitting type is CROS.
        /// </summary>
        public ICommand E2EOnOffCommand { get; private set; }

        private bool _DisplayAvailableFeaturesTitle = true;

        /// <summary>
        /// A change raised through SetProperty reaches the OnPropertyChanged override, which
        /// rewrites both animation flags.
        /// </summary>
        public bool UseE2EFeature
        {
            get => _UseE2EFeature;
            set
            {
                SetProperty(ref _UseE2EFeature, value);
            }
        }

        /// <summary>
        /// Written only from OnPropertyChanged, where it copies UseE2EFeature.
        /// </summary>
        public bool UseProgramAnimation
        {
            get => _UseProgramAnimation;
            set
            {
                if (value != _UseProgramAnimation)
                {
                    SetProperty(ref _UseProgramAnimation, value);
                }
            }
        }

        /// <summary>
        /// Written from OnPropertyChanged and EvaluateEarToEarState; SetE2EStatusOn reads it as the
        /// volume row's state when called from the UI path.
        /// </summary>
        public bool UseVolumeAnimation
        {
            get => _UseVolumeAnimation;
            set
            {
                if (value != _UseVolumeAnimation)
                {
                    SetProperty(ref _UseVolumeAnimation, value);
                }
            }
        }

        #region method overrides
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // Reacting here keeps the animation flags in step whichever path changed
            // UseE2EFeature: initialization, the toggle, or the confirmation answer.
            if (args.PropertyName == PropertyNames.UseE2EFeature)
            {
                // Both flags first copy the new value, so switching ear-to-ear off clears them
                // together.
                UseProgramAnimation = UseVolumeAnimation = UseE2EFeature;
               if (UseE2EFeature)
               {
                   // When on, volume animation is narrowed to availability; example: UseE2EFeature
                   // becomes true and the feature is unavailable, giving program animation true
                   // and volume animation false.
                   UseVolumeAnimation = _E2EService.IsFeatureAvailable("E2E.IsMSVCEnabled");
               }
            }
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);

            InitializeStrings();

            // Features must exist before the state is read, because EvaluateEarToEarState may call
            // SetE2EStatusOn, which walks both collections.
            await EvaluateFeatures();
            // Throws ApplicationException when ear-to-ear is unavailable; the exception leaves
            // InitializeAsync, so the title and animation steps after it do not run.
            await EvaluateEarToEarState();

            EvaluateTitle();
            
            RequestAnimationEvaluation();
        }

        /// <summary>
        /// Public so callers can re-read the wireless program sync state; assigning UseE2EFeature
        /// then resets the animation flags through OnPropertyChanged.
        /// </summary>
        public void RequestAnimationEvaluation()
        {
            UseE2EFeature = _E2EService.IsFeatureSynced("OS.WirelessProgramSync");            
        }
        
        public async Task RequestE2EOff() 
        {
            // Starting from off and switching off again returns to the original state, so nothing
            // is left to save and no confirmation is shown.
            if (_OriginalStateWasDisabled)
            {
                UseE2EFeature = false;
                EnableSave = false;
            }
            else
            {
                // The toggle is cleared before the dialog opens; the answer then restores it or
                // keeps it off.
                UseE2EFeature = false;
                await GetConfirmationToSetE2EOff();
            }
        }

        public override void Dispose()
        {            
            base.Dispose();
        }
        #endregion

        private bool IsCrosBiCrosMode()
        {
            // Only the CROS fitting type is checked here.
            return _SessionHandler.FittingType == FittingTypes.CROS;
        }

        private bool CanExecuteE2EOnOff(object arg)
        {
            // Cannot allow E2E as Session modes
            return !IsCrosBiCrosMode();
        }

        #region private methods
        private void InitializeStrings()
        {
            // Design mode registers entries that carry literal text, and runtime registers the
            // string service IDs.
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
                return;
            }

            AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Display title only if available features exist.
        /// </summary>
        private void EvaluateTitle()
        {
            // The flag starts true and this method only ever clears it. Example: three available
            // features, none of them available, gives isAnyAvailable false, and the title is
            // hidden.
            if (AvailableFeatures == null || AvailableFeatures.Count == 0)
            {
                DisplayAvailableFeaturesTitle = false;
            }

            // Any over an empty collection is false, so this check alone also hides the title for
            // an empty list.
            var isAnyAvailable = AvailableFeatures != null && AvailableFeatures.Any(fs => fs.IsFeatureAvailable);
            if (!isAnyAvailable)
            {
                DisplayAvailableFeaturesTitle = false;
            }
        }
        /// <summary>
        /// The user declined, so ear-to-ear stays on as it started and there is nothing to save.
        /// </summary>
        private void NoToDisableE2E()
        {
            UseE2EFeature = true;
            EnableSave = false;
        }

        /// <summary>
        /// Reached only when ear-to-ear started enabled, so keeping it off is a real change and
        /// Save is enabled.
        /// </summary>
        private void YesToDisableE2E()
        {
            UseE2EFeature = false;
            EnableSave = true;
        }

        private async Task OnE2EOnOffExecuted(object isOn)
        {
            // Throws if the parameter is null or not a boxed bool.
            var togetState = (bool) isOn;
            if (togetState)
            {
                await RequestE2EOn();
            }
            else
            {
                await RequestE2EOff();
            }
        }

        private async Task GetConfirmationToSetE2EOff()
        {
            IDialogParameters parameters = new DialogParameters();
            parameters.Add("Title", GetString(RunTimeStringIDs.ConfirmDialogTitle));
            // Without a dialog service, or if it returns no task, the result is None, which
            // OnConfirmation treats like No, so ear-to-ear stays on.
            var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("EarToEarConfirmationView", parameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
            await OnConfirmation(dialogResult);
        }

        private Task OnConfirmation(IDialogResult dialogResult)
        {
            // The property pattern is also false for a null result, which then takes the No path.
            if (dialogResult is {Result: ButtonResult.Yes})
            {
                YesToDisableE2E();
            }
            else
            {
                NoToDisableE2E();
            }

            return Task.CompletedTask;
        }

        private bool AreTSGSidesOutOfSync()
        {
            // Yields true only when ear-to-ear is enabled in the session and both active products
            // exist and are wireless; any missing product gives false.
            if (!_SessionHandler.IsEarToEarEnabled ||
                _SessionHandler.RightActiveProduct == null ||
                _SessionHandler.LeftActiveProduct == null)
            {
                return false;
            }

            // If TSG controls are not available for either side, the ignore warning
            if (!_SessionHandler.RightActiveProduct.IsWireless ||
                !_SessionHandler.LeftActiveProduct.IsWireless)
            {
                return false;
            }
            
            return true;
        }

        private async Task RequestE2EOn()
        {
            UseE2EFeature = true;
            // Save is offered only when this switches on from an off start. Switching off and then
            // on again from an on start returns to the original state, so Save goes off.
            EnableSave = _OriginalStateWasDisabled;
            if (_OriginalStateWasDisabled)  // if we arrive with a "Disable Request", enable e2e to query current state
            {
                // Passing true makes SetE2EStatusOn take TSG and volume from the UI-side checks
                // instead of the stored settings.
                await SetE2EStatusOn(true);
            }
        }
        
        
        /// <summary>
        /// Refreshes IsFeatureEnabled on each available entry from the service, and entries marked
        /// unavailable keep their current state. The always-on switch has no default, so unknown
        /// always-on names are left untouched.
        /// </summary>
        private async Task SetE2EStatusOn(bool setFromE2EUI=false)
        {
            foreach (var feature in AlwaysOnFeatures)
            {
                if (!feature.IsFeatureAvailable)
                {
                    continue;
                }

                switch (feature.EarToEarFeatureName)
                {
                    case E2EFeatureStatus.Feature_ProgramSynchronization:
                        feature.IsFeatureEnabled = _E2EService.IsEarToEarAvailable();
                        break;
                    case E2EFeatureStatus.Feature_EVFTSynchronization:
                        feature.IsFeatureEnabled = _E2EService.IsEVFTSupported();
                        break;
                }
            }

            foreach (var featureStatus in AvailableFeatures)
            {
                if (!featureStatus.IsFeatureAvailable)
                {
                    continue;
                }
                
                switch (featureStatus.EarToEarFeatureName)
                {
                    case E2EFeatureStatus.Feature_BinauralDirectionality:
                        featureStatus.IsFeatureEnabled = _E2EService.IsBinauralDirectionalitySet();
                        break;
                    case E2EFeatureStatus.Feature_SoftSwitching:
                        // Soft switching shows as off in CROS mode even when the environment is
                        // set.
                        featureStatus.IsFeatureEnabled = _E2EService.IsSoftSwitchingEnvironmentSet() && !IsCrosBiCrosMode();
                        break;
                    case E2EFeatureStatus.Feature_SpatialHearingLite:
                        featureStatus.IsFeatureEnabled = _E2EService.IsSpatialHearingLiteSet();
                        break;
                    case E2EFeatureStatus.Feature_FrontOrUltraFocus:
                        featureStatus.IsFeatureEnabled = _E2EService.IsFrontOrUltraFocusSet();
                        break;
                   case E2EFeatureStatus.Feature_TSGState:
                       // On the UI path, TSG counts as on only when both sides support TSG sync
                       // and the programs' TSG values match; otherwise the stored TSG setting is
                       // read.
                       featureStatus.IsFeatureEnabled = setFromE2EUI? await IsTsgSinced() : _E2EService.IsTsgSet();
                        break;
                    case E2EFeatureStatus.Feature_AcousticPhone:
                        featureStatus.IsFeatureEnabled = _E2EService.DoesAutoPhoneExist();
                        break;
                    case E2EFeatureStatus.Feature_AcceptanceManager:
                        featureStatus.IsFeatureEnabled = _E2EService.IsSatisfyEnabled();
                        break;
                    case E2EFeatureStatus.Feature_VolumeState:
                        // On the UI path, the volume row mirrors UseVolumeAnimation, which
                        // OnPropertyChanged derived from feature availability.
                        featureStatus.IsFeatureEnabled = setFromE2EUI? UseVolumeAnimation : _E2EService.IsVolumeSyncEnabled();
                        break;
                    default:
                        // Any other feature name is shown as enabled.
                        featureStatus.IsFeatureEnabled = true;
                        break;
                }
            }
        }

        private async Task<bool> IsTsgSinced()
        {
            var isTsg=await IsTsgSyncFeatureAvailable();
            // A null programs handler makes this false even when both sides support TSG sync.
            return isTsg && (_ProgramsHandler?.AreTSGValuesInSyncOnPrograms() ?? false);
        }

        /// <summary>
        /// Evaluate available features.
        /// </summary>
        private async Task EvaluateFeatures()
        {
            // Any exception is logged and swallowed, leaving the collections holding whatever was
            // added before the failure.
            try
            {
                AlwaysOnFeatures = new ObservableCollection<E2EFeatureStatus>();
                var programFeature = new E2EFeatureStatus(_E2EService.GetE2EFeatureStatus(E2EFeatureStatus.Feature_ProgramSynchronization, "6945", "6951", "6960"));
                var evftFeature = new E2EFeatureStatus(_E2EService.GetEVFTSynchronizationStatus());
                AlwaysOnFeatures.Add(programFeature);

                // The EVFT row is added only when the service reports EVFT support; the program
                // synchronization row is always first.
                if (evftFeature != null && _E2EService.IsEVFTSupported())
                {
                    AlwaysOnFeatures.Add(evftFeature);
                }

                AvailableFeatures = new ObservableCollection<E2EFeatureStatus>();
                var directionality = new E2EFeatureStatus(_E2EService.GetBinauralDirectionalityStatus());
                AvailableFeatures.Add(directionality);

                var frontOrUltraFocus = new E2EFeatureStatus(_E2EService.GetFrontOrUltraFocusStatus());
                AvailableFeatures.Add(frontOrUltraFocus);

                var spatialHearingLite = new E2EFeatureStatus(_E2EService.GetSpatialHearingLiteStatus());
                AvailableFeatures.Add(spatialHearingLite);
                
                var volumeFeature = new E2EFeatureStatus(_E2EService.GetE2EFeatureStatus(E2EFeatureStatus.Feature_VolumeState, "6947", "6954", "6963"));
                AvailableFeatures.Add(volumeFeature);

                var showTSGControls =_PreferenceService.GetValue<bool>("ShowTSGControls");
                // The TSG row needs three conditions together: no session TSG restriction, TSG
                // sync support on both sides, and the ShowTSGControls preference set to true.
                if (!_SessionHandler.IsTsgRestricted(null, null) &&  await IsTsgSyncFeatureAvailable() && showTSGControls)
                {
                    var TSGFeature = new E2EFeatureStatus(_E2EService.GetE2EFeatureStatus(E2EFeatureStatus.Feature_TSGState, "6950", "6957", "6966"));
                    AvailableFeatures.Add(TSGFeature);
                }

                // Soft switching is listed only when the service reports it available, so the
                // collection's length varies by device.
                if(_E2EService.IsSoftSwitchingAvailable())
                {
                    var softSwitchingFeature = new E2EFeatureStatus(_E2EService.GetSoftSwitchingStatus());
                    AvailableFeatures.Add(softSwitchingFeature);
                }

                var acousticPhoneFeature = new E2EFeatureStatus(_E2EService.GetAcousticPhoneStatus());
                AvailableFeatures.Add(acousticPhoneFeature);

                var satisfyFeature = new E2EFeatureStatus(_E2EService.GetSatisfyFeatureStatus(E2EFeatureStatus.Feature_AcceptanceManager, "8049", "8050", "8051"));
                AvailableFeatures.Add(satisfyFeature);
            }
            catch (Exception ex)
            {
                _Logger.LogException(ex);
            }

        }

        /// <summary>
        /// Is TSG feature available for side?
        /// If not, TSG cannot be shared across E2E
        /// </summary>
        private async Task<bool> IsTsgSyncFeatureAvailable(EarSide side = EarSide.Both)
        {
            // Both is split into Left then Right, and because && short-circuits, the right side is
            // queried only when the left side passes.
            if (side.IsBinaural())
            {
                var isLeftAvailable = await IsTsgSyncFeatureAvailable(EarSide.Left);
                return (isLeftAvailable && await IsTsgSyncFeatureAvailable(EarSide.Right));
            }
            
            var features = await _FittingApiFeaturesHandler.GetCurrentProgramFeatures(side, UICategories.TSG);
            // A null feature list gives false, as does a list with no entry carrying that feature
            // ID.
            return features?.Any(x => x.FeatureID == "E2E.TSG.EnvironmentalSynchronized")??false;

        }

        /// <summary>
        /// Evaluate the current ear-to-ear state.
        /// </summary>
        private async Task EvaluateEarToEarState()
        {
            if (!_E2EService.IsEarToEarAvailable())
            {
                throw new ApplicationException("E2E is not available for current products");
            }
                // Assigning here triggers OnPropertyChanged, which sets the animation flags from
                // availability before the next line overrides the volume flag.
                UseE2EFeature = _E2EService.IsFeatureSynced("OS.WirelessProgramSync");
                // Uses IsFeatureSynced on the same name that OnPropertyChanged checks with
                // IsFeatureAvailable, so at start the volume animation reflects the synced
                // setting, and only while program sync is on.
                UseVolumeAnimation = UseE2EFeature && _E2EService.IsFeatureSynced("E2E.IsMSVCEnabled");

                _OriginalStateWasDisabled = !UseE2EFeature;
                if (UseE2EFeature)
                {
                   // Feature states are refreshed only when ear-to-ear starts on; from an off
                   // start they keep their constructed values until RequestE2EOn.
                   await SetE2EStatusOn();
                }
        }
        #endregion private methods

        #region command executes
        /// <summary>
        /// SaveCommand observes EnableSave, so this is re-evaluated whenever that property changes.
        /// </summary>
        private bool CanExecuteSave() => _EnableSave;

        private async Task OnSaveCommandExecuted()
        {
            // Disabling makes a single service call; enabling also pushes TSG sync from the UI
            // after EnableE2E completes.
            if(!UseE2EFeature)
            {
                await _E2EService.DisableE2E();
            }
            else
            {
                await _E2EService.EnableE2E();
                await _E2EService.ProcessTSGSyncFromUI();
            }
            // The dialog closes only after the service calls finish, and an exception from them
            // skips the close.
            await RaiseRequestClose();
        }

        private bool _EnableSave;
        public bool EnableSave
        {
            get => _EnableSave;
            set
            {
                SetProperty(ref _EnableSave, value);
            }
        }

        private Task OnCancelCommandExecuted()
        {
            // Closes without writing anything to the devices.
            return RaiseRequestClose();
        }
        #endregion

        public ObservableCollection<E2EFeatureStatus> AlwaysOnFeatures 
        { 
            get => _AlwaysOnFeatures; 
            set
            {
                SetProperty(ref _AlwaysOnFeatures, value);
            }
        }

        public ObservableCollection<E2EFeatureStatus> AvailableFeatures
        {
            get => _AvailableFeatures;
            set
            {
                SetProperty(ref _AvailableFeatures, value);
            }
        }

        public bool DisplayAvailableFeaturesTitle 
        { 
            get => _DisplayAvailableFeaturesTitle;
            set
            {
                SetProperty(ref _DisplayAvailableFeaturesTitle, value);
            }
        }

        /// <summary>
        /// Passes null for every dependency, leaving each service field null.
        /// </summary>
        public EarToEarCommunicationViewModel() :this(null, null,null,null,null,null, null)
        {
        }

        /// <summary>
        /// The ear-to-ear, programs and CROS handlers are taken from the framework object rather
        /// than injected separately.
        /// </summary>
        public EarToEarCommunicationViewModel(ICyveZoLogger logger, ICyveZoDialogService cyvezoDialogService, IStringServiceManager stringService,
                                              IFittingAPISessionPropertiesHandler session, IFittingAPIFeaturesHandler fapifh, IFittingFrameWorkAPI fittingFramework,
                                              IPreferenceService preferenceService) : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
            _FittingFramework = fittingFramework;
            _E2EService = _FittingFramework?.EarToEar;
            _ProgramsHandler = _FittingFramework?.Programs;
            _FittingApiFeaturesHandler = fapifh;
            _SessionHandler = session;
            _PreferenceService = preferenceService;
            _CrosBiCrosHandlerHandler = _FittingFramework?.CrosBiCrosHandler;
            
            // ObservesProperty ties the Save button's enabled state to EnableSave changes.
            SaveCommand = new DelegateCommand(async () => await OnSaveCommandExecuted(), CanExecuteSave).ObservesProperty(() => EnableSave);
            CancelCommand = new DelegateCommand(async () => await OnCancelCommandExecuted());
            E2EOnOffCommand =
                new DelegateCommand<object>(async c => await OnE2EOnOffExecuted(c), CanExecuteE2EOnOff);
        }

        /// <summary>
        /// Each entry pairs the key used by AddStrings with literal text, used when IsInDesignMode
        /// is true.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> DialogTitleString = new Tuple<string, ObjectName>("DialogTitle", new ObjectName(-1L, "Device-to-Device Communication"));
            public static readonly Tuple<string, ObjectName> ConfirmDialogTitle = new Tuple<string, ObjectName>("ConfirmDialogTitle", new ObjectName(-1L, "Warning"));
            public static readonly Tuple<string, ObjectName> AlwaysOnFeaturesString = new Tuple<string, ObjectName>("AlwaysOnFeatures", new ObjectName(-1L, "Always-on Features"));
            public static readonly Tuple<string, ObjectName> AvailableFeaturesString = new Tuple<string, ObjectName>("AvailableFeatures", new ObjectName(-1L, "Available Features"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));
            public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1L, "Save"));
        }

        /// <summary>
        /// The values must match the property names, because OnPropertyChanged compares
        /// args.PropertyName against UseE2EFeature.
        /// </summary>
        public class PropertyNames
        {
            public const string UseE2EFeature = "UseE2EFeature";
            public const string E2EStatusChanged = "E2EStatusChanged";
            public const string UseProgramAnimation = "UseProgramAnimation";
            public const string UseVolumeAnimation = "UseVolumeAnimation";
        }

        /// <summary>
        /// IDs resolved by the string service at runtime; GetString(ConfirmDialogTitle) supplies
        /// the confirmation dialog's title.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string DialogTitleString = "6943";
            public const string ConfirmDialogTitle = "5038";
            public const string AlwaysOnFeaturesString = "6974";
            public const string AvailableFeaturesString = "6975";
            public const string Cancel = "2190";
            public const string Save = "2184";
            public const string SynchronizedSoftswitchingTopId = "6948";
            public const string SynchronizedSoftSwitchingBasicId = "9862";
            public const string SoftSwitchingTopId = "264";
            public const string SoftSwitchingBasicId = "9863";
        }
    }
}
