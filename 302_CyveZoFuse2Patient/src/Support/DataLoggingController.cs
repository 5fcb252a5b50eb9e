/*
 * Builds and refreshes the data-logging view model for the left and right ear from two kinds of
 * logged usage data: the handler's per-side ADL (instrument, host or demo), copied into
 * _HIADLData, and cloud records collected in _ADLs by received date. The constructor seeds that
 * copy, subscribes to Prism events and to string-service, cloud and view-model notifications, and
 * creates the chart models and the program list; Dispose detaches those subscriptions. Many
 * notifications end in Load, which queues LoadData on the WPF dispatcher at Background priority.
 * LoadData rebuilds the side view models, the shown dataset, the programs, use-time validity, the
 * charts, the BASS values and the observations in a fixed order, because later steps read what
 * earlier ones set. InitializeAsync requests cloud data before its first Load, and the LoadData
 * that follows shows the snack bar. Cloud records arrive through the ADLServices.ADLChanged
 * handler and become history items listed after the handler snapshot.
 */
using Prism.Events;
using Prism.Mvvm;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.ViewModels.DataLogging;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Point = CyveZo.Fuse2.Controls.Chart.Support.Point;
using Observation = CyveZo.Fuse2.Patient.ViewModels.DataLogging.Observation;

namespace CyveZo.Fuse2.Patient.Support
{
    /// <summary>
    /// Writes only into the ADLViewModel passed to it and keeps no view of its own. It must be
    /// disposed to detach its handlers from the event aggregator, the string service, the cloud ADL
    /// service and the view model, which otherwise keep it reachable and reacting.
    /// </summary>
    public class DataLoggingController : IDisposable
    {
        #region Constants

        /// <summary>
        /// Y-axis range and steps shared by the three volume charts through SetVolYAxis: from -14
        /// to 14, with minor ticks every 3 and major ticks every 6.
        /// </summary>
        private const double VolYMin = -14;
        private const double VolYMax = 14;
        private const double VolYMinorStepSize = 3;
        private const double VolYMajorStepSize = 6;
        /// <summary>
        /// Y-axis range for the use-time-per-program chart, set by SetPctYAxis. It runs a little
        /// below 0 and above 100 so that percentages from 0 to 100 fit inside, with both steps at
        /// 10.
        /// </summary>
        private const double PctYMin = -9;
        private const double PctYMax = 109;
        private const double PctMinorStepSize = 10;
        private const double PctMajorStepSize = 10;
        /// <summary>
        /// Count passed to ADLServices.GetADL for each cloud request.
        /// </summary>
        private const int NumberOfADLItemsToRetrieve = 12;
        /// <summary>
        /// Number of program slots that AddProgramsPerSide fills, with the names from
        /// GetProgramName for indices 0 to 7, when the shown cloud record was received before the
        /// side's reset date.
        /// </summary>
        private const int MaxProgramCount = 8;
        /// <summary>
        /// Put in place of a rounded value of exactly 0 in SetUseTimePerProgramPerEnvPerSide. The
        /// maximum used for the axis is taken before this substitution, so it does not change the
        /// axis.
        /// </summary>
        private const double SmallDouble = 0.0001;

        #endregion

        #region Private fields

        private readonly IEventAggregator _EventAggregator;
        private readonly IStringServiceManager _StringServiceMgr;
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPIADLHandler _AdlHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly ICloudServices _CloudServices;
        private readonly ICyveZoLogger _Logger;
        private readonly IConfigMan _ConfigMan;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        /// <summary>
        /// Cloud records keyed by their received DateTime. AddToList replaces a record with the
        /// same key, so there is at most one per timestamp, and CreateHistoryList lists them newest
        /// first.
        /// </summary>
        private readonly AdlDataDictionary _ADLs;
        /// <summary>
        /// Snapshot of the handler's per-side ADL, updated by UpdateHIADLData under the
        /// CanOverwriteHIADL rules. It is the first history entry when cloud records exist, and the
        /// dataset shown when no history item is selected.
        /// </summary>
        private readonly ADLData _HIADLData;
        private ADLViewModel _ADLViewModel;
        private Color _ColorRight;
        private Color _ColorLeft;
        /// <summary>
        /// Invoked at the end of the first LoadData that runs while _IsInitializing is set.
        /// </summary>
        private Func<Task> _ShowSnackBar;
        /// <summary>
        /// Set by InitializeAsync and cleared by the LoadData that shows the snack bar, so the
        /// snack bar appears once per InitializeAsync call.
        /// </summary>
        private bool _IsInitializing;
        /// <summary>
        /// Starts as ClassifierHandle77 and is switched to ClassifierHandle75 by SetClassifierType
        /// when either active product reports it. The value decides the environment category labels
        /// and whether classifier values pass through the features handler's combine methods.
        /// </summary>
        private ClassifierHandleTypes _ClassifierHandleType = ClassifierHandleTypes.ClassifierHandle77;
        #endregion

        #region ctor

        /// <summary>
        /// Only adlViewModel is checked for null. The event aggregator, the cloud services, the
        /// CROS handler and the session properties are dereferenced directly during construction,
        /// so callers must supply them.
        /// </summary>
        public DataLoggingController(IEventAggregator eventAggregator, IStringServiceManager stringServiceMgr, ADLViewModel adlViewModel,
            IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIFeaturesHandler featuresHandler,
            IFittingAPIADLHandler adlHandler, IFittingAPICrosBiCrosHandler crosHandler,
            DRANOZA.Fitting.Preferences.IPreferenceService preferenceService, ICloudServices cloudServices, ICyveZoLogger logger,
            IConfigMan configMan, IControlsExtendedFactory controlsExtendedFactory, Func<Task> showSnackBar)
        {
            if (adlViewModel == null)
            {
                throw new ArgumentNullException(nameof(adlViewModel), $"{nameof(DataLoggingController)} constructor: {nameof(ADLViewModel)} should not be null");
            }
            _EventAggregator = eventAggregator;
            _ADLViewModel = adlViewModel;
            _StringServiceMgr = stringServiceMgr;
            _PreferenceService = preferenceService;
            _FeaturesHandler = featuresHandler;
            _AdlHandler = adlHandler;
            _SessionProperties = sessionProperties;
            _CrosHandler = crosHandler;
            _ConfigMan = configMan;
            _ControlsExtendedFactory = controlsExtendedFactory;
            _CloudServices = cloudServices;
            _Logger = logger;

            _ADLs = new AdlDataDictionary();
            _HIADLData = new ADLData();
            _ShowSnackBar = showSnackBar;

            // Without a preference service this yields false, and the snapshot starts as Host.
            // That start matters to CanOverwriteHIADL: it accepts Demo data from the handler only
            // while the snapshot is already Demo, so demo data is shown only when this preference
            // is on.
            var showADLDemoDataPreference = _PreferenceService?.GetValue<bool>("ShowADLDemoData") ?? false;
            _HIADLData.SourceType = showADLDemoDataPreference ? ADLSourceType.Demo : ADLSourceType.Host;

            // The order is needed: the snapshot is seeded before the subscriptions, the ear
            // colours are read before any chart series is built, and the classifier type is set
            // before charts and programs are created.
            UpdateHIADLData();
            SubscribeToEvents();
            // Reads the ear brush colours once, so later changes to those resources are not picked
            // up by this controller.
            GetResources();

            SetClassifierType();
            CreateCharts();
            CreatePrograms();
            // UpdateProduct creates the side view models and hooks their events, here and for
            // sides created later.
            UpdateProduct(EarSide.Both);
            // CreateCharts added a model for every ADLChart value, so this lookup finds the
            // UseTimePerProgram entry.
            _ADLViewModel.CurrentPrimaryChart = _ADLViewModel.Charts[ADLChart.UseTimePerProgram];
            // Without session properties the cloud flag is false.
            _ADLViewModel.IsCloudEnabled = _SessionProperties?.IsRftServiceEnabled() ?? false;
        }

        #endregion

        #region Interface implementation
        /// <summary>
        /// Handlers are detached before the view model reference is dropped, because
        /// UnsubscribeFromEvents reads _ADLViewModel. A LoadData already queued on the dispatcher
        /// then finds a null view model and skips its refresh block.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromEvents();
            _ADLViewModel = null;
        }
        /// <summary>
        /// The cloud request is awaited with ConfigureAwait(true), so Load resumes on the caller's
        /// context. The flag set first makes the next LoadData show the snack bar and clear the
        /// flag.
        /// </summary>
        public async Task InitializeAsync()
        {
            _IsInitializing = true;

            await GetADLDataFromCloud().ConfigureAwait(true);

            Load();
        }

