/*
 * Handles backup, restore and FDI-file writing for detected devices, plus the DFS calibration
 * workflow for one ear at a time. Backup and restore hand off to DeviceManager and turn exceptions
 * into status codes. ActivateProductForFDIWrite makes a detected device the active product,
 * rewrites its identification fields and writes an FDI file. SetNeedDfsCalibrationSide snapshots
 * each side's DFS data into _DFSCachedData, restores raw DFS data according to its source, and
 * decides which sides to prompt for calibration. DfsCalibrateAsync runs DoCalibration through
 * AsyncManager; FinalizeDfsCalibration then undoes the mute and battery-monitoring changes, using
 * the shared _PreviousMuteState field that DoCalibration sets.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using Environment = CyveZo.Fuse.Domain.Environment;

#endregion

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region

        /// <summary>
        /// Resolves the product definition for a detected device, using the upgrade lookup when
        /// isUpgradeNeeded is set and the normal name lookup otherwise. A null device returns null
        /// and leaves result untouched.
        /// </summary>
        private DomainSupport.Product ValidateDevice(DetectedDeviceInformation? device, ref CommunicationStatusMessage result, bool isUpgradeNeeded = false)
        {
            DomainSupport.Product productToBackup = null;

            if (device != null)
            {
                DetectedDeviceInformation deviceInfo = device.Value;

                if (isUpgradeNeeded)
                {
                    productToBackup = DomainSupport.Product.GetUpgradeProductByDeviceName(deviceInfo);
                }
                else
                {
                    productToBackup = DomainSupport.Product.GetProductByDeviceName(deviceInfo, true);
                }

                if (productToBackup == null)
                {

                    // result is assigned through ref before the throw, so a caller that catches
                    // the exception still sees UnknownInstrument.
                    result = CommunicationStatusMessage.UnknownInstrument;
                    throw new Exception(string.Format(GetString("5325").StringValue,
                        deviceInfo.DeviceName.Name));
                }
            }

            return productToBackup;
        }
        #endregion

        #region Device Fitting\Restore Methods

        /// <summary>
        /// Delegates the backup to DeviceManager. If that call throws, the assignment never
        /// completes and the initial UnknownInstrument is returned.
        /// </summary>
        public CommunicationStatusMessage BackUpDevice(EarSide side, DeviceUpdateDataBySide deviceUpdateData)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.UnknownInstrument;

            Logger.LogTimeStudyStart("BackUpDevice");
            try
            {
                result = DeviceManager.BackUpDevice(side, deviceUpdateData);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);

                if (result == CommunicationStatusMessage.Success)
                    result = CommunicationStatusMessage.WriteFailed;
            }
            finally
            {
                // The finally block closes the time study on every path, including the exception
                // path.
                Logger.LogTimeStudyEnd("BackUpDevice", "BackUpDevice Time");
            }

            return result;
        }

        /// <summary>
        /// Delegates the restore to DeviceManager and returns GeneralFailure if the call throws
        /// before assigning a result.
        /// </summary>
        public CommunicationStatusMessage RestoreDevice(EarSide side, DeviceUpdateDataBySide deviceUpdateData)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.GeneralFailure;

            Logger.LogTimeStudyStart("FDISave");

            try
            {
                result = DeviceManager.RestoreDevice(side, deviceUpdateData);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);

                if (result == CommunicationStatusMessage.Success)
                    result = CommunicationStatusMessage.WriteFailed;
            }
            finally
            {
                Logger.LogTimeStudyEnd("FDISave", "FDISave Time");

                // The temporary FDI file is removed only after a successful restore, so a failed
                // restore keeps it available for another attempt.
                if(result == CommunicationStatusMessage.Success)
                    DeleteFDITempFile(deviceUpdateData.FDIFileName);
            }

            return result;
        }

        /// <summary>
        /// Deletes a file only when the name is non-empty and the file exists. Any IO exception
        /// goes to ExceptionHandler and is not rethrown to the caller.
        /// </summary>
        public void DeleteFDITempFile(string fileName)
        {
            try
            {
                if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName)) 
                    File.Delete(fileName);

            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Copies the detected device's serial number, options, private label and network address,
        /// plus the active product's device name, into the side's instrument identification block,
        /// then persists it.
        /// </summary>
        private void SetIdentificationInfo(EarSide side, DetectedDeviceInformation? device, bool resetDate)
        {
            var actualSide = side;

            // Only a single ear can be written; combined or empty sides return without touching
            // any instrument.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
                return;

            var activeProduct = _Session.GetActiveProduct(actualSide);
            if (activeProduct != null && device != null)
            {
                var product = activeProduct.ProductStore;
                var instrument = GetInstrumentObject(actualSide);

                if (product != null && instrument != null)
                {
                    var deviceInfo = device.Value;

                    instrument.SetIdentificationField(IdentificationInfo.ProductString, product.GetDeviceName().ToString());
                    instrument.SetIdentificationField(IdentificationInfo.SerialNumber, deviceInfo.SerialNumber);
                    instrument.SetIdentificationField(IdentificationInfo.Options, deviceInfo.OptionsForDevice);
                    instrument.SetIdentificationField(IdentificationInfo.PrivateLabel, deviceInfo.PrivateLabel);
                    if (resetDate)
                    {
                        instrument.SetIdentificationField(IdentificationInfo.DateModified, "Reset");
                    }
                    instrument.SetIdentificationField(IdentificationInfo.DateModified, deviceInfo.NetworkAddress);
                    // The fields set above only take effect on the instrument once
                    // SaveIdentificationData is called.
                    instrument.SaveIdentificationData();
                }
            }
        }

        /// <summary>
        /// Makes the detected device the active product for the side, refreshes its full detected
        /// data, rewrites identification fields and writes the instrument state to FDIFileName.
        /// Progress is reported at 35, 45 and 50 percent. Errors become WriteFailed rather than
        /// exceptions.
        /// </summary>
        private CommunicationStatusMessage ActivateProductForFDIWrite(EarSide side, DetectedDeviceInformation? detectedDevice, string FDIFileName, bool clearActiveProduct)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;
            DomainSupport.Product product = null;

            ActiveProduct activeProduct = null;

            try
            {
                // Factory presets are loaded while the product is activated here; the finally
                // block switches this off again on every path.
                _Session.LoadFactoryPresets = true;

                if (detectedDevice != null)
                {
                    if (detectedDevice != null)
                    {
                        // A non-null result means a platform update applies. That upgrade product
                        // is then used, and dataUpdateLevel stays None.
                        product = DeviceManager.CheckForPlatformUpdate(detectedDevice) as DomainSupport.Product;

                        bool needsUpdate = product != null; 

                        var dataUpdateLevel = DeviceUpdateNeeded.None;
                        if (product == null)
                        {
                            // With no platform update, the product comes from the device name, and
                            // a data-update check decides whether DFS must be cleared.
                            product = DomainSupport.Product.GetProductByDeviceName(detectedDevice.Value, true);

                            dataUpdateLevel = DeviceManager.CheckForDataUpdates(detectedDevice);
                            needsUpdate = dataUpdateLevel == DeviceUpdateNeeded.Minor ||
                                          dataUpdateLevel == DeviceUpdateNeeded.Minor;
                        }
                        
                        if (product != null)
                        {
                            // GATT items are backed up under the old product's driver before
                            // SetActiveProductsInSession replaces the side's active product.
                            DeviceManager.BackUpGattItems(product.Driver.ToString(), side);

                            AsyncManager.UpdateProgress(35, GetString("3956"));

                            // Intermediate progress reports from product activation are
                            // suppressed, so the bar does not jump away from the 35 percent set
                            // just above.
                            AsyncManager.IgnoreIntermediateProgressUpdate = true;

                            SetActiveProductsInSession(side, product, null);

                            activeProduct = _Session.GetActiveProduct(side);

                            var instrument = GetInstrumentObject(side);
                            AsyncManager.IgnoreIntermediateProgressUpdate = false;
                            // deviceInfo is a copy of the nullable struct; GetFullDetectedData
                            // refreshes only this copy, and detectedDevice keeps its original
                            // values.
                            var deviceInfo = detectedDevice.Value;
                            result = DeviceManager.GetFullDetectedData(ref deviceInfo);

                            if (result == CommunicationStatusMessage.Success && instrument != null)
                            {
                                //for Rainier and later platforms whose settings are stored in relatively independent blocks, 
                                //there's no need to do a power jump.
                                PreWriteHI(side, false, false);

                                // only clear DFS if Data Update is required
                                if (dataUpdateLevel != DeviceUpdateNeeded.None)
                                {
                                    // Example: on the platform-update path dataUpdateLevel is
                                    // None, so the existing DFS data is kept; a Minor or other
                                    // non-None level clears it.
                                    instrument.ClearDFS();
                                }

                                // The originally detected network address is preferred; the
                                // refreshed address is used only when the original is zero.
                                if (detectedDevice.Value.NetworkAddress != 0)
                                {
                                    instrument.SetIdentificationField(IdentificationInfo.DateModified, detectedDevice.Value.NetworkAddress);
                                }
                                else
                                {
                                    instrument.SetIdentificationField(IdentificationInfo.DateModified, deviceInfo.NetworkAddress);
                                }
                                instrument.SetIdentificationField(IdentificationInfo.Options, deviceInfo.OptionsForDevice);

                                instrument.SetIdentificationField(IdentificationInfo.SerialNumber, detectedDevice.Value.SerialNumber);

                                // After an update the product string names the new active product;
                                // otherwise the originally detected device name is kept.
                                if (needsUpdate)
                                {
                                    instrument.SetIdentificationField(
                                        IdentificationInfo.ProductString,
                                        activeProduct.ProductStore.GetDeviceName().ToString());
                                }
                                else
                                {
                                    instrument.SetIdentificationField(IdentificationInfo.ProductString, detectedDevice.Value.DeviceName);
                                }

                                instrument.SetIdentificationField(IdentificationInfo.PrivateLabel, deviceInfo.PrivateLabel);
                                instrument.SetIdentificationField(IdentificationInfo.DateModified, "Reset");

                                
                                AsyncManager.UpdateProgress(45, GetString("3956"));
                                // The FDI file is tagged with the active product's driver and
                                // product name so it can be matched on restore.
                                instrument.WriteToFile(FDIFileName, activeProduct.ProductStore.Driver.ToString(), activeProduct.ProductStore.ProductName);
                                AsyncManager.UpdateProgress(50, GetString("3956"));
                                AsyncManager.IgnoreIntermediateProgressUpdate = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure after GetFullDetectedData returned Success is reported as WriteFailed;
                // an earlier non-Success result is kept as is.
                if (result == CommunicationStatusMessage.Success)
                    result = CommunicationStatusMessage.WriteFailed;

                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                product = null;
                _Session.LoadFactoryPresets = false;

                // Clearing affects every active product in the session, not just this side, along
                // with the side's instrument object.
                if (clearActiveProduct)
                {
                    _Session.ClearActiveProducts();
                    ClearInstrument(side);
                }
                AsyncManager.IgnoreIntermediateProgressUpdate = false;
            }

            return result;
        }




        #endregion

        #region DFS Methods

        /// <summary>
        /// Raised by AsyncManager when DoCalibration finishes. Its result carries the
        /// DfsCalibrationResult placed in e.Result.
        /// </summary>
        public event FuseWorkerCompletedEventHandler DfsCalibrationCompleted;

        /// <summary>
        /// Which ears the UI should prompt to calibrate. SetNeedDfsCalibrationSide sets it, and a
        /// successful DoCalibration recomputes it.
        /// </summary>
        public EarSide NeedDfsCalibrationSide { get; private set; }

        /// <summary>
        /// Rebuilds the DFS cache, restores raw DFS data for each connected active product
        /// according to its SourceDFS, and collects the sides that have no usable DFS data. The
        /// whole pass runs between SynchronizeHold and SynchronizeRelease for both ears.
        /// </summary>
        private void SetNeedDfsCalibrationSide()
        {
            CreateDfsCache();
            var sidesNeedingCalibration = new List<EarSide>();

            List<ActiveProduct> actives = _Session.ActiveProductsMap.Values.Where(ap => ap != null).ToList();
            // True when either side's DFS source is Download.
            var hasBicrosDevice = _Session.ActiveProductRight != null && _Session.ActiveProductRight.SourceDFS == DFSSource.Download
                            || _Session.ActiveProductLeft != null && _Session.ActiveProductLeft.SourceDFS == DFSSource.Download;

            bool isGainClampEnabled = _Session.UseGainClamping;
            try
            {
                SynchronizeHold(EarSide.BOTH_EARS);
                // Gain clamping is turned off while downloaded DFS data is applied, and turned
                // back on in the finally block only if this method turned it off.
                if (hasBicrosDevice && isGainClampEnabled)
                {
                    _Session.UseGainClamping = false;
                }
                foreach (var activeProduct in actives)
                {
                    // The cache is matched by ear side; each side appears at most once because
                    // CreateDfsCache adds one entry per non-null side product.
                    var cache = _DFSCachedData.FirstOrDefault(d => d.Side == activeProduct.EarSide);
                    if (cache == null)
                    {
                        // A missing cache entry is reported through ExceptionHandler with a
                        // side-specific string, and processing moves on to the next product.
                        ExceptionHandler.HandleException(new Exception(string.Format(_StringServiceManager.GetString("5321").StringValue, _StringServiceManager.GetString(activeProduct.EarSide == EarSide.LEFT_EAR ? "329" : "330"))));
                    }
                    else
                    {
                        var rawDataValue = string.Empty;
                        // Disconnected products keep an empty rawDataValue, so nothing is applied
                        // to them below and they are never marked as needing calibration.
                        if (activeProduct.IsConnected)
                        {

                            switch (activeProduct.SourceDFS)
                            {
                                case DFSSource.None:
                                    // No DFS source means the side has never been calibrated, so
                                    // it is queued for a prompt and its corrupted-data-cleared
                                    // flag is reset.
                                    sidesNeedingCalibration.Add(activeProduct.EarSide);
                                    activeProduct.IsDFSCorruptedDataCleared = false;
                                    break;

                                case DFSSource.Noah:

                                    // When the cached serial number differs from the product's,
                                    // the cached raw data is used and the source switches to
                                    // Download. Otherwise the raw data is read from the
                                    // instrument's DFS program.
                                    if (cache.SerialNumber != activeProduct.SerialNumber)
                                    {
                                        rawDataValue = cache.RawDFSData;
                                        activeProduct.SourceDFS = DFSSource.Download;
                                    }
                                    else
                                    {
                                        var instrument = GetInstrumentObject(activeProduct.EarSide);
                                        var dfsProgram = instrument.CreateDFSProgram();
                                        rawDataValue = instrument.GetRawDFSData(dfsProgram);
                                    }
                                    break;

                                case DFSSource.Download:
                                    rawDataValue = cache.RawDFSData;
                                    // Downloaded DFS with no cached raw data cannot be restored,
                                    // so the side is queued for calibration.
                                    if (String.IsNullOrEmpty(rawDataValue))
                                        sidesNeedingCalibration.Add(activeProduct.EarSide);
                                    break;

                                default:
                                    break;
                            }
                        }
                        if (!string.IsNullOrEmpty(rawDataValue))
                        {
                            // Downloaded data goes through SetRawDFSDataFromSavedSession; data
                            // from the other sources is assigned to RawData directly.
                            if (activeProduct.SourceDFS == DFSSource.Download)
                            {
                                activeProduct.SetRawDFSDataFromSavedSession(rawDataValue);
                            }
                            else
                            {
                                activeProduct.RawData = rawDataValue;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (hasBicrosDevice && isGainClampEnabled)
                {
                    _Session.UseGainClamping = isGainClampEnabled;
                }
                SynchronizeRelease(EarSide.BOTH_EARS);
            }

            // Reset before deciding, so the property stays NO_EARS when prompting is disabled or
            // no side qualifies.
            NeedDfsCalibrationSide = EarSide.NO_EARS;

            var alwaysPromptCalibration = true;
            // The preference defaults to true when absent; if present, its Value must be a bool or
            // the cast throws.
            var alwaysPromptPref = _Session.Preferences.Find(p => p.ID == "AlwaysPromptCalibration");
            if (alwaysPromptPref != null)
            {
                alwaysPromptCalibration = (bool)alwaysPromptPref.Value;
            }

            if (alwaysPromptCalibration)
            {
                // Example: if only the left side lacks data, the prompt side is the left ear. If
                // both sides lack data, it is BOTH_EARS.
                if (sidesNeedingCalibration.Count(e => true) == 1)
                {
                    NeedDfsCalibrationSide = sidesNeedingCalibration.First();
                }

                if (sidesNeedingCalibration.Count(e => true) == 2)
                {
                    NeedDfsCalibrationSide = EarSide.BOTH_EARS;
                }
            }
        }

        /// <summary>
        /// Replaces the cache with a fresh snapshot of the left and right active products, taken
        /// before SetNeedDfsCalibrationSide changes any SourceDFS or RawData.
        /// </summary>
        private void CreateDfsCache()
        {
            _DFSCachedData.Clear();
            CacheDfs(_Session.ActiveProductLeft);
            CacheDfs(_Session.ActiveProductRight);
        }

        /// <summary>
        /// Records the side, serial number, raw DFS data, and whether any program has an MSG curve.
        /// A null product adds no entry.
        /// </summary>
        private void CacheDfs(ActiveProduct activeProduct)
        {
            if (activeProduct != null)
            {
                var cachedData = new DFSCachedData();
                cachedData.Side = activeProduct.EarSide;
                cachedData.SerialNumber = activeProduct.SerialNumber;
                cachedData.RawDFSData = activeProduct.RawData;
                cachedData.HasMSGData = activeProduct.AllPrograms.Exists(p => p.MSGCurve != null);
                _DFSCachedData.Add(cachedData);
            }
        }

        /// <summary>
        /// If asynchronous, this function will bypass the standard error handling mechanism.  This is necessary if we need to know the NEXT thing to do
        /// in code such as when a DFS calibration fails.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="failureCount">Optional parameter for asynchronous calls.
        /// Indicates how many time calibration has failed.
        /// Used to determine what type of message to display to the user when failure occurs.</param>
        public void DfsCalibrateAsync(EarSide side, int failureCount = 0)
        {
            // Requests are ignored while a calibration is already marked in progress, or when the
            // side is not a single ear.
            if (_Session.IsCalibrating || side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                return;
            }

            // The argument list order (side, then failureCount) must match the casts at the top of
            // DoCalibration.
            AsyncManager.Run(DoCalibration,
                                     ProgressChanged,
                                     DfsCalibrationCompleted,
                                     new List<object> { side, failureCount },
                                     true);
        }

        /// <summary>
        /// Cancels the DFS calibration process
        /// </summary>
        public void CancelDfsCalibration()
        {
            // Sets AsyncManager's cancel flag; DoCalibration's polling loop checks it and aborts
            // the instrument's initialization.
            AsyncManager.Cancel();
        }

        /// <summary>
        /// Runs one side's DFS calibration on the worker: it mutes the device, starts calibration
        /// at a computed intensity, polls progress every 250 ms until done or cancelled, then reads
        /// the status code and stores the new calibration data. The finally block always unblocks
        /// synchronization, finalizes the side and publishes the result.
        /// </summary>
        private void DoCalibration(object sender, DoWorkEventArgs e)
        {
            DfsCalibrationResult result = new DfsCalibrationResult();
            // Early returns, such as a missing product or instrument, leave this status in the
            // result.
            result.Status = DFSStatusCodes.DFSInitNotInitialized;
            EarSide currentSide = EarSide.NO_EARS;

            try
            {
                var args = (List<object>)e.Argument;
                currentSide = (EarSide)args[0];
                int failureCount = (int)args[1];
                result.Side = currentSide;

                _Session.IsCalibrating = true;
                var product = _Session.GetActiveProduct(currentSide);
                if (product == null)
                {
                    return;
                }

                if (!product.IsConnected)
                {
                    result.Status = DFSStatusCodes.DFSDisconnected;
                    return;
                }

                if (product.BatteryLow)
                {
                    result.Status = DFSStatusCodes.DFSInitLowBatteryOccured;
                    return;
                }

                // Stored in a field so FinalizeDfsCalibration can unmute only devices that were
                // not muted before calibration.
                _PreviousMuteState = product.Mute;

                // MUTE HACK #2
                // Theoretically, by definition instrument mute should already be on...
                // For some reason for Rainier it isn't.  Forcing another mute happens to fix this issue.
                if (!_PreviousMuteState)
                {
                    product.Mute = true;
                }

                IRatatoskProduct instrument = GetInstrumentObject(currentSide);
                if (instrument == null)
                {
                    return;
                }

                // Battery monitoring is paused for the calibration and resumed in
                // FinalizeDfsCalibration, which runs only when the product is still connected.
                instrument.PauseBatteryMonitoring();
                var mscType = product.HasFeature("AdaptiveDirectionality") ? "TypeOmniAndDual"
                                                          : "TypeOmni";
                
				double resolution = 10.0;
                double intensity = CalculateDefaultIntensity(product, instrument);
                bool doAdjust = true;
                // Example: with a default intensity of 80, the first failure retries at 86 with
                // adjustment. A second or later failure keeps 80 but disables adjustment.
                if (failureCount > 0)
                {
                    if (failureCount <= 1)
                    {
                        intensity = intensity + 6;
                    }
                    else
                    {
                        doAdjust = false;
                    }
                }

                RatatoskInstrumentPrograms.BlockSynchronization(currentSide);
                // Records whether the DFS do-not-boot flag was already set, so only a flag set by
                // this run is undone on cancel.
                var noCommWhileCalibrating = ((FuseDoNotBootFlag)instrument.GetDoNotBootFlag() & FuseDoNotBootFlag.DfsCalibration) == FuseDoNotBootFlag.DfsCalibration;
                var originalNoCommWhileCalibratingFlag = noCommWhileCalibrating;
                var initDfsProgram = instrument.CalibrateDFS
                    (resolution
                    , intensity
                    , mscType
                    , doAdjust
                    , Session.Instance.IsDFSLogEnabled
                    , GetLogFileName(Session.Instance.Brand));

                if (initDfsProgram == null)
                {
                    return;
                }

                bool isComplete = false;
                while (!AsyncManager.IsCancelPending && !isComplete)
                {
                    var value = instrument.GetDFSInitializationProgress(initDfsProgram);

                    if (value != null)
                    {
                        // The flag is set the first time the instrument reports a remaining value
                        // of exactly 1, unless it is already set.
                        if (!noCommWhileCalibrating && (int)value == 1)
                        {
                            instrument.SetDoNotBootFlag(FuseDoNotBootFlag.DfsCalibration);
                            noCommWhileCalibrating = true;
                        }

                        // The instrument reports remaining work. Example: a value of 40 gives 60
                        // percent progress; a value of 0 gives 100 and ends the loop.
                        var progress = 100d - double.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        LogData(String.Format("Progress Check : {0}", progress));
                        if (progress >= 100)
                        {
                            isComplete = true;
                        }
                        else
                        {
                            AsyncManager.UpdateProgress((int)progress, currentSide);
                        }
                    }
                    else
                    {
                        // A missing progress value ends the calibration through the catch block
                        // with status DFSInitFailed.
                        throw new DFuseException("Dfs calibration progress command failed", ExceptionSeverity.Critical);
                    }
                    Thread.Sleep(250);
                }

                // On cancel, the flag is reset only if this run set it, and the instrument is told
                // to abort its initialization.
                if (AsyncManager.IsCancelPending)
                {
                    LogData("Calibration Finalize Aborted");
                    if (!originalNoCommWhileCalibratingFlag && noCommWhileCalibrating)
                    {
                        instrument.ResetDoNotBootFlag(FuseDoNotBootFlag.DfsCalibration);
                    }
                    result.Status = DFSStatusCodes.DFSInitNotInitialized;
                    initDfsProgram.ExecuteCommand("DfsInitialization.AbortInitialization");
                }
                else
                {
                    IRatatoskProgram programObj = initDfsProgram as IRatatoskProgram;
                    if (product.IsConnected)
                    {
                        LogData("Calibration Finalize Connected");
                        var statusResult = programObj.GetPropertyObject("DfsInitialization.StatusCode");
                        if (statusResult != null)
                        {
                            var dfsStatus = statusResult.Get().ToString();
                            // The status string must name a DFSStatusCodes member; an unknown name
                            // makes Enum.Parse throw, which ends as DFSInitFailed.
                            result.Status = (DFSStatusCodes)Enum.Parse(typeof(DFSStatusCodes), dfsStatus);
                        }
                        else
                        {
                            result.Status = DFSStatusCodes.DFSInitSuccess;
                        }

                        // A flag that was set before calibration is cleared only on success; a
                        // flag set by this run is cleared whatever the status.
                        if (noCommWhileCalibrating)
                        {
                            if (originalNoCommWhileCalibratingFlag)
                            {
                                if (result.Status == DFSStatusCodes.DFSInitSuccess)
                                {
                                    instrument.ResetDoNotBootFlag(FuseDoNotBootFlag.DfsCalibration);
                                }
                            }
                            else
                            {
                                instrument.ResetDoNotBootFlag(FuseDoNotBootFlag.DfsCalibration);
                            }
                        }
                        RatatoskInstrumentPrograms.UnblockSynchronization(currentSide);
                        // When calibration data is available, the UI curve, raw DFS data and the
                        // Noah source are stored on the product for later cache and restore
                        // passes.
                        var uiCalibrationProperty = instrument.GetPropertyObject("UICalibrationData");
                        if (uiCalibrationProperty != null)
                        {
                            product.UICalibrationData = uiCalibrationProperty.Get() as double[,];
                            product.RawData = instrument.GetRawDFSData(initDfsProgram);
                            product.SourceDFS = DFSSource.Noah;
                        }
                    }
                    else
                    {
                        LogData("Calibration Finalize Disconnected");
                        result.Status = DFSStatusCodes.DFSDisconnected;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including the null-progress exception, reports DFSInitFailed.
                result.Status = DFSStatusCodes.DFSInitFailed;
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                // Runs on every path, including early returns, so synchronization is unblocked and
                // IsCalibrating is cleared even when calibration never started.
                RatatoskInstrumentPrograms.UnblockSynchronization(currentSide);
                FinalizeDfsCalibration(result.Side);
                e.Result = result;
                _Session.IsCalibrating = false;
                if (result.Status == DFSStatusCodes.DFSInitSuccess)
                {
                    // Only a successful run narrows the prompt side, using GetFilteredSide with
                    // the calibrated side.
                    NeedDfsCalibrationSide = NeedDfsCalibrationSide.GetFilteredSide(result.Side);
                }
            }
            // With DFS logging enabled, the log folder is opened after calibration; a failure to
            // open it is only logged.
            if (Session.Instance.IsDFSLogEnabled)
            {
                try
                {
                    System.Diagnostics.Process.Start(GetLogFilePath());
                }
                catch
                {
                    LogData("Could not open DFS Logging folder");
                }
            }
        }

        /// <summary>
        /// Reports 100 percent, then, for a connected product, loads the MSG curve, resets the side
        /// to defaults, restarts the current program, restores the mute state and resumes battery
        /// monitoring. Errors go to ExceptionHandler.
        /// </summary>
        private void FinalizeDfsCalibration
            (EarSide side)
        {
            try
            {
                AsyncManager.UpdateProgress(100, side);
                var product = _Session.GetActiveProduct(side);

                if (product != null && product.IsConnected)
                {
                    LoadMSGCurve(side);
                    ResetToDefault(side);

                    if (product.CurrentProgram != null)
                        product.CurrentProgram.Start();

                    // Unmutes only when _PreviousMuteState shows the device was not muted before
                    // DoCalibration.
                    if (!_PreviousMuteState)
                        product.Mute = false;

                    IRatatoskProduct instrument = GetInstrumentObject(side);
                    if (instrument != null)
                    {
                        instrument.ResumeBatteryMonitoring();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Returns the user temp folder, creating it if needed. On any exception it falls back to
        /// the root of the drive holding the system folder.
        /// </summary>
        private string GetLogFilePath()
        {
            var folder = string.Empty;
            try
            {
                folder = Path.GetTempPath();
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
            catch
            {
                folder = Path.GetPathRoot(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));
            }

            return folder;
        }

        private string GetLogFileName(string appName)
        {
            string logfile = GetLogFilePath();
            // Example: with brand "X" the log path is the temp folder plus "DFSLog_X".
            logfile = Path.Combine(logfile, "DFSLog_" + appName);
            return logfile;
        }

        /// <summary>
        /// Writes a log line prefixed with the current thread name. Calls from other threads are
        /// marshalled to the main thread.
        /// </summary>
        private void LogData(object data)
        {
            // The name is captured before marshalling, so the log shows the calling thread, not
            // the main thread.
            string threadName = Thread.CurrentThread.Name;
            if (ThreadManager.MainThread != null && !ThreadManager.MainThread.CheckAccess())
            {
                Action<object, string> logger =
                delegate(object d, string n)
                {
                    Logger.LogData(String.Format("Thread [{0}]; {1}", n, d), false);
                };
                ThreadManager.MainThread.Invoke(logger, new object[] { data, threadName });
            }
            else
            {
                Logger.LogData
                    (String.Format
                        (@"Thread [{0}]; {1}"
                        , threadName
                        , data), false);
            }
        }
        
        /// <summary>
        /// Computes the starting DFS calibration intensity for a product. Returns 0 for a null
        /// product, and 80 when the aid type has no calculation info or the ear has neither AC data
        /// nor in-situ curves.
        /// </summary>
        private double CalculateDefaultIntensity(ActiveProduct product, IRatatoskProduct instrument)
        {
            if (product == null)
            {
                return 0;
            }

            double result = 80;
            if (DomainConstants.FeedbackLevelCalculationInfo.ContainsKey(product.ProductStore.AidType))
            {
                IRatatoskProgram dfsProgram = instrument.CreateDFSProgram();
                var calcInfo = DomainConstants.FeedbackLevelCalculationInfo[product.ProductStore.AidType];
                if (Session.Instance.Audiograms[product.EarSide].HasACData() ||
                    Session.Instance.Audiograms[product.EarSide].UsingInSituCurves)
                {
                    // The audiogram is cloned so ApplyMinLimit changes only this copy, not the
                    // session's audiogram.
                    SysCurve audio = Session.Instance.Audiograms[product.EarSide].AirConduction.Clone();
                    audio.ApplyMinLimit(OFFSET_AUDIOGRAM_INTENSITY_VALUE);
                    var propertyResult = dfsProgram.GetPropertyObject("DfsInitialization.MaxAllowableCalibrationCurve");
                    SysCurve maxCurve = new SysCurve((propertyResult.Get() as Ratatosk.Numeric.Curve).Pairs.ToCurvePairs(), CurveTypes.Undefined);
                    SysCurve fbc = DomainConstants.FeedbackCalculationCurve[calcInfo.CurveIndex];

                    List<double> calc = new List<double>();
                    // For each frequency of the instrument's maximum calibration curve, this
                    // computes the remaining headroom: max minus (offset + factor × threshold +
                    // feedback curve value).
                    foreach (double frequency in maxCurve.Pairs.Keys)
                    {
                        calc.Add(maxCurve[frequency] - (calcInfo.Offset + (calcInfo.Factor * audio[frequency]) + fbc[frequency]));
                    }
                    // Example: if the max curve is 100 at the calculation frequency and the
                    // largest headroom is 12, the result is 88. If every headroom is negative, the
                    // result is the full 100.
                    result = maxCurve[calcInfo.Frequency] - Math.Max(calc.Max(), 0);
                }
            }
            return result;
        }

        /// <summary>
        /// Syncs the DFS feature's enabled state with the device and, outside device reads and DAI
        /// swaps, sets its value. When the MSG curve is shown it uses the desired value if that id
        /// exists, otherwise the default; when the curve is hidden it uses "Off". Skipped entirely
        /// during temp product creation.
        /// </summary>
        private void ResetAfxDFSFeatureToDefault(Program program, IFeatureValue desiredFeatureValue = null)
        {
            if (IsTempProductCreationInProgress)
            {
                return;
            }

            if (program != null)
            {
                SyncDfsFeatureEnabled(program);
                // The value is left alone during device reads and DAI swaps.
                if (!Session.Instance.IsReadingFromDevice && !Session.Instance.IsDAISwappingInProgress)
                {
                    if (program.Environment.Features.ContainsKey("DFS"))
                    {
                        var dfsFeature = program.Environment.Features["DFS"];
                        if (program.ShowMSGCurve)
                        {
                            // If the desired feature value is valid (virtual sync from the data copy panel) don't set to default yet.  
                            if (desiredFeatureValue != null && dfsFeature.Values.ContainsKey(desiredFeatureValue.FeatureValueId))
                            {
                                dfsFeature.Value = dfsFeature.Values[desiredFeatureValue.FeatureValueId];
                            }
                            else
                            {
                                dfsFeature.Value = dfsFeature.DefaultFeatureValue;
                            }
                        }
                        else
                        {
                            dfsFeature.Value = dfsFeature.Values["Off"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the device program's enabled state for the DFS property into both Enabled and
        /// UIEnabled of the domain feature. A null program throws; a missing feature, program
        /// object or property leaves the feature unchanged.
        /// </summary>
        private void SyncDfsFeatureEnabled(Program program)
        {
            if (program == null)
                throw new ArgumentNullException("program");

            if (program.Environment != null
                && program.Environment.Features.ContainsKey("DFS"))
            {
                var dfsFeature = program.Environment.Features["DFS"];

                var programIndex = program.ProgramIndex;
                var side = program.Side;
                var prog = GetProgramObject(side, programIndex);
                if (prog != null)
                {
                    var dfsEnabled = prog.GetPropertyObject(dfsFeature.RatatoskID);
                    if (dfsEnabled != null)
                    {
                        var isEnabled = dfsEnabled.IsEnabled();
                        dfsFeature.Enabled = isEnabled;
                        dfsFeature.UIEnabled = isEnabled;
                    }
                }
            }
        }

        /// <summary>
        /// Public wrapper that returns 0 for NO_EARS and BOTH_EARS, and otherwise computes the
        /// intensity from the side's active product and instrument.
        /// </summary>
        public double CalculateDefaultIntensity(EarSide side)
        {
            double result = 0;

            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    // do nothing.. not supported
                    break;

                default:
                    var product = _Session.GetActiveProduct(side);

                    var instrument = GetInstrumentObject(side);

                    result = CalculateDefaultIntensity(product, instrument);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Single-ear wrapper that finds the domain program by side and index and resets its DFS
        /// feature. Combined sides or an unknown program do nothing.
        /// </summary>
        public void ResetAfxDFSFeatureToDefault(EarSide side, int ProgramIndex, IFeatureValue desiredFeatureValue = null)
        {
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }

            var program = GetDomainProgram(side, ProgramIndex);

            if (program != null)
            {
                ResetAfxDFSFeatureToDefault(program, desiredFeatureValue);
            }
        }
        #endregion        
    }
}
