/*
 * Runs the factory-reset, save and reconfigure workflows of the framework controller on top of the
 * session, the device manager and AsyncManager background jobs. A reset stores the requested side
 * in _Side. It then either writes FDI files or chains a connect job into a factory-reset job, and
 * both paths end in DoResetCleanUp, which clears _Side, the reset devices and the step counter.
 * Saving checks the confirmation delegate, the connection mode and the autorelate preference
 * before writing to the host. Reconfigure backs up active products, reconfigures the devices,
 * activates the new products, restores the backups and reboots the changed sides in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Threading;
using System.Timers;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DeviceAccessLayer;
using InfoSpaceService = CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using Common = CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Public Methods

        #region Factory Reset

        /// <summary>
        /// Looks up a known product for the stored reset device of each side in _Side and returns
        /// DeviceMismatch if either side has no match. An exception turns the result into
        /// GeneralFailure only when no mismatch was already recorded.
        /// </summary>
        private CommunicationStatusMessage ValidateDeviceForReset()
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                // Check if trying to reset a different product
                //right
                if (_Side.ContainsSide(EarSide.RIGHT_EAR) && _ResetDeviceRight != null)
                {
                    Product product = Product.GetProductByDeviceName(_ResetDeviceRight.Value, true);

                    if (product == null)
                    {
                        result = CommunicationStatusMessage.DeviceMismatch;
                    }
                }

                //left
                if (_Side.ContainsSide(EarSide.LEFT_EAR) && _ResetDeviceLeft != null)
                {
                    Product product = Product.GetProductByDeviceName(_ResetDeviceLeft.Value, true);

                    if (product == null)
                    {
                        result = CommunicationStatusMessage.DeviceMismatch;
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.GeneralFailure;
                }
            }
            return result;
        }

        /// <summary>
        /// Raises ResetProcessStarted before any work starts. A full reset writes FDI files, while
        /// a plain reset connects and then factory-resets. Both paths run as background jobs, so
        /// this method returns before the reset finishes.
        /// </summary>
        public void ResetInstrument(EarSide side, bool fullReset)
        {
            //Start reset process
            if (ResetProcessStarted != null)
            {
                ResetProcessStarted(this, null);
            }

            // The background jobs read _Side, so it must be set before either of them starts;
            // DoResetCleanUp sets it back to NO_EARS.
            _Side = side;

            if (fullReset)
            {
                UpdateFirmware();
            }
            else
            {
                DoFactoryReset();
            }
        }

        private void DoFactoryReset()
        {
            // Two jobs run in a chain. The connect job runs first, and its completion callback
            // starts the reset job only on Success. On any other result the callback reports
            // GeneralFailure itself and cleans up, so ResetProcessCompleted is raised once on
            // either path.
            AsyncManager.Run(OnConnectDevice, ProgressChanged, (sender, args) =>
            {
                if ((CommunicationStatusMessage)args.Result == CommunicationStatusMessage.Success)
                {
                    // Only one device is passed on: the right one when _Side is exactly RIGHT_EAR,
                    // and the left one in every other case, including BOTH_EARS.
                    AsyncManager.Run(OnFactoryReset, ProgressChanged,
                                     ResetProcessCompleted, (_Side == EarSide.RIGHT_EAR) ? _ResetDeviceRight : _ResetDeviceLeft, false);
                }
                else //failure connection
                {
                    if (ResetProcessCompleted != null)
                    {
                        ResetProcessCompleted(this, new FuseWorkerCompletedEventArgs(CommunicationStatusMessage.GeneralFailure));
                    }
                    DoResetCleanUp(true);
                }
            }, false);
        }

        /// <summary>
        /// Takes the detected device as its argument and runs a fixed sequence: hold
        /// synchronization, pause monitoring, pre-write with reset defaults, clear the pairing
        /// table, set the do-not-boot flag, write HIs, write InfoSpace, clear the flag, then
        /// post-write. Each UpdateResetProgress call moves the shared reset step forward by one.
        /// </summary>
        private void OnFactoryReset(object sender, DoWorkEventArgs e)
        {
            if (e != null)
            {
                // Stays GeneralFailure unless WriteHIs runs. A missing device argument therefore
                // reports GeneralFailure.
                CommunicationStatusMessage worstReturnValue = CommunicationStatusMessage.GeneralFailure;
                EarSide connectedSide = EarSide.BOTH_EARS;

                DetectedDeviceInformation? detectedDevice = e.Argument as DetectedDeviceInformation?;
                if (detectedDevice != null && detectedDevice.HasValue)
                {
                    try
                    {
                        connectedSide = detectedDevice.Value.ConnectedSide.Value;

                        Product product = Product.GetProductByDeviceName(detectedDevice.Value, true);

                        UpdateResetProgress(GetString("8916"));
                        SynchronizeHold(connectedSide);
                        PauseCommunicationMonitoring(connectedSide);

                        UpdateResetProgress(GetString("8916"));
                        this.PreWriteHI(connectedSide, applyPreferences: false, isResetDevice: true);
                        this.DeviceManager.ResetPairingTable(connectedSide);

                        // The do-not-boot flag is set around the HI and InfoSpace writes and
                        // cleared once they are done.
                        this.SetDoNotBootFlagInInstrument(connectedSide, FuseDoNotBootFlag.DoNotBoot);

                        UpdateResetProgress(GetString("8916"));
                        worstReturnValue = this.DeviceManager.WriteHIs();

                        IRatatoskProduct instrument = GetInstrumentObject(connectedSide);

                        if (instrument != null)
                        {
                            if (instrument.IsConnected)
                            {
                                UpdateResetProgress(GetString("8916"));
                                InfoSpaceService.InfoSpace.Write(instrument);
                                // The algorithm InfoSpace is written only for products whose
                                // AlgoPackage is "P4"; when product is null, the ?. makes the test
                                // false.
                                if (product?.AlgoPackage == "P4")
                                {
                                    InfoSpaceService.AlgoInfoSpace.Write(instrument);
                                }
                            }
                        }

                        UpdateResetProgress(GetString("8916"));
                        this.ResetDoNotBootFlagInInstrument(connectedSide, FuseDoNotBootFlag.DoNotBoot);

                        UpdateResetProgress(GetString("8916"));
                        this.PostWriteHI(connectedSide);
                        UpdateResetProgress(GetString("8916"));
                    }
                    catch (Exception ex)
                    {
                        // An exception after WriteHIs has already returned a non-success status
                        // keeps that status; only a Success is turned into GeneralFailure.
                        if (worstReturnValue == CommunicationStatusMessage.Success)
                        {
                            worstReturnValue = CommunicationStatusMessage.GeneralFailure;
                        }
                        ExceptionHandler.HandleException(ex);
                    }
                    finally
                    {
                        // Runs on success and on failure. It releases the synchronization hold and
                        // reboots the devices, and DoResetCleanUp clears the reset fields once the
                        // work is done.
                        SynchronizeRelease(connectedSide);
                        DoResetCleanUp(true);
                    }
                }
                e.Result = worstReturnValue;
            }
        }

        /// <summary>
        /// Connects the left device first, then the right device only if the left step returned
        /// Success. A side with no stored device is skipped, so an empty selection returns Success.
        /// </summary>
        private void OnConnectDevice(object sender, DoWorkEventArgs e)
        {
            if (e != null)
            {
                CommunicationStatusMessage returnValue = CommunicationStatusMessage.Success;

                try
                {
                    if (_Side.ContainsSide(EarSide.LEFT_EAR) && _ResetDeviceLeft != null)
                    {
                       returnValue = ActivateConnectForResetDevice(_ResetDeviceLeft);
                    }

                    if ((returnValue == CommunicationStatusMessage.Success) && _Side.ContainsSide(EarSide.RIGHT_EAR) && _ResetDeviceRight != null)
                    {
                        returnValue = ActivateConnectForResetDevice(_ResetDeviceRight);
                    }
                }
                catch (Exception ex)
                {
                    if (returnValue == CommunicationStatusMessage.Success)
                    {
                        returnValue = CommunicationStatusMessage.GeneralFailure;
                    }
                    ExceptionHandler.HandleException(ex);
                    // The hold is released here only on an exception; on a normal path the release
                    // happens later in OnFactoryReset.
                    SynchronizeRelease(_Side);
                }
                finally
                {
                    e.Result = returnValue;
                }
            }
        }

        /// <summary>
        /// Loads factory-preset active products for the device's side and then connects the device.
        /// When no product matches the device name, nothing is connected and Success is returned.
        /// </summary>
        private CommunicationStatusMessage ActivateConnectForResetDevice(DetectedDeviceInformation? detectedDevice)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;
            Product product = null;
            try
            {
                // The side is read from the device before the null check that follows.
                EarSide side = detectedDevice.Value.ConnectedSide.Value;

                if (detectedDevice != null && detectedDevice.HasValue)
                {
                    product = Product.GetProductByDeviceName(detectedDevice.Value, true);

                    UpdateResetProgress(GetString("3956"));

                    if (product != null)
                    {
                        //  Load default session products to reset active products
                        AsyncManager.IgnoreIntermediateProgressUpdate = true;
                        _Session.LoadFactoryPresets = true;
                        SetActiveProductsInSession(side, product);
                        AsyncManager.IgnoreIntermediateProgressUpdate = false;

                        UpdateResetProgress(GetString("3956"));

                        result = ConnectDetectedDevice(detectedDevice);
                    }
                }
            }
            catch (Exception e)
            {
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.GeneralFailure;
                }
                throw e;
            }
            finally
            {
                // Both flags are reset here even when an exception is rethrown, so later session
                // loads do not pick up factory presets.
                _Session.LoadFactoryPresets = false;
                AsyncManager.IgnoreIntermediateProgressUpdate = false;
            }

            return result;
        }

        /// <summary>
        /// Associates devices and then connects the instrument on the side read from the detected
        /// device. Exceptions are rethrown to OnConnectDevice after the result has been set.
        /// </summary>
        private CommunicationStatusMessage ConnectDetectedDevice(DetectedDeviceInformation? detectedDevice)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                if (detectedDevice != null && detectedDevice.HasValue)
                {
                    // Assume that there will be no Binaural resets, therefore the connecting side will be 'Left' or 'Right'
                    EarSide connectingSide = detectedDevice.Value.ConnectedSide.Value;

                    UpdateResetProgress(GetString("3956"));
                    // Association is requested with EarSide.NO_EARS. The side to connect is taken
                    // from the detected device afterwards.
                    result = this.DeviceManager.AssociateDevices(EarSide.NO_EARS);								

                    UpdateResetProgress(GetString("3956"));
                    // A failed association is only returned: DoFactoryReset's callback cleans up
                    // and raises the completed event once.
                    if (result == CommunicationStatusMessage.Success)
                    {
                        // Muting intermediate progress keeps ConnectInstrument's own progress
                        // reports from overwriting the reset step display; the finally block turns
                        // the muting off again if ConnectInstrument throws.
                        AsyncManager.IgnoreIntermediateProgressUpdate = true;
                        result = ConnectInstrument(connectingSide);
                        AsyncManager.IgnoreIntermediateProgressUpdate = false;
                    }
                }
            }
            catch (Exception e)
            {
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.GeneralFailure;
                }
                throw e;
            }
            finally
            {
                AsyncManager.IgnoreIntermediateProgressUpdate = false;
            }

            return result;
        }

        /// <summary>
        /// Full reset path. ResetProcessCompleted receives the status that OnFirmwareUpdate stores
        /// in e.Result.
        /// </summary>
        private void UpdateFirmware()
        {
            AsyncManager.Run(OnFirmwareUpdate, ProgressChanged, ResetProcessCompleted, false);
        }

        /// <summary>
        /// Writes an FDI file per side, left first, and the right side only after a successful left
        /// write. Each file name is the temp path followed by the serial number and ".FDI": a temp
        /// path "C:\Temp\" and serial "123" give "C:\Temp\123.FDI".
        /// </summary>
        private void OnFirmwareUpdate(object sender, DoWorkEventArgs e)
        {
            CommunicationStatusMessage returnValue = CommunicationStatusMessage.Success;
            try
            {
                String pathTemp = Path.GetTempPath();

                if (_Side.ContainsSide(EarSide.LEFT_EAR) && _ResetDeviceLeft != null)
                {
                    String fileNameLeft = String.Format("{0}{1}.FDI", pathTemp,_ResetDeviceLeft.Value.SerialNumber);
                    // For the left write the device is passed in the second argument, and for the
                    // right write in the first.
                    WriteFDIData fdiLeftData = new WriteFDIData(null, _ResetDeviceLeft, null, fileNameLeft, true, true);
                    returnValue = DoWriteFDI(fdiLeftData);
                }

                if (returnValue == CommunicationStatusMessage.Success &&
                    _Side.ContainsSide(EarSide.RIGHT_EAR) && _ResetDeviceRight != null)
                {
                    String fileNameRight = String.Format("{0}{1}.FDI", pathTemp, _ResetDeviceRight.Value.SerialNumber);
                    WriteFDIData fdiLeftData = new WriteFDIData(_ResetDeviceRight, null, null, fileNameRight, true, true);
                    returnValue = DoWriteFDI(fdiLeftData);
                }
            }
            catch (Exception ex)
            {
                if (returnValue == CommunicationStatusMessage.Success)
                {
                    returnValue = CommunicationStatusMessage.GeneralFailure;
                }
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Cleanup with reboot runs before e.Result is set, whether the writes succeeded or
                // threw.
                DoResetCleanUp(true);
                e.Result = returnValue; 
            }
        }
        
        #region Audiogram Handling

        /// <summary>
        /// Stores the session's current right and left audiograms in fields. RestoreAudiograms
        /// writes those two back, so it puts back whatever the last backup took.
        /// </summary>
        public void BackupAudiograms()
        {
            _RightAudiogram = _Session.Audiograms[EarSide.RIGHT_EAR];
            _LeftAudiogram = _Session.Audiograms[EarSide.LEFT_EAR];
        }

        public void RestoreAudiograms()
        {
            _Session.Audiograms[EarSide.RIGHT_EAR] = _RightAudiogram;
            _Session.Audiograms[EarSide.LEFT_EAR] = _LeftAudiogram;
        }
        #endregion Audiogram Handling

        /// <summary>
        /// Reboots the devices on _Side before the finally block clears _Side, so the order
        /// matters. The finally block resets the step counter, the reset devices and _Side even
        /// when clearing or rebooting throws.
        /// </summary>
        private void DoResetCleanUp(bool reboot)
        {
            try
            {
                this.DeviceManager.DetectedDevices.Clear();
                _Session.ClearActiveProducts();
                ClearInstrument(_Side);

                if (reboot)
                {
                    this.DeviceManager.RebootDevices(_Side, false);
                }
            }
            finally
            {
                _CurrentResetStep = 0;
                _ResetDeviceRight = null;
                _ResetDeviceLeft = null;
                _Side = EarSide.NO_EARS;
            }
        }

        /// <summary>
        /// Reports the current step out of TOTAL_RESET_STEPS and then moves forward. A counter past
        /// the total is clamped, so extra calls keep reporting total/total instead of going over
        /// 100%.
        /// </summary>
        private void UpdateResetProgress(ObjectName progressMsg)
        {
            if (_CurrentResetStep > TOTAL_RESET_STEPS)
            {
                _CurrentResetStep = TOTAL_RESET_STEPS;
            }
            AsyncManager.UpdateProgress(_CurrentResetStep, TOTAL_RESET_STEPS, progressMsg);
            _CurrentResetStep++;

        }

        #endregion Factory Reset

        #region Save Related

        /// <summary>
        /// Confirm Save Implementation
        /// </summary>
        public ConfirmProcess ConfirmSaveHandler
        {
            get;
            set;
        }

        public event EventHandler AutorelateHandler;

        public event EventHandler<EventArgs<CommunicationStatusMessage>> SaveCompletedHandler;

        /// <summary>
        /// Looked up by name on every access. The as cast yields null if the preference is missing
        /// or not a PreferenceEnum.
        /// </summary>
        private PreferenceEnum AutorelatePromptOnSavePreference
        {
            get { return _Session.FindPreference("AutorelateSaveOption") as PreferenceEnum; }
        }

        public void Save()
        {
            Save(DeviceSaveOptions.Both);
        }

        /// <summary>
        /// Checks confirmation, connection and autorelate, saves to the host and shows the save
        /// dialog. SaveCompletedHandler is raised in the finally block unless the chosen option is
        /// Both, which sets detach to false. Every early return before that point therefore still
        /// raises the event with the current returnValue.
        /// </summary>
        public void Save(DeviceSaveOptions option)
        {
            var leftActiveProduct = _Session.ActiveProductLeft;
            var rightActiveProduct = _Session.ActiveProductRight;
            // Stays NoDeviceAttached for early exits such as a declined confirmation or a
            // cancelled autorelate prompt.
            var returnValue = CommunicationStatusMessage.NoDeviceAttached;
            var detach = true;

            try
            {
                // ConfirmSaveHandler null means no confirmation needed, so it's ok to save
                if (ConfirmSaveHandler != null && !ConfirmSaveHandler(null))
                {
                    return;
                }

                // Invalid option when not connected.
                var possibleOption = option;
                if ((option == DeviceSaveOptions.Both || option == DeviceSaveOptions.Both) 
                    && (_Session.Mode != FittingMode.ProgrammingMode))
                {
                    ExceptionHandler.HandleException(new Exception("Cannot save to instrument while a product is disconnected"));
                    possibleOption = DeviceSaveOptions.Host;
                }

                // Save to instrument when one instrument is connected and the other is missing?
                if (option == DeviceSaveOptions.Both && _Session.Mode == FittingMode.ProgrammingMode)
                {
                    // This applies when the stored host data is binaural but the session is not
                    // binaural now. The user chooses Cancel, Retry or Continue, with Continue as
                    // the default.
                    if (_Session.IsHostBinaural.HasValue)
                    {
                        if (_Session.IsHostBinaural.Value && !_Session.IsBinaural)
                        {
                            // Ask user if saving to the connected instrument only is desired.
                            var messageBoxResult = ShowGeneralMessage(
                                _StringServiceManager.GetString("5421"),
                                _StringServiceManager.GetString("3403"),
                                MessageBoxButtonOptions.Cancel | MessageBoxButtonOptions.Retry | MessageBoxButtonOptions.Continue,
                                DialogImages.Information,
                                null,
                                null,
                                MessageBoxButtonOptions.Continue);
                            switch (messageBoxResult)
                            {
                                case MessageBoxButtonOptions.Retry:
                                    // Ok to continue save with the requested option.
                                    break;

                                // Cancel returns with Aborted, and the finally block raises
                                // SaveCompletedHandler with that value.
                                case MessageBoxButtonOptions.Cancel:
                                    // Setting the return will fail to save to instrument. Nothing will have been saved.
                                    returnValue = CommunicationStatusMessage.Aborted;
                                    return;

                                case MessageBoxButtonOptions.Continue:
                                    possibleOption = DeviceSaveOptions.Both;
                                    break;
                            }
                        }
                    }
                }

                if (!EvaluateAutorelate())
                {
                    return;
                }

                // The host save runs before the dialog, and its result decides the reported status
                // when the option is not Both.
                var isSaveToHostSuccessful = this.SaveToHost(possibleOption);

                var saveDialogResult = ShowSaveDialog(possibleOption);

                if (possibleOption == DeviceSaveOptions.Both || possibleOption == DeviceSaveOptions.Both)
                {
                    detach = false;
                }
                else
                {
                    // Save to host when connected mode is disconnected
                    if (!isSaveToHostSuccessful)
                    {
                        ShowDeviceMessage(_StringServiceManager.GetString("4188"),
                                                           DeviceStates.DeviceDisconnected,
                                                           MessageBoxButtonOptions.OK, DeviceStates.DeviceDisconnected);
                    }

                    returnValue = isSaveToHostSuccessful ? 
                        CommunicationStatusMessage.Success : CommunicationStatusMessage.GeneralFailure;
                }

                // A lost connection reported by the save dialog is passed on as a connection-lost
                // event.
                if (saveDialogResult == ConnectionWindowResults.LostConnection)
                {
                    RaiseConnectionLostEvent();
                }
            }
            finally
            {
                if(detach)
                    RaiseEvent(SaveCompletedHandler, returnValue);
            }
        }


        /// <summary>
        /// Saves all dirty ActiveProducts to host.
        /// </summary>
        /// <returns>Returns false if saving to the host failed.</returns>
        public bool SaveToHost(DeviceSaveOptions saveOption)
        {
            // Stays true when the session is not dirty or the option does not include the host, so
            // false only means a host save was tried and failed.
            bool returnValue = true;

            if (_Session.IsHostDirty)
            {
                // The timestamp is updated whenever the session is dirty, even when the option
                // leaves out the host.
                _Session.TimestampSave = DateTimeOffset.UtcNow;

                if (saveOption == DeviceSaveOptions.Both ||
                    saveOption == DeviceSaveOptions.Host)

                {
                    returnValue = _Session.SaveToHost();

                    // After a successful host save, the upgrade flag on each existing product
                    // store is cleared.
                    if (returnValue)
                    {
                        if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.ProductStore != null
                            && _Session.ActiveProductLeft.ProductStore.IsUpgraded)
                        {
                            _Session.ActiveProductLeft.ProductStore.IsUpgraded = false;
                        }

                        if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.ProductStore != null
                            && _Session.ActiveProductRight.ProductStore.IsUpgraded)
                        {
                            _Session.ActiveProductRight.ProductStore.IsUpgraded = false;
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Asks for or applies the autorelate preference before saving.
        /// </summary>
        /// <returns>Returns false if the user cancelled the save.</returns>
        private bool EvaluateAutorelate()
        {
            bool doAutorelate = false;

            if (!AutorelatePromptOnSavePreference.Value.ID.Equals("No"))
            {
                if (AutorelatePromptOnSavePreference.Value.ID.Equals("Prompt"))
                {
                    var messageBoxResult = ShowGeneralMessage(
                        _StringServiceManager.GetString("4195"),
                        _StringServiceManager.GetString("4196"),
                        MessageBoxButtonOptions.Cancel | MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No,
                        DialogImages.Information);

                    if (messageBoxResult == MessageBoxButtonOptions.Cancel)
                    {
                        return false;
                    }

                    doAutorelate = messageBoxResult == MessageBoxButtonOptions.Yes;
                }
                else if (AutoRelateManager.Instance.DoPromptForAutoRelate(0))
                {
                    doAutorelate = AutorelatePromptOnSavePreference.Value.ID == "Yes";
                }

                if (AutorelateHandler != null && doAutorelate)
                {
                    RaiseEvent(AutorelateHandler);
                }
            }

            return true;
        }

        #endregion Save Related

        #region Reconfigure

        public event FuseWorkerCompletedEventHandler ReconfigureProcessCompleted;

        /// <summary>
        /// Calls Reconfigure on devices specified in this Session.
        /// </summary>
        /// <param name="rightNewProduct">New product of the type the user wishes to reconfigure to,
        /// if the instrument is not right then the user should pass a null</param>
        /// <param name="leftNewProduct">New product of the type the user wishes to reconfigure to,
        /// if the instrument is not left then the user should pass a null</param>
        public void Reconfigure(Product rightNewProduct, Product leftNewProduct, bool reconfigureDevices = true)
        {
            AsyncManager.Run(OnReconfigureAsync,
                             ProgressChanged,
                             ReconfigureProcessCompleted,
                             new List<object>{ rightNewProduct, leftNewProduct, reconfigureDevices }, false);
        }

        /// <summary>
        /// Starts with InvalidPlatformConfiguration and replaces it with the DoReconfigure result.
        /// </summary>
        private void OnReconfigureAsync(object sender, DoWorkEventArgs e)
        {
            e.Result = CommunicationStatusMessage.InvalidPlatformConfiguration;
            if (e != null)
            {
                e.Result = DoReconfigure(e.Argument);
            }
        }

        /// <summary>
        /// Backs up the active products, chooses a save timestamp and reconfigures the devices if
        /// asked. It then activates the new products, restores the backups and stores device info.
        /// The finally block reboots the changed sides, restores ApplyVentCorrections and clears
        /// IsReconfiguring, even after an early return or an exception.
        /// </summary>
        private CommunicationStatusMessage DoReconfigure(object reconfigureObject)
        {
            CommunicationStatusMessage returnValue = CommunicationStatusMessage.GeneralFailure;
            var sideToReboot = EarSide.NO_EARS;
            var rebootDelay = false;
            var previousApplyVentCorrectionsStatus = _Session.ApplyVentCorrections;

            try
            {
                string strReconfiguteCatoryText = GetString("4020").ToString();
                // Progress runs 10, 20, 80 and then 100 percent of this reconfigure step.
                AsyncManager.UpdateProgress(10, strReconfiguteCatoryText);

                List<object> lstReconfigureData = reconfigureObject as List<object>;
                Product newRightProduct = lstReconfigureData[0] as Product;
                Product newLeftProduct = lstReconfigureData[1] as Product;
                var configureDevices = (bool)lstReconfigureData[2];

                //When nothing to Reconfigure return Nothing
                if (newRightProduct == null && newLeftProduct == null)
                {
                    // No product for either side returns GeneralFailure; sideToReboot is still
                    // NO_EARS, so nothing is rebooted.
                    return returnValue;
                }

                //We do this because we need to make sure to clean the last Account-made changes
                Session.Instance.ClearFrequentEnvironmentsChanges();

                // Backup
                AsyncManager.IgnoreIntermediateProgressUpdate = true;

                // The backups are taken with intermediate progress muted and are restored into the
                // session after the new products are activated.
                ActiveProductElement rightActiveProductBackup = this.GetActiveProductBackup(EarSide.RIGHT_EAR, newRightProduct, configureDevices);

                ActiveProductElement leftActiveProductBackup = this.GetActiveProductBackup(EarSide.LEFT_EAR, newLeftProduct, configureDevices);

                AsyncManager.IgnoreIntermediateProgressUpdate = false;

                AsyncManager.UpdateProgress(20, strReconfiguteCatoryText);

                DateTimeOffset timestampDateTimeOffset = DateTimeOffset.MinValue;
                // The timestamp is used only when the host can be loaded and a product is active.
                // With no backups and an existing save time, that time is kept; otherwise the
                // current UTC time is used. MinValue makes SetDeviceInfoAndSave do nothing.
                if (_Session.CanLoadFromHost() && _Session.GetActivatedProductSide() != EarSide.NO_EARS)
                {
                    if (rightActiveProductBackup == null && leftActiveProductBackup == null && _Session.TimestampSave != null)
                    {
                        timestampDateTimeOffset = _Session.TimestampSave.Value;
                    }
                    else
                    {
                        timestampDateTimeOffset = DateTimeOffset.UtcNow;
                    }
                }

                if (configureDevices)
                { 
                    // The reboot side is built from the new products. For example, products for
                    // both sides give RIGHT_EAR combined with LEFT_EAR.
                    if (newRightProduct != null)
                    {
                        sideToReboot = EarSide.RIGHT_EAR;
                    }

                    if (newLeftProduct != null)
                    {
                        sideToReboot = sideToReboot.GetCombinedSide(EarSide.LEFT_EAR);
                    }

                    // A new product whose AlgoPackage equals _AlgoPackageIdPalpatine2 on either
                    // side adds a 500 ms wait after the reboot.
                    rebootDelay = (newRightProduct != null && newRightProduct.AlgoPackage == _AlgoPackageIdPalpatine2) ||
                                  (newLeftProduct != null && newLeftProduct.AlgoPackage == _AlgoPackageIdPalpatine2);

                    returnValue = ReconfigureDevices(strReconfiguteCatoryText, newRightProduct, newLeftProduct, ref timestampDateTimeOffset);

                    if (returnValue != CommunicationStatusMessage.Success)
                    {
                        return returnValue;
                    }
                }

                // Captured again after a successful device reconfigure, so the finally block
                // restores this value. After an early return, the value from the start of the
                // method is restored.
                previousApplyVentCorrectionsStatus = _Session.ApplyVentCorrections;

                AsyncManager.UpdateProgress(80, strReconfiguteCatoryText); // when in "OnReconfigure"

                ActivateNewProducts(strReconfiguteCatoryText, newRightProduct, newLeftProduct, rightActiveProductBackup, leftActiveProductBackup);

                AsyncManager.UpdateProgress(100, strReconfiguteCatoryText); // when in "OnReconfigure"

                // IsReconfiguring stays set while the backups are restored and the device info is
                // saved, and it is cleared in the finally block.
                _Session.IsReconfiguring = true;

                RestoreBackupProductToSession(rightActiveProductBackup);

                RestoreBackupProductToSession(leftActiveProductBackup);

                SetBassSyncOffForOneSidedReconfigure(rightActiveProductBackup, leftActiveProductBackup);

                this.SetDeviceInfoAndSave(timestampDateTimeOffset);

                returnValue = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // The reboot runs even when reconfiguring failed or threw, but only if device
                // configuration was requested for at least one side.
                if (sideToReboot != EarSide.NO_EARS)
                {
                    this.DeviceManager.RebootDevices(sideToReboot, true);
                    if (rebootDelay) Thread.Sleep(500);
                }

                AsyncManager.IgnoreIntermediateProgressUpdate = false;

                // Reconfigure may reset vent corrections, restore the previous setting
                _Session.ApplyVentCorrections = previousApplyVentCorrectionsStatus;

                _Session.IsReconfiguring = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Sets the same E2E feature value on both sides, and only in a binaural session; a side
        /// with no active product is skipped.
        /// </summary>
        private void SetE2EOnReconfiguredProducts(bool value)
        {
            if (!_Session.IsBinaural) return;

            this.SetE2EOnSide(EarSide.RIGHT_EAR, value);
            this.SetE2EOnSide(EarSide.LEFT_EAR, value);
        }

        private void SetE2EOnSide(EarSide side, bool value)
        {
            ActiveProduct ap = _Session.GetActiveProduct(side);
            if (ap != null)
            {
                // Applied to every program of the active product.
                ap.SetHiFeatureOnAllPrograms("E2E.IsMSPBEnabled", value);
            }
        }

        /// <summary>
        /// For each activated side, copies the detected device's info into the active product when
        /// the device maps to the same ProductID. If either side matches, the timestamp is stored
        /// and the session is saved to the host. A MinValue date skips all of this.
        /// </summary>
        private void SetDeviceInfoAndSave(DateTimeOffset date)
        {
            if (date != DateTimeOffset.MinValue)
            {
                bool setTimestamp = false;

                if (_Session.RightProductActivated)
                {
                    if (_DeviceManager.RightFullDetectedDevice != null)
                    {
                        Product product = Product.GetProductByDeviceName(_DeviceManager.RightFullDetectedDevice.Value, true);

                        if (_Session.ActiveProductRight.ProductStore.ProductID == product.ProductID)
                        {
                            SetDeviceInfoInActiveProduct(_Session.ActiveProductRight, _DeviceManager.RightFullDetectedDevice);
                            setTimestamp = true;
                        }
                    }
                }

                if (_Session.LeftProductActivated)
                {
                    if (_DeviceManager.LeftFullDetectedDevice != null)
                    {
                        Product product = Product.GetProductByDeviceName(_DeviceManager.LeftFullDetectedDevice.Value, true);

                        if (_Session.ActiveProductLeft.ProductStore.ProductID == product.ProductID)
                        {
                            SetDeviceInfoInActiveProduct(_Session.ActiveProductLeft, this.DeviceManager.LeftFullDetectedDevice);
                            setTimestamp = true;
                        }
                    }
                }

                if (setTimestamp)
                {
                    _Session.TimestampSave = date;
                    // Save Ha since IsHostDirty is probably false after reconfigure and the session will otherwise not be saved.
                    _Session.SaveToHost();
                }
            }
        }
        /// <summary>
        /// Restore product backup to session.
        /// </summary>
        /// <param name="apElement">Backup of activeproduct.</param>
        private void RestoreBackupProductToSession(ActiveProductElement apElement)
        {
            if (apElement != null)
            {
                //Fixed the case when NLog and NLog-Gain introduce more than one program;
                this.RemoveReconfigurationExcessPrograms(apElement.EarSide, apElement);

                // Converts the backup element into the session's active product for the same ear
                // side, after the excess programs have been removed.
                DataConversions.ToActiveProduct(apElement, _Session.GetActiveProduct(apElement.EarSide), _Session, apElement.EarSide, true);
            }
        }
        #endregion  Reconfigure
        #endregion Public Methods
    }
}
