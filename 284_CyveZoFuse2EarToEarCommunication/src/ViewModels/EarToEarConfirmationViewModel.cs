/*
 * Backs the ear-to-ear confirmation dialog. InitializeAsync loads a string table, then asks the
 * fitting API's ear-to-ear handler for one E2EFeatureStatus per feature and fills
 * AvailableWarnings in a fixed order. Some entries are conditional: EVFT and soft switching depend
 * on the handler's own checks, and the TSG entry depends on a session restriction, a preference
 * and a per-ear feature lookup. The Yes and No commands close the dialog with the matching
 * ButtonResult.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.EarToEarCommunication.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.EarToEarCommunication.ViewModels
{
    public class EarToEarConfirmationViewModel : BaseViewModel, IEarToEarConfirmationViewModel
    {
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIEarToEarHandler _E2EService;
        private readonly IFittingFrameWorkAPI _FittingFramework;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IPreferenceService _PreferenceService;
        private ObservableCollection<E2EFeatureStatus> _AvailableWarnings;
        private bool _DisplayMultiButtonWarning;
        private ObjectName _EarToEarWarningMessage;

        /// <summary>
        /// Key and text pairs that InitializeStrings loads instead of RunTimeStringIDs when
        /// IsInDesignMode is true.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> DialogTitleString = new("DialogTitle", new ObjectName(-1, "Device-to-Device Communication"));
            public static readonly Tuple<string, ObjectName> ConfirmDialogTitle = new("ConfirmDialogTitle", new ObjectName(-1, "Warning"));
            public static readonly Tuple<string, ObjectName> AlwaysOnFeaturesString = new("AlwaysOnFeatures", new ObjectName(-1, "Always-on Features"));
            public static readonly Tuple<string, ObjectName> AvailableFeaturesString = new("AvailableFeatures", new ObjectName(-1, "Available Features"));
            public static readonly Tuple<string, ObjectName> Cancel = new("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> Save = new("Save", new ObjectName(-1, "Save"));
        }

        internal static class RunTimeStringIDs
        {
            public const string DialogTitleString = "6943";
            public const string Ear2EarGeneralMsg = "6979";
            public const string SynchronizedSoftswitchingTopId = "6948";
            public const string SynchronizedSoftSwitchingBasicId = "9862";
            public const string AreYouSureMsg = "6959";
            public const string Yes = "840";
            public const string No = "841";
        }


        public ObservableCollection<E2EFeatureStatus> AvailableWarnings
        {
            get => _AvailableWarnings;
            set => SetProperty(ref _AvailableWarnings, value);
        }

        public bool DisplayMultiButtonWarning
        {
            get => _DisplayMultiButtonWarning;
            set => SetProperty(ref _DisplayMultiButtonWarning, value);
        }

        public ObjectName EarToEarWarningMessage
        {
            get => _EarToEarWarningMessage;
            set => SetProperty(ref _EarToEarWarningMessage, value);
        }

        public ICommand NoCommand { get; private set; }
        public ICommand YesCommand { get; private set; }

        /// <summary>
        /// Leaves every dependency null. This includes _E2EService, which is read through the
        /// null-conditional on _FittingFramework.
        /// </summary>
        public EarToEarConfirmationViewModel() : this(null, null, null, null, null, null, null)
        {
        }

        public EarToEarConfirmationViewModel(ICyveZoLogger logger, ICyveZoDialogService cyvezoDialogService, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler session, IFittingAPIFeaturesHandler fapifh, IFittingFrameWorkAPI fittingFramework, IPreferenceService preferenceService) : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
            _FittingFramework = fittingFramework;
            // The ear-to-ear handler is taken from the framework rather than passed as its own
            // parameter, so a null framework gives a null handler.
            _E2EService = _FittingFramework?.EarToEar;
            _FittingApiFeaturesHandler = fapifh;
            _SessionHandler = session;
            _PreferenceService = preferenceService;
            YesCommand = new DelegateCommand(() => OnYes().Await());
            NoCommand = new DelegateCommand(() => OnNo().Await());
        }

        /// <summary>
        /// Strings are loaded before EvaluateFeatures because it ends by reading Ear2EarGeneralMsg
        /// through GetString.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);
            InitializeStrings();
            await EvaluateFeatures();
        }

        private void InitializeStrings()
        {
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        private async Task EvaluateFeatures()
        {
            try
            {
                // Creates a fresh collection on each call, so running the evaluation again
                // replaces the list rather than appending duplicate entries.
                AvailableWarnings = new ObservableCollection<E2EFeatureStatus>();
                // If the handler returns a null status, the wrapper still produces an entry, with
                // null texts and both flags false, and that entry is listed.
                var e2ePSStatus =
                    new E2EFeatureStatus(_E2EService.GetE2EFeatureStatus("ProgramSynchronization", "6945", "6951", "6960"));
                var e2eEVFTStatus =
                    new E2EFeatureStatus(_E2EService.GetEVFTSynchronizationStatus());
                AvailableWarnings.Add(e2ePSStatus);
                // An object created with new is never null, so only IsEVFTSupported decides
                // whether the EVFT entry is listed.
                if (e2eEVFTStatus != null && _E2EService.IsEVFTSupported())
                {
                    AvailableWarnings.Add(e2eEVFTStatus);
                }
                var binaryDirectionalityStatus =
                    new E2EFeatureStatus(_E2EService.GetBinauralDirectionalityStatus());
                AvailableWarnings.Add(binaryDirectionalityStatus);

                var frontOrUltraFocusStatus = new E2EFeatureStatus(_E2EService.GetFrontOrUltraFocusStatus());
                AvailableWarnings.Add(frontOrUltraFocusStatus);

                var spatialHearingLiteStatus =
                    new E2EFeatureStatus(_E2EService.GetSpatialHearingLiteStatus());
                AvailableWarnings.Add(spatialHearingLiteStatus);

                var volumeStatus =
                    new E2EFeatureStatus(_E2EService.GetE2EFeatureStatus("VolumeState", "6947", "6954", "6963"));
                AvailableWarnings.Add(volumeStatus);


                // The preference is read first, even for a TSG-restricted session. Because &&
                // short-circuits, IsTsgSyncFeatureAvailable is awaited only when the session is
                // not restricted. The TSG entry is added only if all three checks pass.
                var showTSGControls = _PreferenceService.GetValue<bool>("ShowTSGControls");
                if (!_SessionHandler.IsTsgRestricted() && await IsTsgSyncFeatureAvailable() && showTSGControls)
                {
                    var tsgStatus =
                    new E2EFeatureStatus(_E2EService.GetE2EFeatureStatus("TSGState", "6950", "6957", "6966"));
                    AvailableWarnings.Add(tsgStatus);
                }

                if (_E2EService.IsSoftSwitchingAvailable())
                {
                    var softSwitchingId = new E2EFeatureStatus(_E2EService.GetSoftSwitchingStatus());
                    AvailableWarnings.Add(softSwitchingId);
                }

                var acousticPhoneId = new E2EFeatureStatus(_E2EService.GetAcousticPhoneStatus());
                AvailableWarnings.Add(acousticPhoneId);

                var satisfyFeatureStatus =
                    new E2EFeatureStatus(_E2EService.GetSatisfyFeatureStatus("AcceptanceManagerState", "8049", "8050", "8051"));
                AvailableWarnings.Add(satisfyFeatureStatus);

                // Set last, so an exception above leaves the message unassigned and
                // AvailableWarnings holding only the entries added before the failure.
                EarToEarWarningMessage = GetString(RunTimeStringIDs.Ear2EarGeneralMsg);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so InitializeAsync completes normally
                // even when the feature list is incomplete.
                _Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Both ears are resolved by checking each ear in turn. The result is true only if Right
        /// and Left each report the feature, and Left is not queried once Right is false. For a
        /// single ear, a null feature list counts as empty and gives false.
        /// </summary>
        private async Task<bool> IsTsgSyncFeatureAvailable(EarSide side = EarSide.Both)
        {
            if (side.IsBinaural())
            {
                return await IsTsgSyncFeatureAvailable(EarSide.Right)
                       && await IsTsgSyncFeatureAvailable(EarSide.Left);
            }

            var tsgSyncFeature = await
                _FittingApiFeaturesHandler
                    .GetCurrentProgramFeatures(side, UICategories.TSG)
                ?? [];

            // An exact, case-sensitive match on this one feature id; any other TSG feature does
            // not count.
            return tsgSyncFeature
                   .Any(x => x.FeatureID == "E2E.TSG.EnvironmentalSynchronized");
        }

        /// <summary>
        /// Closes the dialog with ButtonResult.Yes through RaiseRequestClose; OnNo does the same
        /// with ButtonResult.No.
        /// </summary>
        private async Task OnYes()
        {
            await RaiseRequestClose(new DialogResult(ButtonResult.Yes));
        }

        private async Task OnNo()
        {
            await RaiseRequestClose(new DialogResult(ButtonResult.No));
        }
    }
}
