/*
 * Runs DFS calibration on a single ear and keeps the resulting raw DFS data, maximum stable gain
 * (MSG) curves and gain clamping in step between the device and the session's active products.
 * DfsCalibrateAsync starts the device calibration program, polls its progress, reads the final
 * status, then finalizes: for each program it reads the MSG curve, fits it to the maximum gain
 * curve, derives a clamping curve and re-sends gains that exceed it. Reading DFS from the
 * instrument, pushing session DFS to it and clearing it all start DFS programs first through
 * CreateAndStartDFSPrograms. The clamping frequency map is shared under a static lock, and the
 * receiver cache built by CreateDFSCache decides whether a stored calibration recommendation still
 * holds.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Config;

using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.HostData;

using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class FittingAPIDfsCalibrationHandler : FittingAPIBase, IFittingAPIDfsCalibrationHandler
    {
        /// <summary>
        /// Largest allowed step in dB between neighbouring points of the clamping curve; a larger
        /// step is cut to the lower neighbour plus this value.
        /// </summary>
        private const int MaxMSGVariance = 3;
        /// <summary>
        /// Start value of the running minimum in CalculateGainClampingCurve, restored after each
        /// emitted point, so any real intensity below 132 replaces it.
        /// </summary>
        private const int InitialLowestValue = 132;
        /// <summary>
        /// Used three ways: added in dB to MSG values above 1000 Hz, as the delay in milliseconds
        /// between progress polls, and as the spacing in Hz of the open points inserted around 1000
        /// Hz.
        /// </summary>
        private const int MSGGainClampingOffset = 10;
        /// <summary>
        /// Appended to the MSG log line when the device returns no curve for a program.
        /// </summary>
        private const string _NoDataAvailable = ": no calibration data available";

        /// <summary>
        /// Static, so every instance shares it; it guards the clamping frequency map while it is
        /// filled, snapped and read.
        /// </summary>
        internal static readonly object _DFSSyncLock = new object();

        #region DFS related

        /// <summary>
        /// IsDFSCalibrationRecommended
        /// </summary>
        public bool IsDFSCalibrationRecommended { get; set; }

        private bool _IsDFSLogEnabled = false;
        /// <summary>
        /// IsDFSLogEnabled
        /// </summary>
        public bool IsDFSLogEnabled
        {
            get { return _IsDFSLogEnabled; }
            set
            {
                // Each assignment raises the logging-toggled event, even when the value is
                // unchanged; the flag is handed to the device on the next calibration start.
                _IsDFSLogEnabled = value;

                FittingAPIDomainEventHandler eventHandler = EventHandler;
                if (eventHandler != null)
                {
                    eventHandler.RaiseDfsLoggingToggled(this, null);
                }
            }
        }

        /// <summary>
        /// IsCalibrationRecommendedOnLeft
        /// </summary>
        private bool IsCalibrationRecommendedOnLeft { get; set; }

        /// <summary>
        /// IsCalibrationRecommendedOnRight
        /// </summary>
        private bool IsCalibrationRecommendedOnRight { get; set; }

        /// <summary>
        /// Keys are the fixed clamping grid frequencies in Hz; values start at 0 and are
        /// overwritten with the nearest frequency of the last MSG curve processed, so only curve
        /// points landing on those values become clamping points.
        /// </summary>
        private readonly Dictionary<short, double> _MsgGainClampingCurveFrequencies = new Dictionary<short, double>();

        /// <summary>
        /// Snapshot of each side's serial numbers and DFS state taken by CreateDFSCache; lookups by
        /// side take the first match.
        /// </summary>
        private readonly List<DFSCachedData> _DFSCachedData = new List<DFSCachedData>();

        private IDeviceMonitor DeviceMonitor { get; set; }
        private IDeviceSession DeviceSession { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceDfs DfsProgramHandler { get; set; }
        private IDeviceReconfigure DeviceReconfigure { get; set; }
        private IDeviceGains DeviceGains { get; set; }
        private IDeviceConnect DeviceConnection { get; set; }
        private IDeviceCommunication DeviceCommunication { get; set; }

        /// <summary>
        /// Null when the framework is absent or its session properties are of another type.
        /// </summary>
        private FittingAPISessionPropertiesHandler SessionProperties
        {
            get
            {
                return this.FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;
            }
        }

        /// <summary>
        /// These handler properties are resolved from the framework on every access, so they follow
        /// whatever handler it currently holds.
        /// </summary>
        private IFittingAPIFeaturesHandler FeaturesHandler
        {
            get
            {
                return this.FittingFramework?.Features;
            }
        }

        private IFittingAPIGainHandler GainHandler
        {
            get
            {
                return this.FittingFramework?.Gain;
            }
        }

        private IFittingAPIConnectionValidation ConnectionValidator
        {
            get
            {
                return this.FittingFramework?.ConnectionValidation;
            }
        }

        private IFittingAPIConnectionHandler ConnectionHandler
        {
            get
            {
                return this.FittingFramework?.Connection;
            }
        }

        #endregion

        #region Constructor

        internal FittingAPIDfsCalibrationHandler(FittingFrameWorkAPI fittingFrameworkAPI)
            : base(fittingFrameworkAPI)
        {
            // Device services are resolved once here and kept for the handler's lifetime.
            this.DevicePrograms = this.DeviceManager.Get<IDevicePrograms>();
            this.DfsProgramHandler = this.DeviceManager.Get<IDeviceDfs>();
            this.DeviceGains = this.DeviceManager.Get<IDeviceGains>();
            this.DeviceSession = this.DeviceManager.Get<IDeviceSession>();
            this.DeviceConnection = this.DeviceManager.Get<IDeviceConnect>();
            this.DeviceReconfigure = this.DeviceManager.Get<IDeviceReconfigure>();
            this.DeviceCommunication = this.DeviceManager.Get<IDeviceCommunication>();
            this.DeviceMonitor = this.DeviceManager.Get<IDeviceMonitor>();
        }

        #endregion

        #region DFS related

        /// <summary>
        /// DfsCalibrateAsync
        /// </summary>
        /// <param name="side"></param>
        /// <param name="muteSide"></param>
        /// <param name="failureCount"></param>
        /// <returns></returns>
        public async Task<DFSStatusCodes> DfsCalibrateAsync(EarSide side, EarSide muteSide = EarSide.None, int failureCount = 0)
        {
            DfsCalibrationResult dfsResult = new DfsCalibrationResult();
            // If the device returns no calibration program, the method ends with this aborted
            // status after finalization.
            dfsResult.Status = DFSStatusCodes.DFSInitAborted;
            // Remembered so that, once the wired monitor restarts, sides that dropped during
            // calibration can be reported as lost.
            EarSide connectedSideForCalibration = this.DeviceMonitor.ConnectedSide;

            // Only Left or Right is accepted; a binaural or empty side fails at once without
            // touching the device.
            if (side.IsMonaural() == false)
            {
                return DFSStatusCodes.DFSInitFailed;
            }

            // Passed to the device as the calibration intensity; the analyze level is computed
            // separately below.
            const double DefaultIntensity = 10.0;

            var activeProduct = side == EarSide.Right ?
                this.Session.RightActiveProduct as CyveZo.Fuse2.Domain.ActiveProduct :
                this.Session.LeftActiveProduct as CyveZo.Fuse2.Domain.ActiveProduct;

            if (activeProduct == null)
                return DFSStatusCodes.DFSInitFailed;
            if (activeProduct.IsConnected==false)
                return DFSStatusCodes.DFSDisconnected;

            try
            {
                // Derived from the audiogram and the allowed calibration curve, for example 60 dB;
                // an exception here is caught below and reported as failed.
                double analyzeLevel = CalculateDefaultIntensity(activeProduct);
                var featureSupportTypeOmniAndDual = true;
                var receiverData = SessionProperties.GetReceiverData(side)?.CurrentReceiverData;
                // TwinFlex receivers take the triple-mode type; otherwise dual-microphone products
                // take omni and dual, and all others omni only.
                var aidType = receiverData?.ReceiverType == ReceiverType.TwinFlex ? 
                    "TypeOmniAndDualAndTriple" :
                    activeProduct.ProductStore.IsDualMicroPhoneDevices ?
                            "TypeOmniAndDual" :
                            "TypeOmni";

                // Retry policy: the first retry (failureCount 1) raises the analyze level by 6 dB,
                // e.g. 60 to 66; a second or later retry keeps the level but clears the
                // omni-and-dual flag.
                if (failureCount > 0)
                {
                    if (failureCount == 1)
                    {
                        analyzeLevel += 6;
                    }
                    else
                    {
                        featureSupportTypeOmniAndDual = false;
                    }
                }

                if (DeviceCommunication.IsWireless == false)
                {
                    //NOTE: We have to stop the DeviceMonitor, until the device has been reconfigured after certain
                    //      actions like Directionality, else it will send SOACK very early and we will not get an
                    //      updated Generation and Features property. Next switchover call will resume the DeviceMonitor.
                    //      Second - more important reason for stopping the Devicemonitor here is that it queries the
                    //      devices the write protected field causing TERROR and leaving device in an undefined
                    //      state.
                    DeviceMonitor.Stop(side);
                }

                // Returns null when no calibration program could be created; then the status stays
                // aborted and only finalization runs.
                IProgramWrapper dfsProgram = await DfsProgramHandler.CalibrateDFSAsync(side,
                                                                            DefaultIntensity,
                                                                            analyzeLevel,
                                                                            aidType,
                                                                            featureSupportTypeOmniAndDual,
                                                                            IsDFSLogEnabled,
                                                                            GetLogFileName(this.Session.Brand));

                if (dfsProgram != null)
                {
                    bool done = false;
                    while (done == false)
                    {
                        // The device reports the remaining share, so a reading of 25 gives 75
                        // percent complete; the loop ends once completion reaches 100.
                        dynamic progress = await this.DfsProgramHandler.GetDFSInitializationProgressAsync(dfsProgram);
                        if (progress != null)
                        {
                            // Parsed with the invariant culture so a decimal point reads the same
                            // on every locale; a non-numeric reading throws into the catch below.
                            double completionPercent = 100.0 - double.Parse(progress.ToString(), CultureInfo.InvariantCulture);

                            CyveZoLogger.Instance.Log($"DFSCalibration:: {side} Progress={completionPercent}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);

                            // A value above 100, from a negative reading, ends the loop without
                            // being sent as progress.
                            if (completionPercent <= 100)
                            {
                                FittingAPIDomainEventHandler eventHandler = EventHandler;
                                eventHandler?.RaiseDFSProgressChanged(this, (int)completionPercent);
                            }
                            done = completionPercent >= 100.0;
                        }
                        else 
                            throw new DFuseException("Dfs calibration progress command failed", ExceptionSeverity.Error);
 
                        // IsAborted reads the status property on each pass; a status naming no
                        // enum member throws out to the catch below and the result becomes failed.
                        if (IsAborted(dfsProgram))
                            break;

                        await Task.Delay(MSGGainClampingOffset);
                    } // while (!done)

                    CyveZoLogger.Instance.Log($"DFSCalibration:: {side} Progess isDone={done} IsConnected={activeProduct.IsConnected}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);

                    // A disconnect during polling makes the result disconnected and skips both the
                    // status read and the raw data storage.
                    if (activeProduct.IsConnected)
                    {
                        IPropertyWrapper prop = dfsProgram.GetProperty("DfsInitialization.StatusCode");
                        if (prop != null)
                        {
                            string value = (prop.Get()).ToString();

                            DFSStatusCodes status;
                            // A status string that names no enum member is treated as failed
                            // instead of throwing.
                            if (Enum.TryParse(value, out status))
                            {
                                dfsResult.Status = status;
                            }
                            else
                            {
                                dfsResult.Status = DFSStatusCodes.DFSInitFailed;
                                CyveZoLogger.Instance.Log($"DFSCalibration:: {side} prop=valid status={value} not found", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                            }

                            CyveZoLogger.Instance.Log($"DFSCalibration:: {side} prop=valid status={dfsResult.Status}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
                        }
                        else
                        {
                            // No status was returned, the calibration is treated as successful
                            dfsResult.Status = DFSStatusCodes.DFSInitSuccess;

                            CyveZoLogger.Instance.Log($"DFSCalibration:: {side} prop=null status={dfsResult.Status}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
                        }

                        // Check if there is MSG data available on the HI
                        bool hasMSGData = false;
                        // After an abort the device may still hold earlier calibration results;
                        // reading the MSG curve of program index 1 tells whether any exist.
                        if (dfsResult.Status == DFSStatusCodes.DFSInitAborted)
                        {
                            CyveZo.XPlatform.Curves.DomainCurve msgCurve = await (DeviceGains?.GetMaximumStableGain(side, 1) ?? Task.FromResult<CyveZo.XPlatform.Curves.DomainCurve>(null));
                            hasMSGData = msgCurve != null;

                            CyveZoLogger.Instance.Log($"DFSCalibration:: {side} has CalibrationData={hasMSGData}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
                        }

                        // Update active product if either success or MSG data is available
                        if (dfsResult.Status == DFSStatusCodes.DFSInitSuccess || hasMSGData)
                        {
                            // Raw data is stored on success, or after an abort that left MSG data,
                            // and marked as coming from the instrument.
                            string rawDFSData = await DfsProgramHandler.GetRawDFSDataAsync(side);
                            activeProduct.RawDFSData = rawDFSData;
                            activeProduct.SourceDFS = DFSSource.HearingInstrument;
                        }
                    }
                    else
                    {
                        dfsResult.Status = DFSStatusCodes.DFSDisconnected;
                    }

                    dfsProgram = null;
                } // if (dfsProgram != null)
            }
            catch (Exception ex)
            {
                // Any exception in setup, polling or status reading ends here as failed; the
                // finalization block below still runs.
                dfsResult.Status = DFSStatusCodes.DFSInitFailed;
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                CyveZoLogger.Instance.Log($"DFSCalibration:: {side} Finally status={dfsResult.Status} IsConnected={activeProduct.IsConnected}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
            }

            try
            {
                // Only a successful run moves the DFS feature to its recommended value; every
                // other outcome goes straight to finalization.
                if (dfsResult.Status == DFSStatusCodes.DFSInitSuccess)
                {
                    CyveZoLogger.Instance.Log($"DFSCalibration:: {side} SetDFSValueToRecommendedOnSide status={dfsResult.Status} IsConnected={activeProduct.IsConnected}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
                    await SessionProperties.SetDFSValueToRecommendedOnSide(side, false);
                }

                CyveZoLogger.Instance.Log($"DFSCalibration:: {side} FinalizeDfsCalibration status={dfsResult.Status} IsConnected={activeProduct.IsConnected}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
                // Reloads MSG curves and DFS values for every program, applies muting if requested
                // and restarts the current program; it is called for every outcome but acts only
                // while the product is connected.
                await FinalizeDfsCalibration(activeProduct, muteSide).ConfigureAwait(false);

                // The wired monitor stopped before calibration is restarted here; after 1.5 s its
                // connected sides are compared with those at the start, e.g. Binaural before and
                // Left now leaves Right, which is reported as lost.
                if (!DeviceCommunication.IsWireless)
                {
                    DeviceMonitor.Start();
                    await Task.Delay(1500).ConfigureAwait(false);
                    EarSide sidesToDisconnect = EarSideExtentions.ReturnExcluding(connectedSideForCalibration, DeviceMonitor.ConnectedSide);
                    if (sidesToDisconnect != EarSide.None)
                    {
                        await DeviceMonitor.RaiseConnectionLostEvent(sidesToDisconnect);
                    }
                }

                // Update Cal Rec for home screen
                CyveZoLogger.Instance.Log($"DFSCalibration:: {side} SetCalibrationStatusOnReceiver status={dfsResult.Status} IsConnected={activeProduct.IsConnected}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
                // A successful calibration clears the TwinFlex flag; otherwise the flag is set
                // only when no calibration exists for the side and the receiver already carried
                // it.
                if (dfsResult.Status == DFSStatusCodes.DFSInitSuccess)
                {
                    // When calibration is successful, ignore MxIE on the shipped receiver
                    this.SetCalibrationStatusOnReceiver(side, false);
                }
                else
                {
                    var receiverData = SessionProperties.GetReceiverData(side);
                    bool displayCalRecWarning = !this.ConnectionValidator.CalibrationExistsForSide(side) && (receiverData?.CalibrationRequiredForMaRIE ?? false);
                    this.SetCalibrationStatusOnReceiver(side, displayCalRecWarning);
                }

                CyveZoLogger.Instance.Log($"DFSCalibration:: {side} RaiseDFSCalibrationCompleted status={dfsResult.Status} IsConnected={activeProduct.IsConnected}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
                FittingAPIDomainEventHandler eventHandler = EventHandler;
                // Listeners are told calibration finished for this side whatever the outcome; the
                // 1 s pause follows before the method returns.
                eventHandler?.RaiseDFSCalibrationCompleted(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));

                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                // A failure during finalization overrides an earlier success, so the caller sees
                // failed.
                dfsResult.Status = DFSStatusCodes.DFSInitFailed;
                CyveZoLogger.Instance.LogException(ex);
            }
            finally
            {
                CyveZoLogger.Instance.Log($"DFSCalibration:: Calibration for {side} status={dfsResult.Status}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);

                await LogMSGCurves(side);                
            }

            return dfsResult.Status;
        }

        /// <summary>
        /// Reports whether the program's status property reads aborted; without the property it
        /// checks the default status of a fresh result object. Enum.Parse throws on a value that
        /// names no member, which the catch in DfsCalibrateAsync turns into failed.
        /// </summary>
        private bool IsAborted(IProgramWrapper dfsProgram)
        {
            DfsCalibrationResult dfsResult = new DfsCalibrationResult();

            IPropertyWrapper prop = dfsProgram.GetProperty("DfsInitialization.StatusCode");
            if (prop != null)
            {
                string value = (prop.Get()).ToString();

                var status = (DFSStatusCodes)Enum.Parse(typeof(DFSStatusCodes), value);
                dfsResult.Status = status;
            }

            return dfsResult.Status == DFSStatusCodes.DFSInitAborted;
        }

        /// <summary>
        /// AbortCalibration
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public async Task AbortDfsCalibration(EarSide side)
        {
            // Each side contained in the argument is aborted in turn, right before left; a
            // binaural value aborts both.
            if (side.ContainsSide(EarSide.Right))
            {
                await DfsProgramHandler.AbortDFSAsync(EarSide.Right);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                await DfsProgramHandler.AbortDFSAsync(EarSide.Left);
            }
        }

        /// <summary>
        /// RaiseCalibrationIsCompleted
        /// </summary>
        public void RaiseCalibrationIsCompleted(EarSide side)
        {
            // Raises the same completion event that DfsCalibrateAsync raises, for the given side,
            // without running a calibration.
            FittingAPIDomainEventHandler eventHandler = EventHandler;
            eventHandler?.RaiseDFSCalibrationCompleted(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
        }

        #region Calibration Recommended

        /// <summary>
        /// Only TwinFlex receivers carry the flag; for other receiver types or a missing receiver
        /// nothing changes.
        /// </summary>
        private void SetCalibrationStatusOnReceiver(EarSide side, bool status)
        {
            DetectableReceiverData receiverData = SessionProperties.GetReceiverData(side);

            // Only for TwinFlex receivers
            if (receiverData is DetectableReceiverData && receiverData.CurrentReceiverData?.ReceiverType == ReceiverType.TwinFlex)
            {
                DetectableReceiverData receiver = SessionProperties.GetReceiverData(side);

                if (receiver != null)
                {
                    receiver.CalibrationRequiredForMaRIE = status;
                }
            }
        }
        
        /// <summary>
        /// IsCalibrationRecommendedForSide
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public bool IsCalibrationRecommendedForSide(EarSide side)
        {
            if (!side.IsMonaural())
                return false;

            // A stored recommendation only counts while the connected instrument and receiver
            // still match those cached by CreateDFSCache.
            bool isCalibrationRecommended = (side == EarSide.Left) ? IsCalibrationRecommendedOnLeft : IsCalibrationRecommendedOnRight;
            return (isCalibrationRecommended && IsCurrentReceiverSameAsCalibratedCached(side));
        }

        /// <summary>
        /// True only when the side's product is connected, its serial number equals the cached one,
        /// and the cached receiver serial is non-empty and equals the current receiver serial; with
        /// no cache entry the receiver test fails.
        /// </summary>
        private bool IsCurrentReceiverSameAsCalibratedCached(EarSide side)
        {
            if (!side.IsMonaural())
                return false;

            DFSCachedData cache = _DFSCachedData?.FirstOrDefault(d => d.Side == side);
            string receiverSerialNumber = cache?.ReceiverSerialNumber;

            ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;

            if (activeProduct?.IsConnected == true &&
                activeProduct.SerialNumber == (cache?.SerialNumber ?? string.Empty))
            {
                return !string.IsNullOrEmpty(receiverSerialNumber) &&
                    receiverSerialNumber == SessionProperties.GetReceiverSerialNumber(side);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Returns null for a non-monaural side, a missing product or a product without raw DFS
        /// data. Otherwise it takes the first program that has a display MSG curve and returns the
        /// result of Utils.Clone rather than the program's own instance.
        /// </summary>
        public DomainCurve GetMsgCurve(EarSide side)
        {
            DomainCurve msgCurve = null;
            if (side.IsMonaural())
            {
                ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct != null && !string.IsNullOrEmpty(activeProduct.RawDFSData))
                {
                    // We only want to pick MSGCurve from a program that has a recalculated MSGCurve
                    CyveZo.Fuse2.Domain.Program program = activeProduct.AllPrograms.Find(ps => ps != null && ps.DisplayMSGCurve != null) as CyveZo.Fuse2.Domain.Program;
                    if (program != null && program.DisplayMSGCurve != null)
                    {
                        msgCurve = Utils.Clone(program.DisplayMSGCurve) as DomainCurve;
                    }
                }
            }
            return msgCurve;
        }

        /// <summary>
        /// Get the RawDFSData from the instrument
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public async Task PushDFSDataFromInstrumentToActiveProductAsync(EarSide side)
        {
            // A binaural side recurses into left and then right, one after the other.
            if (side.IsBinaural())
            {
                // recursive both sides
                await this.PushDFSDataFromInstrumentToActiveProductAsync(EarSide.Left);

                await this.PushDFSDataFromInstrumentToActiveProductAsync(EarSide.Right);
            }
            else
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    string rawDFSData = await this.DfsProgramHandler.GetRawDFSDataAsync(side);
                    
                    // A blank or whitespace reading keeps whatever raw data the product already
                    // had.
                    if (!string.IsNullOrWhiteSpace(rawDFSData))
                    {
                        ap.RawDFSData = rawDFSData;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads one program's MSG curve; a missing product, an unknown program index or missing
        /// session properties make this a no-op.
        /// </summary>
        public async Task LoadMSGCurve(EarSide side, int programIndex)
        {
            if (side.IsMonaural())
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    CyveZo.Fuse2.Domain.Program program = ap.AllPrograms.Find(ps => ps.ProgramIndex == programIndex) as CyveZo.Fuse2.Domain.Program;
                    if (program != null && this.SessionProperties != null)
                    {
                        await LoadMSGCurve(ap, program);
                    }
                }
            }
        }

        /// <summary>
        /// Binaural recurses left then right; for one side every program's curve is reloaded, which
        /// also reapplies gain clamping program by program.
        /// </summary>
        public async Task LoadMSGCurve(EarSide side)
        {
            if (side.IsBinaural())
            {
                // recursive both sides
                await this.LoadMSGCurve(EarSide.Left);

                await this.LoadMSGCurve(EarSide.Right);
            }
            else
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    await ap.AllPrograms.ForEachAsync(async p =>
                                                             { await LoadMSGCurve(ap, p as CyveZo.Fuse2.Domain.Program); });

                    await LogMSGCurves(side);
                }
            }
        }

        public Task LogMSGCurves(EarSide side)
        {
            return Task.CompletedTask;
        }

        // The MSGClampingCurve is derived from the MSGCurve, raised by the clamping offset above 1000 Hz
        // and limited to steps of at most 3 dB between neighbouring points.
        private DomainCurve CalculateGainClampingCurve(EarSide side, DomainCurve msgCurve)
        {
            if (!side.IsMonaural())
                return null;

            DomainCurve mscClampingCurve = null;

            // Fills the ten grid frequencies on first use; later calls keep the map together with
            // its snapped values.
            InitializeGainClampingFrequencies();

            ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct == null)
                return null;

            // A null curve or one without frequencies yields null.
            if (msgCurve != null && msgCurve.AssignedFrequencies.Count > 0)
            {
                try
                {
                    Dictionary<short, double> dict = new Dictionary<short, double>();
                    lock (_DFSSyncLock)
                    {
                        // Snaps each grid frequency to the nearest curve frequency: with curve
                        // points at 1400 and 1600, grid 1500 takes whichever is met first, because
                        // only a strictly smaller distance replaces the current pick. With no
                        // curve frequency closer than 8000 Hz the value stays 0.
                        foreach (short frequency in _MsgGainClampingCurveFrequencies.Keys)
                        {
                            short defaultFreq = MeasureConstants.DefaultFrequency_8000;
                            short defaultFreqAdjusted = 0;
                            foreach (short freq in msgCurve.AssignedFrequencies)
                            {
                                if (Math.Abs(freq - frequency) < (defaultFreq))
                                {
                                    defaultFreq = (short)Math.Abs(freq - frequency);
                                    defaultFreqAdjusted = freq;
                                }
                            }
                            dict.Add(frequency, defaultFreqAdjusted);
                        }
                    }

                    // The snapped values are written back in a second locked step.
                    lock (_DFSSyncLock)
                    {
                        foreach (short freq in dict.Keys)
                        {
                            _MsgGainClampingCurveFrequencies[freq] = dict[freq];
                        }
                    }

                    // The clamping curve keeps the MSG curve's input level; points are added only
                    // where a curve frequency equals one of the snapped values.
                    mscClampingCurve = new DomainCurve(CurveType.MPO, msgCurve.SoundInputLevel); // "MaximumOutput" is used for MaximumGain as the results are measured in dB SPL
                    double lowestValue = InitialLowestValue;

                    // Walks curve frequencies from 250 Hz up, tracking the lowest intensity since
                    // the last emitted point, so a dip between grid points is not lost. E.g. 1200
                    // Hz at 50 dB becomes 60 with the offset, 1500 Hz at 75 becomes 85, and the
                    // point emitted at 1500 carries 60.
                    foreach (short freq in msgCurve.AssignedFrequencies)
                    {
                        if (freq >= 250)
                        {
                            double intensity = msgCurve[freq];
                            if (freq > 1000)
                                intensity += MSGGainClampingOffset;

                            if (intensity < lowestValue)
                                lowestValue = intensity;

                            lock (_DFSSyncLock)
                            {
                                // Only add points that is in all the gain clamping frequencies
                                if (_MsgGainClampingCurveFrequencies.ContainsValue(freq))
                                {
                                    DomainPoint pt = new DomainPoint(freq, lowestValue);
                                    mscClampingCurve.CurvePoints.Add(pt);
                                    lowestValue = InitialLowestValue;
                                }
                            }
                        } // if (freq >= 250)
                    }

                    // Now we make a pass through the points in the curve and avoid any gain step larger than 3dB
                    // First from the lowest and up to the next point
                    List<DataHolder> tempUpdates = new List<DataHolder>();
                    // Frequencies are copied once; both passes index into this array by position.
                    short[] freqArray = mscClampingCurve.AssignedFrequencies.ToArray();
                    // Upward pass: where neighbours differ by more than 3 dB, the higher one is
                    // set to the lower plus 3. Changes are collected and applied after the pass,
                    // so each comparison uses the values from before it; e.g. 40 then 50 dB turns
                    // the 50 into 43.
                    for (int clampPointIndex = 0; clampPointIndex < mscClampingCurve.AssignedFrequencies.Count - 1; clampPointIndex++)
                    {
                        double down = mscClampingCurve[freqArray[clampPointIndex]];
                        double up = mscClampingCurve[freqArray[clampPointIndex + 1]];
                        double delta = Math.Abs(down - up);
                        if (delta > 3)
                        {
                            if (down > up)
                                tempUpdates.Add(new DataHolder(freqArray[clampPointIndex], up + MaxMSGVariance));
                            else
                                tempUpdates.Add(new DataHolder(freqArray[clampPointIndex + 1], down + MaxMSGVariance));
                        }
                    }

                    foreach (DataHolder item in tempUpdates)
                    {
                        mscClampingCurve[item.Key] = item.Value;
                    }
                    tempUpdates.Clear();

                    // Now from the last value in the curve and down to lowest
                    for (int clampPointIndex = mscClampingCurve.AssignedFrequencies.Count - 1; clampPointIndex > 0; clampPointIndex--)
                    {
                        // Downward pass over the values already adjusted by the upward pass, using
                        // the same rule from the top frequency down; its changes are again applied
                        // only after the whole pass.
                        double up = mscClampingCurve[freqArray[clampPointIndex]];
                        double down = mscClampingCurve[freqArray[clampPointIndex - 1]];
                        double delta = Math.Abs(up - down);
                        if (delta > 3)
                        {
                            if (up > down)
                                tempUpdates.Add(new DataHolder(freqArray[clampPointIndex], down + MaxMSGVariance));
                            else
                                tempUpdates.Add(new DataHolder(freqArray[clampPointIndex - 1], up + MaxMSGVariance));
                        }
                    }

                    // The maximum gain at medium input level is the upper limit applied after
                    // rounding.
                    DomainCurve maxGain = activeProduct.MaximumGains.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;

                    // Apply the updates of the downward pass
                    foreach (DataHolder item in tempUpdates)
                    {
                        mscClampingCurve[item.Key] = item.Value;
                    }

                    // Round the values to integers
                    mscClampingCurve.ConvertToIntegers();

                    // Make sure the MSGClampingCurve does not exceed the MaximumGains curve
                    mscClampingCurve.ApplyMaxLimit(maxGain);
                }
                catch (Exception ex)
                {
                    // The error is logged and whatever curve was built so far, possibly only
                    // partly smoothed, is returned; a failure before the curve was created returns
                    // null.
                    CyveZoLogger.Instance.LogException(ExceptionFactory.DFuseException($"Exception during calculation of MSG gain clamping curve: {ex.Message}", ExceptionSeverity.Error, 0));
                }
            }

            return mscClampingCurve;
        }

        /// <summary>
        /// CheckAndApplyGainClamping
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public async Task CheckAndApplyGainClamping(EarSide side, bool isAllProgram = false)
        {
            // Non-monaural sides are ignored.
            if (side.IsMonaural())
            {
                ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                await CheckAndApplyGainClamping(activeProduct, isAllProgram);
            }
        }

        public async Task CheckAndApplyGainClamping(ActiveProduct ap, bool isAllProgram = false)
        {
            if (ap != null)
            {
                // With isAllProgram each program is checked in turn; otherwise only the program at
                // the side's current index is checked, and nothing happens if none matches.
                if (isAllProgram)
                {
                    await ap.AllPrograms.ForEachAsync(async p => await CheckAndApplyGainClamping(p as CyveZo.Fuse2.Domain.Program));
                }
                else
                {
                    int programindex = this.GetCurrentProgramIndex(ap.EarSide);
                    // Only apply on the current program
                    var program = ap.AllPrograms.Find(ps => ps.ProgramIndex == programindex) as CyveZo.Fuse2.Domain.Program;
                    await CheckAndApplyGainClamping(program);
                }
            }
        }

        private async Task CheckAndApplyGainClamping(CyveZo.Fuse2.Domain.Program program)
        {
            if (program == null)
                return;
            
            DomainCurve msgClampingCurve = program.MSGClampingCurve;
            
            // Make sure we have the correct value written in the instrument...
            object satisfyEnabled = this.FeaturesHandler.GetHiFeatureValue(program.Side, "Satisfy.Enabled");

            // When the instrument reports Satisfy as enabled, the Satisfy start gains are re-sent
            // first if clamping is on and any medium-level value exceeds the clamping curve; a
            // null reading skips this step.
            if (satisfyEnabled != null)
            {
                if ((bool)satisfyEnabled)
                {
                    if (program.IsGainClampingEnabled(false) && program.SatisfyStartGains != null && program.SatisfyStartGains.Any() &&
                        GainsNeedRecalculation(program.SatisfyStartGains, msgClampingCurve))
                    {
                        await GainHandler.SetGains(program.Side, program.SatisfyStartGains, program.ProgramIndex, SatisfyCurves.Start, true);
                    }
                }
            }

            // The normal gains go through the same test and are sent with the end-none marker.
            if (program.IsGainClampingEnabled(false) && program.Gains != null && program.Gains.Any() &&
                GainsNeedRecalculation(program.Gains, msgClampingCurve))
            {
                await GainHandler.SetGains(program.Side, program.Gains, program.ProgramIndex, SatisfyCurves.EndNone, true);
            }
        }

        /// <summary>
        /// True as soon as one frequency of the medium-level gain curve lies above the clamping
        /// curve at that frequency; a collection without a medium-level curve never needs
        /// recalculation.
        /// </summary>
        private bool GainsNeedRecalculation(CurveCollection gains, DomainCurve msgClampingCurve)
        {
            bool recalc = false;
            DomainCurve maxGain = gains.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
            if (maxGain != null)
            {
                foreach (short freq in maxGain.AssignedFrequencies)
                {
                    if (maxGain[freq] > msgClampingCurve[freq])
                    {
                        recalc = true;
                        break;
                    }
                }
            }
            return recalc;
        }

        /// <summary>
        /// Order matters: the device MSG curve is fitted to the maximum gains and stored on the
        /// program, and only then is it used to build the clamping curve, which
        /// CheckAndApplyGainClamping reads from the program.
        /// </summary>
        private async Task LoadMSGCurve(ActiveProduct activeProduct, CyveZo.Fuse2.Domain.Program program)
        {
            if (program != null && activeProduct != null)
            {
                var msgBuilder = new StringBuilder($"MSGCurve:: MSG curves for {program.Side} ProgramIndex={program.ProgramIndex} {program.DisplayName} Directionality={program.Features?.FirstOrDefault(f => f.FeatureID == "Directionality")?.CurrentFeatureValue}");

                // A missing gains service gives a null curve, which then sets both the program's
                // MSG curve and its clamping curve to null.
                CyveZo.XPlatform.Curves.DomainCurve msgCurve = await (DeviceGains?.GetMaximumStableGain(program.Side, program.ProgramIndex) ?? Task.FromResult<CyveZo.XPlatform.Curves.DomainCurve>(null));

                if (msgCurve != null)
                {                    
                    msgBuilder.Append($"{Environment.NewLine}Curve={msgCurve} MaximumStableGain");
                    msgBuilder.Append($"{Environment.NewLine}Curve={msgCurve.TrimToDefaultFrequencies(true)} MaximumStableGainTrimmed");
                }
                else
                {
                    msgBuilder.Append(_NoDataAvailable);
                }

                UpdateMSGCurve(activeProduct, msgCurve);

                program.MSGCurve = msgCurve;
                if (msgCurve != null)
                {                    
                    msgBuilder.Append($"{Environment.NewLine}Curve={msgCurve.TrimToDefaultFrequencies(true)} MSGCurve");
                }

                program.MSGClampingCurve = CalculateGainClampingCurve(activeProduct.EarSide, program.MSGCurve);
                if (msgCurve != null)
                {
                    msgBuilder.Append($"{Environment.NewLine}Curve={program.MSGClampingCurve?.TrimToDefaultFrequencies(true)} MSGClampingCurve");
                    msgBuilder.Append($"{Environment.NewLine}Curve={program.DisplayMSGClampingCurve?.TrimToDefaultFrequencies(true)} DisplayMSGClampingCurve");
                }
                await CheckAndApplyGainClamping(program);

                CyveZoLogger.Instance.Log($"{msgBuilder}");
            }
        }

        /// <summary>
        /// Rewrites the MSG curve in place against the product's maximum gains: it adopts the
        /// lowest maximum-gain input level, adds missing frequencies, caps every point, trims the
        /// range, replaces 1000 Hz with open points and prepares the curve. A null curve or empty
        /// maximum gains leave everything untouched.
        /// </summary>
        private void UpdateMSGCurve(ActiveProduct activeProduct, DomainCurve msgCurve)
        {
            if (msgCurve != null)
            {
                CurveCollection maxGains = activeProduct.MaximumGains;
                if (maxGains != null && maxGains.Count > 0)
                {
                    msgCurve.SoundInputLevel = maxGains.Min(mg => mg.SoundInputLevel);
                    DomainCurve maxGain = maxGains.GetCurveByInputLevel(msgCurve.SoundInputLevel) as DomainCurve;

                    short firstMsgFrequency = msgCurve.AssignedFrequencies.Min();
                    short lastMsgFrequency = msgCurve.AssignedFrequencies.Max();

                    // Each maximum-gain frequency absent from the MSG curve gets a point, so later
                    // lookups at those frequencies find a value.
                    foreach (short frequency in maxGain.AssignedFrequencies)
                    {
                        if (!msgCurve.AssignedFrequencies.Any(f => f == frequency))
                        {
                            // Create MSG point to cover all maxgain points
                            double adjustedIntensity = AdjustIntensity(maxGain, frequency, firstMsgFrequency, lastMsgFrequency, msgCurve);
                            DomainPoint pt = new DomainPoint(frequency, adjustedIntensity);
                            msgCurve.CurvePoints.Add(pt);
                        }
                    }

                    // Adjust all MSG points to the max gain curve
                    foreach (short frequency in msgCurve.AssignedFrequencies)
                    {
                        // This second pass caps every point, including the ones just added.
                        double adjustedIntensity = AdjustIntensity(maxGain, frequency, firstMsgFrequency, lastMsgFrequency, msgCurve);
                        msgCurve[frequency] = adjustedIntensity;
                    }

                    // Remove MSG frequencies that are higher than the max gain curve frequency
                    lastMsgFrequency = maxGain.AssignedFrequencies.Max();
                    // Points outside the maximum-gain range are dropped, e.g. an MSG curve from
                    // 125 to 10000 Hz against a maximum from 250 to 8000 Hz keeps only 250 to
                    // 8000.
                    List<IPoint> removeIPoints = msgCurve.CurvePoints.Where(f => f.Frequency > lastMsgFrequency).ToList();
                    foreach (IPoint removePoint in removeIPoints)
                    {
                        msgCurve.CurvePoints.Remove(removePoint);
                    }

                    // Remove MSG frequencies that are lower than the max gain curve frequency
                    firstMsgFrequency = maxGain.AssignedFrequencies.Min();
                    removeIPoints = msgCurve.CurvePoints.Where(f => f.Frequency < firstMsgFrequency).ToList();
                    foreach (IPoint removePoint in removeIPoints)
                    {
                        msgCurve.CurvePoints.Remove(removePoint);
                    }                    

                    // Remove the 1000 Hz point
                    var iFrequency = msgCurve.CurvePoints.FirstOrDefault(pt => pt.Frequency == MeasureConstants.DefaultFrequency_1000);
                    if (iFrequency != null)
                        msgCurve.CurvePoints.Remove(iFrequency);
                    
                    // Add open points between the neighbours of the removed point
                    var lowFrequency = msgCurve.AssignedFrequencies.Where(f => f < MeasureConstants.DefaultFrequency_1000).DefaultIfEmpty(short.MaxValue).Max();
                    var highFrequency = msgCurve.AssignedFrequencies.Where(f => f > MeasureConstants.DefaultFrequency_1000).DefaultIfEmpty(short.MinValue).Min();
                    // Open points every 10 Hz fill the gap between the neighbours of 1000 Hz, e.g.
                    // 750 and 1500 give 760, 770 and so on up to 1490. With no lower neighbour the
                    // start is 32767 plus 10, and with no upper neighbour the end is
                    // short.MinValue, so no points are added.
                    for (int frequency = lowFrequency + MSGGainClampingOffset; frequency < highFrequency; frequency += MSGGainClampingOffset)
                    {
                        DomainPoint pt = new DomainPoint((short)frequency);
                        msgCurve.CurvePoints.Add(pt);
                    }

                    // Open points where added after curve is prepared...
                    msgCurve.Prepare();
                }
            }
        }

        /// <summary>
        /// Below the first MSG frequency the maximum gain is used as is; from there on, the lower
        /// of maximum gain and the MSG value; above the last MSG frequency, the lower of maximum
        /// gain and the last MSG value. E.g. a last MSG of 45 dB at 6000 Hz against a maximum of 50
        /// at 8000 gives 45 there.
        /// </summary>
        private double AdjustIntensity(DomainCurve maxGain, short frequency, short firstMsgFrequency, short lastMsgFrequency, DomainCurve msgCurve)
        {
            double adjustedIntensity = maxGain[frequency];

            if (frequency >= firstMsgFrequency)
            {
                adjustedIntensity = Math.Min(maxGain[frequency], msgCurve[frequency]);
            }
            if (frequency > lastMsgFrequency)
            {
                adjustedIntensity = Math.Min(maxGain[frequency], msgCurve[lastMsgFrequency]);
            }

            return adjustedIntensity;
        }

        /// <summary>
        /// Fills the map only while it is empty, so repeated or concurrent calls add the ten
        /// frequencies once; their values stay 0 until snapped.
        /// </summary>
        private void InitializeGainClampingFrequencies()
        {
            lock (_DFSSyncLock)
            {
                if (_MsgGainClampingCurveFrequencies != null && _MsgGainClampingCurveFrequencies.Count == 0)
                {
                    _MsgGainClampingCurveFrequencies.Add(250, 0);
                    _MsgGainClampingCurveFrequencies.Add(500, 0);
                    _MsgGainClampingCurveFrequencies.Add(750, 0);
                    _MsgGainClampingCurveFrequencies.Add(1000, 0);
                    _MsgGainClampingCurveFrequencies.Add(1500, 0);
                    _MsgGainClampingCurveFrequencies.Add(2000, 0);
                    _MsgGainClampingCurveFrequencies.Add(3000, 0);
                    _MsgGainClampingCurveFrequencies.Add(4000, 0);
                    _MsgGainClampingCurveFrequencies.Add(6000, 0);
                    _MsgGainClampingCurveFrequencies.Add(8000, 0);
                }
            }
        }

        /// <summary>
        /// Errors are logged, not rethrown, so DfsCalibrateAsync goes on to the monitor restart and
        /// the events.
        /// </summary>
        private async Task FinalizeDfsCalibration(ActiveProduct activeProduct, EarSide muteSide = EarSide.None)
        {
            try
            {
                if (activeProduct != null && activeProduct.IsConnected)
                {
                    await LoadMSGCurveAfterFinalizeDfs(activeProduct, true);

                    // Read before any feature changes so that the program running before
                    // finalization can be restarted; -1 means none and skips the restart.
                    var currentProgramIndex = GetCurrentProgramIndex(activeProduct.EarSide);

                    if (muteSide != EarSide.None)
                    {
                        //NOTE: This is required to ensure correct sequence of gain clamping and change to
                        //      current program. Must be done after MSG calibration and reload of MSG data
                        //      have been made
                        await this.SetMutedStateAfterCalibrationAsync(muteSide).ConfigureAwait(false);
                    }

                    // Reset current running program
                    if (currentProgramIndex != -1)
                    {
                        // Start programs in cannon mode again...
                        await DevicePrograms.StartProgramsAsync(activeProduct.EarSide, currentProgramIndex, 1).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZo.Fuse3.Logging.CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// For each program it reloads MSG data, picks the DFS value (the default, or the session's
        /// recommended value when raw DFS data exists), resets the feature to it and then pushes
        /// all features to the instrument. With setDFSToDefault false, null is passed as the value.
        /// </summary>
        private async Task LoadMSGCurveAfterFinalizeDfs(ActiveProduct ap, bool setDFSToDefault)
        {
            if (ap != null)
            {
                // Evaluated once before the loop, so all programs use the same answer.
                bool dfsRawDataAvailable = !string.IsNullOrEmpty(ap.RawDFSData);

                foreach (CyveZo.Fuse2.Domain.Program program in ap.AllPrograms)
                {
                    // Load the new MSGCurve
                    await LoadMSGCurve(ap, program);

                    FeatureValue value = null;
                    if (setDFSToDefault)
                    {
                        Feature dfsFeature = program?.Features?.FirstOrDefault(f => f.FeatureID == "DFS");
                        if (dfsFeature != null)
                        {
                            // Set default value
                            value = dfsFeature.DefaultFeatureValue as FeatureValue;

                            // If DFS is available then first synchronize the currently active DFS value in the Feature object.
                            if (dfsRawDataAvailable)
                            {
                                // The Enabled state is read from the device before the
                                // recommendation is requested.
                                SyncDfsFeatureEnabled(program, dfsFeature);

                                FeatureValue dfsSessionRecommendedValue = this.SessionProperties.GetRecommendedDFSValue(program);
                                if (dfsSessionRecommendedValue != null)
                                {
                                    value = dfsSessionRecommendedValue;
                                }
                            }
                        }
                    }

                    await this.FeaturesHandler.ResetDFSFeatureToDefault(ap.EarSide, program.ProgramIndex, value);

                    // Make sure all features are updated on HI
                    await this.FeaturesHandler.ProcessAutoDFSFeature(ap.EarSide, program.ProgramIndex, false);
                }
            }
        }

        /// <summary>
        /// Copies Enabled from the device property named by the feature's RatatoskID; a missing
        /// program or property leaves the feature as it was.
        /// </summary>
        private void SyncDfsFeatureEnabled(CyveZo.Fuse2.Domain.Program program, Feature dfsFeature)
        {
            IProgramWrapper wrapper = this.DevicePrograms.GetProgram(program.Side, program.ProgramIndex);
            if (wrapper != null && wrapper.PropertyExist(dfsFeature.RatatoskID))
            {
                IPropertyWrapper prop = wrapper.GetProperty(dfsFeature.RatatoskID);
                if (prop != null)
                {
                    dfsFeature.Enabled = prop.IsEnabled();
                }
            }
        }

        private string GetLogFileName(string appName)
        {
            // The file name is a fixed prefix followed by the brand, placed in the log folder.
            return Path.Combine(this.GetLogFilePath(), "DFSLog_" + appName);            
        }

        /// <summary>
        /// Uses the temp path, creating it if missing; any exception there falls back to the root
        /// of the system folder's drive.
        /// </summary>
        private string GetLogFilePath()
        {
            string logpath = string.Empty;
            try
            {
                logpath = Path.GetTempPath();
                if (!Directory.Exists(logpath))
                {
                    Directory.CreateDirectory(logpath);  
                }
            }
            catch
            {
                logpath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            }

            return logpath;
        }

        /// <summary>
        /// Returns 0 for a null product and 80 dB for unknown aid types, a missing property or no
        /// conventional audiogram. Otherwise each frequency's margin is allowed curve minus (offset
        /// + factor × audiogram floored at 30 + feedback curve), and the level is the allowed curve
        /// at the reference frequency minus the largest margin floored at 0. E.g. allowed 100,
        /// offset 10, factor 0.5, audiogram 40, feedback 30: margin 40, level 60.
        /// </summary>
        private double CalculateDefaultIntensity(ActiveProduct product)
        {
            if (product == null)
                return 0;

            double defaultAnalyzeLevel = 80;

            var aidType = this.Session.GetAidTypeFromFormFactor(product.ProductStore.AidType);

            if (FeedbackCalibrationDefaults.FeedbackLevelCalculationInfo.ContainsKey(aidType) &&
                this.DevicePrograms != null)
            {
                // The created program is used here only to check for the allowed calibration curve
                // property.
                CyveZo.Fuse2.DeviceAccessLayer.Interfaces.IProgramWrapper dfsProgram = this.DevicePrograms.CreateProgram(product.EarSide, ProgramWrapperType.DfsInitialization);
                if (dfsProgram != null && dfsProgram.PropertyExist("DfsInitialization.MaxAllowableCalibrationCurve"))
                {
                    FeedBackCalculationInfo fbInfo = FeedbackCalibrationDefaults.FeedbackLevelCalculationInfo[aidType];

                    if (this.Session.Audiograms[product.EarSide] != null &&
                        this.Session.Audiograms[product.EarSide].HasConventionalData())
                    {
                        // The analyze level should never be lower than 30 dB. This could happen if
                        // the audiogram contains negative thresholds which could be the case for children
                        AudiogramCurve cleanAudiogram = Utils.Clone(this.Session.Audiograms[product.EarSide].AirConduction) as AudiogramCurve;
                        if (cleanAudiogram != null)
                        {
                            // Apply a floor to the audiogram numbers...
                            cleanAudiogram.ApplyMinLimit(30);

                            var mcl = this.DfsProgramHandler.GetMaximumAllowedCalibrationCurve(product.EarSide);
                            DomainCurve feedbackCalc = FeedbackCalibrationDefaults.FeedbackCalculationCurve[fbInfo.CurveIndex];

                            List<double> margins = new List<double>();

                            foreach (short mclFreq in mcl.AssignedFrequencies)
                            {
                                margins.Add(mcl[mclFreq] - (fbInfo.Offset + (fbInfo.Factor * cleanAudiogram[mclFreq]) + feedbackCalc[mclFreq]));
                            }

                            // If every margin is negative, the level equals the allowed curve at
                            // the reference frequency; an empty allowed curve makes Max throw,
                            // which DfsCalibrateAsync reports as failed.
                            var fbMax = Math.Max(margins.Max(), 0.0);
                            defaultAnalyzeLevel = mcl[fbInfo.Frequency] - fbMax;
                        }
                    }
                }
            }

            return defaultAnalyzeLevel;
        }

        /// <summary>
        /// Appends one entry per product with its serial numbers, raw data and whether any program
        /// has an MSG curve; a null product adds nothing.
        /// </summary>
        private void CacheDfs(CyveZo.Fuse2.Domain.Interfaces.IActiveProduct activeProduct)
        {
            if (activeProduct != null)
            {
                DFSCachedData data = new DFSCachedData();
                data.Side = activeProduct.EarSide;
                data.SerialNumber = activeProduct.SerialNumber;
                data.RawDFSData = activeProduct.RawDFSData;
                data.HasMSGData = activeProduct.AllPrograms.Exists(p => p.MSGCurve != null);
                data.ReceiverSerialNumber = SessionProperties.GetReceiverSerialNumber(activeProduct.EarSide);

                this._DFSCachedData.Add(data);
            }
        }

        #endregion DFS related

        #region Helper methods

        /// <summary>
        /// Create DFS cache. This should be call just before reconfigure with a change that might affect the DFS data...
        /// </summary>
        public void CreateDFSCache()
        {
            // Clearing first leaves at most one entry per side once both products are cached.
            this._DFSCachedData.Clear();

            // The order is important!
            this.CacheDfs(this.Session.LeftActiveProduct);
            this.CacheDfs(this.Session.RightActiveProduct);
        }

        /// <summary>
        /// ClearDFS
        /// </summary>
        /// <param name="side"></param>
        public async Task ClearDFS(EarSide side)
        {
            // None does nothing; for any other side, DFS programs are started before each
            // contained side is cleared.
            if (side != EarSide.None)
            {
                // This will stop the DFS program, read out the  canned gain before de-initializing DFS,
                // otherwise we get the compensated gain back!
                await this.CreateAndStartDFSPrograms(side).ConfigureAwait(false);

                // Clear DFS if only one side is needed
                if (side.ContainsSide(EarSide.Left))
                {
                    await ClearDFSInternal(EarSide.Left);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    await ClearDFSInternal(EarSide.Right);
                }

                CyveZoLogger.Instance.Log($"DFSCalibration:: Clear calibration for {side}", CyveZo.XPlatform.Logging.Interfaces.Category.Message);
            }
        }

        /// <summary>
        /// Read DFS from instrument.
        /// If there is DFS in the instrument, this will be set on the active product.
        /// If there is no DFS in the HI the DFS in the active product should be cleared and so is the MSG curve.
        ///
        /// Return the side that no longer has a DFS...
        /// If no side is return the caller should check it self...
        /// </summary>
        /// <param name="side">Connected side</param>
        /// <param name="clearedDfsSide">If the caller has already cleared one of the sides, we should avoid clearing the complementary side.</param>
        /// <returns></returns>
        public async Task<EarSide> ReadDFSFromHearingInstrument(EarSide side, EarSide clearedDfsSide = EarSide.None)
        {
            // Stays None when side is None; otherwise it is recomputed below and returned to the
            // caller.
            EarSide clearDfsSide = EarSide.None;

            if (side != EarSide.None)
            {
                // This will stop the DFS program, read out the  canned gain before de-initializing DFS,
                // otherwise we get the compensated gain back!
                await this.CreateAndStartDFSPrograms(side).ConfigureAwait(false);

                // Do the update...
                List<Task> dfsReads = new List<Task>();
                Task<bool> leftTask = null;
                Task<bool> rightTask = null;

                // Only sides that are both requested and currently connected are read, and the two
                // reads run in parallel.
                if (side.ContainsSide(EarSide.Left) && this.DeviceConnection.ConnectedSide.ContainsSide(EarSide.Left))
                {
                    leftTask = this.ReadRawDFSDataFromDevicesToActiveProduct(EarSide.Left);
                    dfsReads.Add(leftTask);
                }

                if (side.ContainsSide(EarSide.Right) && this.DeviceConnection.ConnectedSide.ContainsSide(EarSide.Right))
                {
                    rightTask = this.ReadRawDFSDataFromDevicesToActiveProduct(EarSide.Right);
                    dfsReads.Add(rightTask);
                }

                await Task.WhenAll(dfsReads).ConfigureAwait(false);

                // there or is not calibration data to work with...we do not know...
                // in case we have a bi-aural problem, where it is already decided that that we need to clear one side...
                // we return the signaling value so the caller will do that..
                // NOTE: This return value can be ignored!
                clearDfsSide = EarSide.None;
                // The conditions select each requested side whose read ran and reported no DFS;
                // sides in clearedDfsSide are then excluded before ClearDFS is called.
                clearDfsSide.IncludeIf(async () => side.ContainsSide(EarSide.Left) && leftTask != null && !await leftTask, EarSide.Left);
                clearDfsSide.IncludeIf(async () => side.ContainsSide(EarSide.Right) && rightTask != null && !await rightTask, EarSide.Right);

                // BETA-51671: Checking to see if clearing needs to happen on the other side since the device is now unable to mute.
                clearDfsSide.Exclude(clearedDfsSide);

                // BETA-51671: Clearing part 2
                await ClearDFS(clearDfsSide);
            }

            return clearDfsSide;
        }

        /// <summary>
        /// Use DFS from session
        /// </summary>
        /// <param name="side">Connected side</param>
        /// <param name="clearedDfsSide">If the caller has already cleared one of the sides, we should avoid clearing the complementary side.</param>
        /// <returns></returns>
        public async Task<EarSide> UseDFSFromSession(EarSide side, EarSide clearedDfsSide = EarSide.None)
        {
            EarSide clearDfsSide = EarSide.None;

            if (side != EarSide.None)
            {
                // Push the DFS from session to each HI if HI supports this.                
                var updateRawDFSData = new List<Task>();
                EarSide shouldUseDFSfromHostSide = EarSide.None;
                // A side uses session DFS only when the instrument matches the fitted product, the
                // receivers are DFS-compatible and the session holds raw data for that side.
                shouldUseDFSfromHostSide.IncludeIf(() => side.ContainsSide(EarSide.Left) && this.CanUseSessionDFS(EarSide.Left), EarSide.Left);
                shouldUseDFSfromHostSide.IncludeIf(() => side.ContainsSide(EarSide.Right) && this.CanUseSessionDFS(EarSide.Right), EarSide.Right);

                await this.CreateAndStartDFSPrograms(shouldUseDFSfromHostSide).ConfigureAwait(false);

                if (shouldUseDFSfromHostSide.ContainsSide(EarSide.Left))
                {
                    updateRawDFSData.Add(this.UpdateRawDFSDataFromHost(EarSide.Left));
                }

                if (shouldUseDFSfromHostSide.ContainsSide(EarSide.Right))
                {
                    updateRawDFSData.Add(this.UpdateRawDFSDataFromHost(EarSide.Right));
                }

                await Task.WhenAll(updateRawDFSData).ConfigureAwait(false);

                // BETA-51671: Clearing DFS on other side to avoid binaural mismatch issues.
                if (shouldUseDFSfromHostSide != EarSide.None || clearedDfsSide != EarSide.None)
                {
                    // Clears the requested side opposite the one fed from the session, minus any
                    // side the caller already cleared; e.g. a binaural request with only Left fed
                    // clears Right unless clearedDfsSide contains Right.
                    clearDfsSide = side.ReturnIntersecting(shouldUseDFSfromHostSide.ReturnOppositeSide()).ReturnExcluding(clearedDfsSide);
                    await ClearDFS(clearDfsSide);
                }
            }

            return clearDfsSide;
        }

        /// <summary>
        /// Starts DFS initialization programs on the requested sides that the running side does not
        /// cover, creating each one first; when no side remains, nothing is started.
        /// </summary>
        private async Task CreateAndStartDFSPrograms(EarSide side)
        {
            // NOTE: This should be restored after each pass to avoid confusing the cannon master, which is very important.
            EarSide runningType = this.DevicePrograms.GetDFSProgramRunningSide();

            // Start on other side in case this one is running
            EarSide sidesToStart = side.ReturnIntersecting(runningType.ReturnOppositeSide());

            if (sidesToStart.ContainsSide(EarSide.Left))
            {
                // Create program
                this.DevicePrograms.CreateProgram(EarSide.Left, ProgramWrapperType.DfsInitialization);
            }

            if (sidesToStart.ContainsSide(EarSide.Right))
            {
                // Create program
                this.DevicePrograms.CreateProgram(EarSide.Right, ProgramWrapperType.DfsInitialization);
            }

            if (!sidesToStart.IsNoEars())
            {
                // Start program
                await this.DevicePrograms.StartProgramsAsync(sidesToStart, ProgramWrapperType.DfsInitialization).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// CanUseSessionDFS
        /// A side can only use DFS session data if HI matches the fitted product and the receivers are compatable and DFS data is available for the side
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private bool CanUseSessionDFS(EarSide side)
        {
            // All three checks must pass; they run in order and stop at the first false.
            return this.IsHiTheSame(side) && this.CanReceiverSupportSessionDFS(side) && this.DoesSessionHaveDFS(side);
        }

        /// <summary>
        /// IsHiTheSame
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private bool IsHiTheSame(EarSide side)
        {
            // Matches when the fitted product's ID equals the connected device's name, or when the
            // session reports a Flex price-point mismatch for the side. The fitted product comes
            // from the host, or from the active product's store when the host has none.
            IDeviceInformation deviceInformation = this.ConnectionHandler.GetDeviceInformation(side);
            CyveZo.Fuse3.DomainSupport.Product fittedProduct = this.HostHandler.GetFittedProduct(side) as CyveZo.Fuse3.DomainSupport.Product;
            if (fittedProduct == null)
                fittedProduct = Session.GetActiveProduct(side)?.ProductStore as CyveZo.Fuse3.DomainSupport.Product;

            return ((CyveZo.Fuse3.DomainSupport.SimpleProduct)fittedProduct)?.ProductID == deviceInformation?.DeviceName?.Name ||
                   this.DeviceSession.IsPricePointMismatchForFlexDevice(side);
        }

        /// <summary>
        /// CanReceiverSupportSessionDFS
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private bool CanReceiverSupportSessionDFS(EarSide side)
        {
            IDeviceInformation connectionDeviceInfo = this.ConnectionHandler.GetDeviceInformation(side);
            IDeviceInformation fittedDeviceInfo = this.HostHandler.GetFittedDeviceInformation(side);

            return ReceiversCompatibleForDFS(connectionDeviceInfo?.ReceiverData?.CurrentReceiverData, fittedDeviceInfo?.ReceiverData?.CurrentReceiverData);
        }

        /// <summary>
        /// Compatible unless exactly one receiver is TwinFlex: two TwinFlex receivers, or two
        /// non-TwinFlex ones (null included), give true; TwinFlex paired with anything else gives
        /// false.
        /// </summary>
        public bool ReceiversCompatibleForDFS(ReceiverData firstReceiver, ReceiverData secondReceiver)
        {
            return (firstReceiver is ReceiverData && firstReceiver.ReceiverType == ReceiverType.TwinFlex) ? secondReceiver is ReceiverData && secondReceiver.ReceiverType == ReceiverType.TwinFlex
                : secondReceiver is ReceiverData && secondReceiver.ReceiverType == ReceiverType.TwinFlex ? firstReceiver is ReceiverData && firstReceiver.ReceiverType == ReceiverType.TwinFlex : true;
        }

        /// <summary>
        /// Gets the clear DFS for side(s).
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public EarSide GetClearDFSForSide(EarSide side)
        {
            // Binaural combines both sides' results; a single side is included when its current
            // and initial receivers are not DFS-compatible, e.g. a TwinFlex swapped for another
            // type.
            EarSide clearDFS = EarSide.None;
            if (side.IsBinaural())
            {
                clearDFS.Include(this.GetClearDFSForSide(EarSide.Left));
                clearDFS.Include(this.GetClearDFSForSide(EarSide.Right));
            }
            else
            {
                IDeviceInformation deviceInfo = this.ConnectionHandler.GetDeviceInformation(side);
                ReceiverData currentReceiverData = deviceInfo?.ReceiverData?.CurrentReceiverData;
                ReceiverData initialReceiverData = deviceInfo?.ReceiverData?.InitialReceiverData;

                clearDFS.IncludeIf(() => !this.ReceiversCompatibleForDFS(currentReceiverData, initialReceiverData), side);
            }

            return clearDFS;
        }

        /// <summary>
        /// Clears the device first, then the product's raw data, source, MSG curves and clamping
        /// curves; a missing product skips even the device call. The completion event lets
        /// listeners refresh their curves.
        /// </summary>
        private async Task ClearDFSInternal(EarSide side)
        {
            ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                await DfsProgramHandler.ClearDFSAsync(side).ConfigureAwait(false);
                ap.SourceDFS = DFSSource.None;
                ap.RawDFSData = null;

                // Clear within active product
                ap.AllPrograms?.ForEach(program => program.MSGCurve = null);
                ap.AllPrograms?.ForEach(program => program.MSGClampingCurve = null);

                // Raise MSGCurve update event 
                FittingAPIDomainEventHandler eventHandler = EventHandler;
                if (eventHandler != null)
                {
                    eventHandler.RaiseDFSCalibrationCompleted(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
                }
            }
        }

        /// <summary>
        /// Returns whether the instrument has DFS; only then is the raw data read, every program's
        /// MSG curve reloaded and the product updated with the data and the instrument as source.
        /// </summary>
        private async Task<bool> ReadRawDFSDataFromDevicesToActiveProduct(EarSide side)
        {
            // Read out DFS
            bool hasDFSData = await DoesHIHaveDFS(side);
            if (hasDFSData)
            {
                string rawDFSData = await DfsProgramHandler.GetRawDFSDataAsync(side).ConfigureAwait(false);

                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;

                // Load MSG for all programs
                await LoadMSGCurve(side);

                // Update Active Product with new raw data from HI
                ap.RawDFSData = rawDFSData;
                ap.SourceDFS = DFSSource.HearingInstrument;
            }

            return hasDFSData;
        }

        /// <summary>
        /// When session raw data is present, it is written to the device and marked as
        /// Noah-sourced; MSG curves are reloaded either way so the product matches the device.
        /// </summary>
        private async Task UpdateRawDFSDataFromHost(EarSide side)
        {
            var ap = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                // Check if there is DFS in session...
                if (!string.IsNullOrEmpty(ap.RawDFSData))
                {
                    string dfsData = ap.RawDFSData;

                    await DfsProgramHandler.SetDFSDataAsync(side, dfsData);

                    // Set source to DFS to be send to GainView
                    ap.SourceDFS = DFSSource.Noah;
                }

                // Sync with Active Product
                await LoadMSGCurve(side);
            }
        }

        /// <summary>
        /// Does active product from session have RawDFSData?
        /// </summary>
        /// <param name="side">Side Left, Right or Binaural</param>
        /// <returns>true/false</returns>
        public bool DoesSessionHaveDFS(EarSide side)
        {
            // Binaural needs data on both sides; any non-null raw data counts, an empty string
            // included, and all other side values return false.
            if (side.IsBinaural())
                return this.DoesSessionHaveDFS(EarSide.Right) && this.DoesSessionHaveDFS(EarSide.Left);
            else if (side.IsMonaural())
            {
                IActiveProduct ap = this.SessionProperties.GetActiveProduct(side);
                return ap?.RawDFSData != null;
            }

            return false;
        }

        /// <summary>
        /// Does HI have RawDFSData?
        /// </summary>
        /// <param name="side">Side Left, Right or Binaural</param>
        /// <returns>true/false</returns>
        public async Task<bool> DoesHIHaveDFS(EarSide side)
        {
            // Binaural needs DFS on both sides; the right side is queried only if the left one has
            // it.
            if (side.IsBinaural())
            {
                return await DfsProgramHandler.DoesHIHaveDFS(EarSide.Left) &&
                       await DfsProgramHandler.DoesHIHaveDFS(EarSide.Right);
            }
            else if (side.IsMonaural())
            {
                return await DfsProgramHandler.DoesHIHaveDFS(side);
            }

            return false;
        }

        /// <summary>
        /// Does HI or active product from session have RawDFSData?
        /// </summary>
        /// <param name="side">Side Left, Right or Binaural</param>
        /// <returns></returns>
        public async Task<bool> DoesHIorSessionHaveDFS(EarSide side)
        {
            // The instrument is always queried first; session data is checked only when the
            // instrument has none.
            bool hasHIData = await this.DoesHIHaveDFS(side);

            return hasHIData || this.DoesSessionHaveDFS(side);
        }

        /// <summary>
        /// True if calibration us required for any sides
        /// </summary>
        /// <returns></returns>
        public bool IsCalibrationRequired()
        {
            return this.IsCalibrationRequiredForSide(EarSide.Left) || this.IsCalibrationRequiredForSide(EarSide.Right);
        }

        /// <summary>
        /// Is Calibration required for side
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public bool IsCalibrationRequiredForSide(EarSide side)
        {
            // Required only for a connected side with a TwinFlex receiver that is not the CROS
            // transmitter side, and only when no calibration exists for that side.
            bool calibrationRequired = false;
            if (this.ConnectionHandler.ConnectedSide.ContainsSide(side))
            {
                DetectableReceiverData receiverData = this.SessionProperties.GetReceiverData(side);
                if (receiverData != null && receiverData.CurrentReceiverData?.ReceiverType == ReceiverType.TwinFlex)
                {
                    if (this.SessionProperties.FittingType != FittingTypes.CROS ||
                        this.SessionProperties.GetCrosTxSide() != side)
                    {
                        calibrationRequired = !this.ConnectionValidator.CalibrationExistsForSide(side);
                    }
                }
            }

            return calibrationRequired;
        }

        /// <summary>
        /// Used by GeneralViewModel.ExecuteDFSCalibration
        /// </summary>
        /// <param name="side"></param>
        /// <param name="value"></param>
        public void SetCalibrationRecommendedForSide(EarSide side, bool value)
        {
            // Clearing always takes effect; setting true is ignored unless the cached receiver
            // matches the current one.
            if (!side.IsMonaural())
                return;

            if (side == EarSide.Left)
            {
                if (value == false || IsCurrentReceiverSameAsCalibratedCached(EarSide.Left))
                    IsCalibrationRecommendedOnLeft = value;
            }
            else
            {
                if (value == false || IsCurrentReceiverSameAsCalibratedCached(EarSide.Right))
                    IsCalibrationRecommendedOnRight = value;
            }
        }

        /// <summary>
        /// Checks whether the receiver is newer than the param shipped with the device and therefore
        /// could be influenced by MaRIE.
        /// </summary>
        /// <param name="side">The side to check the receiver for.</param>
        /// <returns>True if the MaRIE Warning can be displayed, otherwise false.</returns>
        public async Task<bool> HasMaRIEWarning(EarSide side)
        {
            // Runs on the thread pool; the result is true when the connected product has any
            // program the device flags, and false when the product is missing or disconnected.
            bool hasMaRIEWarning = false;

            Action updateTask = () =>
            {
                ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (activeProduct?.IsConnected == true)
                {
                    hasMaRIEWarning = activeProduct.AllPrograms.Any(p => DevicePrograms.HasMaRIEWarning(side, p.ProgramIndex));
                }
            };

            await Task.Run(updateTask).ConfigureAwait(false);

            return hasMaRIEWarning;
        }

        public async Task SetMutedStateAfterCalibrationAsync(EarSide side)
        {
            await this.DeviceSession.SetMutedStateAfterCalibrationAsync(side);
        }

        #endregion Helper methods
    }
}