        /// <summary>
        /// Returns at once. LoadData runs later on the application dispatcher at Background
        /// priority, and each call queues a separate full refresh.
        /// </summary>
        public void Load()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(LoadData), DispatcherPriority.Background);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// UpdateProduct first creates or clears the side view models that every later step reads.
        /// GetADLSource must precede CreatePrograms, which compares the source type and the
        /// selected record's date with the reset date.
        /// </summary>
        private void LoadData()
        {
            UpdateProduct(EarSide.Both);

            if (_ADLViewModel != null)
            {
                GetADLSource();

                CreatePrograms();

                // TotalUseTime and IsDataValid are set here for both sides before any chart is
                // built. The per-side chart methods skip invalid sides, and the use-time
                // percentages divide by TotalUseTime.
                SetTotalUseTime(_ADLViewModel.DataLoggingLeft);
                SetTotalUseTime(_ADLViewModel.DataLoggingRight);

                SetUseTimePerProgram();
                // Runs after CreatePrograms, because it rebuilds a chart model on each program in
                // the new collection.
                SetUseTimePerProgramPerEnv();

                SetVolOverTime();
                SetVolPerProgram();
                SetVolPerEnv();

                SetE2EValues();

                // Depends on AreObservationsAvailable, which AddProgramsPerSide set during
                // CreatePrograms.
                AddObservations();

                _ADLViewModel.Refresh();

                LogData();
            }

            if (_IsInitializing)
            {
                // A null delegate, or a delegate that returns null, skips the snack bar without
                // error. The flag is cleared either way.
                _ShowSnackBar?.Invoke()?.Await();
                _IsInitializing = false;
            }
        }

        /// <summary>
        /// Returns early on an HI device mismatch, then needs IsCloudAvailable and at least one
        /// side's authentication token. The value from GetADL is not read here. Records enter _ADLs
        /// only through ADLRFTHelper_ADLChanged, which is subscribed to ADLServices.ADLChanged.
        /// </summary>
        private async Task GetADLDataFromCloud()
        {
            _Logger.Log("GetADLDataFromCloud", Category.Debug);

            if (IsHiConnectedDifferent())
            {
                _Logger.Log("GetADLDataFromCloud: Device Mismatch - No Cloud Loading", Category.Debug);
                return;
            }

            if (await IsCloudAvailable().ConfigureAwait(true))
            {
                _Logger.Log("GetADLDataFromCloud: Cloud Available", Category.Debug);

                var tokenRight = _SessionProperties?.GetSessionAuthenticationToken(EarSide.Right);
                var tokenLeft = _SessionProperties?.GetSessionAuthenticationToken(EarSide.Left);

                // One token is enough; the missing side's token is passed on as null.
                if (tokenRight != null || tokenLeft != null)
                {
                    // LoadStart and LoadComplete bracket the request. LoadComplete also runs when
                    // no active product exists and the request is skipped, but an exception from
                    // GetADL leaves this method before LoadComplete.
                    _ADLViewModel?.LoadStart();

                    var patientId = _SessionProperties?.Patient?.PatientCloudId;

                    _Logger.Log($"GetADLDataFromCloud - Cloud patientId: {patientId}", Category.Debug);
                    // fittingProduct is null when neither ear has an active product, so the
                    // cloud request is skipped then.
                    var fittingProduct = _SessionProperties?.RightActiveProduct?.ProductStore ?? _SessionProperties?.LeftActiveProduct?.ProductStore;

                    if (fittingProduct != null)
                    {
                        await _CloudServices.ADLServices.GetADL(NumberOfADLItemsToRetrieve, tokenRight, tokenLeft, patientId, fittingProduct.AlgoPackage)
                        .ConfigureAwait(true);
                    }

                    _ADLViewModel?.LoadComplete();
                }
            }
        }

        /// <summary>
        /// Binaural sessions test both ears whatever side is passed; monaural sessions test only
        /// the given side. Example: in a binaural session with only the left ear flagged, a call
        /// with side Right still returns true.
        /// </summary>
        private bool IsDeviceDifferentMismatch(Func<EarSide, bool> mismatchFunc, EarSide side)
        {
            var isDeviceMismatch = false;
            if (_SessionProperties.IsBinaural)
            {
                isDeviceMismatch = mismatchFunc(EarSide.Left) || mismatchFunc(EarSide.Right);
            }
            else
            {
                isDeviceMismatch = mismatchFunc(side);
            }

            return isDeviceMismatch;
        }

        /// <summary>
        /// True when the connection status of that side carries the DeviceDifferentMismatch flag.
        /// </summary>
        private bool ConnectedSideDeviceDifferent(EarSide side)
        {
            return _SessionProperties.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.DeviceDifferentMismatch);
        }

        /// <summary>
        /// True when that side's status carries either the ReadSessionMismatch or the InitialFit
        /// flag.
        /// </summary>
        private bool SideDeviceDifferentReadSessionOrInitialFit(EarSide side)
        {
            return _SessionProperties.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.ReadSessionMismatch)
                        || _SessionProperties.GetInstrumentConnectionStatus(side).HasFlag(InstrumentConnectionStatus.InitialFit);
        }

        /// <summary>
        /// Maps slot indices 0 to 7 to string-service IDs. Any other index falls back to the ID
        /// used for index 0.
        /// </summary>
        private string GetProgramName(int index)
        {
            var programName = "8257";
            switch (index)
            {
                case 0:
                    programName = "8257";
                    break;
                case 1:
                    programName = "8258";
                    break;
                case 2:
                    programName = "8259";
                    break;
                case 3:
                    programName = "8260";
                    break;
                case 4:
                    programName = "4008";
                    break;
                case 5:
                    programName = "4009";
                    break;
                case 6:
                    programName = "4010";
                    break;
                case 7:
                    programName = "4011";
                    break;
                default:
                    break;
            }
            return programName;
        }

        /// <summary>
        /// Whatever the payload, a new cloud fetch is attempted, and IsCloudAvailable checks
        /// sign-in and consent again.
        /// </summary>
        private void OnUserSignedIn(bool isUserSignedIn)
        {
            GetADLDataFromCloud()
                .Await();
        }

        /// <summary>
        /// Retries the cloud fetch on the same terms as OnUserSignedIn.
        /// </summary>
        private void OnUserConsented(bool isUserConsented)
        {
            GetADLDataFromCloud()
                .Await();
        }

        /// <summary>
        /// Refreshes the side view models first. ADLChanged then reloads host data only when the
        /// snapshot does not already hold HI data.
        /// </summary>
        private void OnHostLoadCompleted(EventArgs obj)
        {
            UpdateProduct(EarSide.Both);
            ADLChanged(ADLSourceType.Host);
        }

        /// <summary>
        /// Instrument data always passes the ADLChanged test, so the snapshot, the history and the
        /// view are rebuilt.
        /// </summary>
        private void OnInstrumentReadCompleted(EventArgs obj)
        {
            UpdateProduct(EarSide.Both);
            ADLChanged(ADLSourceType.HI);
        }

        /// <summary>
        /// Expects the Fuse3 ADLEventArgs; its Source decides, through ADLChanged, whether a reload
        /// happens.
        /// </summary>
        private void OnADLRead(EventArgs obj)
        {
            var args = obj as Fuse3.Shared.Common.ADLEventArgs;
            ADLChanged(args.Source);
        }

        /// <summary>
        /// A new connection triggers a full reload. A lost connection only clears the side's
        /// IsConnected flag and keeps the shown data.
        /// </summary>
        private void OnConnectionEstablished(EarSide side)
        {
            UpdateConnectionState(side, true);
            Load();
        }

        private void OnConnectionLost(EarSide side)
        {
            UpdateConnectionState(side, false);
        }

        private void OnProductCleared(EventArgs<EarSide> obj)
        {
            Load();
        }

        /// <summary>
        /// True only in simulation mode and when the read-session-mismatch or initial-fit flag is
        /// set on both ears (binaural) or on the simulated side (monaural).
        /// </summary>
        private bool IsSimulatedDeviceMismatch()
        {
            return IsSimulated() && IsDeviceDifferentMismatch(SideDeviceDifferentReadSessionOrInitialFit, _SessionProperties.GetSimulatedSide());
        }

        /// <summary>
        /// When there is such a mismatch, the view is not reloaded; UpdateViewModel only marks
        /// sides without handler ADL as invalid.
        /// </summary>
        private void OnProductActivated(EventArgs<EarSide> obj)
        {
            if (IsSimulatedDeviceMismatch())
            {
                UpdateViewModel();
            }
            else
            {
                Load();
            }
        }

        /// <summary>
        /// For each requested ear, creates the side view model when that ear has an active product
        /// and none exists yet, or sets it to null when there is no product. Existing instances are
        /// kept with their state. EarSide.None returns before the connection and CROS updates.
        /// </summary>
        private void UpdateProduct(EarSide side)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (_ADLViewModel != null)
            {
                if (side.ContainsSide(EarSide.Left))
                {
                    if (_SessionProperties?.LeftActiveProduct != null)
                    {
                        if (_ADLViewModel.DataLoggingLeft == null)
                        {
                            _ADLViewModel.DataLoggingLeft = new DataLoggingBase(EarSide.Left, _StringServiceMgr, _SessionProperties.CanModifySession, _ControlsExtendedFactory);
                        }
                    }
                    else
                    {
                        _ADLViewModel.DataLoggingLeft = null;
                    }
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    if (_SessionProperties?.RightActiveProduct != null)
                    {
                        if (_ADLViewModel.DataLoggingRight == null)
                        {
                            _ADLViewModel.DataLoggingRight = new DataLoggingBase(EarSide.Right, _StringServiceMgr, _SessionProperties.CanModifySession, _ControlsExtendedFactory);
                        }
                    }
                    else
                    {
                        _ADLViewModel.DataLoggingRight = null;
                    }
                }

                // The detach-then-attach in SubscribeToDataLoggingSideEvents keeps one handler per
                // side instance, however often this runs.
                SubscribeToDataLoggingSideEvents();
            }

            // In simulation mode the IsConnected flags are left as they were.
            if (IsSimulated() == false)
            {
                UpdateConnectionState();
            }

            UpdateCrosState();
        }

        /// <summary>
        /// Needs RFT to be allowed, a signed-in user, a cloud status of Up, a host timestamp that
        /// is present and nonzero, and consent data whose status is Accepted or Unknown. Any
        /// exception is swallowed; isConsented is set only after the consent call succeeds, so the
        /// method then returns false.
        /// </summary>
        private async Task<bool> IsCloudAvailable()
        {
            var isCloudAvailable = false;
            var isConsented = false;

            try
            {
                if ((_SessionProperties?.IsRftServiceAllowed() ?? false) == false)
                {
                    return false;
                }

                var hostTimestamp = _SessionProperties.GetHostTimestamp();
                // A timestamp that is null or converts to 0 counts as missing. The consent query
                // is then skipped and the result is false even when the cloud is up.
                var isHostTimestampMissing = !hostTimestamp.HasValue || hostTimestamp.Value.ToUInt32() == 0;

                var isUserSignedIn = await _CloudServices.AuthenticationServices.IsUserSignedIn();

                if (isUserSignedIn)
                {
                    var status = await GetCloudStatus();
                    isCloudAvailable = status == CloudStatus.Up;
                }

                if (isCloudAvailable && !isHostTimestampMissing)
                {
                    var hearinginstrumentRightID = _SessionProperties.GetSessionAuthenticationToken(EarSide.Right).ToHearingInstrumentDataModel()?.HIID;
                    var hearinginstrumentLeftID = _SessionProperties.GetSessionAuthenticationToken(EarSide.Left).ToHearingInstrumentDataModel()?.HIID;
                    // Without extended info or a last fitted ID, 0 is sent.
                    var fittingUUID = (uint)(_SessionProperties.Patient.ExtendedInfo?.LastFittedId ?? 0);
                    // The country code from the country-specific endpoints wins; otherwise the
                    // Market application preference is used.
                    var market = _CloudServices?.CountrySpecificEndpoints?.CountryCode ?? _ConfigMan.GetApplicationPreference("Market");
                    var authService = _CloudServices.AuthenticationServices;
                    var patientCloudId = _SessionProperties?.Patient?.PatientCloudId;
                    var token = await _CloudServices.AuthenticationServices.GetSerializedToken();

                    var consentData = await authService.GetPatientConsentedInfoAsync(patientCloudId,
                        token?.StoreId,
                        hearinginstrumentRightID,
                        hearinginstrumentLeftID,
                        fittingUUID,
                        market,
                        string.Empty,
                        string.Empty
                        ).ConfigureAwait(true);

                    // Needs a consent package and a status other than Error. Of the other
                    // statuses, only Accepted and Unknown count as consent.
                    if (consentData != null && consentData.Consent?.ConsentPackage != null && consentData.Status != LegalConsentState.Error)
                    {
                        if (consentData.Status == LegalConsentState.Accepted
                                || consentData.Status == LegalConsentState.Unknown)
                        {
                            isConsented = true;
                        }
                    }
                }
            }
            catch
            {
            }

            return isCloudAvailable && isConsented;
        }

        /// <summary>
        /// Maps an InternetConnectionException to Down. Any other exception propagates to
        /// IsCloudAvailable's catch.
        /// </summary>
        private async Task<CloudStatus> GetCloudStatus()
        {
            var status = CloudStatus.Unknown;

            try
            {
                status = await _CloudServices.AuthenticationServices.CheckCloudStatus().ConfigureAwait(true);
            }
            catch (InternetConnectionException)
            {
                status = CloudStatus.Down;
            }

            return status;
        }

        /// <summary>
        /// Keeps each record that has a side and passes IsCloudDataValid, keyed by its received
        /// date. It then rebuilds the history synchronously on the UI thread before queueing a
        /// reload, so LoadData sees the new selection.
        /// </summary>
        private void ADLRFTHelper_ADLChanged(object sender, RemoteFineTuning.ADLEventArgs e)
        {
            foreach (var adl in e.BinauralADLItems)
            {
                if (adl.Side != EarSide.None && IsCloudDataValid(adl))
                {
                    var receivedDate = adl.ReceivedDate;
                    AddToList(adl, receivedDate.DateTime);
                }
            }

            CreateHistoryListOnUIThread();
            Load();
        }

        /// <summary>
        /// A record counts when either ear's total use time reaches 10. Example: right 4 and left
        /// 12 pass; right 4 and left 9 fail; null data gives 0 for both sides and fails.
        /// </summary>
        private bool IsCloudDataValid(ADLData data) => GetTotalUseTime(data?.RightProperties) >= 10 || GetTotalUseTime(data?.LeftProperties) >= 10;

        /// <summary>
        /// Only clears validity: a side without handler ADL gets IsDataValid false. In a binaural
        /// session with neither side available, the BASS data is marked invalid too. Nothing here
        /// sets a flag to true.
        /// </summary>
        private void UpdateViewModel()
        {
            if (_AdlHandler.GetADL(EarSide.Right) == null)
            {
                if (_ADLViewModel?.DataLoggingRight != null)
                {
                    _ADLViewModel.DataLoggingRight.IsDataValid = false;
                }
            }

            if (_AdlHandler.GetADL(EarSide.Left) == null)
            {
                if (_ADLViewModel?.DataLoggingLeft != null)
                {
                    _ADLViewModel.DataLoggingLeft.IsDataValid = false;
                }
            }

            if (_SessionProperties.IsBinaural && _ADLViewModel != null)
            {
                if (_AdlHandler.GetADL(EarSide.Left) == null && _AdlHandler.GetADL(EarSide.Right) == null)
                {
                    _ADLViewModel.IsBassDataValid = false;
                }
            }
        }

        /// <summary>
        /// True when the shown data comes from the instrument, the connected ear (or either ear, if
        /// binaural) reports DeviceDifferentMismatch, and the session is not one side connected
        /// with one simulated. It blocks cloud loading and empties the history.
        /// </summary>
        private bool IsHiConnectedDifferent()
        {
            bool ret = _ADLViewModel?.DataLoggingSource == ADLSourceType.HI &&
                IsDeviceDifferentMismatch(ConnectedSideDeviceDifferent, _SessionProperties.GetConnectedSide()) &&
                !_SessionProperties.IsOneSideConnectedOneSideSimulated();

            return ret;
        }

        private bool IsSimulated()
        {
            return _SessionProperties.Mode == FittingMode.SimulationMode;
        }

        /// <summary>
        /// Each subscription made here has a matching removal in UnsubscribeFromEvents; keep both
        /// lists in step.
        /// </summary>
        private void SubscribeToEvents()
        {
            _EventAggregator.GetEvent<UICommon.UserSignedInEvent>().Subscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UICommon.UserConsentedEvent>().Subscribe(OnUserConsented);

            _EventAggregator.GetEvent<UICommon.HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
            _EventAggregator.GetEvent<UICommon.InstrumentReadCompletedEvent>().Subscribe(OnInstrumentReadCompleted);
            _EventAggregator.GetEvent<UICommon.ConnectionEstablishedEvent>().Subscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<UICommon.ConnectionLostEvent>().Subscribe(OnConnectionLost);
            _EventAggregator.GetEvent<UICommon.ProductActivatedEvent>().Subscribe(OnProductActivated);
            _EventAggregator.GetEvent<UICommon.ProductClearedEvent>().Subscribe(OnProductCleared);
            _EventAggregator.GetEvent<UICommon.ADLReadEvent>().Subscribe(OnADLRead);

            if (_StringServiceMgr != null)
            {
                _StringServiceMgr.AfterLanguageChange += StringServiceMgr_AfterLanguageChange;
            }

            _CloudServices.ADLServices.ADLChanged += ADLRFTHelper_ADLChanged;

            _ADLViewModel.PropertyChanged += ADLViewModel_PropertyChanged;
        }

        /// <summary>
        /// Detaching before attaching keeps exactly one handler on each side instance when
        /// UpdateProduct runs repeatedly.
        /// </summary>
        private void SubscribeToDataLoggingSideEvents()
        {
            if (_ADLViewModel != null)
            {
                if (_ADLViewModel.DataLoggingLeft != null)
                {
                    _ADLViewModel.DataLoggingLeft.PropertyChanged -= DataLogging_PropertyChanged;
                    _ADLViewModel.DataLoggingLeft.PropertyChanged += DataLogging_PropertyChanged;
                }

                if (_ADLViewModel.DataLoggingRight != null)
                {
                    _ADLViewModel.DataLoggingRight.PropertyChanged -= DataLogging_PropertyChanged;
                    _ADLViewModel.DataLoggingRight.PropertyChanged += DataLogging_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Side handlers are removed only from the side instances currently held. Instances
        /// replaced or cleared earlier by UpdateProduct keep their handler.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            _EventAggregator.GetEvent<UICommon.UserSignedInEvent>().Unsubscribe(OnUserSignedIn);
            _EventAggregator.GetEvent<UICommon.UserConsentedEvent>().Unsubscribe(OnUserConsented);

            _EventAggregator.GetEvent<UICommon.HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
            _EventAggregator.GetEvent<UICommon.InstrumentReadCompletedEvent>().Unsubscribe(OnInstrumentReadCompleted);
            _EventAggregator.GetEvent<UICommon.ConnectionEstablishedEvent>().Unsubscribe(OnConnectionEstablished);
            _EventAggregator.GetEvent<UICommon.ConnectionLostEvent>().Unsubscribe(OnConnectionLost);
            _EventAggregator.GetEvent<UICommon.ProductActivatedEvent>().Unsubscribe(OnProductActivated);
            _EventAggregator.GetEvent<UICommon.ProductClearedEvent>().Unsubscribe(OnProductCleared);
            _EventAggregator.GetEvent<UICommon.ADLReadEvent>().Unsubscribe(OnADLRead);

            if (_StringServiceMgr != null)
            {
                _StringServiceMgr.AfterLanguageChange -= StringServiceMgr_AfterLanguageChange;
            }
            _CloudServices.ADLServices.ADLChanged -= ADLRFTHelper_ADLChanged;

            _ADLViewModel.PropertyChanged -= ADLViewModel_PropertyChanged;

            if (_ADLViewModel != null)
            {
                if (_ADLViewModel.DataLoggingLeft != null)
                {
                    _ADLViewModel.DataLoggingLeft.PropertyChanged -= DataLogging_PropertyChanged;
                }

                if (_ADLViewModel.DataLoggingRight != null)
                {
                    _ADLViewModel.DataLoggingRight.PropertyChanged -= DataLogging_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Picks the label ID for the snapshot history item and for its relabelling on language
        /// change. One ID is used for mixed connected/simulated sessions and for simulation mode,
        /// another for connected sessions.
        /// </summary>
        private string CurrentStringValue()
        {
            var ret = string.Empty;
            if (_SessionProperties.IsOneSideConnectedOneSideSimulated())
            {
                ret = _StringServiceMgr.GetStringValueByID("11275");
            }
            else
            {
                ret = _SessionProperties.Mode == FittingMode.SimulationMode ? _StringServiceMgr.GetStringValueByID("11275") : _StringServiceMgr.GetStringValueByID("11276");
            }

            return ret;
        }
        #region Event handlers

        /// <summary>
        /// Relabels the history and the reset-date text, and rebuilds the localized observations.
        /// The charts keep their titles and categories until the next LoadData.
        /// </summary>
        private void StringServiceMgr_AfterLanguageChange(object sender, EventArgs e)
        {
            _ADLViewModel.History?.UpdateLabels(CurrentStringValue());
            _ADLViewModel.DataLoggingRight?.UpdateResetDateDisplay();
            _ADLViewModel.DataLoggingLeft?.UpdateResetDateDisplay();
            AddObservations();
        }
        #endregion

        private void GetResources()
        {
            var brushRight = Application.Current.TryFindResource("RightEarBrush") as SolidColorBrush;
            _ColorRight = brushRight.Color;

            var brushLeft = Application.Current.TryFindResource("LeftEarBrush") as SolidColorBrush;
            _ColorLeft = brushLeft.Color;
        }

        /// <summary>
        /// Runs once from the constructor. It only switches to ClassifierHandle75 and never back,
        /// so if either side reports it, both sides use it.
        /// </summary>
        private void SetClassifierType()
        {
            if (_SessionProperties?.RightActiveProduct?.ProductStore?.ClassifierHandles == ClassifierHandleTypes.ClassifierHandle75)
                _ClassifierHandleType = ClassifierHandleTypes.ClassifierHandle75;

            if (_SessionProperties?.LeftActiveProduct?.ProductStore?.ClassifierHandles == ClassifierHandleTypes.ClassifierHandle75)
                _ClassifierHandleType = ClassifierHandleTypes.ClassifierHandle75;
        }

        /// <summary>
        /// Records with a DateTime.MinValue date are dropped. For a duplicate date, the later
        /// record replaces the earlier one.
        /// </summary>
        private void AddToList(ADLData adl, DateTime lastLoadDate)
        {
            if (lastLoadDate != DateTime.MinValue)
            {
                if (_ADLs.ContainsKey(lastLoadDate))
                {
                    _ADLs.Remove(lastLoadDate);
                }

                _ADLs.Add(lastLoadDate, adl);
            }
        }

        /// <summary>
        /// Selecting a non-null history item reloads the view. Toggling ResetBassData sets the BASS
        /// reset mode on both ears' handler ADL.
        /// </summary>
        private void ADLViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ADLViewModel.CurrentHistoricItem):
                    if (_ADLViewModel.CurrentHistoricItem != null)
                    {
                        Load();
                    }
                    break;

                case nameof(ADLViewModel.ResetBassData):
                    SetResetBassMode(EarSide.Left, _ADLViewModel.ResetBassData);
                    SetResetBassMode(EarSide.Right, _ADLViewModel.ResetBassData);
                    break;
            }
        }

        /// <summary>
        /// The handler has no ADL for the side: nothing is changed.
        /// </summary>
        private void SetResetBassMode(EarSide side, bool reset)
        {
            var adl = _AdlHandler?.GetADL(side);
            if (adl != null)
            {
                adl.ResetMode = reset ? ADLResetMode.BASS : ADLResetMode.None;
            }
        }

        /// <summary>
        /// Copies a Mode change made in a side view model onto that side's handler ADL. The sender
        /// must be a DataLoggingBase.
        /// </summary>
        private void DataLogging_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataLoggingBase.Mode))
            {
                var dataloggingSide = sender as DataLoggingBase;
                var adl = _AdlHandler?.GetADL(dataloggingSide.Side);
                if (adl != null)
                {
                    adl.Mode = dataloggingSide.Mode;
                }
            }
        }

        /// <summary>
        /// The no-data message follows every source type. A reload happens for HI data, or for Host
        /// data while the snapshot is not HI. Cloud and Demo notices only change the message.
        /// </summary>
        private void ADLChanged(ADLSourceType sourceType)
        {
            UpdateNoDataMessage(sourceType);

            if ((sourceType == ADLSourceType.Host && _HIADLData.SourceType != ADLSourceType.HI) || sourceType == ADLSourceType.HI)
            {
                UpdateHIADLData();
                CreateHistoryListOnUIThread();
                Load();
            }
        }

        private void LogData()
        {
            LogDataPerSide(_ADLViewModel.DataLoggingRight);
            LogDataPerSide(_ADLViewModel.DataLoggingLeft);
        }

        /// <summary>
        /// Any side value with the Right flag is logged as Right, and all others as Left. The
        /// environment loop reads 4 rows of 7 columns, so the histogram must be at least that size.
        /// </summary>
        private void LogDataPerSide(DataLoggingBase dataloggingSide)
        {
            if (dataloggingSide?.Properties != null)
            {
                var adlString = string.Empty;
                var side = dataloggingSide.Side.HasFlag(EarSide.Right) ? "Right" : "Left";
                var useTimePerPreset = dataloggingSide.Properties.UseTimePerPreset != null ? GetLogStringForArray(dataloggingSide.Properties.UseTimePerPreset) : $"{nameof(dataloggingSide)}.{nameof(dataloggingSide.Properties)}.{nameof(ADLPropertiesBase.UseTimePerPreset)} is null";
                var bass3StateHistogram = dataloggingSide.Properties.Bass3StateHistogram != null ? GetLogStringForArray(dataloggingSide.Properties.Bass3StateHistogram) : $"{nameof(dataloggingSide)}.{nameof(dataloggingSide.Properties)}.{nameof(ADLPropertiesBase.Bass3StateHistogram)} is null";

                string useTimePerPresetPerEnvStr = string.Empty;
                for (int i = 0; i < 4; i++)
                {
                    string environmentStr = string.Empty;
                    for (int j = 0; j < 7; j++)
                    {
                        if (j > 0)
                            environmentStr += ", ";

                        environmentStr += dataloggingSide.Properties.HistogramOnClassifiedEnvironmentPerPreset[i, j].ToString();
                    }

                    useTimePerPresetPerEnvStr += "\n\t\t" + environmentStr;
                }

                adlString = $"ADL {side}\n\t Source Type = {_ADLViewModel.DataLoggingSource.ToString()}\n\t Mode = {dataloggingSide.Mode.ToString()}\n\t Reset Date = {dataloggingSide.ADLResetDateDisplay}\n\t Last Load Date = {dataloggingSide.LastLoadDate.ToShortDateString()}\n\t Total Use Time = { dataloggingSide.TotalUseTime}\n\t Use Time Per Preset = {useTimePerPreset}\n\t BASS 3 Data = {bass3StateHistogram}\n\t Number of Device Boots = {dataloggingSide.Properties.NumberOfDeviceBoots}\n\t Number of Preset Switches = {dataloggingSide.Properties.NumberOfPresetSwitches}\n\t Use Time Per Preset Per Environment = {useTimePerPresetPerEnvStr}";

                _Logger.Log(adlString, Category.Information);
            }
        }

        /// <summary>
        /// A null array gives an empty string.
        /// </summary>
        private string GetLogStringForArray(double[] array)
        {
            string str = string.Empty;
            if (array != null)
            {
                for (var index = 0; index < (array.Length - 1); index++)
                {
                    if (index > 0) { str += ", "; }

                    str += $"{array[index]}";
                }
            }
            return str;
        }

        /// <summary>
        /// A selected history item, either a cloud record or the snapshot, wins over the bare
        /// snapshot. The no-data message is updated only on that path.
        /// </summary>
        private void GetADLSource()
        {
            if (_ADLViewModel?.History?.Any() == true && _ADLViewModel.CurrentHistoricItem != null)
            {
                UpdateNoDataMessage(_ADLViewModel.CurrentHistoricItem.ADLData.SourceType);
                SetViewModel(_ADLViewModel.CurrentHistoricItem.ADLData);
            }
            else
            {
                SetViewModel(_HIADLData);
            }
        }

        private void UpdateNoDataMessage(ADLSourceType sourceType)
        {
            if (sourceType == ADLSourceType.Cloud)
            {
                _ADLViewModel.NoData = _StringServiceMgr.GetString("9316");
            }
            else
            {
                _ADLViewModel.NoData = _StringServiceMgr.GetString("4037");
            }
        }

        /// <summary>
        /// Copies the dataset's per-side properties into the existing side view models; a side
        /// without a view model is skipped. The reset date and mode always come from the handler,
        /// whatever dataset is shown, and LastLoadDate changes only for cloud data.
        /// </summary>
        private void SetViewModel(ADLData adl)
        {
            if (_ADLViewModel == null)
            {
                return;
            }

            _ADLViewModel.DataLoggingSource = adl.SourceType;

            if (_ADLViewModel.DataLoggingLeft != null)
            {
                _ADLViewModel.DataLoggingLeft.Properties = adl.LeftProperties;
                _ADLViewModel.DataLoggingLeft.ADLResetDate = GetResetDate(EarSide.Left);

                if (_ADLViewModel.DataLoggingSource == ADLSourceType.Cloud)
                {
                    _ADLViewModel.DataLoggingLeft.LastLoadDate = adl.ReceivedDate.DateTime;
                }

                _ADLViewModel.DataLoggingLeft.Mode = GetMode(EarSide.Left);
            }

            if (_ADLViewModel.DataLoggingRight != null)
            {
                _ADLViewModel.DataLoggingRight.Properties = adl.RightProperties;
                _ADLViewModel.DataLoggingRight.ADLResetDate = GetResetDate(EarSide.Right);

                if (_ADLViewModel.DataLoggingSource == ADLSourceType.Cloud)
                {
                    _ADLViewModel.DataLoggingRight.LastLoadDate = adl.ReceivedDate.DateTime;
                }

                _ADLViewModel.DataLoggingRight.Mode = GetMode(EarSide.Right);
            }
        }

        /// <summary>
        /// DateTime.MinValue stands for no handler data for that side.
        /// </summary>
        private DateTime GetResetDate(EarSide side)
        {
            var adl = _AdlHandler?.GetADL(side);
            if (adl != null)
            {
                return adl.ResetDate;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Simulation mode always reports UseClassic. Otherwise the handler's mode is used, with
        /// UseClassic as the default when the handler has no ADL.
        /// </summary>
        private ADLMode GetMode(EarSide side)
        {
            var mode = ADLMode.UseClassic;
            if (IsSimulated() == false)
            {
                var adl = _AdlHandler?.GetADL(side);
                if (adl != null)
                {
                    mode = adl.Mode;
                }
            }

            return mode;
        }

        /// <summary>
        /// Acts only for a single ear. A null product creates that side's view model if needed and
        /// marks it connected; a non-null product clears it and marks it disconnected.
        /// </summary>
        private void UpdateProduct(EarSide side, IProduct product)
        {
            if (side.IsMonaural() == false)
            {
                return;
            }

            if (product == null)
            {
                var canModifySession = _SessionProperties?.CanModifySession ?? false;

                if (side == EarSide.Left)
                {
                    if (_ADLViewModel.DataLoggingLeft == null)
                    {
                        _ADLViewModel.DataLoggingLeft = new DataLoggingBase(EarSide.Left, _StringServiceMgr, canModifySession, _ControlsExtendedFactory);
                    }
                }
                else if (side == EarSide.Right)
                {
                    if (_ADLViewModel.DataLoggingRight == null)
                    {
                        _ADLViewModel.DataLoggingRight = new DataLoggingBase(EarSide.Right, _StringServiceMgr, canModifySession, _ControlsExtendedFactory);
                    }
                }
                UpdateConnectionState(side, true);
            }
            else
            {
                if (side == EarSide.Left)
                {
                    _ADLViewModel.DataLoggingLeft = null;
                }

                if (side == EarSide.Right)
                {
                    _ADLViewModel.DataLoggingRight = null;
                }

                UpdateConnectionState(side, false);
            }
        }

        /// <summary>
        /// Without session properties the connected side is None, so both sides are marked
        /// disconnected.
        /// </summary>
        private void UpdateConnectionState()
        {
            var side = _SessionProperties?.GetConnectedSide() ?? EarSide.None;
            UpdateConnectionState(EarSide.Left, side.ContainsSide(EarSide.Left));
            UpdateConnectionState(EarSide.Right, side.ContainsSide(EarSide.Right));
        }

        /// <summary>
        /// TxSide is reported as None whenever CROS/BiCROS is off.
        /// </summary>
        private void UpdateCrosState()
        {
            if (_ADLViewModel != null)
            {
                _ADLViewModel.IsCrosEnabled = _CrosHandler.CrosBiCrosEnabled();
                _ADLViewModel.TxSide = _ADLViewModel.IsCrosEnabled ? _CrosHandler.TxSide : EarSide.None;
            }
        }

        /// <summary>
        /// Both is split into Right and Left. A side without a view model is skipped.
        /// </summary>
        private void UpdateConnectionState(EarSide side, bool isConnected)
        {
            if (side == EarSide.Both)
            {
                UpdateConnectionState(EarSide.Right, isConnected);
                UpdateConnectionState(EarSide.Left, isConnected);
                return;
            }

            var dataLogging = _ADLViewModel?.DataLogging(side);
            if (dataLogging != null)
            {
                dataLogging.IsConnected = isConnected;
            }
        }

        /// <summary>
        /// Side is reset to None and rebuilt from the sides accepted. A rejected side keeps its
        /// previous properties, and the right side's source type wins when both are taken. Example:
        /// with the snapshot at Host, left HI data is taken first; right Host data is then rejected
        /// because the snapshot is now HI, leaving Side as Left.
        /// </summary>
        private void UpdateHIADLData()
        {
            var leftADL = _AdlHandler?.GetADL(EarSide.Left);
            var rightADL = _AdlHandler?.GetADL(EarSide.Right);

            _HIADLData.Side = EarSide.None;
            if (leftADL != null && CanOverwriteHIADL(leftADL.SourceType))
            {
                _HIADLData.SourceType = leftADL.SourceType;
                _HIADLData.LeftProperties = leftADL.Properties;
                _HIADLData.Side = EarSide.Left;
            }

            if (rightADL != null && CanOverwriteHIADL(rightADL.SourceType))
            {
                _HIADLData.SourceType = rightADL.SourceType;
                _HIADLData.RightProperties = rightADL.Properties;
                _HIADLData.Side = _HIADLData.Side == EarSide.Left ? EarSide.Both : EarSide.Right;
            }
        }

        /// <summary>
        /// HI data always overwrites, Host data unless the snapshot is HI, and Demo data only over
        /// Demo. Any other source type, such as Cloud, is refused.
        /// </summary>
        private bool CanOverwriteHIADL(ADLSourceType sourceTypeNew)
        {
            var ret = false;

            switch (sourceTypeNew)
            {
                case ADLSourceType.HI:
                    ret = true;
                    break;

                case ADLSourceType.Host:
                    if (_HIADLData.SourceType != ADLSourceType.HI)
                    {
                        ret = true;
                    }
                    break;

                case ADLSourceType.Demo:
                    if (_HIADLData.SourceType == ADLSourceType.Demo)
                    {
                        ret = true;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Runs synchronously either way, because Dispatcher.Invoke blocks until CreateHistoryList
        /// has run.
        /// </summary>
        private void CreateHistoryListOnUIThread()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                CreateHistoryList();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(CreateHistoryList, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// The list is cleared first. On a connected device mismatch it stays empty, and
        /// CurrentHistoricItem and IsCloudAvailable keep their previous values.
        /// </summary>
        private void CreateHistoryList()
        {
            _ADLViewModel?.History?.Clear();

            if (IsHiConnectedDifferent())
            {
                return;
            }

            // The snapshot is listed only when cloud records exist and it holds data for an ear.
            // With no cloud records the history stays empty, and GetADLSource shows the snapshot
            // directly.
            if (_ADLs.Count > 0)
            {
                if (_HIADLData.LeftProperties != null || _HIADLData.RightProperties != null)
                {
                    _ADLViewModel?.AddHistoryItem(new HistoricItem(_HIADLData, CurrentStringValue()));
                }

                // Newest cloud record first, ordered by each record's ReceivedDate.
                foreach (ADLData adl in _ADLs.Values.OrderByDescending(adl => adl.ReceivedDate))
                {
                    if (adl != null)
                    {
                        _ADLViewModel?.AddHistoryItem(new HistoricItem(adl));
                    }
                }
            }

            // The first entry becomes the selection; it is the snapshot when that was added.
            // IsCloudAvailable simply mirrors whether the history has entries.
            if (_ADLViewModel?.History?.Any() == true)
            {
                _ADLViewModel.CurrentHistoricItem = _ADLViewModel.History[0];
                _ADLViewModel.IsCloudAvailable = true;
            }
            else
            {
                _ADLViewModel.CurrentHistoricItem = null;
                _ADLViewModel.IsCloudAvailable = false;
            }
        }

        /// <summary>
        /// Replaces the dictionary with one fresh model per ADLChart value. LoadData later fills
        /// these same models.
        /// </summary>
        private void CreateCharts()
        {
            _ADLViewModel.Charts = new ChartsDictionary();
            foreach (ADLChart chart in Enum.GetValues(typeof(ADLChart)))
            {
                _ADLViewModel.Charts.Add(chart, new BaseChartModel());
            }
        }

        /// <summary>
        /// With CROS/BiCROS on, only the receiving ear's programs are listed: any TxSide other than
        /// Right selects the right ear. Otherwise right and left are merged by position, right
        /// first.
        /// </summary>
        private void CreatePrograms()
        {
            var rightADL = _AdlHandler?.GetADL(EarSide.Right);
            var leftADL = _AdlHandler?.GetADL(EarSide.Left);
            var programs = new ProgramsCollection();

            if (_CrosHandler.CrosBiCrosEnabled())
            {
                AddProgramsPerSide(programs, _CrosHandler.TxSide != EarSide.Right ? rightADL : leftADL);
            }
            else
            {
                AddProgramsPerSide(programs, rightADL);
                AddProgramsPerSide(programs, leftADL);
            }

            _ADLViewModel.Programs = programs;

            // An empty collection leaves CurrentProgram as it was.
            if (_ADLViewModel.Programs.Count > 0)
            {
                _ADLViewModel.CurrentProgram = _ADLViewModel.Programs[0];
            }
        }

        /// <summary>
        /// If the shown cloud record was received before this side's reset date, observations are
        /// turned off and the list is padded to MaxProgramCount generic programs. Otherwise the
        /// side's programs are merged by position, observations are enabled, and each existing slot
        /// takes this side's ProgramIndex.
        /// </summary>
        private void AddProgramsPerSide(ProgramsCollection programs, IADL adl)
        {
            if (adl?.Programs != null && programs != null && _ADLViewModel != null)
            {
                if (_ADLViewModel.DataLoggingSource == ADLSourceType.Cloud
                        && _ADLViewModel.CurrentHistoricItem?.ADLData != null
                        && _ADLViewModel.CurrentHistoricItem.ADLData.ReceivedDate < adl.ResetDate)
                {
                    _ADLViewModel.AreObservationsAvailable = false;

                    // Only missing positions are added. Slots already filled by the other side
                    // keep their names.
                    for (int index = 0; index < MaxProgramCount; index++)
                    {
                        if (programs.Count <= index)
                        {
                            var programName = GetProgramName(index);
                            var program = new Program(_StringServiceMgr.GetStringValueByID(programName), index + 1);
                            programs.Add(program);
                        }
                    }
                }
                else
                {
                    _ADLViewModel.AreObservationsAvailable = true;

                    for (int index = 0; index < adl.Programs.Count; index++)
                    {
                        if (adl.Programs[index] != null)
                        {
                            var name = _StringServiceMgr.GetStringValueByID(adl.Programs[index].ProgramNameId);
                            Program program = null;
                            if (programs.Count > index)
                            {
                                program = programs[index];

                                if (program != null)
                                {
                                    if (program.Name != name)
                                    {
                                        // Differing names on the two ears are joined. Example:
                                        // right "P1" and left "P2" at the same position give
                                        // "P1|P2", and the Index becomes the left program's index.
                                        program.Name = $"{program.Name}|{name}";
                                    }

                                    program.Index = adl.Programs[index].ProgramIndex;
                                }
                            }
                            else
                            {
                                program = new Program(name, adl.Programs[index].ProgramIndex);
                                programs.Add(program);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A side is valid when its total use time is at least 10, it is not the CROS transmitter,
        /// and it is not the simulated ear of a mixed session showing HI data. Otherwise simSide
        /// stays None, which matches neither Left nor Right. Null Properties make the side invalid
        /// without logging.
        /// </summary>
        private void SetTotalUseTime(DataLoggingBase dataLoggingSide)
        {
            if (dataLoggingSide == null)
            {
                return;
            }

            if (dataLoggingSide.Properties != null)
            {
                double totalUseTime = GetTotalUseTime(dataLoggingSide?.Properties);

                EarSide simSide = EarSide.None;
                if (_SessionProperties.IsOneSideConnectedOneSideSimulated() && _ADLViewModel.DataLoggingSource == ADLSourceType.HI)
                {
                    simSide = _SessionProperties.GetSimulatedSide();
                }

                dataLoggingSide.TotalUseTime = totalUseTime;
                dataLoggingSide.IsDataValid = dataLoggingSide.TotalUseTime >= 10 &&
                                (IsDataLoggingSideTranmitter(dataLoggingSide) == false) &&
                                (simSide != dataLoggingSide.Side);

                if (dataLoggingSide.IsDataValid)
                {
                    _Logger.Log($"Data is valid. ADL Total Use Time: {totalUseTime.ToString()}", Category.Information);
                }
                else
                {
                    _Logger.Log($"Data invalid. ADL Total Use Time: {totalUseTime.ToString()}", Category.Information);
                }
            }
            else
            {
                dataLoggingSide.IsDataValid = false;
            }
        }

        /// <summary>
        /// True only when CROS/BiCROS is on and this side is the transmitter.
        /// </summary>
        private bool IsDataLoggingSideTranmitter(DataLoggingBase dataLoggingSide)
        {
            return _CrosHandler.CrosBiCrosEnabled() && _CrosHandler.TxSide == dataLoggingSide.Side;
        }

        /// <summary>
        /// Sums the per-preset array, and falls back to the TotalUseTime property when that array
        /// is empty. Null properties or a null array give 0. Example: [10, 20, 5] gives 35.
        /// </summary>
        private double GetTotalUseTime(ADLPropertiesBase properties)
        {
            var value = 0.0;

            if (properties?.UseTimePerPreset != null)
            {
                if (properties.UseTimePerPreset.Length > 0)
                {
                    for (int index = 0; index < properties.UseTimePerPreset.Length; index++)
                    {
                        value += properties.UseTimePerPreset[index];
                    }
                }
                else
                {
                    value = properties.TotalUseTime;
                }
            }

            return value;
        }

        /// <summary>
        /// One category per program, in program order, so each side's series lines up with the same
        /// programs. With CROS/BiCROS on, only the receiving ear gets a series.
        /// </summary>
        private void SetUseTimePerProgram()
        {
            var model = _ADLViewModel.Charts[ADLChart.UseTimePerProgram];

            model.Title = _StringServiceMgr.GetString("1874");

            model.Categories = new CategoryAxes();
            foreach (Program program in _ADLViewModel.Programs)
            {
                ObjectName category = new ObjectName(-1, program.Name);
                model.Categories.Add(new ChartAxis(category));
            }

            SetPctYAxis(model);

            model.Series = new ChartSeries();

            if (_CrosHandler.CrosBiCrosEnabled())
            {
                SetUseTimePerProgramPerSide(_CrosHandler.TxSide != EarSide.Right ? _ADLViewModel.DataLoggingRight : _ADLViewModel.DataLoggingLeft, _CrosHandler.TxSide != EarSide.Right ? _ColorRight : _ColorLeft);
            }
            else
            {
                SetUseTimePerProgramPerSide(_ADLViewModel.DataLoggingRight, _ColorRight);
                SetUseTimePerProgramPerSide(_ADLViewModel.DataLoggingLeft, _ColorLeft);
            }

            model.ChartType = ChartType.Bar;
        }

        /// <summary>
        /// Applies the percent range constants and the axis label to a fresh axis.
        /// </summary>
        private void SetPctYAxis(BaseChartModel chartModel)
        {
            chartModel.YAxis = new ChartAxis();
            chartModel.YAxis.Min = PctYMin;
            chartModel.YAxis.Max = PctYMax;
            chartModel.YAxis.MinorStep = PctMinorStepSize;
            chartModel.YAxis.MajorStep = PctMajorStepSize;
            chartModel.YAxis.Label = _StringServiceMgr.GetString("3804");
        }

        /// <summary>
        /// UseTimePerPreset must be non-null, since its Length is read once the other checks pass.
        /// The series gets one point per program, in the same order as the categories.
        /// </summary>
        private void SetUseTimePerProgramPerSide(DataLoggingBase dataLoggingSide, Color color)
        {
            if (dataLoggingSide != null
                && dataLoggingSide.Properties != null
                && dataLoggingSide.IsDataValid
                && dataLoggingSide.Properties.UseTimePerPreset.Length > 0)
            {
                var points = new Points
                {
                    Direction = dataLoggingSide.Side == EarSide.Left ? Direction.Left : Direction.Right,
                    Color = color,
                    LabelFormatString = "{0:0.0}%",
                };

                foreach (Program program in _ADLViewModel.Programs)
                {
                    var index = program.Index - 1;
                    // Share of this program in the side's total use time, in percent. Example: 12
                    // h out of 48 h gives 25.0%. TotalUseTime is at least 10 here because
                    // IsDataValid was checked.
                    // An index outside the array counts as no use time.
                    var useTime = index >= 0 && index < dataLoggingSide.Properties.UseTimePerPreset.Length ? dataLoggingSide.Properties.UseTimePerPreset[index] : 0.0;
                    points.Add(new Point(0, useTime / dataLoggingSide.TotalUseTime * 100));
                }

                var chartModel = _ADLViewModel.Charts[ADLChart.UseTimePerProgram];
                chartModel.Series.Add(points);
            }
        }

        /// <summary>
        /// Runs only when either active product reports IsEVFTSupported. Otherwise the programs
        /// created by this LoadData get no environment chart model.
        /// </summary>
        private void SetUseTimePerProgramPerEnv()
        {
            if (_SessionProperties?.RightActiveProduct?.ProductStore?.IsEVFTSupported == true ||
                _SessionProperties?.LeftActiveProduct?.ProductStore?.IsEVFTSupported == true)
            {
                foreach (Program program in _ADLViewModel.Programs)
                {
                    SetUseTimePerProgramPerEnv(program);
                }
            }
        }

        /// <summary>
        /// Categories: one fixed label, then either two combined classifier names
        /// (ClassifierHandle75) or four labels, then two more, so 5 or 7 categories. The step is
        /// max(round(max/100)*10, 5), and Math.Round rounds halves to even. Example: max 240 gives
        /// step 20 and axis max 260; max 250 also gives 20; max 30 gives 5 and 35; max 0 gives a 0
        /// to 0 axis.
        /// </summary>
        private void SetUseTimePerProgramPerEnv(Program program)
        {
            if (program != null)
            {
                var categories = new CategoryAxes();
                categories.Add(new ChartAxis(_StringServiceMgr.GetString("3472")));

                if (_ClassifierHandleType == ClassifierHandleTypes.ClassifierHandle75)
                {
                    categories.Add(new ChartAxis(_StringServiceMgr.GetString(_FeaturesHandler.GetCombinedClassifierName(1))));
                    categories.Add(new ChartAxis(_StringServiceMgr.GetString(_FeaturesHandler.GetCombinedClassifierName(3))));
                }
                else
                {
                    categories.Add(new ChartAxis(_StringServiceMgr.GetString("3473")));
                    categories.Add(new ChartAxis(_StringServiceMgr.GetString("3474")));
                    categories.Add(new ChartAxis(_StringServiceMgr.GetString("3475")));
                    categories.Add(new ChartAxis(_StringServiceMgr.GetString("3476")));
                }

                categories.Add(new ChartAxis(_StringServiceMgr.GetString("3477")));
                categories.Add(new ChartAxis(_StringServiceMgr.GetString("3478")));

                program.UseTimePerProgramPerEnvChartModel = new BaseChartModel()
                {
                    Title = _StringServiceMgr.GetString("4023"),
                    Categories = categories,
                    Series = new ChartSeries(),
                    ChartType = ChartType.Bar,
                };

                var maxValue1 = SetUseTimePerProgramPerEnvPerSide(program, _ADLViewModel.DataLoggingRight, _ColorRight);
                var maxValue2 = SetUseTimePerProgramPerEnvPerSide(program, _ADLViewModel.DataLoggingLeft, _ColorLeft);

                var maxValue = maxValue2 > maxValue1 ? maxValue2 : maxValue1;
                var majorStep1 = Math.Max((Math.Round(maxValue / 100d)) * 10, 5);

                program.UseTimePerProgramPerEnvChartModel.YAxis = new ChartAxis()
                {
                    MajorStep = majorStep1,
                    MinorStep = majorStep1,
                    Min = 0,
                    Max = maxValue > 0 ? maxValue + majorStep1 : maxValue,
                    Label = _StringServiceMgr.GetString("3807")
                };
            }
        }

        /// <summary>
        /// Returns 0 for a missing side, missing properties, or the side equal to the CROS TxSide.
        /// Otherwise it returns the largest rounded value before the SmallDouble substitution. A
        /// valid side with a program index above the limit gets an empty series.
        /// </summary>
        private int SetUseTimePerProgramPerEnvPerSide(Program program, DataLoggingBase dataLoggingSide, Color color)
        {
            if (dataLoggingSide == null)
                return 0;

            if (dataLoggingSide.Properties == null)
                return 0;

            if (dataLoggingSide.Side == _CrosHandler.TxSide)
                return 0;

            var maxValue = 0;

            var points = new Points
            {
                Direction = dataLoggingSide.Side == EarSide.Left ? Direction.Left : Direction.Right,
                Color = color,
                LabelFormatString = "{0:0}",
            };

            if (program != null)
            {
                if (dataLoggingSide.Properties?.HistogramOnClassifiedEnvironmentPerPreset != null)
                {
                    // Program indices are 1-based, so row = program.Index - 1.
                    var values = GetIndexerClassifierValues(dataLoggingSide.Properties.HistogramOnClassifiedEnvironmentPerPreset, program.Index - 1, dataLoggingSide.Side);

                    if (_ClassifierHandleType == ClassifierHandleTypes.ClassifierHandle75)
                    {
                        values = _FeaturesHandler.GetCombinedClassifierValue(values);
                    }

                    if (dataLoggingSide.Properties != null && dataLoggingSide.IsDataValid)
                    {
                        if (program.Index <= ADLViewModel.MaxClassifierProgramIndex)
                        {
                            for (int index = 0; index < values.Length; index++)
                            {
                                var value = Math.Round(values[index]);
                                if (value > maxValue)
                                {
                                    maxValue = (int)value;
                                }
                                value = value == 0 ? SmallDouble : value;
                                points.Add(new Point(0, value));
                            }
                        }

                        program.UseTimePerProgramPerEnvChartModel.Series.Add(points);
                    }
                }
            }

            return maxValue;
        }

        /// <summary>
        /// The column count is the number of ADLEnvironment names. The row is copied only when the
        /// array has that many columns and the row lies within both the array and
        /// MaxClassifierProgramIndex. Otherwise a warning is logged and all zeros are returned.
        /// </summary>
        private double[] GetIndexerClassifierValues(double[,] input2DArray, int row, EarSide dataLoggingSide)
        {
            var cols = ADLEnvironment.GetNames(typeof(ADLEnvironment)).Length;
            var holdData = new double[cols];

            if (input2DArray?.GetLength(0) > row && input2DArray.GetLength(1) >= cols && row < ADLViewModel.MaxClassifierProgramIndex)
            {
                for (int col = 0; col < cols; col++)
                {
                    holdData[col] = input2DArray[row, col];
                }
            }
            else
            {
                _Logger.Log($"Side :{dataLoggingSide}, Row :{row}, Program Index :{ADLViewModel.MaxClassifierProgramIndex} - {nameof(SetUseTimePerProgramPerEnvPerSide)} Classifier is Out Of Range", Category.Warning);
            }

            return holdData;
        }

        /// <summary>
        /// The x axis runs from -3 to 22 with ticks every 7, and points sit at bin index minus 2,
        /// so bin 0 is plotted at -2. The left series is added first and uses a larger marker and
        /// stroke than the right. In CROS mode the chosen ear keeps those same sizes.
        /// </summary>
        private void SetVolOverTime()
        {
            var model = _ADLViewModel.Charts[ADLChart.VolOverTime];
            model.Title = _StringServiceMgr.GetString("1879");
            model.XAxis = new ChartAxis();
            const double xMin = -3;
            const double xMax = 22;
            const double majorXStep = 7;
            const double minorXStep = majorXStep;
            model.XAxis.Min = xMin;
            model.XAxis.Max = xMax;
            model.XAxis.MajorStep = majorXStep;
            model.XAxis.MinorStep = minorXStep;

            SetVolYAxis(model);

            model.Series = new ChartSeries();

            if (_CrosHandler.CrosBiCrosEnabled())
            {
                var dataLoggingSide = _CrosHandler.TxSide != EarSide.Right ? _ADLViewModel.DataLoggingRight : _ADLViewModel.DataLoggingLeft;
                var color = _CrosHandler.TxSide != EarSide.Right ? _ColorRight : _ColorLeft;
                var markerSize = _CrosHandler.TxSide != EarSide.Right ? 5 : 7;
                var strokeThickness = _CrosHandler.TxSide != EarSide.Right ? 3 : 5;

                SetVolOverTimePerSide(dataLoggingSide, color, markerSize, strokeThickness);
            }
            else
            {
                SetVolOverTimePerSide(_ADLViewModel.DataLoggingLeft, _ColorLeft, 7, 5);
                SetVolOverTimePerSide(_ADLViewModel.DataLoggingRight, _ColorRight, 5, 3);
            }

            model.ChartType = ChartType.Line;
        }

        private void SetVolYAxis(BaseChartModel chartModel)
        {
            chartModel.YAxis = new ChartAxis();
            chartModel.YAxis.Min = VolYMin;
            chartModel.YAxis.Max = VolYMax;
            chartModel.YAxis.MinorStep = VolYMinorStepSize;
            chartModel.YAxis.MajorStep = VolYMajorStepSize;
            chartModel.YAxis.Label = _StringServiceMgr.GetString("3801");
        }

        /// <summary>
        /// One rounded point per bin of the preset-1 volume histogram, which must be non-null for a
        /// valid side.
        /// </summary>
        private void SetVolOverTimePerSide(DataLoggingBase dataLoggingSide, Color color, double markerSize, double strokeThickness)
        {
            if (dataLoggingSide != null && dataLoggingSide.Properties != null && dataLoggingSide.IsDataValid)
            {
                var points = new Points
                {
                    Direction = dataLoggingSide.Side == EarSide.Left ? Direction.Left : Direction.Right,
                    MarkerSize = markerSize,
                    StrokeThickness = strokeThickness,
                    Color = color,
                    LabelFormatString = "{1}",
                };

                for (int subIndex = 0; subIndex < dataLoggingSide.Properties.HistogramOnMeanVolumeControlLevelPreset1.Length; subIndex++)
                {
                    var value = Math.Round(dataLoggingSide.Properties.HistogramOnMeanVolumeControlLevelPreset1[subIndex]);
                    points.Add(new Point(subIndex - 2, value));
                }

                var chartModel = _ADLViewModel.Charts[ADLChart.VolOverTime];
                chartModel.Series.Add(points);
            }
        }

        /// <summary>
        /// One category per program, matching the use-time chart. With CROS/BiCROS on, only the
        /// receiving ear gets a series.
        /// </summary>
        private void SetVolPerProgram()
        {
            var model = _ADLViewModel.Charts[ADLChart.VolPerProgram];
            model.Title = _StringServiceMgr.GetString("1877");

            model.Categories = new CategoryAxes();
            foreach (Program program in _ADLViewModel.Programs)
            {
                ObjectName category = new ObjectName(-1, program.Name);
                model.Categories.Add(new ChartAxis(category));
            }

            SetVolYAxis(model);

            model.Series = new ChartSeries();

            if (_CrosHandler.CrosBiCrosEnabled())
            {
                SetVolPerProgramPerSide(_CrosHandler.TxSide != EarSide.Right ? _ADLViewModel.DataLoggingRight : _ADLViewModel.DataLoggingLeft, _CrosHandler.TxSide != EarSide.Right ? _ColorRight : _ColorLeft);
            }
            else
            {
                SetVolPerProgramPerSide(_ADLViewModel.DataLoggingRight, _ColorRight);
                SetVolPerProgramPerSide(_ADLViewModel.DataLoggingLeft, _ColorLeft);
            }
            model.ChartType = ChartType.Bar;
        }

        /// <summary>
        /// Each program's Index - 1 is used directly as an array position, so every program index
        /// must lie within MeanVolumeControlLevelPerPreset.
        /// </summary>
        private void SetVolPerProgramPerSide(DataLoggingBase dataLoggingSide, Color color)
        {
            if (dataLoggingSide != null
                && dataLoggingSide.Properties != null
                && dataLoggingSide.IsDataValid
                && dataLoggingSide.Properties.MeanVolumeControlLevelPerPreset.Length > 0)
            {
                var points = new Points
                {
                    Direction = dataLoggingSide.Side == EarSide.Left ? Direction.Left : Direction.Right,
                    Color = color,
                    LabelFormatString = "{0:0}",
                };

                foreach (Program program in _ADLViewModel.Programs)
                {
                    var index = program.Index - 1;
                    var value = Math.Round(dataLoggingSide.Properties.MeanVolumeControlLevelPerPreset[index]);
                    points.Add(new Point(0, value));
                }

                var chartModel = _ADLViewModel.Charts[ADLChart.VolPerProgram];
                chartModel.Series.Add(points);
            }
        }

        /// <summary>
        /// Uses the same category layout as the per-program environment charts, so the combined
        /// values from GetCombinedClassifierValue line up with two combined categories.
        /// </summary>
        private void SetVolPerEnv()
        {
            var model = _ADLViewModel.Charts[ADLChart.VolPerEnv];
            model.Title = _StringServiceMgr.GetString("1882");
            model.Categories = new CategoryAxes();

            model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString("3472")));

            if (_ClassifierHandleType == ClassifierHandleTypes.ClassifierHandle75)
            {
                model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString(_FeaturesHandler.GetCombinedClassifierName(1))));
                model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString(_FeaturesHandler.GetCombinedClassifierName(3))));
            }
            else
            {
                model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString("3473")));
                model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString("3474")));
                model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString("3475")));
                model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString("3476")));
            }

            model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString("3477")));
            model.Categories.Add(new ChartAxis(_StringServiceMgr.GetString("3478")));

            SetVolYAxis(model);

            model.Series = new ChartSeries();

            if (_CrosHandler.CrosBiCrosEnabled())
            {
                SetVolPerEnvPerSide(_CrosHandler.TxSide != EarSide.Right ? _ADLViewModel.DataLoggingRight : _ADLViewModel.DataLoggingLeft, _CrosHandler.TxSide != EarSide.Right ? _ColorRight : _ColorLeft);
            }
            else
            {
                SetVolPerEnvPerSide(_ADLViewModel.DataLoggingRight, _ColorRight);
                SetVolPerEnvPerSide(_ADLViewModel.DataLoggingLeft, _ColorLeft);
            }

            model.ChartType = ChartType.Bar;
        }

        /// <summary>
        /// Values are combined first for ClassifierHandle75. An empty result adds no series for
        /// that side.
        /// </summary>
        private void SetVolPerEnvPerSide(DataLoggingBase dataLoggingSide, Color color)
        {
            if (dataLoggingSide != null && dataLoggingSide.Properties != null && dataLoggingSide.IsDataValid)
            {
                var values = dataLoggingSide.Properties.MeanVolumeControlLevelPerEnvironmentPreset1;
                if (_ClassifierHandleType == ClassifierHandleTypes.ClassifierHandle75)
                {
                    values = _FeaturesHandler.GetCombinedClassifierValue(values);
                }

                if (values.Length > 0)
                {
                    var points = new Points
                    {
                        Direction = dataLoggingSide.Side == EarSide.Left ? Direction.Left : Direction.Right,
                        Color = color,
                        LabelFormatString = "{0:0}",
                    };

                    for (int index = 0; index < values.Length; index++)
                    {
                        var value = Math.Round(values[index]);
                        points.Add(new Point(0, value));
                    }

                    var chartModel = _ADLViewModel.Charts[ADLChart.VolPerEnv];
                    chartModel.Series.Add(points);
                }
            }
        }

        /// <summary>
        /// Without CROS/BiCROS, IsBassDataValid is first reset to false and set true only when both
        /// ears have histograms, the right ear's first four bins sum to at least 10, and
        /// IsBassDataValid accepts the pair. Example: right [10, 20, 5, 15] and left [11, 19, 5,
        /// 15] give a total of 50 and pass.
        /// </summary>
        private void SetE2EValues()
        {
            if (_CrosHandler.CrosBiCrosEnabled() == false)
            {
                _ADLViewModel.IsBassDataValid = false;
                if (_ADLViewModel.IsDataValid)
                {
                    if (_ADLViewModel.DataLoggingLeft?.Properties?.Bass3StateHistogram != null && _ADLViewModel.DataLoggingRight?.Properties?.Bass3StateHistogram != null)
                    {
                        _ADLViewModel.TotalBassUseTime = CalculateBassTotalUseTime(_ADLViewModel.DataLoggingRight.Properties.Bass3StateHistogram);

                        if (_ADLViewModel.TotalBassUseTime >= 10 && IsBassDataValid(_ADLViewModel.DataLoggingRight.Properties.Bass3StateHistogram, _ADLViewModel.DataLoggingLeft.Properties.Bass3StateHistogram))
                        {
                            SetE2EChartValues(_ADLViewModel.DataLoggingRight.Properties.Bass3StateHistogram, _ADLViewModel.TotalBassUseTime);
                            _ADLViewModel.IsBassDataValid = true;
                        }
                    }
                }
            }
        }

        #region BASS Calculations

        /// <summary>
        /// Each bin except the last is rounded to a whole percent, and the last takes 100 minus
        /// their sum, so the total is exactly 100. Example: [1, 1, 1, 0] with total 3 gives 33, 33,
        /// 33, 1. The only caller passes a total of at least 10.
        /// </summary>
        private static double[] CalculatePercentages(double[] earBassData, double totalBassTime)
        {
            if (earBassData?.Length < 4)
            {
                throw new ArgumentException($"{nameof(CalculatePercentages)}: {nameof(earBassData)} array size should be not less then 4", nameof(earBassData));
            }

            double sum = 0;
            var result = new double[earBassData.Length];
            for (int i = 0; i < earBassData.Length - 1; i++)
            {
                var data = Math.Round(earBassData[i] * 100 / totalBassTime);
                sum += data;
                result[i] = data;
            }

            result[earBassData.Length - 1] = 100 - sum;
            return result;
        }

        /// <summary>
        /// Sums only the first four bins, even when the array is longer.
        /// </summary>
        private static double CalculateBassTotalUseTime(double[] earBassData)
        {
            if (earBassData?.Length < 4)
            {
                throw new ArgumentException($"{nameof(CalculateBassTotalUseTime)}: {nameof(earBassData)} array size should be not less then 4", nameof(earBassData));
            }

            double result = 0;
            for (int i = 0; i < 4; i++)
            {
                result += earBassData[i];
            }

            return result;
        }

        /// <summary>
        /// Needs all four bins to differ by less than 10% of their pair sum.
        /// </summary>
        private static bool IsBassDataValid(double[] rightEarBassData, double[] leftEarBassData)
        {
            if (rightEarBassData?.Length < 4)
            {
                throw new ArgumentException($"{nameof(IsBassDataValid)}: {nameof(rightEarBassData)} array size should be not less then 4", nameof(rightEarBassData));
            }

            if (leftEarBassData?.Length < 4)
            {
                throw new ArgumentException($"{nameof(IsBassDataValid)}: {nameof(leftEarBassData)} array size should be not less then 4", nameof(leftEarBassData));
            }

            bool result = false;

            if (CalculateDiffrentiation(leftEarBassData[0], rightEarBassData[0]) < 0.1
                && CalculateDiffrentiation(leftEarBassData[1], rightEarBassData[1]) < 0.1
                && CalculateDiffrentiation(leftEarBassData[2], rightEarBassData[2]) < 0.1
                && CalculateDiffrentiation(leftEarBassData[3], rightEarBassData[3]) < 0.1)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Relative difference |r - l| / (r + l). Example: 8 and 12 give 4 / 20 = 0.2, which fails
        /// the 0.1 test. Two empty bins return 0.01, which passes, so bins that are zero on both
        /// ears agree.
        /// </summary>
        private static double CalculateDiffrentiation(double leftEarBassData, double rightEarBassData)
        {
            if ((rightEarBassData + leftEarBassData) <= Double.Epsilon)
            {
                return 0.01;
            }
            return Math.Abs(rightEarBassData - leftEarBassData) / (rightEarBassData + leftEarBassData);
        }

        #endregion BASS Calculations

        /// <summary>
        /// Only the right ear's histogram feeds the values. Histogram index 1 goes to DirOmniVal
        /// and index 2 to OmniDirVal. Example: right [10, 20, 5, 15] with total 50 gives OmniOmni
        /// 20, DirOmni 40, OmniDir 10 and DirDir 30.
        /// </summary>
        private void SetE2EChartValues(double[] rightEarBassData, double totalBassTime)
        {
            var calculatedE2EValue = CalculatePercentages(rightEarBassData, totalBassTime);

            _ADLViewModel.OmniOmniVal = calculatedE2EValue[0];
            _ADLViewModel.OmniDirVal = calculatedE2EValue[2];
            _ADLViewModel.DirOmniVal = calculatedE2EValue[1];
            _ADLViewModel.DirDirVal = calculatedE2EValue[3];
        }

        /// <summary>
        /// Does nothing when the collection is null. Otherwise it clears the list, and refills it
        /// only when the data is valid and AreObservationsAvailable, which AddProgramsPerSide sets.
        /// Chart data is attached by ObservationHelper after the list is built.
        /// </summary>
        private void AddObservations()
        {
            if(_ADLViewModel.Observations == null)
            {
                return;
            }
            _ADLViewModel.Observations.Clear();
            if (_ADLViewModel.IsDataValid && _ADLViewModel.AreObservationsAvailable)
            {

                var observations = _CrosHandler.CalculateObservations(_ADLViewModel.DataLoggingLeft?.Properties, _ADLViewModel.DataLoggingRight?.Properties);

                foreach (var observation in observations.Values)
                {
                    var description = _StringServiceMgr.GetString(observation.DescriptionID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    if (observation.RelatedProgramIndex >= 0)
                    {
                        var program = _StringServiceMgr.GetString(observation.RelatedProgramNameId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        // For observations tied to a program, the resolved program name is passed
                        // with the description text to the two-argument GetString.
                        description = _StringServiceMgr.GetString(description, program);
                    }

                    var side = _StringServiceMgr.GetString(observation.SideID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    _ADLViewModel.Observations.Add(new Observation(observation.ID, description, side, null));
                }

                var observationHelper = new ObservationHelper(_StringServiceMgr, _ClassifierHandleType, _FeaturesHandler, _CrosHandler);
                observationHelper.AddChartsToObservations(_ADLViewModel);
            }
        }
        #endregion
    }
}
