/*
 * Checks whether either connected ear can run in-situ measurements, builds dome choices and the
 * first-fit build-up warning, and runs a timed ambient-noise evaluation. The noise evaluation is
 * driven by one System.Timers.Timer that changes role. Its first tick starts a
 * NoiseEvaluationProgram on each connected side. Later ticks read noise, alternating between sides
 * when both have a program, until Duration passes or a read fails. FinalizeReading then disposes
 * the programs, turns the normalized power level into an EnvironmentalNoiseLevels value, and
 * raises EvaluationProgressCompleted. All of this shares the _Timer, _Start, _SideToRead,
 * _NormalizedNoise and per-side program fields, so only one evaluation can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    // This is where we include any In-Situ handlers that are extensibliity-specific

    internal class FittingAPIInSituPreparationHandler : FittingAPIBase, IFittingAPIInSituPreparationHandler
    {
        #region Members

        private readonly IPreferenceService _PreferenceService;
        private NoiseEvaluationProgram _RightProgram;
        private NoiseEvaluationProgram _LeftProgram;
        private System.Timers.Timer _Timer;
        private DateTime _Start = DateTime.MinValue;

        private IDevicePrograms DevicePrograms { get; set; }
        /// <summary>
        /// Milliseconds between noise reads once the programs are started; the first tick after
        /// RunTask uses a fixed 100 ms instead.
        /// </summary>
        public int Interval { get; set; } = 200;
        /// <summary>
        /// Total length of the reading phase in milliseconds, measured from _Start; progress
        /// percent is elapsed time divided by this value.
        /// </summary>
        public double Duration { get; set; } = 15000;
        /// <summary>
        /// Upper bounds, inclusive, of the normalized power level that FinalizeReading classes as
        /// Low and Moderate; anything above MaxModerateDbSPL is Excessive.
        /// </summary>
        public int MaxQuietDbSPL { get; set; } = 60;
        public int MaxModerateDbSPL { get; set; } = 65;
        public int UnacceptableDbSPL { get; set; } = 32767;
        private NormalizedAmbientNoise _NormalizedNoise;
        private IDeviceInfoSpace DeviceInfoSpace { get; set; }

        private bool IsInSituForCustom { get; set; }

        /// <summary>
        /// Side whose program the next read uses; ReadAmbientNoise moves it to the other side after
        /// each read when that side has a program.
        /// </summary>
        private EarSide _SideToRead = EarSide.Right;
        #endregion

        #region Constructor

        public FittingAPIInSituPreparationHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService) : base(fittingFrameworkAPI)
        {
            _PreferenceService = preferenceService;
            // DevicePrograms comes from the framework's DeviceManager and DeviceInfoSpace from the
            // base class's DeviceManager.
            DevicePrograms = FittingFramework.DeviceManager.Get<IDevicePrograms>();
            DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
        }

        #endregion
        #region Methods

        public bool IsConnectionStateValidForInSitu()
        {
            // True when at least one ear is connected and its product reports in-situ support, so
            // a single connected ear is enough.
            return ((IsInSituAvailable(EarSide.Left)) || (IsInSituAvailable(EarSide.Right)));
        }

        #region check if InSitu Available

        public bool IsInSituAvailable(IProduct product)
        {
            // A missing product counts as not supported.
            if (product == null)
            {
                return false;
            }

            // insitu for custom does not support tones in ReFr client, but turn in-situ off if preference is set
            if (product.IsCustomDevice() && IsCustomProductWithInSituSupport(product))
            {
                // Overwrites the product's IsInSituSupported flag from the preference, so the flag
                // for in-the-canal and completely-in-the-canal customs always follows the current
                // preference value.
                IsInSituForCustom = _PreferenceService.GetValue<bool>("InSituForCustom");
                product.IsInSituSupported = IsInSituForCustom;
            }

            return product.IsInSituSupported;
        }

        private bool IsInSituAvailable(EarSide side)
        {
            IProduct product = FittingFramework.Connection.GetProductFromDeviceInformation(side);
            var sideConnectedSideContainsSide = FittingFramework.Connection.ConnectedSide.ContainsSide(side);
            // The product lookup and the ConnectedSide check must both pass before the product's
            // own support flag is consulted.
            return product != null && sideConnectedSideContainsSide && IsInSituAvailable(product);
        }

        private bool IsCustomProductWithInSituSupport(IProduct product)
        {
            // Only the in-the-canal and completely-in-the-canal form factors qualify; other custom
            // form factors keep their existing IsInSituSupported value.
            return (product.AidType == FormFactor.InTheCanal || product.AidType == FormFactor.CompletelyInTheCanal);
        }
        #endregion

        public List<InsituDomeDisplay> GetInsituDomeDisplayList(EarSide side, IProduct prod)
        {
            // Returns an empty list for a binaural or empty side, for a product that is not a
            // Product, or when no vent feature is found; any exception leaves whatever was already
            // added.
            var list = new List<InsituDomeDisplay>();
            try
            {
                if (side.IsMonaural())
                {
                    if (prod is Product product)
                    {
                        // Picks the calibration entry for the current device config; its image
                        // paths are passed on to GetInsituDomeDisplayItem.
                        DeviceCalibration devicePowet = product.DevicePowerLevels?.FirstOrDefault(dc => dc.DeviceConfig == product.CurrentDeviceConfig);
                        InsituDomeDisplay displayItem = null;
                        VentFeatureValue ventFeatureValue = null;

                        // We have to load the physical properties feature list here, because, if we use the feature list from the ActiveProduct,
                        // then we may not get a tube feature if it's not included in the LimitationsList for the specific device config. Loading
                        // the physical properties list should guarrantee that we get all tube configurations supporte by the device and device config.
                        // NOTE - DO NOT create a Physical Properties List and save it into the Active Product
                        var features = Session.ConfigMan.LoadPhysicalPropertyFeatures(side, product, product.CurrentDeviceConfig);
                        if (features != null)
                        {
                            var ventFeature = features.FirstOrDefault(f => f is VentFeature) as VentFeature;
                            if (ventFeature != null)
                            {
                                if (prod.IsCustomDevice())
                                {
                                    // A custom device offers only the vent value stored on that
                                    // side's active product, so the list holds at most one entry.
                                    IActiveProduct active = (side == EarSide.Right) ? Session.RightActiveProduct : Session.LeftActiveProduct;

                                    ventFeatureValue = active.VentFeatureValue;
                                    displayItem = GetInsituDomeDisplayItem(side, ventFeature, ventFeatureValue, devicePowet, product);
                                    if (displayItem != null)
                                    {
                                        list.Add(displayItem);
                                    }
                                    else
                                    {
                                        // Fallback for OLD CB configs
                                        try
                                        {
                                            // Used when the active product's vent value gives no
                                            // display item; it builds an entry from the vent
                                            // feature's own value name and the shell image
                                            // instead.
                                            var fv = ventFeature.FeatureValue as FeatureValue;
                                            ObjectName name = fv.FeatureValueName;
                                            var imagePaths = ((IProduct)product).GetDeviceImagePaths(side);
                                            displayItem = new InsituDomeDisplay()
                                            {
                                                Name = name,
                                                Description = name,
                                                DomeImagePath = imagePaths.ShellPath
                                            };
                                            list.Add(displayItem);
                                        }
                                        catch (Exception ex)
                                        {
                                            CyveZoLogger.Instance.LogException(ex);
                                        }
                                    }
                                }
                                else if (ventFeature.FeatureValues != null && ventFeature.FeatureValues.Count > 0)
                                {
                                    // Non-custom devices list every vent value the
                                    // physical-property features allow; values that
                                    // GetInsituDomeDisplayItem rejects are skipped.
                                    foreach (FeatureValue fv in ventFeature.FeatureValues)
                                    {
                                        ventFeatureValue = fv as VentFeatureValue;
                                        displayItem = GetInsituDomeDisplayItem(side, ventFeature, ventFeatureValue, devicePowet, product);
                                        if (displayItem != null)
                                        {
                                            list.Add(displayItem);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch { }

            return list;
        }

        private InsituDomeDisplay GetInsituDomeDisplayItem(EarSide side, VentFeature ventFeature, VentFeatureValue ventFeatueValue, DeviceCalibration deviceCalibration, IProduct product)
        {
            // Returns null for a null vent value, or for a non-custom device whose vent support
            // flags include neither NoVentDome nor FrontVentDome.
            InsituDomeDisplay displayItem = null;
            bool isCustom = product != null && product.IsCustomDevice();

            if (ventFeatueValue != null)
            {
                if (((ventFeatueValue.VentSupportType.HasFlag(VentTypes.NoVentDome)) ||
                     (ventFeatueValue.VentSupportType.HasFlag(VentTypes.FrontVentDome))) || isCustom)
                {
                    displayItem = new InsituDomeDisplay();
                    if (!String.IsNullOrEmpty(((FeatureValue)ventFeatueValue).FeatureValueStringId))
                    {
                        // Name and Description start as the vent value's localized string; a
                        // separate in-situ description id, if present, replaces only Description.
                        displayItem.Name = Session.ConfigMan.StrServiceManager.GetString(((FeatureValue)ventFeatueValue).FeatureValueStringId);
                        displayItem.Description = displayItem.Name;
                    }

                    if (!String.IsNullOrEmpty(ventFeatueValue.InsituDomeDescriptionId))
                    {
                        displayItem.Description = Session.ConfigMan.StrServiceManager.GetString(ventFeatueValue.InsituDomeDescriptionId);
                    }

                    // The three calibration image paths are passed in this order: developer
                    // common, developer common brand, then device.
                    UIDeviceImagePaths imagePaths = new UIDeviceImagePaths(ventFeature.Tube, ventFeatueValue.HookAttachment, ventFeatueValue.TubeAttachment, side,
                        new string[] { deviceCalibration.DeveloperCommonDeviceImagePath, deviceCalibration.DeveloperCommonBrandDeviceImagePath, deviceCalibration.DeviceImagePath });

                    if (imagePaths != null)
                    {
                        // Customs show the shell image; otherwise a hook attachment selects the
                        // tube image, then a tube attachment selects the attachment image, and
                        // with neither the image path stays unset.
                        if (isCustom)
                        {
                            displayItem.DomeImagePath = imagePaths.ShellPath;
                        }
                        else if (ventFeatueValue.HookAttachment != HookAttachments.None)
                        {
                            displayItem.DomeImagePath = imagePaths.TubePath;
                        }
                        else if (ventFeatueValue.TubeAttachment != TubeAttachments.None)
                        {
                            displayItem.DomeImagePath = imagePaths.AttachmentPath;
                        }
                    }
                }
            }
            return displayItem;
        }


        #endregion




        public int GetDaysSinceFirstFit(EarSide side)
        {
            // -1 means unknown. It is returned for no side, for a missing InfoSpace record, and
            // for an unset first-fit date.
            if (side == EarSide.None)
            {
                return -1;
            }
            var firstFitDate = DeviceInfoSpace.GetInfoSpaceDataStorage(side)?.FirstFitDate;
            // Counts whole calendar days: a first-fit date part three days before today's UTC date
            // gives 3, whatever the times of day.
            return (firstFitDate == null || firstFitDate == DateTimeOffset.MinValue) ? -1 : (DateTime.UtcNow.Date - firstFitDate.Value.Date).Days;
        }

        /// <summary>
        /// Use first fit date from InfoSpace to determine if the device is using any of the loaner HC's
        /// </summary>
        /// <returns>the side(s) whose device was first fitted more than 730 days ago</returns>
        public BuildUpWarningStates GetBuildUpWarningStatus()
        {
            // Without an in-situ capable connection no side is checked at all.
            if (!IsConnectionStateValidForInSitu())
                return BuildUpWarningStates.None;

            // -1 stays for any side that is not connected or has no first-fit date, and it can
            // never pass the 730-day test.
            int leftDaysSinceFirstFit = -1;
            int rightDaysSinceFirstFit = -1;

            var leftActiveProduct = GetActiveProductState(EarSide.Left);
            var rightActiveProduct = GetActiveProductState(EarSide.Right);


            if (rightActiveProduct == ActiveProductState.Connected)
            {
                rightDaysSinceFirstFit = GetDaysSinceFirstFit(EarSide.Right);
                CyveZoLogger.Instance.Log($"Days since first fit for right device: {rightDaysSinceFirstFit}", Category.Information);

            }

            if (leftActiveProduct == ActiveProductState.Connected)
            {
                leftDaysSinceFirstFit = GetDaysSinceFirstFit(EarSide.Left);
                CyveZoLogger.Instance.Log($"Days since first fit for left device: {leftDaysSinceFirstFit}", Category.Information);
            }

            var buildingUp = BuildUpWarningStates.None;

            // Example: left 800 days and right 100 days gives MonoLeftWarning; both above 730
            // gives BinauralWarning; exactly 730 does not count.
            if (leftDaysSinceFirstFit > 730 && rightDaysSinceFirstFit > 730)
            {
                buildingUp = BuildUpWarningStates.BinauralWarning;
            }
            else if (leftDaysSinceFirstFit > 730)
            {
                // Only left is building up
                buildingUp = BuildUpWarningStates.MonoLeftWarning;
            }
            else if (rightDaysSinceFirstFit > 730)
            {
                // Only right is building up
                buildingUp = BuildUpWarningStates.MonoRightWarning;
            }

            return buildingUp;
        }

        #region Ambient Noise Collection
        public event EventHandler<int> EvaluationProgressChanged;
        public event EventHandler<EnvironmentalNoiseLevels> EvaluationProgressCompleted;


        private EnvironmentalNoiseLevels DetectedLevel { get; set; }
        /// <summary>
        /// Returns at once; the measurement continues on timer ticks and reports through the two
        /// events. If PrepareTask throws, the failure is stored in DetectedLevel and no completed
        /// event is raised.
        /// </summary>
        public void RunAmbientNoiseLevelEvaluation()
        {
            try
            {

                PrepareTask();
                RunTask();
            }
            catch
            {
                DetectedLevel = EnvironmentalNoiseLevels.FailedToObtain;
            }
        }
        private void PrepareTask()
        {
            // Reset before the connection check so a previous run's result does not remain.
            DetectedLevel = EnvironmentalNoiseLevels.Unknown;
            if (!IsConnectionStateValidForInSitu())
            {
                throw new System.InvalidOperationException("No Devices Connected in InSitu");
            }
        }
        private void RunTask()
        {
            // A new timer per run; its first Elapsed tick, after 100 ms, starts the device
            // programs off the caller's thread.
            _Timer = new System.Timers.Timer();
            _Timer.Interval = 100;
            _Timer.Elapsed += OnInitializePrograms;
            _Timer.Start();
            RaiseEvaluationProgress(0);
        }
        private ActiveProductState GetActiveProductState(EarSide side)
        {
            ActiveProductState state = ActiveProductState.Disconnected;
            if (side.IsMonaural())
            {
                if (Session.GetActiveProduct(side) is ActiveProduct product)
                {
                    state = product.State;
                }
            }
            return state;
        }

        /// <summary>
        /// Only connected sides get a program; a side that is not connected leaves its field
        /// unchanged. Both starts right, then left, one after the other.
        /// </summary>
        private async Task InitializeProgram(EarSide side)
        {
            switch (side)
            {
                case EarSide.Right:
                    if (GetActiveProductState(EarSide.Right) == ActiveProductState.Connected)
                    {
                        _RightProgram = new NoiseEvaluationProgram(DevicePrograms, EarSide.Right);
                        await _RightProgram.StartProgram();
                    }
                    break;
                case EarSide.Left:
                    if (GetActiveProductState(EarSide.Left) == ActiveProductState.Connected)
                    {
                        _LeftProgram = new NoiseEvaluationProgram(DevicePrograms, EarSide.Left);
                        await _LeftProgram.StartProgram();
                    }
                    break;
                case EarSide.Both:
                    await InitializeProgram(EarSide.Right);
                    await InitializeProgram(EarSide.Left);
                    break;
            }
        }

        /// <summary>
        /// Timer handlers are async void, so the Do methods catch their own exceptions and report
        /// them through FinalizeReading.
        /// </summary>
        private async void OnInitializePrograms(object sender, EventArgs e)
        {
            await DoInitializePrograms();
        }

        private async Task DoInitializePrograms()
        {
            if (_Timer != null)
            {
                try
                {
                    // System.Timers.Timer repeats by default, so each tick stops it first to keep
                    // further ticks from overlapping the awaited device calls.
                    _Timer.Stop();
                    await InitializeProgram(EarSide.Both);

                    if (_RightProgram != null)
                    {
                        // Reading starts on the right when it has a program; otherwise on the
                        // left, and if neither has one the first read fails and ends the run.
                        _SideToRead = EarSide.Right;
                    }
                    else
                    {
                        _SideToRead = EarSide.Left;
                    }
                    _NormalizedNoise = new NormalizedAmbientNoise();
                    _Start = DateTime.Now;
                    _Timer.Interval = Interval;
                    // The same timer is reused: it switches from the one-time initialization
                    // handler to the periodic read handler at the Interval rate.
                    _Timer.Elapsed -= OnInitializePrograms;
                    _Timer.Elapsed += OnReadAmbientNoise;
                    _Timer.Start();
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    // Any failure while starting programs still disposes them and reports
                    // FailedToObtain through the completed event.
                    FinalizeReading(CommunicationStatusMessage.SideUpdatingProperty);
                }
            }
        }

        private async void OnReadAmbientNoise(object sender, EventArgs e)
        {
            await DoReadAmbientNoise();
        }

        private async Task DoReadAmbientNoise()
        {
            // Elapsed time is taken before the read, so the read that crosses Duration still
            // counts as in progress and the next tick ends the run.
            var currentDuration = DateTime.Now.Subtract(_Start).TotalMilliseconds;

            if (_Timer != null)
            {
                try
                {
                    _Timer.Stop();
                    var noiseReadingResult = await ReadAmbientNoise();
                    if (noiseReadingResult == CommunicationStatusMessage.Success && currentDuration < Duration)
                    {
                        // Example: 7500 ms elapsed of 15000 gives 50; the rounded value has no
                        // fraction, so its text parses as an int.
                        int percent = int.Parse(Math.Round((100.0 * (currentDuration / Duration)), 0).ToString());
                        RaiseEvaluationProgress(percent);
                        _Timer.Start();
                        return;
                    }
                    // Reached when Duration has passed or the read failed; the handler is detached
                    // and progress forced to 100 before the result is computed.
                    _Timer.Elapsed -= OnReadAmbientNoise;
                    RaiseEvaluationProgress(100);
                    FinalizeReading(noiseReadingResult);
                    _Timer = null;
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    FinalizeReading(CommunicationStatusMessage.SideUpdatingProperty);
                }
            }
        }

        private async Task<CommunicationStatusMessage> ReadAmbientNoise()
        {
            var result = CommunicationStatusMessage.SideUpdatingProperty;
            try
            {
                var program = _SideToRead == EarSide.Right ? _RightProgram : _LeftProgram;
                if (program == null)
                    return CommunicationStatusMessage.SideUpdatingProperty;

                var capturedStatus = await program.ReadAmbientNoise();
                // A device status other than Success records nothing but still lets this method
                // return Success, so the loop keeps going.
                if (capturedStatus == CommunicationStatusMessage.Success)
                {
                    _NormalizedNoise.Record(program.NoiseMonitorLevel, program.PowerMonitorLevel, program.ProbabilityMonitorLevel);
                }

                // With both programs present reads alternate right, left, right; with only one
                // present _SideToRead stays on that side.
                var otherSide = _SideToRead.ReturnOppositeSide();
                if (otherSide == EarSide.Right)
                {
                    if (_RightProgram != null)
                    {
                        _SideToRead = otherSide;
                    }
                    else
                    {
                        _SideToRead = EarSide.Left;
                    }
                }
                if (otherSide == EarSide.Left)
                {
                    if (_LeftProgram != null)
                    {
                        _SideToRead = otherSide;
                    }
                    else
                    {
                        _SideToRead = EarSide.Right;
                    }
                }
                result = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return result;
        }

        private void FinalizeReading(CommunicationStatusMessage result)
        {
            // Clearing _Start and disposing both programs happens on success and failure alike; a
            // failed dispose turns a success into a failure.
            _Start = DateTime.MinValue;
            try
            {
                _RightProgram?.Dispose();
                _RightProgram = null;
                _LeftProgram?.Dispose();
                _LeftProgram = null;
            }
            catch
            {
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.SideUpdatingProperty;
                }
            }
            if (result == CommunicationStatusMessage.Success)
            {
                var powerMetrics = _NormalizedNoise.GetNormalizedPowerMonitor();
                // Example: a normalized power level of 63 is above 60 but not above 65, so it is
                // Moderate.
                if (powerMetrics <= MaxQuietDbSPL)
                {
                    DetectedLevel = EnvironmentalNoiseLevels.Low;
                }
                else if (powerMetrics <= MaxModerateDbSPL)
                {
                    DetectedLevel = EnvironmentalNoiseLevels.Moderate;
                }
                else
                {
                    DetectedLevel = EnvironmentalNoiseLevels.Excessive;
                }
            }
            else
            {
                DetectedLevel = EnvironmentalNoiseLevels.FailedToObtain;
            }
            // _NormalizedNoise can still be null here when startup failed before it was created.
            _NormalizedNoise?.Clear();
            _NormalizedNoise = null;
            RaiseEvaluationProgressCompleted(DetectedLevel);
        }

        private void RaiseEvaluationProgress(int progressValue)
        {
            // Raised from the timer's thread-pool thread during the reading phase, so subscribers
            // must marshal to their own thread if needed.
            EvaluationProgressChanged?.Invoke(this, progressValue);
        }
        private void RaiseEvaluationProgressCompleted(EnvironmentalNoiseLevels resultLevel)
        {
            EvaluationProgressCompleted?.Invoke(this, resultLevel);
        }
        #endregion
    }
}
