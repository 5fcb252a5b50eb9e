/*
 * Builds temporary active products for newly attached instruments on one or both ears and copies
 * the current session's settings onto them before the new devices replace the old ones.
 * CreateTempActiveProducts is the entry point. It suspends undo/redo and clears earlier temp
 * products, rebuilding fitting rules for mixed-platform or legacy transfers. It then records the
 * original fitting type and Tx side, classifies the transfer, creates a temp product per replaced
 * side, and derives the CROS, DNR and TSG flags. After that it updates binaural features, copies
 * session settings, and aligns programs, ear-to-ear soft-switching names and streamer names. The
 * results live in private fields that later steps and the public getters read, so those fields are
 * only meaningful after that call and until ClearTempProducts resets them.
 */
using DRANOZA.Fitting.Preferences;
using Newtonsoft.Json;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.HostData.FittingDataSerialization;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty.Interfaces;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPITransferSettingsHandler : FittingAPIBase, IFittingAPITransferSettingsHandler
    {
        #region Fields

        public const short _FREQ_8k = 8000;
        public const short _FREQ_6k = 6000;
        private const string _Palpatine6AlgoPackageName = "P6";
        private const int _TwoPowerBands = 2;
        private const short _TelecoilLoopId = 7;
        public const int _AccessoryUnpaired = 0;
        public const int _AccessoryInvalid = -1;

        /// <summary>
        /// Set on every CreateTempActiveProducts run from _SessionHandler.IsTsgRestricted over the
        /// new left and right products, where a side without a replacement is passed as null.
        /// </summary>
        private bool _SkipSessionTsgTransfer;
        /// <summary>
        /// Computed in InitializeTransferSettings and reset to NotMixedPlatform by
        /// ClearTempProducts; ClearLocalTempProductsAsync reads it before that reset to decide
        /// whether fitting rules must be rebuilt.
        /// </summary>
        private TransferSettingsType _TransferSettingsType;
        /// <summary>
        /// Flags of the sides that currently have a temp product: CreateTempProductIfNeeded
        /// includes a side once its product is built, and ClearTempProducts excludes the cleared
        /// sides.
        /// </summary>
        private EarSide _TempActiveProductSide;
        /// <summary>
        /// Temp products for the new devices; a side stays null when it was not replaced or no
        /// product was found for its id.
        /// </summary>
        private IActiveProduct _TempLeftActiveProduct;
        private IActiveProduct _TempRightActiveProduct;
        /// <summary>
        /// Filled by UpdateBinauralFeatures, so it holds a value only for runs where
        /// ShouldUpdateBinauralFeatures was true.
        /// </summary>
        private EarSide _ChangeBeastModeToAlternativeSide;
        /// <summary>
        /// Per-side snapshots of the session filled by InitializeTempSessionActiveProducts; they
        /// are the source of the settings copied to the temp products and the reference for the
        /// CROS, DNR and directionality checks.
        /// </summary>
        private IActiveProduct _TempLeftSessionActiveProduct;
        private IActiveProduct _TempRightSessionActiveProduct;
        /// <summary>
        /// Passed to TransferEarToEar: negated for the legacy sync call and as-is for the
        /// soft-switching names.
        /// </summary>
        private bool _NeedToTurnE2EOff;
        private bool _LegacyE2EAvailableButOff;
        private bool _DstDirectionalityRestrictions;
        private bool _SrcDirectionalityRestrictions;
        private FittingData _LegacyFittingData;
        /// <summary>
        /// Set in InitializeTransferSettings; together with the mixed-platform transfer types it
        /// triggers a fitting-rule reset when temp products are cleared.
        /// </summary>
        private bool _IsLegacyTransfer;
        private bool _IsMaRIEToNonMaRIETransfer;
        /// <summary>
        /// Recomputed in SetCrosTransferSettingsType on each run; when true, UpdateBinauralFeatures
        /// switches CROS/BiCROS mode off on the existing temp products.
        /// </summary>
        private bool _IsCrosToNonCrosTransfer;
        /// <summary>
        /// Transmitter side of the session before the transfer, compared with the current CROS Tx
        /// side to detect a Tx swap.
        /// </summary>
        private EarSide _OriginalSessionTxSide;
        private CrosTransferSettingsType _CrosTransferSettingsType;
        private FittingTypes _OriginalFittingType;
        /// <summary>
        /// Written only by IsNonCrosToCrosTransfer, and only when both resolved products support
        /// CROS.
        /// </summary>
        private EarSide _NewForcedCrosTxSide;
        private DNRTransfer _DNRTransferState;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IPreferenceService _PreferenceService;
        private readonly IUndoRedoService _UndoRedoService;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Each handler property re-reads FittingFramework on every access and casts to the
        /// concrete handler type, so it yields null when the framework is null or holds a different
        /// implementation.
        /// </summary>
        private FittingAPIProgramsHandler ProgramsHandler
        {
            get { return FittingFramework?.Programs as FittingAPIProgramsHandler; }
        }

        private FittingAPIFeaturesHandler FeaturesHandler
        {
            get { return FittingFramework?.Features as FittingAPIFeaturesHandler; }
        }

        private FittingAPISimulationHandler SimulationHandler
        {
            get { return FittingFramework?.Simulation as FittingAPISimulationHandler; }
        }

        private FittingAPIEarToEarHandler EarToEarHandler
        {
            get { return FittingFramework?.EarToEar as FittingAPIEarToEarHandler; }
        }

        private FittingAPIGainHandler GainHandler
        {
            get { return FittingFramework?.Gain as FittingAPIGainHandler; }
        }

        private FittingAPIDfsCalibrationHandler DfsHandler
        {
            get { return FittingFramework?.DfsCalibration as FittingAPIDfsCalibrationHandler; }
        }

        private FittingAPISatisfyHandler SatisfyHandler
        {
            get { return FittingFramework?.Satisfy as FittingAPISatisfyHandler; }
        }

        private FittingAPIFittingRuleHandler FittingRuleHandler
        {
            get { return FittingFramework?.FittingRuleHandler as FittingAPIFittingRuleHandler; }
        }

        private FittingAPICrosBiCrosHandler CrosHandler
        {
            get { return FittingFramework?.CrosBiCrosHandler as FittingAPICrosBiCrosHandler; }
        }

        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseHandler
        {
            get { return FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler; }
        }

        private FittingAPIConnectionHandler ConnectionHandler
        {
            get
            {
                return FittingFramework?.Connection as FittingAPIConnectionHandler;
            }
        }

        private FittingAPIPhysicalPropertiesHandler PhysicalPropertiesHandler
        {
            get { return FittingFramework?.PhysicalPropertiesHandler as FittingAPIPhysicalPropertiesHandler; }
        }

        /// <summary>
        /// Resolved once from DeviceManager in the constructor and kept for the lifetime of the
        /// handler.
        /// </summary>
        private IDevicePrograms DevicePrograms { get; set; }

        private IDeviceSession DeviceSession { get; set; }

        private IDeviceGains DeviceGains { get; set; }


        private readonly CultureInfo _EnglishCultureInfo = new CultureInfo("en-US");
        private readonly EVFTtoTSGHelper _EVFTtoTSGHelper = new EVFTtoTSGHelper();

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Device services are resolved before any argument check. The undo/redo service may end up
        /// null, which is why every use of it is null-conditional, while a null preference service
        /// or session handler throws ArgumentNullException.
        /// </summary>
        internal FittingAPITransferSettingsHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService, IFittingAPISessionPropertiesHandler sessionProperties) : base(fittingFrameworkAPI)
        {
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();

            DeviceSession = DeviceManager.Get<IDeviceSession>();

            DeviceGains = DeviceManager.Get<IDeviceGains>();

            _UndoRedoService = FittingFramework?.UndoRedoService;

            _PreferenceService = preferenceService ?? throw new ArgumentNullException("preferenceService");
            _SessionHandler = sessionProperties ?? throw new ArgumentNullException("sessionProperties");
        }

        #endregion Constructor

        #region Public

        /// <summary>
        /// Only a monaural side maps to a single product, so any side that fails IsMonaural returns
        /// null; a monaural side returns that side's temp product, itself null when that ear was
        /// not replaced.
        /// </summary>
        public IActiveProduct GetTempProduct(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            return side == EarSide.Right ? _TempRightActiveProduct : _TempLeftActiveProduct;
        }

        /// <summary>
        /// Same side rule as GetTempProduct, but returns the snapshot of the session product
        /// instead of the new device's product.
        /// </summary>
        public IActiveProduct GetTempSessionProduct(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            return side == EarSide.Right ? _TempRightSessionActiveProduct : _TempLeftSessionActiveProduct;
        }

        /// <summary>
        /// Looks up the session snapshot, not the new product. Any side other than Right, including
        /// a combined Left|Right value, falls into the left branch, and the result is null when no
        /// snapshot exists for that side.
        /// </summary>
        public FuseAccessoriesCollection GetAccessories(EarSide side)
        {
            var activeProduct = side == EarSide.Right ? _TempRightSessionActiveProduct as ActiveProduct : _TempLeftSessionActiveProduct as ActiveProduct;
            if (activeProduct != null)
            {
                // If the side doesn't have any accessories, use the default Session list.
                if (activeProduct.Accessories is null && Session.Accessories != null)
                {
                    return Session.Accessories;
                }
                return activeProduct.Accessories;
            }
            return null;
        }

        /// <summary>
        /// Gets which side has been modified in transfer, in which temp product was created.
        /// </summary>
        public EarSide GetTempActiveProductSide()
        {
            return _TempActiveProductSide;
        }

        /// <summary>
        /// Clear the current temp products, use this method only if you want to get rid of one side temp product.
        /// </summary>
        public void ClearTempProducts(EarSide side = EarSide.Left | EarSide.Right)
        {
            _TempActiveProductSide.Exclude(side);
            AccessoriesHandler.SessionAccessoriesStatus = AccessoriesStatus.NotSet;

            if (side.ContainsSide(EarSide.Right))
            {
                _TempRightActiveProduct = null;
                _TempRightSessionActiveProduct = null;
            }

            if (side.ContainsSide(EarSide.Left))
            {
                _TempLeftActiveProduct = null;
                _TempLeftSessionActiveProduct = null;
            }

            SetTransferSettingsType(TransferSettingsType.NotMixedPlatform);
        }

        /// <summary>
        /// Fitting rules must be reset before ClearTempProducts runs, because that call overwrites
        /// _TransferSettingsType and the reset decision depends on its current value.
        /// </summary>
        public async Task ClearLocalTempProductsAsync(EarSide side = EarSide.Left | EarSide.Right)
        {
            if(side.ContainsSide(EarSide.Right))
            {
                // Rules are rebuilt only for the two mixed-platform transfer types or a legacy
                // transfer; other transfers leave the session's fitting rules untouched.
                if(_TransferSettingsType == TransferSettingsType.DookuToPalpatineType || 
                    _TransferSettingsType == TransferSettingsType.PalpatineToDookuType || _IsLegacyTransfer)
                {
                    await ResetFittingRulesForSideAsync(EarSide.Right).ConfigureAwait(false);
                }
            }

            if(side.ContainsSide(EarSide.Left))
            {
                if(_TransferSettingsType == TransferSettingsType.DookuToPalpatineType || 
                    _TransferSettingsType == TransferSettingsType.PalpatineToDookuType || _IsLegacyTransfer)
                {
                    await ResetFittingRulesForSideAsync(EarSide.Left).ConfigureAwait(false);
                }
            }

            ClearTempProducts(side);
        }

        private void SetTransferSettingsType(TransferSettingsType transferSettingsType)
        {
            _TransferSettingsType = transferSettingsType;
        }

        /// <summary>
        /// Rebuilds the side's fitting rule from the session's current product. It clears the rule,
        /// restores the product's frequency set, creates the rule again, and regenerates targets
        /// when the session handler is the concrete FittingAPISessionPropertiesHandler.
        /// </summary>
        private async Task ResetFittingRulesForSideAsync(EarSide side)
        {
            var activeProduct = side == EarSide.Right ? Session.RightActiveProduct : Session.LeftActiveProduct;
            if (activeProduct != null && Session != null)
            {
                Session.FittingRuleManager.ClearFittingRule(side);
                // Falls back to FrequencySet.Basic when the session product has no product store.
                Session.FittingRuleManager.SetFrequencySet(side, activeProduct.ProductStore?.FrequencySet ?? FrequencySet.Basic);
                CreateFittingRule(side);
                
                if(_SessionHandler is FittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler)
                    await fittingAPISessionPropertiesHandler.ReGenerateTargetsAsync(true, false, false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Create a new active product based on the other side of a session.
        /// This product is a combination of a device and the current session properties, and can be updated by this class.
        /// </summary>
        /// <param name="rightDevice">Right side instrument extended information</param>
        /// <param name="rightId">Right instrument id</param>
        /// <param name="leftDevice">Left side instrument extended information</param>
        /// <param name="leftId">Left instrument id</param>
        /// <param name="originalFittingType">The fitting type of the original session</param>
        /// <param name="originalTxSide">The transmitter side of the original session</param>
        public async Task<CommunicationStatusMessage> CreateTempActiveProducts(IDeviceInformation rightDevice, string rightId, IDeviceInformation leftDevice, string leftId, FittingTypes originalFittingType = FittingTypes.Undefined, EarSide originalTxSide = EarSide.None,
            bool isTechnologyLevelChangedFromFitting = false, EarSide technologyLevelUpgradeSide = EarSide.None)
        {
            // Undo/redo stays suspended for the whole build, and every exit path resumes it: the
            // first catch resumes before rethrowing, and the finally block covers everything
            // after.
            _UndoRedoService?.Suspend(true);
            var status = CommunicationStatusMessage.Success;
            try
            {
                // Kept in its own try so a failure while clearing reaches the caller as an
                // exception instead of being turned into a status; at that point the TSG helper
                // has not been paused yet.
                await ClearLocalTempProductsAsync().ConfigureAwait(false);
            }
            catch
            {
                _UndoRedoService?.Resume();
                throw;
            }
            try
            {
                // Must run before the products are created, since it sets the original fitting
                // type, Tx side, transfer type, legacy flag and session snapshots that the later
                // steps read.
                InitializeTransferSettings(originalFittingType, originalTxSide, rightId, leftId);

                // Right is built before left, and each call returns null when its device is null,
                // when ShouldCreateTempProduct declines, or when the configuration manager has no
                // matching product.
                Product productRight = await CreateTempProductIfNeeded(rightDevice, rightId, EarSide.Right, 
                    isTechnologyLevelChangedFromFitting, technologyLevelUpgradeSide);
                Product productLeft = await CreateTempProductIfNeeded(leftDevice, leftId, EarSide.Left, 
                    isTechnologyLevelChangedFromFitting, technologyLevelUpgradeSide);

                // Only the freshly created products are passed, so an ear that was not replaced
                // arrives as null and the CROS checks fill it in from the session snapshot where
                // needed.
                SetCrosTransferSettingsType(productLeft, productRight);
                _DNRTransferState = GetDNRTransferState();
                _SkipSessionTsgTransfer = _SessionHandler.IsTsgRestricted(productLeft, productRight);

                // Runs when both ears were replaced, or when the session is binaural even if only
                // one ear was replaced, so UpdateBinauralFeatures must tolerate one null temp
                // product.
                if (ShouldUpdateBinauralFeatures())
                {
                    UpdateBinauralFeatures();
                }

                // Copies settings per side, only where both a temp product and a session snapshot
                // exist.
                await TransferSessionSettingsToTempProducts();

                //Synchronizing Control Program for Wireless Programs. Synchronize before transfer stream to programs will overrite stream parameters.
                if (_TempRightActiveProduct != null && _TempLeftActiveProduct != null && _TempRightActiveProduct.IsWireless)
                {
                    await SynchronizePrograms(_TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct);
                }

                // Computed from the session snapshots, so it describes the source fitting rather
                // than the new devices.
                _SrcDirectionalityRestrictions = HaveDirectionalityRestrictions(_TempRightSessionActiveProduct as ActiveProduct, _TempLeftSessionActiveProduct as ActiveProduct);

                if (ShouldSyncAccessoryPrograms(_TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct))
                {
                    await SynchAutoPhoneProgram(_TempRightActiveProduct, _TempLeftActiveProduct);
                }

                //Changing soft switching names to AuxLevel, this means the Fuse sliders will set aux level in that case
                if (_IsLegacyTransfer)
                {
                    TransferEarToEar.SetTempSyncForLegacyTransfer(EarToEarHandler, _TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct, !_NeedToTurnE2EOff);
                }

                // Called on every successful run, legacy or not; the legacy-only sync above must
                // come first because it receives the inverse of the same E2E flag.
                TransferEarToEar.SetTempSoftSwitchingNames(EarToEarHandler, _TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct, _NeedToTurnE2EOff, false);

                SynchronizeStreamerNamesIfNeeded();
            }
            catch (Exception ex)
            {
                status = CommunicationStatusMessage.TransferSettingsFailed;
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                // Pairs with TSGHelperPause in InitializeTransferSettings and runs on every
                // outcome of the main body, together with resuming undo/redo.
                FeaturesHandler.TSGHelperResume();
                _UndoRedoService?.Resume();
            }

            return status;
        }

        /// <summary>
        /// Stores the caller's original fitting data, classifies the transfer from the two device
        /// ids, takes the session snapshots, and pauses the TSG helper last.
        /// </summary>
        private void InitializeTransferSettings(FittingTypes originalFittingType, EarSide originalTxSide, string rightId, string leftId)
        {
            _OriginalFittingType = originalFittingType;
            _OriginalSessionTxSide = originalTxSide;
            _TransferSettingsType = GetTransferType(rightId, leftId);
            _IsLegacyTransfer = IsLegacyTransfer();

            InitializeTempSessionActiveProducts(rightId, leftId);
            FeaturesHandler.TSGHelperPause();
        }

        /// <summary>
        /// Looks up the product by device id and private label, attaches the device's current
        /// configuration to it, and builds the temp active product. The side is flagged only when a
        /// product was found, and the returned product is what the CROS, DNR and TSG checks later
        /// compare.
        /// </summary>
        private async Task<Product> CreateTempProductIfNeeded(IDeviceInformation device, string deviceId, EarSide side,
            bool isTechnologyLevelChangedFromFitting, EarSide technologyLevelUpgradeSide)
        {
            if (device != null && ShouldCreateTempProduct(side, deviceId, device))
            {
                var product = Session.ConfigMan.GetProduct(deviceId, device.PrivateLabel, false) as Product;
                if (product != null)
                {
                    product.CurrentDeviceConfig = device.CurrentConfiguration;
                    await CreateTempActiveProduct(side, product, isTechnologyLevelChangedFromFitting, technologyLevelUpgradeSide);
                    _TempActiveProductSide.Include(side);
                }
                return product;
            }
            return null;
        }

        private bool ShouldUpdateBinauralFeatures()
        {
            return (_TempRightActiveProduct != null && _TempLeftActiveProduct != null) || Session.IsBinaural;
        }

        /// <summary>
        /// Either temp product may be null here when only one ear of a binaural session was
        /// replaced; SetCrosBiCrosModeOff skips a null product.
        /// </summary>
        private void UpdateBinauralFeatures()
        {
            EarToEarHandler.UpdateTempProgramsFeatures(_TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct);
            SetE2EStatusOnTempProducts(_TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct);
            _ChangeBeastModeToAlternativeSide = ChangeBeastModeToAlternativeSide();

            if (_IsCrosToNonCrosTransfer)
            {
                SetCrosBiCrosModeOff(_TempRightActiveProduct);
                SetCrosBiCrosModeOff(_TempLeftActiveProduct);
            }
        }

        private void SetCrosBiCrosModeOff(IActiveProduct activeProduct)
        {
            if (activeProduct is not null)
            {
                activeProduct.CrosBiCrosMode = CrosBiCrosModes.Off;
            }
        }

        private async Task TransferSessionSettingsToTempProducts()
        {
            if (_TempRightActiveProduct != null && _TempRightSessionActiveProduct != null)
            {
                await TransferSessionSettingsToTemp(_TempRightSessionActiveProduct as ActiveProduct, _TempRightActiveProduct as ActiveProduct);
            }

            if (_TempLeftActiveProduct != null && _TempLeftSessionActiveProduct != null)
            {
                await TransferSessionSettingsToTemp(_TempLeftSessionActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct);
            }
        }

        /// <summary>
        /// Example: both session snapshots support DNR and the new left product does not, so the
        /// result is DNRtoNonDNRTransfer. If the session lacks DNR on either side and the new
        /// combination supports it on both, the result is NonDNRtoDNRTransfer; every other case
        /// gives None.
        /// </summary>
        private DNRTransfer GetDNRTransferState()
        {
            if(IsInSessionDNRSupported() && ((_TempLeftActiveProduct != null && !IsDNRSupported(_TempLeftActiveProduct)) || (_TempRightActiveProduct != null && !IsDNRSupported(_TempRightActiveProduct))))
            {
                return DNRTransfer.DNRtoNonDNRTransfer;
            }
            else if(!IsInSessionDNRSupported() && IsNewSessionDNRSupported())
            {
                return DNRTransfer.NonDNRtoDNRTransfer;
            }

            return DNRTransfer.None;
        }

        /// <summary>
        /// With one ear replaced, the new product is paired with the other ear's session snapshot,
        /// since that ear keeps its current device; with no temp product the answer is false.
        /// </summary>
        private bool IsNewSessionDNRSupported()
        {
            if(_TempLeftActiveProduct != null && _TempRightActiveProduct != null)
            {
                return IsDNRSupported(_TempLeftActiveProduct) && IsDNRSupported(_TempRightActiveProduct);
            }
            else if(_TempLeftActiveProduct != null)
            {
                return IsDNRSupported(_TempLeftActiveProduct) && IsDNRSupported(_TempRightSessionActiveProduct);
            }
            else if(_TempRightActiveProduct != null)
            {
                return IsDNRSupported(_TempRightActiveProduct) && IsDNRSupported(_TempLeftSessionActiveProduct);
            }

            return false;
        }

        private bool IsInSessionDNRSupported()
        {
            return IsDNRSupported(_TempLeftSessionActiveProduct) && IsDNRSupported(_TempRightSessionActiveProduct);
        }

        /// <summary>
        /// Null-safe: a missing product or product store counts as no DNR support.
        /// </summary>
        private bool IsDNRSupported(IActiveProduct activeProduct)
        {
            return activeProduct?.ProductStore?.IsDNRSupported == true;
        }

        /// <summary>
        /// For a binaural session the right ear's connection status stands in for both ears. Names
        /// are copied only when that status carries ShouldUseArcStreamerName.
        /// </summary>
        private void SynchronizeStreamerNamesIfNeeded()
        {
            EarSide side = _SessionHandler.GetActiveProductSide();
            EarSide currentSide = side.IsBinaural() ? EarSide.Right : side;
            bool isAllSessionInstrumentsBtParingTypeARC =
                _SessionHandler.GetInstrumentConnectionStatus(currentSide).HasFlag(InstrumentConnectionStatus.ShouldUseArcStreamerName);
            if (!isAllSessionInstrumentsBtParingTypeARC)
            {
                return;
            }
            if (side.IsMonaural())
            {
                SetStreamerNamesForSide(side);
            }
            else
            {
                SetStreamerNamesForSide(EarSide.Right);
                SetStreamerNamesForSide(EarSide.Left);
            }
        }

        /// <summary>
        /// The temp product gets the current session product's streamer names, which become null
        /// when the session has no product for that side; a side without a temp product is skipped.
        /// </summary>
        private void SetStreamerNamesForSide(EarSide side)
        {
            ActiveProduct product = side == EarSide.Right ? _TempRightActiveProduct as ActiveProduct : _TempLeftActiveProduct as ActiveProduct;
            ActiveProduct sessionActiveProduct = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
            if (product is not null)
            {
                product.StreamerNames = sessionActiveProduct?.StreamerNames;
            }
        }

        private void SetCrosTransferSettingsType(Product productLeft, Product productRight)
        {
            // The CROS-to-non-CROS and Tx-swap checks run only for an original CROS fitting with
            // at least one replaced side, or for a forced-CROS fitting. Otherwise only
            // non-CROS-to-CROS is considered, and if nothing matches, _CrosTransferSettingsType
            // keeps its default value.
            _IsCrosToNonCrosTransfer = false;
            _CrosTransferSettingsType = default(CrosTransferSettingsType);
            // An original eDoubleCros fitting counts only when at least one ear was replaced. A
            // forced-CROS source enters this branch even with no replacement.
            if ((_OriginalFittingType == FittingTypes.eDoubleCros && (productLeft != null || productRight != null)) || IsTransferFromForcedCrosFitting())
            {
                _IsCrosToNonCrosTransfer = IsCrosToNonCrosTransfer(productLeft, productRight);
                if(_IsCrosToNonCrosTransfer)
                {
                    _CrosTransferSettingsType = CrosTransferSettingsType.CrosToNonCros;
                    return;
                }

                if(IsCrosWithTxSwapTransfer(productLeft, productRight))
                {
                    _CrosTransferSettingsType = CrosTransferSettingsType.CrosToCrosWithTxSwap;
                    return;
                }
            }
            else if (IsNonCrosToCrosTransfer(productLeft, productRight))
            {
                _CrosTransferSettingsType = CrosTransferSettingsType.NonCrosToCros; 
            }
        }

        /// <summary>
        /// Checks if the transfer if from uni to bi hearing impaired devices while both instruments support Cros/BiCros.
        /// </summary>
        private bool IsCrosWithTxSwapTransfer(Product productLeft, Product productRight)
        {
            if(Session.FittingType == FittingTypes.eDoubleCros && (productLeft == null)!=(productRight == null))
            {
                var currentCrosBiCrosSide = CrosBiCrosHandler.TxSide;
                if (_OriginalSessionTxSide.IsMonaural() && currentCrosBiCrosSide.IsMonaural() &&
                    currentCrosBiCrosSide != _OriginalSessionTxSide &&
                    ((productLeft != null && productLeft.IsCrosBiCrosSupported) ||
                    (productRight != null && productRight.IsCrosBiCrosSupported)))
                {
                    return true;
                }
            }

            // From here on both ears must have been replaced and all four products must support
            // CROS/BiCROS; this also ensures the snapshot product stores are not dereferenced for
            // single-ear replacements.
            if (productLeft == null || productRight == null ||
                !productLeft.IsCrosBiCrosSupported || !productRight.IsCrosBiCrosSupported ||
                !_TempRightSessionActiveProduct.ProductStore.IsCrosBiCrosSupported ||
                !_TempLeftSessionActiveProduct.ProductStore.IsCrosBiCrosSupported)
            {
                return false;
            }

            //Only one side is supporting Cros, and the transfer is toward a side with a Tx supported device.
            if ((_TempRightSessionActiveProduct.ProductStore.IsCrosTxSupported ^ _TempLeftSessionActiveProduct.ProductStore.IsCrosTxSupported) &&
                (productRight.IsCrosTxSupported ^ productLeft.IsCrosTxSupported))
            {
                return ((productLeft.IsCrosTxSupported ^ _TempLeftSessionActiveProduct.ProductStore.IsCrosTxSupported) &&
                    (productRight.IsCrosTxSupported ^ _TempRightSessionActiveProduct.ProductStore.IsCrosTxSupported));
            }
            else if(_TempRightSessionActiveProduct.ProductStore.IsCrosTxSupported && _TempLeftSessionActiveProduct.ProductStore.IsCrosTxSupported
                && productRight.IsCrosTxSupported ^ productLeft.IsCrosTxSupported &&
                ((_TempRightSessionActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Transmitter && !productRight.IsCrosTxSupported) ||
                (_TempLeftSessionActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Transmitter && !productLeft.IsCrosTxSupported)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An ear that was not replaced is filled in from its session snapshot's product store. For
        /// example, with only the left replaced, the right comes from the right snapshot. The pair
        /// is then checked for CROS support, and the forced Tx side is recorded as a side effect
        /// when it passes.
        /// </summary>
        private bool IsNonCrosToCrosTransfer(Product productLeft, Product productRight)
        {
            if (productLeft == null && productRight == null) return false;

            if (!IsTransferFromNonCrosFitting()) return false;

            Product leftProduct = productLeft;
            Product rightProduct = productRight;

            if (leftProduct == null && _TempLeftSessionActiveProduct?.ProductStore != null)
            {
                leftProduct = _TempLeftSessionActiveProduct?.ProductStore as Product;
            }
            
            if (rightProduct == null && _TempRightSessionActiveProduct?.ProductStore != null)
            {
                rightProduct = _TempRightSessionActiveProduct?.ProductStore as Product;
            }

            if (leftProduct == null || rightProduct == null) return false;

            // Both new products support Tx with CROS mode Off, so the transfer is not treated as
            // moving into CROS.
            if(IsBothSidesNonCrosPP1Replacement()) return false;

            bool isCrosSupported = CrosHandler.AreCrosSupportedDevices(leftProduct, rightProduct);
            if (isCrosSupported)
            {
                _NewForcedCrosTxSide = CrosHandler.GetForcedCrosTxSide(leftProduct, rightProduct);
            }

            return isCrosSupported;
        }

        /// <summary>
        /// True only when both temp products exist, both support CROS Tx, and both have CROS/BiCROS
        /// mode Off.
        /// </summary>
        private bool IsBothSidesNonCrosPP1Replacement()
        {
            if (_TempLeftActiveProduct?.ProductStore?.IsCrosTxSupported == true && _TempLeftActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Off
                && _TempRightActiveProduct?.ProductStore?.IsCrosTxSupported == true && _TempRightActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Off)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// "true" if : transfer is to a session that is in process of defining its Cros/BiCros and it was before, or it is in process of defining monaural/binaural Cros
        ///which it was before.
        ///"false" otherwise (the transfer is to a non-forced-Cros fitting where that session doesn't have an in-process monaural Cros,
        ///or the transfer is to a forced cros fitting but the previous session doesn't have the some Cros properties in-process).
        /// </summary>
        private bool IsTransferFromNonCrosFitting()
        {
            return (!Session.IsBinaural) ||
                _OriginalFittingType != FittingTypes.eDoubleCros ||
                !_TempLeftSessionActiveProduct.ProductStore.IsCrosBiCrosSupported ||
                !_TempRightSessionActiveProduct.ProductStore.IsCrosBiCrosSupported ||
                (!_TempLeftSessionActiveProduct.ProductStore.IsCrosTxSupported && !_TempRightSessionActiveProduct.ProductStore.IsCrosTxSupported);
        }

        /// <summary>
        /// Gets the transmitter side that should be indicated in the first update to the Monaural Cros/BiCros page.
        /// In the default logic (e.g. transfers between Fuse users when one uses Cros and the other uses BiCros, Courier fittings etc.)
        /// the transmitter is taken from the previous session, but we need to override this (Cros Tx on both sides) when transferring
        /// from a forced cros fitting to a non-forced-cros fitting, so that we shouldn't mix up the Cros and BiCros sides at TX Selector in Cros/BiCros page.
        /// </summary>
        private EarSide GetOriginalTxSide()
        {
            if (IsTransferFromForcedCrosFitting())
            {
                if (_TempLeftSessionActiveProduct?.ProductStore?.IsCrosTxSupported != true && 
                    _TempRightSessionActiveProduct?.ProductStore?.IsCrosTxSupported != true)
                {
                    return EarSide.None;
                }

                return _TempLeftSessionActiveProduct?.ProductStore?.IsCrosTxSupported == true ? 
                    EarSide.Left : EarSide.Right;
            }
            else
            {
                return CrosHandler.TxSide;
            }
        }

        /// <summary>
        /// Decided from the session snapshots alone, so it reflects the fitting before the transfer
        /// and not the new devices.
        /// </summary>
        private bool IsTransferFromForcedCrosFitting()
        {
            return CrosHandler.IsCrosWithForcedTxSide(_TempLeftSessionActiveProduct, _TempRightSessionActiveProduct);
        }
        #endregion PrivateHelperMethods
    }
}
