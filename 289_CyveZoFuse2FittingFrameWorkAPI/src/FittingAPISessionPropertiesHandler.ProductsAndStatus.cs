using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.Fuse2.Common;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.XPlatform.Helpers;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Ratatosk.Core;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Proprietary;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Ratatosk.Fitting;
using Threading = System.Threading;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using Logger = CyveZo.Fuse3.Logging.CyveZoLogger;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Fitting API Session Properties Handler
    /// </summary>
    internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        #region Fields

        private readonly List<string> _NOVC_NOT_SUPPORTED_FEATURE_VALUES =
            new List<string>(new string[] { "Off", "VolumeControl", "VolumeControlEnv" });
        private readonly ActionHelper _SynchronizeHelper = new ActionHelper();
        private Task _UpdateSessionToCurrentMajorFWVersionInProgressTask = Task.CompletedTask;

        /// <summary>
        /// -1 is the initial value before any progress has been saved for the side.
        /// </summary>
        public int SavedLeftSatisfyProgress { get; set; } = -1;
        public int SavedRightSatisfyProgress { get; set; } = -1;
        public ConcurrentDictionary<CyveZo.XPlatform.Common.EarSide, CyveZo.XPlatform.Common.PowerBands> InstrumentTransferPowerBands { get; set; } = new ConcurrentDictionary<EarSide, XPlatform.Common.PowerBands>();

        private bool _CanModifySession = true;

        #endregion //Fields

        #region Properties

        #region CDI Protocol

        /// <summary>
        /// Gets the GMBrandName in session
        /// </summary>
        public string Brand
        {
            get { return Session.Brand; }
        }

        /// <summary>
        /// CDIProtocolTwo in session
        /// </summary>
        public bool IsDetectableReceiverSupported
        {
            get { return Session.IsDetectableReceiverSupported; }
        }
        #endregion //CDI Protocol                      

        /// <summary>
        /// Return the JALLERIX Version
        /// </summary>
        public string JALLERIXVersion { get; private set; }

        /// <summary>
        /// Gets TARunning flag
        /// </summary>
        public bool IsTAInSession => Session?.IsTAInSession ?? false;

        /// <summary>
        /// Gets RFTRunning flag
        /// </summary>
        public bool IsRFTInSession => Session?.IsRFTInSession ?? false;

        /// <summary>
        /// Gets and sets GpsState
        /// </summary>
        public GpsState GpsState
        {
            get { return Session?.GpsState ?? GpsState.NotDetermined; }
            set { Session.GpsState = value; }
        }

        /// <summary>
        /// Gets or sets the Dummy UI(Focus) program right
        /// </summary>
        public IDummyUIProgram RightDummyUIProgram { get; set; }

        /// <summary>
        /// Gets or sets the Dummy UI(Focus) program left
        /// </summary>
        public IDummyUIProgram LeftDummyUIProgram { get; set; }

        /// <summary>
        /// Gets value which indicates that Dummy program is active (Left or/and Right)
        /// </summary>
        public bool IsDummyProgramActive => RightDummyUIProgram?.IsActive == true || LeftDummyUIProgram?.IsActive == true;

        /// <summary>
        /// Gets or sets an indication of whether or not the client is in AutoFit
        /// </summary>
        public bool IsInAutoFit { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the FittingAPISessionPropertiesHandler class.
        /// </summary>
        /// <param name="fittingFrameworkAPI"></param>
        /// <param name="preferenceService"></param>
        internal FittingAPISessionPropertiesHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService) : base(fittingFrameworkAPI)
        {
            DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceConnect = DeviceManager.Get<IDeviceConnect>();
            DeviceDetect = DeviceManager.Get<IDeviceDetect>();
            DeviceUpdate = DeviceManager.Get<IDeviceUpdate>();
            DeviceMonitor = DeviceManager.Get<IDeviceMonitor>();
            
            _UndoRedoService = FittingFramework?.UndoRedoService;

            this._PreferenceService = preferenceService;          
            
            // Session must already exist when this handler is constructed, or this subscription
            // throws.
            Session.AudiogramChanged += Session_AudiogramChanged;
        }

        /// <summary>
        /// Determines whether a live assist session can be performed with the products in session.
        /// </summary>
        /// <returns>True if at least one wireless product is present, the host timestamp is set and every present product is disconnected, fitted and has a serial number.</returns>
        public bool CanPerformLiveAssist()
        {
            // At least one wireless product must be present. Two wired products, or none at all,
            // never allow live assist.
            if ((LeftActiveProduct == null || !LeftActiveProduct.IsWireless) && (RightActiveProduct == null || !RightActiveProduct.IsWireless))
            {
                return false;
            }

            // A missing timestamp, or one that converts to zero, counts as host data not yet
            // stored.
            DateTimeOffset? timestampHostData = HostHandler?.TimestampHostData;
            if (!timestampHostData.HasValue || timestampHostData.Value.ToUInt32() == 0u)
            {
                return false;
            }

            // Each present side must be disconnected, have a non-zero last fitted id and carry a
            // serial number. An absent side is skipped, so a single wireless ear is enough.
            if (LeftActiveProduct != null)
            {
                if (GetIsConnected(EarSide.Left) || GetLastFittedId(EarSide.Left) == 0u || string.IsNullOrEmpty(LeftActiveProduct.SerialNumber))
                {
                    return false;
                }
            }

            if (RightActiveProduct != null)
            {
                if (GetIsConnected(EarSide.Right) || GetLastFittedId(EarSide.Right) == 0u || string.IsNullOrEmpty(RightActiveProduct.SerialNumber))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the live assist toggle should be visible.
        /// </summary>
        /// <returns>True if live assist can be performed or all products in session are connected.</returns>
        public bool IsLiveAssistToggleVisible()
        {
            bool isVisible = CanPerformLiveAssist();
            // When live assist is not possible, the toggle still shows if every present product is
            // connected. With no products in session it stays hidden.
            if (!isVisible)
            {
                if (LeftActiveProduct != null && RightActiveProduct != null)
                {
                    isVisible = GetIsConnected(EarSide.Left) && GetIsConnected(EarSide.Right);
                }
                else if (RightActiveProduct != null)
                {
                    isVisible = GetIsConnected(EarSide.Right);
                }
                else if (LeftActiveProduct != null)
                {
                    isVisible = GetIsConnected(EarSide.Left);
                }
            }

            return isVisible;
        }

        /// <summary>
        /// Synchronize Wearing Side and FittingRule Side if in E2E and before saving to Client files. This call will block until complete.
        /// </summary>
        /// <returns></returns>
        public async Task SynchronizeE2EBeforeSave()
        {
            // Only binaural sessions in ear-to-ear mode, whether by flag or by fitting type, need
            // the final synchronization. Otherwise this returns at once.
            if (Session.IsBinaural && (IsEarToEarEnabled || FittingType == FittingTypes.EarToEar))
            {
                await EarToEarHandler.FinalProgrammingSynchronization();
            }
        }

        /// <summary>
        /// Initializes and readies the session handler for the fitting session.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // The session is initialized before its curve configuration is read, so the
            // configuration copied here reflects the initialized session.
            Session.InitializeSession();
            CurrentCurveConfiguration = Session.CurveConfiguration;

            //Reading the FittingApp version number and store it.
            Assembly executingAssembly = Assembly.GetEntryAssembly();
            
            // GetEntryAssembly can return null when the process is not started from a managed
            // entry point. In that case the version is empty.
            if (executingAssembly != null)
            {
                AssemblyName executingAssemblyName = executingAssembly.GetName();
                if (executingAssemblyName != null)
                {
                    // If the assembly name is null, JALLERIXVersion is left unchanged.
                    JALLERIXVersion = executingAssemblyName.Version.ToString();
                }
            }
            else
            {
                JALLERIXVersion = string.Empty;
            }          
        }

        /// <summary>
        /// This method retrieves the product from the active product in session or from the host if there is no active products.
        /// </summary>
        /// <param name="side">The side for which the product is to be retrieved.</param>
        /// <returns>The product from the active product in session or from the host if there is no active products.</returns>
        public IProduct GetProduct(EarSide side)
        {
            // Falls back to the host's fitted product when the session has no active product for
            // the side, or no session at all.
            return Session?.GetActiveProduct(side)?.ProductStore ?? HostHandler.GetFittedProduct(side);
        }

        /// <summary>
        /// Gets the Session Product. (For connected cases)
        /// </summary>
        /// <param name="side">The side for which the product is to be retrieved.</param>
        /// <returns>The IProduct associated with the side</returns>
        public IProduct GetSessionProduct(EarSide side)
        {
            return Session?.GetActiveProduct(side)?.ProductStore;
        }

        /// <summary>
        /// Retrieves the type of target rule in session or from host
        /// </summary>
        /// <returns>The type of target rule in session or from host</returns>
        public RulePrefValue GetTargetRule()
        {
            // Without a valid fitted product the host's stored rule is used instead of the
            // session's.
            var hasValidFittedProduct = HasValidFittedProduct();
            if (!hasValidFittedProduct)
            {
                return HostHandler.GetFittedTargetRule();
            }           

            return Session.TargetRule;
        }

        /// <summary>
        /// Retrieves the stimulus type (for target rule) in session or from host
        /// </summary>
        /// <returns>The stimulus type</returns>
        public StimulusTypes GetStimulusType()
        {
            // Same fallback as GetTargetRule: the host value is used when no valid fitted product
            // exists.
            var hasValidFittedProduct = HasValidFittedProduct();
            if (!hasValidFittedProduct)
            {
                return HostHandler.GetFittedStimulusType();
            }
            
            return StimulusType;
        }

        /// <summary>
        /// Gets the current Session Product.
        /// </summary>
        /// <param name="side">The side for which the product is to be retrieved.</param>
        /// <returns>Returns the IProduct attached with the specified side</returns>
        public IProduct GetCurrentSessionProduct(EarSide side)
        {
            return Session?.GetActiveProduct(side)?.ProductStore;
        }

        /// <summary>
        /// This method returns the Side of the current active product in session.
        /// </summary>
        /// <returns>The side EarSide.Left, EarSide.Right, or EarSide.Left|EarSide.Right.</returns>
        public EarSide GetActiveProductSide()
        {
            EarSide sideInSession = EarSide.None;

            if (Session?.RightActiveProduct != null)
            {
                sideInSession.Include(EarSide.Right);
            }
            if (Session?.LeftActiveProduct != null)
            {
                sideInSession.Include(EarSide.Left);
            }

            return sideInSession;
        }

        /// <summary>
        /// This method returns the Side of the current active product in session including the host Instrument.
        /// </summary>
        /// <returns>The side EarSide.Left, EarSide.Right, or EarSide.Left|EarSide.Right.</returns>
        public EarSide GetSessionOrHostProductSide()
        {
            // Combines the sides that have session products with the host's fitted side.
            return GetActiveProductSide().GetCombinedSide(HostHandler.GetFittedSide());
        }

        /// <summary>
        /// Sets the session product as simulated on the responsive side if the other side is connected
        /// </summary>
        /// <param name="side">The side that is responding</param>
        public void SetActiveProductsStateForSessionMisMatch(EarSide side)
        {
            // Acts only in a binaural session with at least one side connected and both active
            // products present. Otherwise it changes nothing and raises no event.
            if (Session.IsBinaural && Session.GetConnectedSide() != EarSide.None)
            {
                var leftActiveProduct = Session.GetActiveProduct(EarSide.Left) as ActiveProduct;
                var rightActiveProduct = Session.GetActiveProduct(EarSide.Right) as ActiveProduct;

                if (leftActiveProduct != null && rightActiveProduct != null)
                {
                    // The given side is the one marked Simulated and the opposite side is marked
                    // Connected. For Binaural, both sides become Mixed.
                    if (side == EarSide.Left)
                    {
                        SetActiveProductStateForSessionMisMatch(leftActiveProduct, false, false);
                        SetActiveProductStateForSessionMisMatch(rightActiveProduct, false, true);
                        SetConnectionStatusOnActiveProduct(leftActiveProduct, ActiveProductState.Simulated);
                        SetConnectionStatusOnActiveProduct(rightActiveProduct, ActiveProductState.Connected);
                    }
                    else if (side == EarSide.Right)
                    {
                        SetActiveProductStateForSessionMisMatch(leftActiveProduct, false, true);
                        SetActiveProductStateForSessionMisMatch(rightActiveProduct, false, false);
                        SetConnectionStatusOnActiveProduct(leftActiveProduct, ActiveProductState.Connected);
                        SetConnectionStatusOnActiveProduct(rightActiveProduct, ActiveProductState.Simulated);
                    }
                    else if (side == EarSide.Both)
                    {
                        // A side that was already Simulated keeps its distinct third argument when
                        // the session moves to Mixed.
                        if (leftActiveProduct.State == ActiveProductState.Simulated)
                        {
                            SetActiveProductStateForSessionMisMatch(leftActiveProduct, true, false);
                            SetActiveProductStateForSessionMisMatch(rightActiveProduct, true, true);
                        }
                        else if (rightActiveProduct.State == ActiveProductState.Simulated)
                        {
                            SetActiveProductStateForSessionMisMatch(leftActiveProduct, true, true);
                            SetActiveProductStateForSessionMisMatch(rightActiveProduct, true, false);
                        }
                        else
                        {
                            SetActiveProductStateForSessionMisMatch(leftActiveProduct, true, false);
                            SetActiveProductStateForSessionMisMatch(rightActiveProduct, true, false);
                        }
                        
                        SetConnectionStatusOnActiveProduct(leftActiveProduct, ActiveProductState.Mixed);
                        SetConnectionStatusOnActiveProduct(rightActiveProduct, ActiveProductState.Mixed);
                    }

                    // Undo/redo history is dropped while one side is simulated, so the undo
                    // history is empty in that state.
                    if (IsOneSideConnectedOneSideSimulated())
                    {
                        _UndoRedoService?.Clear();
                    }
                    EventHandler.RaiseConnectionStatusChangedEvent(this, EarSide.Both);
                }
            }
        }

        /// <summary>
        /// Resolves mis-aligned environment feature values against the environments supported by the product.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="environmentId"></param>
        /// <param name="feature"></param>
        internal void ReconcileFeatureValuesOrder(EarSide side, short environmentId, Feature feature)
        {
            // Nothing is done for no side, no feature, or fewer than two values, since zero or one
            // value has no order to fix.
            if (side == EarSide.None || feature?.FeatureValues == null || feature.FeatureValues.Count <= 1)
            {
                return;
            }

            // Any side other than Left, Binaural included, is looked up on the right product.
            IActiveProduct activeProduct = side == EarSide.Left ? this.LeftActiveProduct : this.RightActiveProduct;

            var supportedEnvironment = activeProduct?.SupportedEnvironments?.FirstOrDefault(env => env.EnvironmentID == environmentId);
            var envFeature = supportedEnvironment?.Features?.FirstOrDefault(x => x.FeatureID == feature.FeatureID);

            if (envFeature?.FeatureValues != null && envFeature.FeatureValues.Count == feature.FeatureValues.Count)
            {
                //Ensure similar ends of each list
                if (envFeature.FeatureValues.First().FeatureValueId == feature.FeatureValues.Last().FeatureValueId)
                {
                    // Each value is sorted by its position in the environment's list. A value the
                    // environment lacks gets IndexOf(null) = -1 and moves to the front. OrderBy is
                    // stable, so ties keep their relative order.
                    feature.FeatureValues = feature.FeatureValues.OrderBy(fv => envFeature.FeatureValues.IndexOf(envFeature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == fv.FeatureValueId))).ToList();
                }
            }
        }

        /// <summary>
        /// Returns the ActiveProduct coresponding SerialNumber.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public string GetSerialNumber(EarSide side)
        {
            string serialNumber = null;

            // With no active product, the serial number comes from the host's stored session
            // information and may be null.
            IActiveProduct activeProduct = Session.GetActiveProduct(side);
            if (activeProduct != null)
            {
                serialNumber = activeProduct.SerialNumber;
            }
            else
            {
                serialNumber = HostHandler.GetExistingSessionInformation(side).DeviceInformation?.SerialNumber;
            }

            return serialNumber;
        }

        /// <summary>
        /// Returns the ActiveProduct coresponding CDI Display Version.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public string GetCurrentCDIDisplayVersion(EarSide side)
        {
            // Empty string, not null, when no product is active on the side.
            string currentCDIVersion = string.Empty;
            IActiveProduct activeProduct = Session.GetActiveProduct(side);
            
            if (activeProduct != null)
            {
                currentCDIVersion = activeProduct.GetDisplayFirmwareVersion();
            }
            
            return currentCDIVersion;
        }

        /// <summary>
        /// Returns the ActiveProduct coresponding Highest FW Version Supported.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public Version GetHighestFWVersionSupported(EarSide side)
        {
            Version latestVersion = null;
            var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
            
            if (activeProduct != null)
            {
                latestVersion = activeProduct.ProductStore?.GetLatestCDIVersion();
            }

            return latestVersion;
        }

        /// <summary>
        /// Returns the ActiveProduct corresponding CrypticVersion string for the earside provided
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public Task<string> GetCrypticFirmwareVersion(EarSide side)
        {
            return DeviceUpdate.GetCrypticFirmwareVersionForConnectedDevice(side);
        }

        /// <summary>
        /// Returns the ActiveProduct corresponding CurrentCDIDisplayVersion.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public string GetProductVersion(EarSide side)
        {
            string productVersion = string.Empty;
            IActiveProduct activeProduct = Session.GetActiveProduct(side);
            
            if (activeProduct != null)
            {
                productVersion = activeProduct.GetDisplayFirmwareVersion();
            }

            return productVersion;
        }

        /// <summary>
        /// Sets DFS value to the recommended one if exists for each program, or to default value if setDefaultValue = true for each program
        /// </summary>
        /// <param name="side"></param>
        /// <param name="setDefaultValue"></param>
        public async Task SetDFSValueToRecommendedOnSide(EarSide side, bool setDefaultValue = false)
        {
            IActiveProduct activeProduct = side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;
            // A missing product, or one with no program list, returns early without raising the
            // recalculated event.
            if (activeProduct?.AllPrograms == null)
            {
                return;
            }
            foreach (var program in activeProduct.AllPrograms)
            {
                // The recommended value takes precedence. The program's default is used only when
                // no recommendation exists and the caller asked for defaults.
                FeatureValue recommendedDFSValue = DFSHelper.GetRecommendedDFSValue(activeProduct, program);
                if (recommendedDFSValue != null)
                {
                    await FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "DFS", recommendedDFSValue);
                }
                else if(setDefaultValue)
                {
                    // Only an enabled DFS feature supplies a default. A program without one is
                    // left unchanged.
                    FeatureValue defaultValue = program.Features.FirstOrDefault(f => f.FeatureID == "DFS" && f.Enabled)?.DefaultFeatureValue as FeatureValue;
                    if (defaultValue != null)
                    {
                        await FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "DFS", defaultValue);
                    }
                }
            }
            // Raised once after all programs are processed, even if no value was set. It is not
            // raised when the product or its programs are missing.
            EventHandler.RaiseDFSValueRecalculated(this, new EventArgs<EarSide>(side));
        }

        /// <summary>
        /// Returns a recommended DFS value according to the software
        /// </summary>
        /// <param name="program">Program instance</param>
        /// <returns>FeatureValue instance</returns>
        internal FeatureValue GetRecommendedDFSValue(IProgram program)
        {
            if(program == null)
            {
                return null;
            }
            IActiveProduct activeProduct = Session.GetActiveProduct(program.Side);
            return DFSHelper.GetRecommendedDFSValue(activeProduct, program);
        }

        /// <summary>
        /// This Method is used to Retrieve Firmware Data for the LoadedProduct for the given side
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public FirmwareUpdateData GetFirmwareUpdateData(EarSide side)
        {
            FirmwareUpdateData firmwareUpdateData = null;
            IActiveProduct activeProduct = Session.GetActiveProduct(side);
            
            if (activeProduct != null)
            {
                firmwareUpdateData = activeProduct.FirmwareUpdateData;
            }
            
            return firmwareUpdateData;
        }

        /// <summary>
        /// This method returns the NetworkAddress for the current device provided for a wireless connection.
        /// </summary>
        /// <param name="side">side the passed in device is using.</param>
        /// <returns></returns>
        public string GetNetworkAddress(EarSide side)
        {
            string networkAddress = null;

            var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct != null)
            {
                networkAddress = activeProduct.NetworkAddress;
            }
            
            return networkAddress;
        }

        /// <summary>
        /// This method returns the OtherNetworkAddress for the current device provided for a wireless binaural connection.
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public string GetOtherNetworkAddress(EarSide side)
        {
            string otherNetworkAddress = null;

            var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;

            if (activeProduct != null)
            {
                otherNetworkAddress = activeProduct.OtherNetworkAddress;
            }

            return otherNetworkAddress;
        }        
        
        /// <summary>
        /// Checks if the state of one of the side in the session is simulated.
        /// </summary>
        /// <returns>True if one of the product in the session is simulated and toher is connected.</returns>
        public bool IsOneSideConnectedOneSideSimulated()
        {
            bool isOneSideConnectedOneSideSimulated = false;
            if (this.Session != null && this.Session.RightActiveProduct != null && this.Session.LeftActiveProduct != null)
            {
                // This is true when either side is Simulated. It does not check that the other
                // side is Connected, and it is false unless both products exist.
                isOneSideConnectedOneSideSimulated = this.Session.RightActiveProduct.State == ActiveProductState.Simulated ||
                                                     this.Session.LeftActiveProduct.State == ActiveProductState.Simulated;
            }
            return isOneSideConnectedOneSideSimulated;
        }

        /// <summary>
        /// Removes the individual side fitting. 
        /// This is basically an Api wrapper for the DAL RemoveFitting
        /// </summary>
        /// <param name="side"></param>
        /// <param name="validateBinauralFeatures">Validate binaural features when removing one side fitting from binaural one.</param>
        /// <param name="removeHostTimeStamp">True to remove timestamp, false to leave it in place.</param>
        public async Task RemoveFittingForSideAsync(EarSide side, bool validateBinauralFeatures = false, bool removeHostTimeStamp = true, bool clearLoadedProductForSide = true)
        {
            if (side != EarSide.None)
            {
                // Failures are logged and swallowed, so callers never see an exception. The
                // finally block still resets status, raises ProductCleared and fixes the other
                // ear's program index, even when removal stopped partway.
                try
                {
                    // The side is disconnected before its instrument and device information are
                    // cleared, so nothing is still talking to the device while its state is torn
                    // down.
                    await ConnectionHandler.DisconnectAsync(side, true).ConfigureAwait(true);
                    await DeviceSession.ClearHearingInstrument(side).ConfigureAwait(true);

                    DeviceDetect.RemoveDeviceInformation(side);

                    // Any pending DFS calibration recommendation is dropped whenever any side is
                    // removed.
                    DfsHandler.IsDFSCalibrationRecommended = false;

                    if (Session != null)
                    {
                        Session.ClearActiveProducts(side);
                        Session.IsEarToEarEnabled = false;
                        ClearFittingRule(side);
                    }

                    // Binaural features are reset on the ear that stays. This only happens for a
                    // single-ear removal the caller asked to validate.
                    if (validateBinauralFeatures && side.IsMonaural())
                    {
                        //Reset binaural features. 
                        await ResetBinauralFeatures(side.ReturnOppositeSide());
                    }

                    // After one ear is removed from an ear-to-ear fitting, the session falls back
                    // to Binaural while any product remains.
                    if (this.FittingType == FittingTypes.EarToEar)
                    {
                        if (Session.RightActiveProduct != null || Session.LeftActiveProduct != null)
                        {
                            await SetSessionFittingType(FittingTypes.Bilateral).ConfigureAwait(true);
                        }
                    }
                    
                    // Clean up the hosted timestamp if no active products are connected
                    if (Session != null)
                    {
                        if (Session.RightActiveProduct == null && Session.LeftActiveProduct == null && removeHostTimeStamp)
                        {
                            Session.TimestampHostData = default;
                        }
                    }

                    DeviceInfoSpace.Reset(side);

                    if (clearLoadedProductForSide)
                    {
                        HostHandler.ClearLoadedProductForSide(side);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogException(ex);
                }
                finally
                {
                    ResetInstrumentStatus(side);
                    this.CheckBinauralEnvironmentProgrammedStatus();
                    EventHandler.RaiseProductCleared(this, new EventArgs<EarSide>(side));
                    // Only a single-ear removal touches the remaining ear; a binaural removal
                    // leaves nothing to sanitize.
                    if (side.IsMonaural())
                    {
                        SanitizeOtherSideData(side.ReturnOppositeSide());
                    }
                }
            }            
        }

        /// <summary>
        /// A method that caches the SN of each active product. In case the user starts Restore to
        /// Factory settings the session is empty and we cannot read the required values off the devices.
        /// </summary>
        public void CacheRestoreToFactorySettingsValues()
        {
            // Values are captured now because after a restore to factory settings the session is
            // empty and the devices cannot supply them. A missing product caches null, or false
            // for the LED flag.
            CachedWirelessConnectionSNLeft = LeftActiveProduct?.SerialNumber;
            CachedWirelessConnectionSNRight = RightActiveProduct?.SerialNumber;
            CachedAuthenticationTokenLeft = LeftActiveProduct?.ConnectionAuthenticationToken;
            CachedAuthenticationTokenRight = RightActiveProduct?.ConnectionAuthenticationToken;
            CachedLedStatusLeft = LeftActiveProduct?.ProductStore?.IsLedSupported ?? default;
            CachedLedStatusRight = RightActiveProduct?.ProductStore?.IsLedSupported ?? default;
        }

        /// <summary>
        /// Determines if the product is a CIC-Wireless product
        /// </summary>
        /// <param name="prod"></param>
        /// <returns></returns>
        public bool IsCICWireless(IProduct prod)
        {
            return Session.ConfigMan.IsCICWireless(prod);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reinitializes the monaural state.
        /// </summary>
        /// <param name="side">Defines the side.</param>
        private void SanitizeOtherSideData(EarSide side)
        {
            int CurrentProgramIndex = GetCurrentProgramIndex(side);
            // A current program index of zero or below is treated as invalid and replaced with
            // program 1.
            if (CurrentProgramIndex <= 0)
            {
                SetCurrentProgramIndex(side, 1);
            }
        }

        /// <summary>
        /// Clears FittingRule in Session based on EarSide
        /// </summary>
        /// <param name="side"></param>
        private void ClearFittingRule(EarSide side)
        {
            // Both checks run separately, so a Binaural side clears the rules for both ears.
            if (CyveZo.XPlatform.Common.EarSideExtentions.ContainsSide(side, EarSide.Left))
            {
                Session.FittingRuleManager.ClearFittingRule(EarSide.Left);
            }
            if (side.ContainsSide(EarSide.Right))
            {
                Session.FittingRuleManager.ClearFittingRule(EarSide.Right);
            }
        }

        /// <summary>
        /// Gets the current instrument status
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public InstrumentStatus GetInstrumentStatus(EarSide side)
        {
            // Binaural and None have no single status, so None is returned for them.
            if (!side.IsMonaural())
            {
                return InstrumentStatus.OK;
            }

            return side == EarSide.Right ? Session.RightInstrumentStatus : Session.LeftInstrumentStatus;
        }

        /// <summary>
        /// Clears the specified instrument status if it exists
        /// </summary>
        /// <param name="side"></param>
        /// <param name="clearStatus"></param>
        public void ClearInstrumentStatus(EarSide side, InstrumentStatus clearStatus)
        {
            //This function should be called for monaural states only
            if (side.IsMonaural())
            {
                var currentStatus = GetInstrumentStatus(side);

                // HasFlag is true only when every bit of clearStatus is set, so the XOR below
                // always removes those bits and never adds any. A zero clearStatus passes the
                // check and changes nothing.
                if (currentStatus.HasFlag(clearStatus))
                {
                    currentStatus ^= clearStatus;

                    if (side.ContainsSide(EarSide.Right))
                    {
                        Session.RightInstrumentStatus = currentStatus;
                    }

                    if (side.ContainsSide(EarSide.Left))
                    {
                        Session.LeftInstrumentStatus = currentStatus;
                    }
                }
            }

            // Runs even when the side is not monaural and nothing was changed.
            UpdateCanReadDevice();
        }

        /// <summary>
        /// Sets the specified instrument status if it doesn't exist
        /// </summary>
        /// <param name="side"></param>
        /// <param name="setStatus"></param>
        public void SetInstrumentStatus(EarSide side, InstrumentStatus setStatus)
        {
            //This function should be called for monaural states only
            if (side.IsMonaural())
            {
                var currentStatus = GetInstrumentStatus(side);

                // Bits are only ever added here. An already-set status is left as is, but
                // UpdateCanReadDevice still runs.
                if (!currentStatus.HasFlag(setStatus))
                {
                    currentStatus |= setStatus;

                    if (side.ContainsSide(EarSide.Right))
                    {
                        Session.RightInstrumentStatus = currentStatus;
                    }

                    if (side.ContainsSide(EarSide.Left))
                    {
                        Session.LeftInstrumentStatus = currentStatus;
                    }
                }
            }
            UpdateCanReadDevice();
        }

        /// <summary>
        /// Clears all INSTRUMENT STATUS
        /// </summary>
        /// <param name="side"></param>
        /// <remarks>
        /// For reconfiguration, we need to initialize the instrument status to nothing to completely reread the device.
        /// </remarks>
        public void ResetInstrumentStatus(EarSide side)
        {
            //its possible cleanup has already run and Session is null.
            if (Session != null)
            {
                if (side.ContainsSide(EarSide.Right) && CanResetInstrumentStatus(EarSide.Right))
                {
                    Session.RightInstrumentStatus = InstrumentStatus.OK;
                }

                if (side.ContainsSide(EarSide.Left) && CanResetInstrumentStatus(EarSide.Left))
                {
                    Session.LeftInstrumentStatus = InstrumentStatus.OK;
                }

                UpdateCanReadDevice();
            }
        }

        /// <summary>
        /// This method checks if a InstrumentStatus can be reset depending upon the current Reconfiguration State
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private bool CanResetInstrumentStatus(EarSide side)
        {
            // A side is reset unless it is being reconfigured and asked to preserve its fresh
            // state. Non-monaural sides are never reset.
            return (side.IsMonaural() && (!ReconfigureHandler.GetIsReconfiguring(side) || !ReconfigureHandler.PreserveFreshState(side)));
        }

        /// <summary>
        /// Gets the instrument connection status by side
        /// </summary>
        /// <param name="earSide"></param>
        /// <remarks>
        /// We only support monaural states at the moment
        /// </remarks>
        public InstrumentConnectionStatus GetInstrumentConnectionStatus(EarSide earSide)
        {
            var currentSatus = InstrumentConnectionStatus.None;

            // A side that has never had a status recorded reads as None.
            if (Session != null && earSide.IsMonaural())
            {
                if (Session.InstrumentsConnectionStatus?.ContainsKey(earSide) ?? false)
                {
                    currentSatus = Session.InstrumentsConnectionStatus[earSide];
                }
            }
            return currentSatus;
        }

        /// <summary>
        /// Sets the instrument connection status
        /// </summary>
        /// <param name="side"></param>
        /// <param name="setStatus"></param>
        public void SetInstrumentConnectionStatus(EarSide side, InstrumentConnectionStatus setStatus)
        {
            //Need to assign the same connected status to both
            if (side != EarSide.None)
            {
                // Binaural is split into two single-side calls, so both ears always receive the
                // same status.
                if (side.IsBinaural())
                {
                    SetInstrumentConnectionStatus(EarSide.Right, setStatus);
                    SetInstrumentConnectionStatus(EarSide.Left, setStatus);
                }
                else
                {
                    var currentStatus = GetInstrumentConnectionStatus(side);

                    // Status bits accumulate by OR and are never removed by this method. A first
                    // status for a side adds a new dictionary entry.
                    if (!currentStatus.HasFlag(setStatus) && Session != null)
                    {
                        currentStatus |= setStatus;

                        if (Session.InstrumentsConnectionStatus.ContainsKey(side))
                        {
                            Session.InstrumentsConnectionStatus[side] = currentStatus;
                        }
                        else
                        {
                            Session.InstrumentsConnectionStatus.Add(side, currentStatus);
                        }
                        
                    }
                }
            }
        }

        internal void ProcessExtendedBandwidthCurve(EarSide side, DomainCurve curve)
        {
            // The curve is processed only for devices whose extended bandwidth is defeatured.
            // Other devices pass through untouched.
            if (DeviceWithDefeaturedExtendedBandwidth(side))
            {
                GetDefeaturedExtendedBandwidthCurve(curve);
            }
        }
        #endregion //Private Methods

    }
}
