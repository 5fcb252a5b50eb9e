/*
 * Exposes the fitting session's state to the other fitting handlers. Most members pass reads and
 * writes straight through to Session, while some setters also raise events, regenerate targets,
 * re-populate coupler configuration, start binaural correction or recompute band-split defaults.
 * Sibling handlers are reached by casting FittingFramework members on each access, so they are
 * null until the framework holds the expected implementations. The audiogram setters and
 * SetInSituAudiogramTypeToUse keep the InSituAudiogramUsed flags in step with the audiograms.
 * SynchronizeWithDevice debounces device synchronization and skips it while a device is in DFU
 * mode. Many getters dereference Session directly, so they need a session to exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Common;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Logging;



namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    ///
    /// This component is part of FittingAPI, which covers everything related to the session.
    /// Getters and setters from the session object, our handlers should user these rather than
    /// access the session object itself.
    /// It is mainly only getters and setters as must others are provided by the FittingFramework.
    ///

    internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        private const string RatatoskId_WindNoiseReduction = "WindNoiseReduction.ReductionMode";
        private const string RatatoskId_ImpulseNoiseReduction = "ImpulseNoiseReductionMode";
        private const string SpecFileExtension = ".spec";
        private const string LongTubeSpecFileExtension = "_LongTube.spec";
        /// <summary>
        /// Interval handed to _SynchronizeHelper.Debounce in SynchronizeWithDevice; requests that
        /// fall within it are handled by the helper rather than each starting its own Synchronize
        /// call.
        /// </summary>
        private const int SynchronizeDebounceTimeout = 500;
        private const Int16 _FREQ_8k = 8000;

        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;
        private readonly CyveZo.Fuse2.UndoRedoService.Interfaces.IUndoRedoService _UndoRedoService;
        private string _PrevLevel = null;
        private string _CurrentLevel = null;

        /// <summary>
        /// Each sibling-handler accessor re-reads FittingFramework and casts with 'as' on every
        /// use, so it yields null when FittingFramework is null or holds an object of another type;
        /// members below that call straight through, such as IsEarToEarAvailable, need the
        /// framework set up first.
        /// </summary>
        private FittingAPIDeviceSaveHandler DeviceSaveHandler => FittingFramework?.DeviceSave as FittingAPIDeviceSaveHandler;
        private FittingAPIProgramsHandler ProgramsHandler => FittingFramework?.Programs as FittingAPIProgramsHandler;
        private FittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features as FittingAPIFeaturesHandler;
        private FittingAPIEarToEarHandler EarToEarHandler => FittingFramework?.EarToEar as FittingAPIEarToEarHandler;
        private FittingAPISimulationHandler SimulationHandler => FittingFramework?.Simulation as FittingAPISimulationHandler;
        private FittingAPIGainHandler GainHandler => FittingFramework?.Gain as FittingAPIGainHandler;
        private FittingAPIReconfigurationHandler ReconfigureHandler => FittingFramework?.Reconfiguration as FittingAPIReconfigurationHandler;
        private FittingAPIDfsCalibrationHandler DfsHandler => FittingFramework?.DfsCalibration as FittingAPIDfsCalibrationHandler;
        private FittingAPISatisfyHandler SatisfyHandler => FittingFramework?.Satisfy as FittingAPISatisfyHandler;
        private FittingAPIConnectionHandler ConnectionHandler => FittingFramework?.Connection as FittingAPIConnectionHandler;
        private FittingAPIDeviceReadHandler ReadHandler => FittingFramework?.DeviceRead as FittingAPIDeviceReadHandler;
        private FittingAPIHostHandler Host => FittingFramework?.HostHandler as FittingAPIHostHandler;
        private FittingAPIConnectionValidation ConnectionValidation => FittingFramework?.ConnectionValidation as FittingAPIConnectionValidation;
        private FittingAPICrosBiCrosHandler CrosBiCrosHandler => FittingFramework?.CrosBiCrosHandler as FittingAPICrosBiCrosHandler;
        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseHandler => FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler;

        /// <summary>
        /// Device-layer interfaces used in this class: DeviceInfoSpace feeds the PIN-code dirty
        /// check, DevicePrograms performs the synchronization and DeviceSession answers flex
        /// detection for a connected side.
        /// </summary>
        private IDeviceInfoSpace DeviceInfoSpace { get; set; }
        private IDeviceSession DeviceSession { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceConnect DeviceConnect { get; set; }
        private IDeviceDetect DeviceDetect { get; set; }
        private IDeviceUpdate DeviceUpdate { get; set; }
        private IDeviceMonitor DeviceMonitor { get; set; }
        private byte[] RightFittingBlockCache { get; set; }
        private byte[] LeftFittingBlockCache { get; set; }

        #region IFittingAPISessionPropertiesHandler Members
        public IActiveProduct LeftActiveProduct => Session?.LeftActiveProduct;
        public IActiveProduct RightActiveProduct => Session?.RightActiveProduct;
        /// <summary>
        /// True only when both sides have an active product; a session with a single product, or
        /// none, counts as not binaural.
        /// </summary>
        public bool IsBinaural => (Session?.RightActiveProduct != null) && (Session?.LeftActiveProduct != null);

        public bool IsForcedNoahShutDown
        {
            get { return Session.IsForcedNoahShutDown; }
        }

        public TargetPercentage TargetPercentageValue
        {
            // When there is no session, P60 is reported instead of failing.
            get { return Session?.TargetPercentageValue ?? TargetPercentage.P60; }
        }

        public bool IsEarToEarAvailable
        {
            get { return EarToEarHandler.IsEarToEarAvailable(); }
        }

        public bool IsWirelessSupported
        {
            // A missing product counts as supporting wireless, so with only one side present that
            // side alone decides, and with no products at all the result is true; a null Session
            // itself is not tolerated here.
            get { return (Session.RightActiveProduct?.IsWireless ?? true) && (Session.LeftActiveProduct?.IsWireless ?? true); }
        }

        public bool IsRechargeableSupported
        {
            // Same rule as wireless support: an absent side does not veto, so left rechargeable
            // with no right product gives true.
            get { return (Session.RightActiveProduct?.IsRechargeable ?? true) && (Session.LeftActiveProduct?.IsRechargeable ?? true); }
        }

        public bool CanConnect
        {
            get { return Session.CanConnect; }
        }

        public bool CanReadDevice
        {
            get { return Session.CanReadDevice; }
        }

        public bool HasBoneConductionLeft
        {
            get { return Session.HasBoneConductionLeft; }
        }

        public bool HasBoneConductionRight
        {
            get { return Session.HasBoneConductionRight; }
        }

        public bool HasLoudnessDiscomfortLeft
        {
            get { return Session.HasLoudnessDiscomfortLeft; }
        }

        public bool HasLoudnessDiscomfortRight
        {
            get { return Session.HasLoudnessDiscomfortRight; }
        }

        public ClientTypeFittingMode ClientFittingMode
        {
            get { return Session.ClientFittingMode; }
        }

        public bool HasMultipleAudiograms
        {
            get { return SessionHasMultipleAudiograms(); }
        }

        public bool HasAnyAudiogram
        {
            get { return SessionHasAnyAudiogram(); }
        }

        /// <summary>
        /// Dirty if the session, its PIN-code data or a pending OES coupler change says so; the
        /// coupler half is kept separate so callers can ask without it through
        /// IsSessionDirtyNoOESCoupler.
        /// </summary>
        public bool IsSessionDirty()
        {
            return IsSessionDirtyNoOESCoupler() || IsOESCouplerDirty();
        }

        public bool IsSessionDirtyNoOESCoupler()
        {
            // The null check guards only Session; once a session exists, DeviceInfoSpace must be
            // set for the PIN-code part to be evaluated.
            return Session != null && (Session.IsSessionDirty() || DeviceInfoSpace.IsPinCodeDataDirty()); // GGAADL PIN code
        }

        public bool InSituAudiogramUsedRight { get; set; }
        public bool InSituAudiogramUsedLeft { get; set; }

        public bool IsPediatricFitting => Session?.IsPediatricFitting ?? false;

        public bool IsBinauralFittingModeAvailable()
        {
            // Offered only for a one-sided session whose active product store supports bimodal
            // pairing; a binaural session always yields false.
            return (IsBinaural == false) &&
                    GetActiveProduct(GetActiveProductSide())?.ProductStore?.IsBimodalPairingSupported == true;
        }

        public bool DoesProductsSupportBimodalPairing()
        {
            // Binaural sessions need both product stores to support bimodal pairing; otherwise the
            // single active side must be monaural and support it, so a session with no active
            // product returns false.
            if ((IsBinaural && LeftActiveProduct?.ProductStore?.IsBimodalPairingSupported == true && RightActiveProduct?.ProductStore?.IsBimodalPairingSupported == true) ||
                ((GetActiveProductSide().IsMonaural() && GetActiveProduct(GetActiveProductSide())?.ProductStore?.IsBimodalPairingSupported == true)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// UsingInSituCurves is written only when it differs, while the InSituAudiogramUsed flags
        /// are updated only when bWithInfo is true, so passing false changes the audiogram but
        /// leaves the flag as it was. The audiogram of each side named must be non-null. Band split
        /// and focus ear are recomputed for the same side afterwards.
        /// </summary>
        public void SetInSituAudiogramTypeToUse(EarSide side, bool usingInSituCurves, bool bWithInfo = true)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                if (RightAudiogram.UsingInSituCurves != usingInSituCurves)
                {
                    RightAudiogram.UsingInSituCurves = usingInSituCurves;
                }
                if (bWithInfo)
                {
                    InSituAudiogramUsedRight = usingInSituCurves;
                }
            }
            if (side.ContainsSide(EarSide.Left))
            {
                if (LeftAudiogram.UsingInSituCurves != usingInSituCurves)
                {
                    LeftAudiogram.UsingInSituCurves = usingInSituCurves;
                }
                if (bWithInfo)
                {
                   InSituAudiogramUsedLeft = usingInSituCurves;
                }
            }
            ReCalculateBandSplitAndFocusEar(side);
        } 

        private bool IsOESCouplerDirty()
        {
            // Only an OES cached coupler can make the session dirty here; a cached value of
            // any other type never counts as a pending change.
            return Session != null &&
                   Session.CachedCouplerType is CouplerTypes.Oes &&
                   Session.CachedCouplerType != Session.CouplerType;
        }

        /// <summary>
        /// A binaural side recurses once for left and once for right; a single side walks every
        /// program of its active product and does nothing when that side has no product.
        /// </summary>
        private void ReCalculateBandSplitAndFocusEar(EarSide side)
        {
            if (side.IsBinaural())
            {
                ReCalculateBandSplitAndFocusEar(EarSide.Left);
                ReCalculateBandSplitAndFocusEar(EarSide.Right);
            }
            else
            {
                var product = Session.GetActiveProduct(side);
                if (product != null)
                {
                    foreach (Program program in product.AllPrograms)
                    {
                        foreach (var feature in program.Features)
                        {
                            // Failures are caught per feature and logged as warnings, so one bad
                            // feature does not stop the loop over the remaining features and
                            // programs.
                            try
                            {
                                if (feature.FeatureID == "BandsplitLevel"
                                    && feature.FeatureValues != null)
                                {
                                    (Session as Session).BassCalculator?.CalculateBandSplitAndFocusEar();
                                    // Looks for the feature value whose id equals the calculator's
                                    // default band-split level for this program; with no match the
                                    // feature keeps its current value.
                                    var bandSplitDef = feature.FeatureValues.FirstOrDefault(fv =>
                                        fv.FeatureValueId == (Session as Session).BassCalculator?.GetBandSplitDefaultLevel(program, false)
                                        );

                                    if (bandSplitDef != null)
                                    {
                                        // Both the value object and its id are written so that
                                        // FeatureValue and CurrentFeatureValue agree.
                                        feature.FeatureValue = bandSplitDef;
                                        feature.CurrentFeatureValue = bandSplitDef.FeatureValueId;
                                    }
                                    // Only the first BandsplitLevel feature with values in a
                                    // program is handled; the break ends the feature loop and
                                    // moves to the next program.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                CyveZoLogger.Instance.Log(string.Format("ReCalculateBandSplitAndFocusEar '{0}, exception: {1}.",
                                                feature.FeatureID, ex.Message), Category.Warning);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on a real change. Enabling applies clamping to the right side and then the
        /// left before synchronizing, while disabling merely stores the flag and sends nothing to
        /// the device here.
        /// </summary>
        public async Task SetUseGainClamping(bool useGainClamping)
        {
            if (Session.UseGainClamping != useGainClamping)
            {
                Session.UseGainClamping = useGainClamping;

                if (Session.UseGainClamping)
                {
                    await DfsHandler.CheckAndApplyGainClamping(EarSide.Right, true);
                    await DfsHandler.CheckAndApplyGainClamping(EarSide.Left, true);

                    // Synchronize with device is only initiated on the change is made to UseGainClamping.
                    await SynchronizeWithDevice();
                }
            }
        }

        /// <summary>
        /// Skipped entirely while GetConnectedDeviceInDFUModeSide reports any side other than None.
        /// The first log line is written for every request and the second only when the debounced
        /// action runs, which makes coalesced requests visible in the log.
        /// </summary>
        public async Task SynchronizeWithDevice()
        {
            if (ConnectionHandler.GetConnectedDeviceInDFUModeSide() == EarSide.None)
            {
                CyveZoLogger.Instance.Log("Synchronize:: Request SynchronizeWithDevice", Category.Debug);
                await _SynchronizeHelper.Debounce(SynchronizeDebounceTimeout, async (s) =>
                {
                    CyveZoLogger.Instance.Log("Synchronize:: SynchronizeWithDevice", Category.Debug);
                    await DevicePrograms.Synchronize();
                    CyveZoLogger.Instance.Log("Synchronize:: SynchronizeWithDevice Done", Category.Debug);
                });
            }
        }

        /// <summary>
        /// Does nothing unless detectable receivers are supported at session level; then each side
        /// whose product supports them is synced in turn, left before right, resuming on the
        /// captured context.
        /// </summary>
        public async Task VerifyDirectionalityValues()
        {
            if (!IsDetectableReceiverSupported)
            {
                return;
            }
         
            if (LeftActiveProduct?.IsDetectableReceiverSupported ?? false)
            {
                await VerifyDirectionalityValues(EarSide.Left).ConfigureAwait(true);
            }
            if (RightActiveProduct?.IsDetectableReceiverSupported ?? false)
            {
                await VerifyDirectionalityValues(EarSide.Right).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Only a single ear is accepted, because SyncDirectionalityValuesToReceiverType is called
        /// per side; Binaural or None returns without work.
        /// </summary>
        private async Task VerifyDirectionalityValues(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return;
            }

            await ProgramsHandler.SyncDirectionalityValuesToReceiverType(side).ConfigureAwait(true);
        }

        /// <summary>
        /// True if either ear reports a MaRIE receiver; a side with no receiver data counts as not
        /// MaRIE.
        /// </summary>
        public bool HasMaRIEReceivers()
        {
            var leftReceiver = GetReceiverData(EarSide.Left)?.CurrentReceiverData;
            var rightReceiver = GetReceiverData(EarSide.Right)?.CurrentReceiverData;

            if (leftReceiver?.ReceiverType == ReceiverType.MaRIE ||
                rightReceiver?.ReceiverType == ReceiverType.MaRIE)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when there is no receiver data or no current data for the side; otherwise
        /// the serial number is formatted with ToString.
        /// </summary>
        public string GetReceiverSerialNumber(EarSide side)
        {
            var receiver = GetReceiverData(side);
            if (receiver == null)
            {
                return null;
            }

            var data = receiver.CurrentReceiverData;
            if (data == null)
            {
                return null;
            }

            return data.SerialNumber.ToString();
        }

        /// <summary>
        /// Returns false during auto-fit and for any side that is not a single ear. For one ear the
        /// checks run in priority order: active product on a detected side asks DeviceSession,
        /// active product alone uses its own flag, a detected side without a product asks
        /// DeviceSession, and otherwise the database product is read unless the product id is
        /// flagged wrong or the transfer is legacy.
        /// </summary>
        public bool IsFlexDevice(EarSide side, CyveZo.Fuse3.DomainSupport.Interfaces.IProduct product)
        {
            bool isFlexDevice = false;

            if (IsInAutoFit == true)
            {
                return isFlexDevice;
            }

            // The passed product is used only for the product-id check; it goes into its own
            // side's slot with null for the other. For example, side Left gives rightProduct null
            // and leftProduct equal to product.
            IProduct rightProduct = (side == EarSide.Right) ? product : null;
            IProduct leftProduct = (side == EarSide.Left) ? product : null;

            if (side.IsMonaural())
            {
                var product2 = GetActiveProduct(side);
                if (product2 != null && ConnectionHandler.DetectedSide.ContainsSide(side))
                {
                    isFlexDevice = DeviceSession.IsFlexDevice(side);
                }
                else if (product2 != null)
                {
                    isFlexDevice = product2.IsFlexDevice;
                }
                else if (ConnectionHandler.DetectedSide.ContainsSide(side))
                {
                    isFlexDevice = DeviceSession.IsFlexDevice(side);
                }
                else if (!ConnectionValidation.WrongProductId(rightProduct, leftProduct).ContainsSide(side))
                {
                    // A null TransferSettings counts as non-legacy, since a null result is also !=
                    // true.
                    if (FittingFramework.TransferSettings?.IsLegacyTransfer() != true)
                    {
                        isFlexDevice = Host.GetActiveProductFromDB(side)?.IsFlexDevice ?? false;
                    }
                }
            }

            return isFlexDevice;
        }

        public ReceiverType GetReceiverType(EarSide side)
        {
            // Undefined is returned when the side has no receiver data or no current data.
            return GetReceiverData(side)?.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
        }

        #region InstrumentConnectionStatus
        public Dictionary<EarSide, InstrumentConnectionStatus> InstrumentsConnectionStatus
        {
            get { return Session.InstrumentsConnectionStatus; }
        }
        #endregion

        #region Platform

        public bool SupportsDooku1OrNewer
        {
            get { return SupportsDooku1PlatformOrNewer(); }
        }

        /// <summary>
        /// The right product store is preferred and the left is the fallback. AlgoPackage values
        /// are compared by enum order, and with no product the lifted comparison against null is
        /// false.
        /// </summary>
        private bool SupportsDooku1PlatformOrNewer()
        {
            var product = Session.RightActiveProduct?.ProductStore ?? Session.LeftActiveProduct?.ProductStore;
            return product?.AlgoPackage > CyveZo.XPlatform.BleIdentifier.AlgoPackage.Palpatine6;
        }
        #endregion Platform

        #region Media URL
        public string CurrentMediaFilePath { get; set; }

        public string CachedAuthenticationTokenLeft { get; private set; }
        public string CachedAuthenticationTokenRight { get; private set; }

        public string CachedWirelessConnectionSNLeft { get; private set; }
        public string CachedWirelessConnectionSNRight { get; private set; }

        public bool CachedLedStatusRight { get; private set; }
        public bool CachedLedStatusLeft { get; private set; }

        public EarSide CachedWirelessConnectionSide { get; private set; }

        public int CachedBatteryLevelLeft { get; set; }
        public int CachedBatteryLevelRight { get; set; }

        public EarSide CachedResetAccessoriesSide { get; set; }
        #endregion Media URL

        #region Patient

        /// <summary>
        /// The getter tolerates a missing session, but the setter requires one.
        /// </summary>
        public CyveZo.Fuse3.Domain.Interfaces.IPatient Patient
        {
            get { return Session?.Patient; }
            set { Session.Patient = value; }
        }

        public IAudiogram RightAudiogram
        {
            get { return Session?.RightAudiogram; }
            // Assigning an audiogram also copies its UsingInSituCurves into
            // InSituAudiogramUsedRight; assigning null leaves the previous flag in place.
            set
            {
                Session.RightAudiogram = value;
                if (Session.RightAudiogram != null)
                {
                    InSituAudiogramUsedRight = Session.RightAudiogram.UsingInSituCurves;
                }
            }
        }

        public IAudiogram LeftAudiogram
        {
            get { return Session?.LeftAudiogram; }
            // Same as the right side: the left flag follows a non-null audiogram and stays
            // unchanged on null.
            set
            {
                Session.LeftAudiogram = value;
                if (Session.LeftAudiogram != null)
                {
                    InSituAudiogramUsedLeft = Session.LeftAudiogram.UsingInSituCurves;
                }
            }
        }

        public IAudiogram HostRightAudiogram => Session?.HostRightAudiogram;

        public IAudiogram HostLeftAudiogram => Session?.HostLeftAudiogram;

        #endregion

        #region Fittingsession

        public CyveZo.Fuse3.Domain.Interfaces.IFittingDataFactory FittingDataFactory
        {
            get { return Session.FittingDataFactory; }
            set { Session.FittingDataFactory = value; }
        }

        public FittingMode Mode
        {
            // With no session the mode reads as New.
            get { return Session?.Mode ?? FittingMode.New; }
            set { Session.Mode = value; }
        }

        public FittingTypes FittingType
        {
            get { return Session.FittingType; }
            // The event fires only on a real change, carries the new value first and the old value
            // second, and is skipped when EventHandler is null.
            set
            {
                if (Session.FittingType != value)
                {
                    FittingTypes old = Session.FittingType;
                    Session.FittingType = value;
                    EventHandler?.RaiseFittingTypeChanged(this, new EventArgs<FittingTypes, FittingTypes>(value, old));
                }
            }
        }

        public bool IsNordicMarket
        {
            get { return Session.IsNordicMarket; }
            set { Session.IsNordicMarket = value; }
        }

        public bool ReadOnConnect
        {
            get { return Session.ReadOnConnect; }
            set { Session.ReadOnConnect = value; }
        }

        public string Notes
        {
            get { return Session.Notes; }
            set { Session.Notes = value; }
        }

        public string NotesSubject
        {
            get { return Session.NotesSubject; }
            set { Session.NotesSubject = value; }
        }

        public FuseAccessoriesCollection Accessories
        {
            get { return Session.Accessories; }
            set { Session.Accessories = value; }
        }

        public AidQuantities AidQuantity
        {
            get { return Session.AidQuantity; }
            set
            {
                // The task is not awaited, so the setter returns before the correction finishes
                // and its exceptions do not reach the caller. Session.SetAidQuantity runs before
                // the first await, so the new quantity is already stored when the setter returns.
                _ = SetBinauralCorrectionAsync(value);
            }
        }

        /// <summary>
        /// The log line reads AidQuantity from Session before the change, so it records old and new
        /// values. While a device is being read or the host is loading, applyTargetsToGains is
        /// forced to false, and the correction then runs without applying targets to gains.
        /// </summary>
        public async Task SetBinauralCorrectionAsync(AidQuantities newValue, bool applyTargetsToGains = true)
        {
            CyveZoLogger.Instance.Log("SetBinauralCorrection; AidQuantity = " + AidQuantity.ToString() +
                "; newValue = " + newValue.ToString() + "; applyTargetsToGains = " + applyTargetsToGains.ToString(),
                    Category.Info);

            if (Session.AidQuantity != newValue)
            {
                CyveZoLogger.Instance.Log(" IsReadingDevice = " + IsReadingDevice.ToString() + "; IsHostLoading = " + HostHandler.IsHostLoading.ToString(),
                    Category.Info);

                Session.SetAidQuantity(newValue);

                if (IsReadingDevice || HostHandler.IsHostLoading)
                {
                    applyTargetsToGains = false;
                }

                // The continuation may resume off the captured context, so code after this await
                // must not depend on running on the caller's thread.
                await ApplyBinauralCorrectionAsync(applyTargetsToGains).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public bool UseGainClamping
        {
            get
            {
                return Session.UseGainClamping;
            }
        }

        public bool IsGainClampingVisible
        {
            get { return Session.IsGainClampingVisible; }
        }

        public bool UseBoneConduction
        {
            get { return Session.UseBoneConduction; }
            set
            {
                if (Session.UseBoneConduction != value)
                {
                    Session.UseBoneConduction = value;
                    // Targets are regenerated without awaiting and only when the value changes;
                    // exceptions from that task are not observed here.
                    _ = ReGenerateTargetsAsync(false);
                }
            }
        }

        public bool IsEarToEarEnabled
        {
            get
            {
                // Reported as disabled whenever one side is connected and the other simulated,
                // whatever the session flag says.
                return Session.IsEarToEarEnabled && !OneSideConnectedOneSimmulated();
            }
        }

        public bool UseUCL
        {
            get { return Session.UseUCL; }
            set
            {
                if (Session.UseUCL != value)
                {
                    Session.UseUCL = value;
                    _ = ReGenerateTargetsAsync(false);
                }
            }
        }

        public CouplerTypes CouplerType
        {
            get { return Session.CouplerType; }
            set
            {
                if (Session.CouplerType != value)
                {
                    // The coupler configurations are re-populated only after a real change and
                    // only after Session holds the new type.
                    Session.SetCouplerType(value);
                    PopulateCouplerCorfigs();
                }
            }
        }

        public CouplerTypes GetCachedCouplerType()
        {
            return Session.CachedCouplerType;
        }

        /// <summary>
        /// Caching OES while CouplerType differs makes IsOESCouplerDirty, and so IsSessionDirty,
        /// report true.
        /// </summary>
        public void SetCachedCouplerType(CouplerTypes couplerType)
        {
            Session.CachedCouplerType = couplerType;
        }

        public StimulusTypes StimulusType
        {
            get
            {
                return Session.StimulusType;
            }
        }

        public async Task SetStimulusType(StimulusTypes value)
        {
            if (Session.StimulusType != value)
            {
                // The order matters: Session takes the new stimulus first, UpdateStimulusType then
                // works with it, and targets are updated last and awaited.
                Session.SetStimulusType(value);
                UpdateStimulusType();
                await HandleUpdatingTargets();
            }
        }


        public bool IsGainViewVisible
        {
            get
            {
                return Session.IsGainViewVisible;
            }
            set
            {
                if (Session.IsGainViewVisible != value)
                {
                    Session.IsGainViewVisible = value;
                }
            }
        }

        public bool DisplayVentOffsets
        {
            get
            {
                return Session.DisplayVentOffsets;
            }
            set
            {
                if (Session.DisplayVentOffsets != value)
                {
                    Session.DisplayVentOffsets = value;
                    // The current-program response notification is raised only on a real change,
                    // so re-assigning the same value sends nothing.
                    RaiseCurrentProgramResponseChanged();
                }
            }
        }

        public bool IsDisplayVentOffsetsEnabled
        {
            get
            {
                return Session.IsDisplayVentOffsetsEnabled;
            }
        }

        public bool IsDFSCalibrationCurveVisible
        {
            get
            {
                return Session.IsDFSCalibrationCurveVisible;
            }
            set
            {
                if (Session.IsDFSCalibrationCurveVisible != value)
                {
                    Session.IsDFSCalibrationCurveVisible = value;
                }
            }
        }

        public bool IsSpeechBananaVisible
        {
            get
            {
                return Session.IsSpeechBananaVisible;
            }
            set
            {
                if (Session.IsSpeechBananaVisible != value)
                {
                    Session.IsSpeechBananaVisible = value;
                }
            }
        }

        public PowerBands CurrentCurveConfiguration { get; set; }

        public bool WasTsg70dbWarningShown { get; set; }

        public bool IsBimodalFittingEnabled
        {
            get
            {
                return Session.IsBimodalFittingEnabled;
            }
            set
            {
                // Unlike the neighbouring setters, this one writes unconditionally, so Session
                // sees every assignment, including one that repeats the current value.
                Session.IsBimodalFittingEnabled = value;
            }
        }

        #region MaRIE
        /// <summary>
        /// Always false unless detectable receivers are supported. Binaural sessions need both ears
        /// on MaRIE, so left MaRIE with right Undefined gives false here even though
        /// HasMaRIEReceivers gives true; a monaural session checks only its active side.
        /// </summary>
        public bool UseMaRIEFeaturesAndRestrictions()
        {
            var useMaRIEFeaturesAndRestrictions = false;
            if (IsDetectableReceiverSupported)
            {
                if (IsBinaural)
                {
                    useMaRIEFeaturesAndRestrictions = UseMaRIEFeaturesAndRestrictionsForSide(EarSide.Left) && UseMaRIEFeaturesAndRestrictionsForSide(EarSide.Right);
                }
                else
                {
                    var side = GetActiveProductSide();
                    useMaRIEFeaturesAndRestrictions = UseMaRIEFeaturesAndRestrictionsForSide(side);
                }
            }

            return useMaRIEFeaturesAndRestrictions;
        }

        /// <summary>
        /// Binaural or None returns false; a single ear is true only when its current receiver type
        /// is MaRIE.
        /// </summary>
        public bool UseMaRIEFeaturesAndRestrictionsForSide(EarSide side)
        {
            if (side.IsMonaural())
            {
                var receiverType = GetReceiverData(side)?.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
                return receiverType == ReceiverType.MaRIE;
            }
            return false;
        }
        #endregion MaRIE

        public bool CanModifySession
        {
            // Backed by the _CanModifySession field of this handler rather than by Session.
            get => _CanModifySession;
            set => _CanModifySession = value;
        }

        public bool IsMonauralToBinaural
        {
            get { return Session.IsMonauralToBinaural; }
            set { Session.IsMonauralToBinaural = value; }
        }

        public TeleaudiologyStatus TeleaudiologyStatus
        {
            // With no session the status reads as UnknownState; the setter, by contrast, needs a
            // session.
            get => Session?.TeleaudiologyStatus ?? TeleaudiologyStatus.UnknownState;
            set
            {
                // The change event fires only when the status differs and carries the value just
                // stored in Session.
                if (Session.TeleaudiologyStatus != value)
                {
                    Session.TeleaudiologyStatus = value;
                    EventHandler.RaiseTeleaudiologyStatusChanged(this, Session.TeleaudiologyStatus);
                }
            }
        }

        #endregion
        #endregion
    }
}
