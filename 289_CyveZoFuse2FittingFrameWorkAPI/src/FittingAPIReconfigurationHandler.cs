/*
 * Changes the device configuration (receiver or tube setup) of the left and/or right active
 * product, pushes it to the connected instruments and then refreshes every value that depends on
 * it. Reconfigure drives the flow: it writes the new configuration key into each side's main
 * program and asks the device layer to reconfigure. It then reads UI calibration back and
 * recomputes coupler configs, compression mode, MaRIE features, gains and MPO, before saving to
 * host and doing final programming. The reconfiguring and preserve-fresh-state flags are shared
 * state set inside Reconfigure and cleared in its finally block, so GetIsReconfiguring and
 * PreserveFreshState report true only while a Reconfigure call is in progress. The class also
 * recommends a receiver configuration from the air-conduction audiogram, using averaged thresholds
 * at fixed frequencies and a high-frequency slope, with separate rules for receiver-in-the-ear and
 * behind-the-ear form factors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    ///     Handles Product related transaction that deal with 
    ///     re-configuring and setting/retrieving values based on re-configuration.
    /// </summary>
    internal class FittingAPIReconfigurationHandler : FittingAPIBase, IFittingAPIReconfigurationHandler
    {
        /// <summary>
        /// In GetRIERecommendation a mid-and-high average at or above this value selects Receiver2;
        /// below it, combined with a low average above 49, Receiver3 is chosen instead.
        /// </summary>
        const int HIGH_FREQ_MAX = 100;
        /// <summary>
        /// Used only in the power BTE / HeraOmnia branch of GetBTERecommendation: either average
        /// strictly above this value picks the Receiver2/Receiver0 list, otherwise the
        /// Receiver3/Tube0 list.
        /// </summary>
        const int HIGH_POWER_OPEN_CUTOFF = 84;

        /// <summary>
        /// Device-layer services, resolved once from DeviceManager in the constructor and not
        /// reassigned afterwards.
        /// </summary>
        private IDeviceReconfigure DeviceReconfigure { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceConnect DeviceConnect { get; set; }
        private IDeviceMonitor DeviceMonitor { get; set; }
        private IDeviceSession DeviceSession { get; set; }
        private IDeviceGains DeviceGains { get; set; }

        /// <summary>
        /// Set by Reconfigure for each side where both the new product and the session's active
        /// product are non-null; cleared by ResetIsReconfiguring at the start and in the finally
        /// block.
        /// </summary>
        private bool IsReconfiguringLeft { get; set; }
        private bool IsReconfiguringRight { get; set; }
        /// <summary>
        /// True only when there is no saved session, the side is being reconfigured and
        /// LockUnlockHandler reports it fresh; read through PreserveFreshState.
        /// </summary>
        private bool PreserveFreshStateForLeft { get; set; }
        private bool PreserveFreshStateForRight { get; set; }

        /// <summary>
        /// These accessors resolve through FittingFramework on every access; they are null when
        /// FittingFramework is null, and the "as" casts also give null when the handler is not of
        /// that concrete type.
        /// </summary>
        private FittingAPISessionPropertiesHandler SessionsHandler => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;
        private FittingAPIProgramsHandler ProgramsHandler => FittingFramework?.Programs as FittingAPIProgramsHandler;
        private IFittingAPIDeviceSaveHandler SaveHandler => FittingFramework?.DeviceSave;
        private IFittingAPIDfsCalibrationHandler DfsHandler => FittingFramework?.DfsCalibration;
        private IFittingAPIConnectionHandler ConnectionHandler => FittingFramework?.Connection;
        private CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler SessionProperties => FittingFramework?.SessionProperties;
        private CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features;
        private IFittingAPIConnectionValidation ConnectionValidation => FittingFramework?.ConnectionValidation;
        private FittingAPIGainHandler GainHandler => FittingFramework?.Gain as FittingAPIGainHandler;
        private FittingAPILockUnlockHandler LockUnlockHandler => FittingFramework?.LockUnlockHandler as FittingAPILockUnlockHandler;

        #region [ Constructor ]

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fittingFrameworkAPI">FittingFramework</param>
        internal FittingAPIReconfigurationHandler(FittingFrameWorkAPI fittingFrameworkAPI)
            : base(fittingFrameworkAPI)
        {
            DeviceReconfigure = DeviceManager.Get<IDeviceReconfigure>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceConnect = DeviceManager.Get<IDeviceConnect>();
            DeviceMonitor = DeviceManager.Get<IDeviceMonitor>();
            DeviceGains = DeviceManager.Get<IDeviceGains>();
            DeviceSession = DeviceManager.Get<IDeviceSession>();

        }
        #endregion

        #region [ Transaction Method ]

        /// <summary>
        /// Runs final programming with host/instrument timestamp synchronization and fresh state
        /// preserved, but without saving lock/unlock data. Any exception is logged and reported as
        /// SynchronizeError.
        /// </summary>
        public async Task<CommunicationStatusMessage> SaveToInstrumentsKeepFresh()
        {
            var result = CommunicationStatusMessage.Success;

            try
            {
                // Constant false, passed through as the saveLockUnlockData argument below.
                const bool crossFadeInputLevels = false;

                result = await SaveHandler.DoFinalProgrammingOnInstruments(
                             synchronizeHostAndHiTimeStamps: true,
                             saveLockUnlockData: crossFadeInputLevels,
                             needsPreserveFreshState: true).ConfigureAwait(false);

                // Only SynchronizeError skips the directionality sync; every other status, success
                // or not, still allows it when detectable receivers are supported.
                if (result != CommunicationStatusMessage.SynchronizeError)
                {
                    if (Session.IsDetectableReceiverSupported)
                        await ProgramsHandler.SyncDirectionalityValuesToReceiverType();
                }
            }
            catch (Exception exc)
            {
                result = CommunicationStatusMessage.SynchronizeError;
                CyveZoLogger.Instance.LogException(exc);
            }

            return result;
        }

        #region [ Reconfiguration Methods ]
        /// <summary>
        /// Applies the reconfigure configuration of each given product to its side, then rereads
        /// calibration, refreshes dependent values and saves. A null product, or a side with no
        /// active product, leaves that side untouched. Returns Success only when the device
        /// reconfigure, program start and all following steps ran without a failure or exception.
        /// </summary>
        public async Task<CommunicationStatusMessage> Reconfigure(IProduct rightProduct, IProduct leftProduct, bool updateCompressionMode = true, EarSide addedSide = EarSide.None)
        {
            var reconfigureSucceeded = true;
            try
            {
                // Clears flags first so they describe only this call.
                ResetIsReconfiguring();
                // Defaults are only placeholders; a side left at the default is never passed to
                // UpdateConfigurationRelatedValues because the same null checks guard that call.
                DeviceConfiguration previousLeftConfiguration = default(DeviceConfiguration);
                DeviceConfiguration previousRightConfiguration = default(DeviceConfiguration);
                if (leftProduct != null && Session.LeftActiveProduct != null)
                {
                    IsReconfiguringLeft = true;
                    // The old configuration is captured before UpdateConfigurationValues calls
                    // SetCurrentConfig, so later steps can compare old against new, e.g. leaving
                    // MaRIE triggers the init-free reset.
                    previousLeftConfiguration = Session.LeftActiveProduct.CurrentConfig;
                    UpdateConfigurationValues(EarSide.Left, leftProduct, false);
                }
                if (rightProduct != null && Session.RightActiveProduct != null)
                {
                    IsReconfiguringRight = true;
                    previousRightConfiguration = Session.RightActiveProduct.CurrentConfig;
                    UpdateConfigurationValues(EarSide.Right, rightProduct, false);
                }

                // Captured before reconfiguring; this side is used for the calibration read and
                // for the disconnect on failure.
                var sideConnected = DeviceConnect.ConnectedSide;
                // With detectable receivers supported the device-layer reconfigure is skipped and
                // reconfigureSucceeded stays true.
                if(!Session.IsDetectableReceiverSupported)
                {
                    reconfigureSucceeded = await DeviceReconfigure.ReconfigureAsync(rightProduct, leftProduct);
                }
                
                if (reconfigureSucceeded)
                {
                    // The result now reflects whether programs could be started; the per-side
                    // updates below run either way, but a false result skips the save and
                    // disconnects instead.
                    reconfigureSucceeded = await ReadUICalibrationFromDevicesToActiveProduct(sideConnected);
                    if (leftProduct != null && Session.LeftActiveProduct != null)
                    {
                        await UpdateConfigurationRelatedValues(EarSide.Left, previousLeftConfiguration, updateCompressionMode);
                        EventHandler.RaiseProductActivated(this, new EventArgs<EarSide>(EarSide.Left));
                    }
                    if (rightProduct != null && Session.RightActiveProduct != null)
                    {
                        await UpdateConfigurationRelatedValues(EarSide.Right, previousRightConfiguration, updateCompressionMode);
                        EventHandler.RaiseProductActivated(this, new EventArgs<EarSide>(EarSide.Right));
                    }
                    // Only when the session is going from monaural to binaural; addedSide tells
                    // the gain handler which side was added.
                    if (Session?.IsMonauralToBinaural == true)
                    {
                        await GainHandler.HandleCompressionModeMonauralToBinaural(addedSide);
                    }
                    if (reconfigureSucceeded)
                    {
                        var timestamp = DateTimeOffset.Parse(DateTimeOffset.UtcNow.ToString());

                        // Host save happens only if fitting data already exists; the same flag
                        // decides whether fresh state may be preserved below.
                        var hasSavedSession = await HostHandler.HasFittingData;
                        if (hasSavedSession)
                        {
                            // The timestamp is assigned here and setTimeStamp: false is passed, so
                            // SaveToHost keeps this value instead of stamping its own.
                            HostHandler.TimestampSave = timestamp;
                            await HostHandler.SaveToHost(Session.HasCloudSession(), setTimeStamp: false);
                        }

                        // Becomes false when either side is native and lock/unlock is supported;
                        // it is passed in the position of the saveLockUnlockData argument of
                        // DoFinalProgrammingOnInstruments.
                        bool performSync = true;
                        if (LockUnlockHandler.IsInstrumentNative(EarSide.Right) || LockUnlockHandler.IsInstrumentNative(EarSide.Left))
                        {
                            bool flagLockUnlock = LockUnlockHandler.IsLockUnlockSupported;
                            if (flagLockUnlock)
                            {
                                performSync = false;
                            }
                        }
                       
                        // Example: no saved session, only the left side reconfigured and fresh
                        // gives left true, right false, so preserveFreshState is true for the
                        // final programming.
                        PreserveFreshStateForLeft = !hasSavedSession && IsReconfiguringLeft && this.IsFreshInstrument(EarSide.Left);
                        PreserveFreshStateForRight = !hasSavedSession && IsReconfiguringRight && this.IsFreshInstrument(EarSide.Right);

                        var preserveFreshState = PreserveFreshStateForLeft || PreserveFreshStateForRight;
                        
                        await SaveHandler.DoFinalProgrammingOnInstruments(true, performSync, preserveFreshState);
                        if (Session.IsDetectableReceiverSupported)
                            await ProgramsHandler.SyncDirectionalityValuesToReceiverType();

                        await SessionProperties.SaveFittedDisplayOnConnectPlusProducts();
                    }
                    else
                    {
                        // Disconnects the side captured before the reconfigure started.
                        await ConnectionHandler.DisconnectAsync(sideConnected, true, false, true, false);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception turns the outcome into SynchronizeError after logging.
                reconfigureSucceeded = false;
                CyveZoLogger.Instance.LogException(exc);
            }
            finally
            {
                // Runs on success, failure and exception alike: session properties are
                // resynchronized and all reconfiguring flags cleared.
                await SessionProperties.SynchronizeWithDevice();
                ResetIsReconfiguring();
            }

            return reconfigureSucceeded ? CommunicationStatusMessage.Success : CommunicationStatusMessage.SynchronizeError;
        }
		
		/// <summary>
		/// Related values are updated even when the read failed; the returned value is only the
		/// read result.
		/// </summary>
		public async Task<bool> ReadUICalibrationDataAndUpdateRelatedValues(EarSide side)
		{
			bool success = await this.ReadUICalibrationFromDevicesToActiveProduct(side);
			await this.UpdateUICalibrationRelatedValues(side);
			return success;
		}
		
        /// <summary>
        /// Starts programs on the given side at the current right/left program indexes; calibration
        /// is read per contained side only if that start succeeds. The return value is the start
        /// result, not the outcome of the reads.
        /// </summary>
        public async Task<bool> ReadUICalibrationFromDevicesToActiveProduct(EarSide side)
        {
            bool success = false;
            success = await DevicePrograms.StartProgramsAsync(side, CurrentRightProgramIndex, CurrentLeftProgramIndex);
            if (success)
            {
                if (side.ContainsSide(EarSide.Left))
                {
                    await ReadUICalibrationData(EarSide.Left);
                }
                if (side.ContainsSide(EarSide.Right))
                {
                    await ReadUICalibrationData(EarSide.Right);
                }
            }
            return success;
        }

        /// <summary>
        /// Works for a single side only, and only when that side has an ActiveProduct and is
        /// connected. A null result from the device leaves the product's existing calibration data
        /// unchanged.
        /// </summary>
        private async Task ReadUICalibrationData(EarSide side)
        {
            if (side.IsMonaural())
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null && DeviceConnect.ConnectedSide.ContainsSide(side))
                {
                    int currentProgramIndex = GetCurrentProgramIndex(side);
                    await DeviceReconfigure.ReadUICalibrationFromDevicesAsync(side, currentProgramIndex).ConfigureAwait(false);
                    double[,] uiCalibrationData = DeviceReconfigure.GetUICalibrationData(side);
                    if (uiCalibrationData != null)
                    {
                        ap.UICalibrationData = uiCalibrationData.ConvertData();
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes each contained side concurrently via Task.WhenAll; for EarSide.None the list is
        /// empty and the returned task completes at once.
        /// </summary>
        public Task WriteUICalibrationFromActiveProductToSimulatedDevices(EarSide side)
        {
            var tasks = new List<Task>();

            if (side.ContainsSide(EarSide.Left))
            {
                tasks.Add(WriteUICalibrationData(EarSide.Left));
            }

            if (side.ContainsSide(EarSide.Right))
            {
                tasks.Add(WriteUICalibrationData(EarSide.Right));
            }

            return Task.WhenAll(tasks);
        }

        /// <summary>
        /// Only for sides that are not connected and already hold calibration data: the data is set
        /// as the "UICalibrationData" instrument feature, then written to the instrument.
        /// </summary>
        private async Task WriteUICalibrationData(EarSide side)
        {
            if (side.IsMonaural())
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap?.UICalibrationData != null && !DeviceConnect.ConnectedSide.ContainsSide(side))
                {
                    double[,] uiCalibrationData = ap.UICalibrationData.ConvertData();
                    FeaturesHandler.SetInstrumentFeature(ap.EarSide, "UICalibrationData", uiCalibrationData, false);
                    await DeviceReconfigure.WriteUICalibrationToHearingInstrument(ap.EarSide).ConfigureAwait(false);
                }
            }
        }


        /// <summary>
        /// Only for a connected product that supports detectable receivers. The accepted receiver
        /// data may be null if SessionsHandler or its receiver data is missing, and it is still
        /// written.
        /// </summary>
        public async Task SetAcceptedDetectableReceiverDataOnDevice(EarSide side)
        {
            IActiveProduct product = Session.GetActiveProduct(side);
            if (product != null && product.IsConnected && product.IsDetectableReceiverSupported)
            {
                var acceptedReceiverData = SessionsHandler?.GetReceiverData(side)?.CurrentReceiverData;
                // Sets the main-program property first, if it exists, then hands the same data to
                // the device session.
                SetInstrumentFeature(side, "AcceptedReceiverData", acceptedReceiverData);
                await DeviceSession.SetAcceptedDetectableReceiverData(side, acceptedReceiverData);
            }
        }

        /// <summary>
        /// Both and None return false; only a single side maps to its flag.
        /// </summary>
        internal bool PreserveFreshState(EarSide side)
        {
            if(!side.IsMonaural())
            {
                return false;
            }

            return side == EarSide.Left ? PreserveFreshStateForLeft : PreserveFreshStateForRight;
        }

        private bool IsFreshInstrument(EarSide side)
        {
            return LockUnlockHandler.IsInstrumentFreshForLockUnlock(side);
        }

        private void ResetIsReconfiguring()
        {
            IsReconfiguringLeft = false;
            IsReconfiguringRight = false;
            PreserveFreshStateForLeft = false;
            PreserveFreshStateForRight = false;
        }

        /// <summary>
        /// Both, None or any other value returns true if either side is being reconfigured.
        /// </summary>
        public bool GetIsReconfiguring(EarSide side = EarSide.Both)
        {
            switch (side)
            {
                case EarSide.Right:
                    return IsReconfiguringRight;
                case EarSide.Left:
                    return IsReconfiguringLeft;
                default:
                    return (IsReconfiguringLeft || IsReconfiguringRight);
            }
        }

        /// <summary>
        /// For each side whose instrument is fresh (validation skipped) or was reconnected as a
        /// different device, reapplies the product's current configuration and refreshes dependent
        /// values. No device reconfigure, save or flag change happens here, and the right side is
        /// handled before the left.
        /// </summary>
        public async Task<CommunicationStatusMessage> InitializeConfigurationForFreshDetectableReceiverHi(IProduct rightProduct, IProduct leftProduct, bool updateCompressionMode = true)
        {
            var reconfigureSucceeded = true;
            try
            {
                if (rightProduct != null && Session.RightActiveProduct != null)
                {
                    if (ConnectionValidation.GetIsFreshInstrument(EarSide.Right, skipValidation: true) || IsDifferentDeviceConnectedToSessionOnSide(EarSide.Right))
                    {
                        // UpdateConfigurationValues with useCurrentConfiguration does not call
                        // SetCurrentConfig, so this previous value normally equals the current
                        // one; MaRIE processing then runs only because of a reconnected different
                        // device.
                        var previousRightConfiguration = Session.RightActiveProduct.CurrentConfig;
                        UpdateConfigurationValues(EarSide.Right, rightProduct, useCurrentConfiguration: true);
                        await UpdateConfigurationRelatedValues(EarSide.Right, previousRightConfiguration, updateCompressionMode);
                    }
                }
                if (leftProduct != null && Session.LeftActiveProduct != null)
                {
                    if (ConnectionValidation.GetIsFreshInstrument(EarSide.Left, skipValidation: true) || IsDifferentDeviceConnectedToSessionOnSide(EarSide.Left))
                    {
                        var previousLeftConfiguration = Session.LeftActiveProduct.CurrentConfig;
                        UpdateConfigurationValues(EarSide.Left, leftProduct, useCurrentConfiguration: true);
                        await UpdateConfigurationRelatedValues(EarSide.Left, previousLeftConfiguration, updateCompressionMode);
                    }
                }

                var sideOnWhichDeviceIsConnected = DeviceConnect.ConnectedSide;
            }
            catch (Exception exc)
            {
                reconfigureSucceeded = false;
                CyveZoLogger.Instance.LogException(exc);
            }

            return reconfigureSucceeded ? CommunicationStatusMessage.Success : CommunicationStatusMessage.SynchronizeError;

        }

        /// <summary>
        /// Both flags are required: a verified connection that is also a reconnected instrument.
        /// </summary>
        private bool IsDifferentDeviceConnectedToSessionOnSide(EarSide side)
        {
            var instrumentConnectionStatus = SessionProperties.GetInstrumentConnectionStatus(side);
            return instrumentConnectionStatus.HasFlag(InstrumentConnectionStatus.ConnectionIsVerified) &&
                instrumentConnectionStatus.HasFlag(InstrumentConnectionStatus.InstrumentReconnected);
        }

        #region [  LocalOnly For Ric Receiver Setting ]

        /// <summary>
        /// Returns null for both/no side, a null or custom product, no audiogram for the side, no
        /// air conduction or fewer than two points. Otherwise the result starts at the product's
        /// current config (or Receiver1) and is also stored in product.RecommendedReceiverConfig.
        /// </summary>
        public DeviceConfiguration? GetRecommendedReceiverConfiguration(EarSide side, IProduct product, bool includeMM = true)
        {
            DeviceConfiguration? recommendedConfig = null;
            if (side.IsMonaural() && product != null && !product.IsCustomDevice())
            {
                var audiogram = Session.Audiograms.ContainsKey(side) ? Session.Audiograms[side] : null;

                if (audiogram != null && audiogram.AirConduction != null && audiogram.HasMinimumPoints(2))
                {
                    recommendedConfig = product?.CurrentDeviceConfig ?? DeviceConfiguration.Receiver1;
                    // A clone that is not an AudiogramCurve, or has no points, skips the rules and
                    // keeps the starting configuration.
                    var ac = Utils.Clone(audiogram.AirConduction) as AudiogramCurve;

                    if (ac != null && ac.CurvePoints.Count > 0)
                    {
                        List<IPoint> curvePoints = ac.CurvePoints.ToList();

                        //Calculating Average for specific frequencies
                        double? lowFreqAverage = GetAverageFrequency(curvePoints, new List<short>() { 250, 500 });
                        // Frequencies missing from the curve are left out of the average; e.g. 500
                        // Hz at 40 and 2000 Hz at 60 with no 1000 Hz point give midAverage 50.
                        double? midAverage = GetAverageFrequency(curvePoints, new List<short>() { 500, 1000, 2000 });
                        double? midAndHighAverage = GetAverageFrequency(curvePoints, new List<short>() { 1000, 2000, 4000 });

                        AudiogramSlopeCalculator audiogramSlopeCalculator = new AudiogramSlopeCalculator(ac, true);
                        // Maximum slope between 1000 and 4000 Hz; only the RIE rules use it.
                        double hfRangeSlope = audiogramSlopeCalculator.GetMaxSlopeInFrequencyRange(1000, 4000);

                        // Only receiver-in-the-ear form factors use the slope and the MaRIE
                        // option; every other form factor goes to the BTE rules.
                        if (product.AidType == FormFactor.RecieverInTheEar || product.AidType == FormFactor.MiniRecieverInTheEar || product.AidType == FormFactor.RIE)
                        {
                            //RIE Devices
                            recommendedConfig = GetRIERecommendation(product, lowFreqAverage, midAverage, midAndHighAverage, hfRangeSlope, includeMM);
                        }
                        else
                        {
                            //BTE Devices
                            recommendedConfig = GetBTERecommendation(product, lowFreqAverage, midAndHighAverage);
                        }
                    }
                    // Safe to unwrap here because recommendedConfig was assigned a non-null value
                    // above.
                    product.RecommendedReceiverConfig = recommendedConfig.Value;
                }
            }
            return recommendedConfig;
        }

        /// <summary>
        /// Takes the first point at each listed frequency and averages their intensities. Returns
        /// null for an empty curve or when none of the frequencies is present; a frequency listed
        /// twice is counted twice.
        /// </summary>
        private double? GetAverageFrequency(List<IPoint> curvePoints, List<short> frequencyList)
        {
            if (curvePoints == null || curvePoints.Count == 0)
            {
                return null;
            }

            var curveList = new List<IPoint>();
            frequencyList.ForEach(frequency =>
            {
                var freq = frequency;
                if (curvePoints.Any(c => c.Frequency == freq))
                {
                    curveList.Add(curvePoints.Find(x => x.Frequency == freq));
                }
            });
            double? averageValue = null;
            if (curveList.Count > 0)
            {
                averageValue = curveList.Average(p => p.Intensity);
            }

            return averageValue;
        }

        /// <summary>
        /// Missing or NaN averages count as low, so lowAudioGram needs the low average under 41 and
        /// the mid-and-high average under 80 where present. Example: low 35, mid-high 85 gives
        /// false. Each branch takes the first matching entry in DevicePowerLevels order and falls
        /// back to the current config; other form factors keep the current config.
        /// </summary>
        private DeviceConfiguration GetBTERecommendation(IProduct prod, double? lowFreqAverage, double? midAndHighFreqAverage)
        {
            var product = prod as Product;
            DeviceConfiguration recommendedConfig = prod.CurrentDeviceConfig;

            bool hasLowFreqAverage = lowFreqAverage.HasValue && !double.IsNaN(lowFreqAverage.Value);
            bool hasMidAndHighFreqAverage = midAndHighFreqAverage.HasValue && !double.IsNaN(midAndHighFreqAverage.Value);
            bool lowAudioGram = (!hasLowFreqAverage || (hasLowFreqAverage && lowFreqAverage < 41)) && (!hasMidAndHighFreqAverage || (hasMidAndHighFreqAverage && midAndHighFreqAverage < 80));

            // The hardware platform decoded from the product ID sends HeraOmnia BTE devices to the
            // power branch instead of the standard one.
            var heraInput = new BleIdentifier(product.ProductID);

            if ((product.AidType == FormFactor.BehindTheEar && heraInput.HWPlatform != HardwarePlatform.HeraOmnia) || product.AidType == FormFactor.InputHook)
            {
                if (lowAudioGram)
                {
                    recommendedConfig =
                        product.DevicePowerLevels
                            .Where(pc => pc.DeviceConfig == DeviceConfiguration.Receiver1 || pc.DeviceConfig == DeviceConfiguration.Tube1)
                            .Select(pc => pc.DeviceConfig)
                            .DefaultIfEmpty(product.CurrentDeviceConfig).FirstOrDefault();
                }
                else
                {
                    recommendedConfig =
                        product.DevicePowerLevels
                            .Where(pc => pc.DeviceConfig == DeviceConfiguration.Receiver0 || pc.DeviceConfig == DeviceConfiguration.Tube0)
                            .Select(pc => pc.DeviceConfig)
                            .DefaultIfEmpty(product.CurrentDeviceConfig).FirstOrDefault();
                }
            }
            else if (product.AidType == FormFactor.PowerBehindTheEar || heraInput.HWPlatform == HardwarePlatform.HeraOmnia)
            {
                // && binds tighter than ||, so either average above the cutoff qualifies; e.g. low
                // 90 with mid-high 60 picks Receiver2 or Receiver0.
                if (hasLowFreqAverage && (lowFreqAverage > HIGH_POWER_OPEN_CUTOFF) || hasMidAndHighFreqAverage && (midAndHighFreqAverage > HIGH_POWER_OPEN_CUTOFF))
                {
                    recommendedConfig =
                         product.DevicePowerLevels
                             .Where(pc => pc.DeviceConfig == DeviceConfiguration.Receiver2 || pc.DeviceConfig == DeviceConfiguration.Receiver0)
                             .Select(pc => pc.DeviceConfig)
                             .DefaultIfEmpty(product.CurrentDeviceConfig).FirstOrDefault();
                }
                else
                {
                    recommendedConfig =
                         product.DevicePowerLevels
                             .Where(pc => pc.DeviceConfig == DeviceConfiguration.Receiver3 || pc.DeviceConfig == DeviceConfiguration.Tube0)
                             .Select(pc => pc.DeviceConfig)
                             .DefaultIfEmpty(product.CurrentDeviceConfig).FirstOrDefault();
                }
            }

            return recommendedConfig;
        }

        /// <summary>
        /// Checks run in order. Mid-high of 100 or more gives Receiver2. Otherwise a low average
        /// that is missing or under 41 gives MaRIE (if requested, available and slope under 30) or
        /// Tube1, falling back to Tube0. A low average above 49 with mid-high present gives
        /// Receiver3. Anything else, e.g. low 45, gives Receiver1, falling back to Receiver0.
        /// </summary>
        private DeviceConfiguration GetRIERecommendation(IProduct prod, double? lowFreqAverage, double? midFreqAverage, double? midAndHighFreqAverage, double hfRangeSlope, bool includeMM)
        {
            var product = prod as Product;
            DeviceConfiguration recommendedConfig = product.CurrentDeviceConfig;

            bool hasLowFreqAverage = lowFreqAverage.HasValue && !double.IsNaN(lowFreqAverage.Value);
            bool hasMidAndHighFreqAverage = midAndHighFreqAverage.HasValue && !double.IsNaN(midAndHighFreqAverage.Value);

            // Receiver2 and Receiver3 are returned without checking DevicePowerLevels, unlike the
            // other outcomes.
            if (hasMidAndHighFreqAverage && midAndHighFreqAverage >= HIGH_FREQ_MAX)
                recommendedConfig = DeviceConfiguration.Receiver2;
            else if (!hasLowFreqAverage || lowFreqAverage < 41)
            {
                bool mmDevicePowerLevelExisted = product.DevicePowerLevels.Find(pc => pc.DeviceConfig == DeviceConfiguration.MaRIE) != null;
                if (includeMM && mmDevicePowerLevelExisted && hfRangeSlope < 30)
                    recommendedConfig = DeviceConfiguration.MaRIE;
                else
                {
                    bool lFreqDevicePowerLevelExisted = product.DevicePowerLevels.Find(pc => pc.DeviceConfig == DeviceConfiguration.Tube1) != null;
                    recommendedConfig = lFreqDevicePowerLevelExisted ? DeviceConfiguration.Tube1 : DeviceConfiguration.Tube0;
                }
            }
            else if (hasLowFreqAverage && lowFreqAverage > 49 && hasMidAndHighFreqAverage && midAndHighFreqAverage < HIGH_FREQ_MAX)
                recommendedConfig = DeviceConfiguration.Receiver3;
            else
            {
                bool devicePowerLevelExisted = product.DevicePowerLevels.Find(pc => pc.DeviceConfig == DeviceConfiguration.Receiver1) != null;
                recommendedConfig = devicePowerLevelExisted ? DeviceConfiguration.Receiver1 : DeviceConfiguration.Receiver0;
            }

            return recommendedConfig;
        }

        /// <summary>
        /// Writes the mapped configuration key name to the main program's "DeviceCalibrationSetup"
        /// property. The key comes from the product's current config or its reconfigure config;
        /// only the latter also updates the active product's current config.
        /// </summary>
        private void UpdateConfigurationValues(EarSide side, IProduct product, bool useCurrentConfiguration = false)
        {
            if (side.IsMonaural() && product != null)
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    // Returns silently when the side in DFU mode equals this side exactly.
                    if (ConnectionHandler.GetConnectedDeviceInDFUModeSide() == side)
                    {
                        // Device is in DFUMode, we should not be able to set the right/left channel config
                        return;
                    }
                    string configKeyName;
                    if (useCurrentConfiguration)
                        configKeyName = DeviceSession.DeviceConfigurationMap[product.CurrentDeviceConfig];
                    else
                        configKeyName = DeviceSession.DeviceConfigurationMap[product.ReconfigureDeviceConfig];

                    DevicePrograms.GetMainProgram(side).GetProperty("DeviceCalibrationSetup").Set(configKeyName);

                    if (!useCurrentConfiguration)
                    {
                        ap.SetCurrentConfig(product.ReconfigureDeviceConfig);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: coupler configs, then compression and MaRIE features against the previous
        /// config, then gains and MPO, then target offsets.
        /// </summary>
        private async Task UpdateConfigurationRelatedValues(EarSide side, DeviceConfiguration previousConfig, bool updateCompressionMode = true)
        {
            var ap = Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                ProgramsHandler.PopulateCouplerCorfigs(ap.EarSide);
                await UpdateFeaturesBasedonConfiguration(ap, previousConfig, updateCompressionMode);
                await UpdateUICalibrationRelatedValues(ap.EarSide);
                ap.ProcessProductTargetOffsets();
            }
        }

        /// <summary>
        /// Binaural input recurses into left then right. Each single side refreshes maximum gains,
        /// minimum gain limit and MPO, updates the extended bandwidth curve, then revalidates every
        /// program.
        /// </summary>
        public async Task UpdateUICalibrationRelatedValues(EarSide side)
        {
            if (side.IsNoEars())
                return;

            if (side.IsBinaural())
            {
                await UpdateUICalibrationRelatedValues(EarSide.Left);
                await UpdateUICalibrationRelatedValues(EarSide.Right);
            }
            else
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    if (DeviceSession != null)
                    {
                        ap.MaximumGains = DeviceGains.GetMaximumGains(ap.EarSide);
                        ap.MinimumGainLimit = DeviceSession.GetMinimumGainLimit(ap.EarSide);
                    }

                    if (DevicePrograms != null)
                    {
                        ap.MaxMPOValues = DeviceGains.GetDeviceMPO(ap.EarSide);
                        SessionsHandler.ProcessExtendedBandwidthCurve(ap.EarSide, ap.MaxMPOValues);
                    }
                    await ValidateGainsAndMPOForReconfigurationDevices(ap);
                }
            }
        }

        /// <summary>
        /// Runs programs one at a time; an entry that is not a Fuse2 Program is passed on as null.
        /// </summary>
        internal async Task ValidateGainsAndMPOForReconfigurationDevices(ActiveProduct ap)
        {
            if (ap != null)
            {
                await ap.AllPrograms.ForEachSequentialAsync(async p =>
                {
                    await ProgramsHandler.SetupGainsAndMPOWithNoSynchronization(p as Fuse2.Domain.Program);
                });
            }
        }

        /// <summary>
        /// For each program, adjusts compression mode and, when the product supports MaRIE
        /// receivers, its MaRIE features; after the loop, leaving MaRIE resets the shared init-free
        /// value.
        /// </summary>
        public async Task UpdateFeaturesBasedonConfiguration(IActiveProduct ap, DeviceConfiguration previousConfig, bool updateCompressionMode = true, bool useCurrentConfiguraion = false)
        {
            if (ap != null)
            {
                foreach (Program program in ap.AllPrograms)
                {
                    await UpdateCompressionModeBasedOnConfiguration(ap, program, previousConfig, updateCompressionMode);

                    if (ap.ProductStore.IsMaRIEReceiverSupported)
                    {
                        // Call this after device configuration has been set.
                        await ProcessFeaturesForMaRIE(ap, program, previousConfig);
                    }
                }
                // Example: previous MaRIE, current Receiver1 triggers the reset; MaRIE to MaRIE or
                // Receiver1 to MaRIE does not.
                if(IsMaRIEConfig(previousConfig) && !IsMaRIEConfig(ap.CurrentConfig))
                {
                    await UpdateInitFreeForCurrentConfiguration(ap);
                }
            }
        }

        private Task UpdateInitFreeForCurrentConfiguration(IActiveProduct ap)
        {
            return FeaturesHandler.ResetInitFreeSharedValue(ap.EarSide);
        }

        private bool IsMaRIEConfig(DeviceConfiguration currentConfig)
        {
            return currentConfig == DeviceConfiguration.MaRIE;
        }

        /// <summary>
        /// Features restricted to compression modes become visible only when the current config
        /// supports multiple modes. The mode is written only for "JALLERIX.CompressionMode" when
        /// requested and exactly one of current/previous supports multiple modes. Current
        /// yes/previous no without Satisfy gives the session's initial mode; otherwise EQF. If both
        /// support it or neither does, nothing changes.
        /// </summary>
        private async Task UpdateCompressionModeBasedOnConfiguration(IActiveProduct ap, Program program, DeviceConfiguration previousConfig, bool updateCompressionMode)
        {
            if (ap == null || program == null)
            {
                return;
            }

            var _currentConfigSupportsCompression = ap.SupportsMultipleCompressionModesInCurrentConfiguration;
            var _previousConfigSupportsCompression = ap.SupportsMultipleCompressionModesInGivenConfiguration(previousConfig);
            bool _bothConfigurationSupportMultipleCompressionMode = ap.SupportsMultipleCompressionModesInCurrentConfiguration;

            List<Feature> filterCurveFeatures = program.Features.Where(f => f.FeatureRestriction == FeatureRestrictionType.CompressionModes).ToList();

            if (filterCurveFeatures != null)
            {
                foreach (Feature f in filterCurveFeatures)
                {
                    f.IsVisible = ap.SupportsMultipleCompressionModesInCurrentConfiguration;

                    if (updateCompressionMode && f.FeatureID == "JALLERIX.CompressionMode")
                    {
                        if (_currentConfigSupportsCompression || _previousConfigSupportsCompression)
                        {
                            if (!(_currentConfigSupportsCompression && _previousConfigSupportsCompression))
                            {
                                CurveCompressionMode compressionMode = CurveCompressionMode.EQF;
								if (_currentConfigSupportsCompression && !ap.IsSatisfyEnabled)
                                {
                                    compressionMode = Session.GetInitialCompressionMode(ap.EarSide); 
                                }
    
                                    await FittingFramework.Gain.SetProgramCompressionMode(ap.EarSide, program.ProgramIndex, compressionMode);
                                
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the configuration changed or a different device was reconnected on this
        /// side; if the side is now MaRIE, frequency lowering is turned off for the program.
        /// </summary>
        private async Task ProcessFeaturesForMaRIE(IActiveProduct ap, Program program, DeviceConfiguration previousConfig)
        {
            if (ap == null || program?.Features == null)
            {
                return;
            }

            if (ap.CurrentConfig != previousConfig || IsDifferentDeviceConnectedToSessionOnSide(ap.EarSide))
            {
                var isCurrentConfigMaRIE = IsMaRIEConfig(ap.CurrentConfig);
                if (isCurrentConfigMaRIE)
                {
                    await ((FittingAPIFeaturesHandler)FeaturesHandler).TurnOffFrequencyLowering(ap.EarSide, program);
                }
            }
        }

        /// <summary>
        /// Sets the property only if the side has a main program and that program exposes the
        /// feature ID; otherwise nothing happens.
        /// </summary>
        private void SetInstrumentFeature(EarSide side, string featureId, object featureValueID)
        {
            IProgramWrapper program = DevicePrograms.GetMainProgram(side);
            if (program != null && program.PropertyExist(featureId))
            {
                program.GetProperty(featureId).Set(featureValueID);
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
