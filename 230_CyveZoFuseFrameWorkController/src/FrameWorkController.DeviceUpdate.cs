namespace CyveZo.Fuse.FrameWorkController
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using Common;
    using DeviceAccessLayer;
    using DomainFeatures;
    using DomainServices;
    using DomainSupport;
    using FittingRules;
    using Library.StringService;
    using Microsoft.Win32;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using Support;

    /// <summary>
    /// Logic that controls the Fuse application based on different user events and communication from the hardware.
    /// </summary>
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        /// <summary>
        /// Reset all the Binaural features
        /// </summary>
        public void ResetBinauralFeatures(EarSide side)
        {
            // Only a single ear is handled here; NA and EarPair return without touching any
            // program.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }

            ActiveProduct device = _Session.GetActiveProduct(side);
            if (device != null)
            {
                // Walks every slot of the remaining device and turns synchronized autosteering off
                // in programs whose environment is neither all-around binaural nor all-around soft
                // switching. Those two environment kinds keep the feature untouched.
                foreach (ProgramSlot slot in device.AllSlots)
                {
                    // An active slot is treated as having a program; if an active slot has a null
                    // Program, the environment check below throws.
                    if (slot.IsActive || slot.Program != null)
                    {
                        Program program = slot.Program;
                        // Both checks are needed: ContainsFeatureWithId guards the indexer, and
                        // the null check covers an id that is present with no feature object
                        // behind it.
                        if (program.Environment != null &&
                            !program.Environment.IsAllAroundBinaural() &&
                            !program.Environment.IsAllAroundSoftSwithching() &&
                            program.Environment.ContainsFeatureWithId("E2E.SynchronizedAutosteering") &&
                            program.Environment.Features["E2E.SynchronizedAutosteering"] != null)
                        {
                            program.Environment.Features["E2E.SynchronizedAutosteering"].Value = false;
                        }
                    }
                }

                // Bass availability is re-evaluated only when a single side is connected.
                // RemoveFittingForSide re-evaluates it itself after calling this method.
                if (_Session.GetConnectedSide().IsMonaural())
                {
                    _Session.BassController.EvaluateBassAvailability();
                }
            }
        }

        /// <summary>
        /// Removes the fitting data per side.
        /// </summary>
        /// <param name="side"> The side whose fitting needs removed.</param>
        /// <param name="validateBinauralFeatures">We call ResetBinauralFeatures if this option is in its default setting of true</param>
        public void RemoveFittingForSide(EarSide side, bool validateBinauralFeatures = true)
        {
            // NA means there is nothing to remove, so none of the cleanup in the finally block
            // runs either.
            if (side == EarSide.NO_EARS)
            {
                return;
            }

            // Both ears are removed one at a time with binaural reset turned off, since no
            // opposite ear remains whose binaural features would need resetting. Each call still
            // runs its own finally block.
            if (side == EarSide.BOTH_EARS)
            {
                RemoveFittingForSide(EarSide.RIGHT_EAR, false);
                RemoveFittingForSide(EarSide.LEFT_EAR, false);
                return;
            }

            // Order matters below: the device is unmuted while it is still in the session, then it
            // is cleared from the session and the device manager, and only after that is the
            // remaining connection looked at again.
            try
            {
                // initialize the current program index of the side.
                InitializeCurrentProgramIndex(side);

                // if there is a connection for the side, then unmute the device
                // this is a necessary step in case the remote control is muted.
                EarSide connectedSide = _Session.GetConnectedSide();
                if (connectedSide.ContainsSide(side))
                {
                    ActiveProduct deviceToUnMute = _Session.GetActiveProduct(side);
                    if (deviceToUnMute != null)
                    {
                        deviceToUnMute.Mute = false;
                    }
                }


                // Clear the device and the file from the session
                _Session.ClearActiveProducts(side);

                // clear the device in the device manager so that the device manager is not out of sync.
                _DeviceManager.ClearDevice(side);

                // The instrument is cleared after the session and device manager so that no list
                // still points at the removed device.
                ClearInstrument(side);

                // The opposite ear keeps its fitting, but its binaural-only settings no longer
                // have a partner, so they are reset.
                if (validateBinauralFeatures)
                {
                    ResetBinauralFeatures(side.GetOppositeSide());
                    _Session.BassController.EvaluateBassAvailability();
                }

                // if there was a remaining device connected that did not get removed, discover it so it can be connected.
                connectedSide = _Session.GetConnectedSide(); // get potential new side
                // The connected side is read again because the removal changes it. A remaining ear
                // is re-associated so that it can still be connected.
                if (connectedSide != EarSide.NO_EARS)
                {
                    _DeviceManager.AssociateDevices(); // Associate the remaining header
                    RefreshAccessories();
                }

                // Check if there are no activated sides in the connected list
                EarSide activatedSide = _Session.GetActivatedProductSide();
                // With no activated ear left there is nothing to save, so the host timestamp and
                // dirty flags are reset so that no unsaved-changes state remains.
                if (activatedSide == EarSide.NO_EARS)
                {
                    // reset the host timestamp when there are no devices associated.
                    _Session.TimestampHostData = null;

                    // Lower the dirty flags when there are no connected sides.
                    _Session.ClearAllDirtyFlags(DirtyFlag.All);
                }
            }
            catch (Exception e)
            {
                // Exceptions are handled here and not rethrown; the finally block still runs.
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // This runs even after an exception, so an empty session never keeps stale dirty
                // flags.
                if (_Session.HasNoActiveProducts())
                {
                    _Session.ClearAllDirtyFlags(DirtyFlag.All);
                }

                CheckBinauralEnvironmentProgrammedStatus();
            }
        }


        /// <summary>
        /// Store the side in which we are removing the product so that we can store the configuration in the next program.
        /// </summary>
        /// <param name="side"></param>
        private void InitializeCurrentProgramIndex(EarSide side)
        {
            // Right and Left are checked with ContainsSide, so a pair resets both indexes; NA
            // resets neither.
            if (side == EarSide.NO_EARS)
            {
                return;
            }

            // Program indexes start at 1, so removing a side sends its next program back to the
            // first one.
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                _CurrentProgramIndexRight = 1;
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                _CurrentProgramIndexLeft = 1;
            }
        }

        public void ReplaceSerialNumber(EarSide side)
        {
            // The detected device is looked up first. If none is found, the serial number is left
            // unchanged.
            DetectedDeviceInformation? deviceInfo = DeviceManager.GetDetectedDevice(side);
            if (deviceInfo != null)
            {
                // This assumes an active product exists for the side whenever a device was
                // detected; otherwise GetActiveProduct returning null makes this line throw.
                _Session.GetActiveProduct(side).SerialNumber = deviceInfo.Value.SerialNumber;
            }

        }
        private int GetCurrentProgramIndex(EarSide side)
        {
            // Returns -1 for NA or EarPair, because only the Right and Left indexes are stored.
            int currentProgram = -1;

            if (side == EarSide.RIGHT_EAR)
            {
                currentProgram = _CurrentProgramIndexRight;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                currentProgram = _CurrentProgramIndexLeft;
            }

            return currentProgram;

        }

        private string GetStringValueByID(string ID)
        {
            int dummy = 0;

            // Only numeric ids are looked up. A non-numeric or unknown id gives a visible
            // placeholder such as "STRING abc NOT FOUND." and never null.
            if (Int32.TryParse(ID, out dummy))
            {
                ObjectName objectName = _StringServiceManager.GetString(ID);
                if (objectName != null)
                {
                    return objectName.StringValue;
                }
            }

            return $"STRING {ID} NOT FOUND.";
        }

        private ObjectName GetString(string id)
        {
            return _StringServiceManager.GetString(id);
        }

        private string GetEarSideString(EarSide side)
        {
            if (side == EarSide.LEFT_EAR) //left
            {
                return _StringServiceManager.GetStringValueByID("8098");
            }
            else if (side == EarSide.RIGHT_EAR) //right
            {
                return _StringServiceManager.GetStringValueByID("8097");
            }
            // Any side other than Left or Right gets an empty label.
            return string.Empty;
        }

        /// <summary>
        /// Clears the dirty flag on program
        /// </summary>
        /// <param name="side"></param>
        private void ClearInstrumentProgramsDirtyFlag(EarSide side)
        {
            // Any side other than Right reads LeftPrograms, so the instrument check only guards
            // against a side that has no instrument.
            if (GetInstrumentObject(side) != null)
            {
                Dictionary<int, IRatatoskProgram> programs;
                programs = side == EarSide.RIGHT_EAR ?
                    RightPrograms : LeftPrograms;

                if (programs != null && programs.Count > 0)
                {
                    // Sort the keys so that the programs are handled in order.
                    List<int> keys = programs.Keys.ToList();
                    // The keys are copied to a list before sorting, so the dictionary itself is
                    // never reordered.
                    keys.Sort();

                    foreach (int programNumber in keys)
                    {
                        var prog = programs[programNumber];
                        prog?.ClearDirty(); // Mark the program as not dirty so that this program won't be written again if there are no changes to it.
                    }
                }
            }
        }

        private void SetUpEarToEarSynchronizationValues(bool enableOrDisable)
        {
            var instrL = GetInstrumentObject(EarSide.LEFT_EAR);
            // Ear-to-ear synchronization is changed only when both instruments exist. If either is
            // missing, neither side is touched.
            if (instrL == null)
            {
                return;
            }

            var instrR = GetInstrumentObject(EarSide.RIGHT_EAR);
            if (instrR == null)
            {
                return;
            }
            instrL.EnableEarToEarSynchronization(enableOrDisable);
            instrR.EnableEarToEarSynchronization(enableOrDisable);
        }



        /// <summary>
        /// Update _Session.CanConnect flag. CanConnect is set when a left or right device is currently activated with a loaded fitting file. 
        /// </summary>
        /// <param name="side"></param>
        public void UpdateCanConnect(EarSide side = EarSide.BOTH_EARS)
        {
            // EarPair recurses for each ear and then falls through to look up an EarPair product
            // as well. CanConnect is only ever set to true here, never cleared.
            if (side == EarSide.BOTH_EARS)
            {
                UpdateCanConnect(EarSide.RIGHT_EAR);
                UpdateCanConnect(EarSide.LEFT_EAR);
            }
            var product = _Session.GetActiveProduct(side);
            if (product != null && product.State == ActiveProductState.DeviceInformationLoadedOnly)
            {
                _Session.CanConnect = true;
            }
        }

        private void ValidateVolumeRange(ActiveProduct product)
        {
            // The maximum volume increase and decrease must not both be zero.
            // When both are zero, the increase is corrected.
            if (product != null && product.HasFeature("MaxVolIncreaseHI") && product.HasFeature("MaxVolDecreaseHI"))
            {
                var increaseFeature = product.AllFeatures["MaxVolIncreaseHI"];
                var decreaseFeature = product.AllFeatures["MaxVolDecreaseHI"];
                // The type checks guard the casts: a null or non-int value leaves both features as
                // they are. For example, increase 0 and decrease 0 become increase 1 and decrease
                // 0.
                if (increaseFeature.Value != null && increaseFeature.Value is int && (int)increaseFeature.Value == 0 &&
                    decreaseFeature.Value != null && decreaseFeature.Value is int && (int)decreaseFeature.Value == 0)
                {
                    increaseFeature.Value = 1;
                }
            }

        }


        /// <summary>
        /// Returns whether the microphone is muted in the programs.
        /// </summary>
        /// <param name="side">Side of the device that is active</param>
        /// <returns>true: if mic is muted. false: if mic is not muted.</returns>
        public bool IsMicroPhoneMutedinPrograms(EarSide side)
        {
            bool isMicrophoneMuted = false;

            // Mute can only be read per ear. NA and EarPair report false.
            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    // do nothing if there are no active products
                    break;
                default:
                    {
                        // if there is a connection for the side, read the mute status of the programs.
                        var deviceToUpdateMuteStatus = (side == EarSide.RIGHT_EAR) ?
                            InstrumentRight : InstrumentLeft;

                        var programsCollection = (side == EarSide.RIGHT_EAR) ?
                                    RightPrograms : LeftPrograms;


                        // A disconnected or missing instrument reports false instead of reading
                        // cached program values.
                        if (deviceToUpdateMuteStatus == null || !deviceToUpdateMuteStatus.IsConnected)
                        {
                            break;
                        }

                        if (programsCollection != null && programsCollection.Count > 0)
                        {
                            List<int> keys = programsCollection.Keys.ToList();
                            keys.Sort();

                            foreach (int programNumber in keys)
                            {
                                // Only programs numbered below 8 are looked at. The programs are
                                // visited in ascending order and the last one that has the
                                // property sets the result, so that value wins.
                                if (programNumber < 8)
                                {
                                    var prog = programsCollection[programNumber];
                                    if (prog?.DoesPropertyExistOnProgram(RemoteControlMute) == true)
                                    {
                                        // The property value is assumed to hold a bool; any other
                                        // type makes this cast throw.
                                        isMicrophoneMuted = (bool)prog.GetPropertyObject(RemoteControlMute).Get();
                                    }
                                }
                            }
                        }
                        break;
                    }
            }

            return isMicrophoneMuted;
        }

        public void EnableDisableMicrophoneinPrograms(EarSide side, bool enableDisable)
        {
            if (side == EarSide.NO_EARS)
            {
                return;
            }

            // EarPair applies the same setting to both ears. Each side skips itself if its
            // instrument is not connected.
            if (side == EarSide.BOTH_EARS)
            {
                EnableDisableMicrophoneinPrograms(EarSide.RIGHT_EAR, enableDisable);
                EnableDisableMicrophoneinPrograms(EarSide.LEFT_EAR, enableDisable);
                return;
            }

            var deviceToUpdateMuteStatus = (side == EarSide.RIGHT_EAR) ?
                  InstrumentRight : InstrumentLeft;

            if (deviceToUpdateMuteStatus == null || !deviceToUpdateMuteStatus.IsConnected)
            {
                return;
            }

            var programsCollection = (side == EarSide.RIGHT_EAR) ?
                        RightPrograms : LeftPrograms;



            if (programsCollection != null && programsCollection.Count > 0)
            {
                List<int> keys = programsCollection.Keys.ToList();
                keys.Sort();


                foreach (int programNumber in keys)
                {
                    // Programs numbered 8 and above are skipped entirely.
                    if (programNumber < 8)
                    {
                        var prog = programsCollection[programNumber];
                        if (prog != null)
                        {

                            // Programs 1 to 4 use RemoteControlMute. Programs 5 to 7 use the SAS
                            // and BTB mute properties instead, so the reader above, which only
                            // checks RemoteControlMute, does not see their state.
                            if (programNumber <= 4)
                            {
                                if (prog.DoesPropertyExistOnProgram(RemoteControlMute))
                                {
                                    prog.GetPropertyObject(RemoteControlMute).Set(enableDisable);
                                }
                            }
                            else
                            {
                                if (prog.DoesPropertyExistOnProgram(RemoteControlMuteSAS))
                                {
                                    prog.GetPropertyObject(RemoteControlMuteSAS).Set(enableDisable);
                                }

                                if (prog.DoesPropertyExistOnProgram(RemoteControlMuteBTB))
                                {
                                    prog.GetPropertyObject(RemoteControlMuteBTB).Set(enableDisable);
                                }
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Handles what needs to be done when the fitting software starts. Connects the fitting dongle.
        /// </summary>
        public void HandleFittingSoftwareStarting()
        {
            DeviceManager.FittingDongleConnect();
        }

        /// <summary>
        /// implemention of IFrameWorkController.
        /// HandleFittingSoftwareClosing
        /// </summary>
        public void HandleFittingSoftwareClosing()
        {
            // Runs in the background; its completion is reported through CloseJALLERIXCompletedHandler.
            AsyncManager.Run(OnHandleFittingSoftwareClosing, ProgressChanged, CloseJALLERIXCompletedHandler, null, false);
        }

        /// <summary>
        /// Performs actions needed when the fitting software closes.
        /// Stops the communication monitoring and reboots the connected devices.
        /// </summary>
        private void OnHandleFittingSoftwareClosing(object sender, DoWorkEventArgs e)
        {
            // The result is success unless a step throws.
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                // GetString returns null for an unknown id, which would make ToString throw here.
                string progressMessage = GetString("6754").ToString();
                AsyncManager.UpdateProgress(5, progressMessage);

                // Clear the background tasks used for tempo
                WaitForTasksAndClear(ref _TskStartProgramAsyncRight, ref _TskStartProgramAsyncLeft);

                AsyncManager.UpdateProgress(15, progressMessage);

                EarSide connectedSide = _Session.GetConnectedSide();

                AsyncManager.UpdateProgress(35, progressMessage);

                // Stop the communication monitoring.
                if (connectedSide.ContainsSide(EarSide.RIGHT_EAR) && InstrumentRight != null)
                {
                    // Status monitors are turned off before communication monitoring stops, so
                    // that the stop does not raise connection-lost events.
                    ToggleInstrumentStatusMonitors(EarSide.RIGHT_EAR, false);
                    InstrumentRight.StopCommunicationMonitoring();
                }

                AsyncManager.UpdateProgress(55, progressMessage);

                // Stop the communication monitoring
                if (connectedSide.ContainsSide(EarSide.LEFT_EAR) && InstrumentLeft != null)
                {
                    ToggleInstrumentStatusMonitors(EarSide.LEFT_EAR, false);
                    InstrumentLeft.StopCommunicationMonitoring();
                }

                AsyncManager.UpdateProgress(65, progressMessage);

                // Reboot the connected devices.
                DeviceManager.RebootDevices(connectedSide, false);

                DeviceManager.FittingDongleDisconnect();
            }
            catch (Exception ex)
            {
                result = CommunicationStatusMessage.GeneralFailure;
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                e.Result = result;
            }
        }

        #region Events

        #region Methods

        /// <summary>
        /// Raises an event for a handler
        /// </summary>
        /// <param name="handler"> The handler to raise an event for. </param>
        /// <param name="args"> Arguments of the event. </param>
        private void RaiseEvent(FuseWorkerCompletedEventHandler handler, FuseWorkerCompletedEventArgs args)
        {
            try
            {
                // Exceptions thrown by subscribers are handled here, so a failing handler cannot
                // stop the caller.
                handler?.Invoke(this, args);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Raises an event for a handler
        /// </summary>
        /// <param name="handler"> The handler to raise an event for. </param>
        /// <param name="result"> Result of the event. </param>
        private void RaiseEvent(EventHandler<EventArgs<CommunicationStatusMessage>> handler, CommunicationStatusMessage result)
        {
            try
            {
                if (handler != null)
                {
                    handler(this, new EventArgs<CommunicationStatusMessage>(result));
                }
            }
            catch (Exception e)
            {

                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Raises an event for a handler
        /// </summary>
        /// <param name="handler"> The handler to raise an event for. </param>
        private void RaiseEvent(EventHandler handler)
        {
            try
            {
                if (handler != null)
                {
                    // Listeners receive null instead of EventArgs.Empty.
                    handler(this, null);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        #endregion

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Trying to mature Dispose
        /// </summary>
        public void Dispose()
        {
            if (DeviceManager != null)
            {
                // The device-change handlers and the power-mode subscription are removed before
                // the instruments are cleared. The static SystemEvents would otherwise keep this
                // instance alive.
                DeviceManager.RemoveDeviceChangeEventHanlders();
            }

            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

            ClearInstrument(EarSide.RIGHT_EAR);
            ClearInstrument(EarSide.LEFT_EAR);
        }

        #endregion

        /// <summary>
        /// Occurs when the device upgrade process is completed.
        /// </summary>
        public event FuseWorkerCompletedEventHandler DeviceUpgradeProcessCompleted
            ;

        /// <summary>
        /// Occurs when the write FDI process is completed.
        /// </summary>
        public event FuseWorkerCompletedEventHandler WriteFDIProcessCompleted
            ;

        /// <summary>
        /// Writes the FDI asynchronously.
        /// </summary>
        /// <param name="side">The side.</param>
        public void WriteFDIAsync(EarSide side)
        {
            DetectedDeviceInformation? leftDevice = null;
            DetectedDeviceInformation? rightDevice = null;

            // Identification data is gathered for the requested ears. NA leaves both null, so
            // nothing is written.
            if ((side == EarSide.RIGHT_EAR) || (side == EarSide.BOTH_EARS))
            {
                rightDevice = new DetectedDeviceInformation();
                SetIdentificationInfo(EarSide.RIGHT_EAR, rightDevice, true);
            }

            if ((side == EarSide.LEFT_EAR) || (side == EarSide.BOTH_EARS))
            {
                leftDevice = new DetectedDeviceInformation();
                SetIdentificationInfo(EarSide.LEFT_EAR, leftDevice, true);
            }

            // No file names are passed here.
            WriteFDIData data = new WriteFDIData(rightDevice, leftDevice, null, null);
            WriteFDIAsync(data);
        }

        /// <summary>
        /// Writes the FDI asynchronously.
        /// </summary>
        /// <param name="data">The data.</param>
        public void WriteFDIAsync(WriteFDIData data)
        {
            AsyncManager.Run(OnWriteFDIAsync, ProgressChanged, WriteFDIProcessCompleted, data, false);
        }

        /// <summary>
        /// Writes the FDI synchronously.
        /// </summary>
        /// <param name="data">The data.</param>
        public void WriteFDISync(WriteFDIData data)
        {
            // Runs the same worker on the calling thread; the result is left in the discarded
            // event args.
            OnWriteFDIAsync(this, new DoWorkEventArgs(data));
        }

        /// <summary>
        /// Called when [write FDI asynchronous].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        private void OnWriteFDIAsync(object sender, DoWorkEventArgs e)
        {
            if (e != null)
            {
                // Missing or wrongly typed data counts as success, because there was nothing to
                // write.
                CommunicationStatusMessage result = CommunicationStatusMessage.Success;

                WriteFDIData data = e.Argument as WriteFDIData;
                if (data != null)
                {
                    result = DoWriteFDI(data);
                }

                e.Result = result;
            }
        }

        /// <summary>
        /// Does the write FDI.
        /// </summary>
        /// <param name="data">The write FDI data.</param>
        /// <returns>The communication status result.</returns>
        public CommunicationStatusMessage DoWriteFDI(WriteFDIData data)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;
            try
            {
                if (data != null)
                {
                    var leftDevice = data.Left;
                    var rightDevice = data.Right;

                    // The left ear is written first. The right ear is only attempted if the left
                    // one succeeded.
                    if (leftDevice != null && leftDevice != null)
                    {
                        // Activation path: activate the product from the file, write the FDI, then
                        // restore the GATT items. Each step runs only if the previous one
                        // succeeded.
                        if (data.NeedToActivateProduct)
                        {
                            result = ActivateProductForFDIWrite(EarSide.LEFT_EAR, leftDevice, data.FDIFileNameLeft, data.ProgressMessageLeft == null);
                            if (result == CommunicationStatusMessage.Success)
                            {
                                result = WriteFDI(EarSide.LEFT_EAR, data.FDIFileNameLeft, null);
                                if (result == CommunicationStatusMessage.Success)
                                {
                                    result = DeviceManager.RestoreGattItems(EarSide.LEFT_EAR);
                                }
                            }
                        }
                        else
                        {
                            // A device whose do-not-boot flag includes FittingError is written
                            // without device information, so its stored identification is not
                            // written back.
                            bool firstSideDoNotBootFlagIsSet = leftDevice != null && (leftDevice.Value.DoNotBootFlag & FuseDoNotBootFlag.Framework) == FuseDoNotBootFlag.Framework;
                            result = WriteFDI(EarSide.LEFT_EAR, data.FDIFileNameLeft, firstSideDoNotBootFlagIsSet ? (DetectedDeviceInformation?)null : leftDevice);
                        }
                    }

                    if (result == CommunicationStatusMessage.Success && rightDevice != null && rightDevice != null)
                    {
                        if (data.NeedToActivateProduct)
                        {
                            result = ActivateProductForFDIWrite(EarSide.RIGHT_EAR, rightDevice, data.FDIFileNameRight, data.ProgressMessageRight == null);
                            if (result == CommunicationStatusMessage.Success)
                            {
                                result = WriteFDI(EarSide.RIGHT_EAR, data.FDIFileNameRight, null);
                                if (result == CommunicationStatusMessage.Success)
                                {
                                    result = DeviceManager.RestoreGattItems(EarSide.RIGHT_EAR);
                                }
                            }
                        }
                        else
                        {
                            bool secondSideDoNotBootFlagIsSet = rightDevice != null && (rightDevice.Value.DoNotBootFlag & FuseDoNotBootFlag.Framework) == FuseDoNotBootFlag.Framework;
                            result = WriteFDI(EarSide.RIGHT_EAR, data.FDIFileNameRight, secondSideDoNotBootFlagIsSet ? (DetectedDeviceInformation?)null : rightDevice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error code that was already set is kept; only a success is turned into
                // Exception.
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.GeneralFailure;
                }
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Temporary FDI files are deleted only on the activation path, whether or not the
                // write succeeded.
                if (data != null && data.NeedToActivateProduct)
                {
                    DeleteFDITempFile(data.FDIFileNameLeft);
                    DeleteFDITempFile(data.FDIFileNameRight);
                }

                if (result == CommunicationStatusMessage.Success)
                {
                    // The detected list is emptied only on success, so after a failure the
                    // detected devices stay available for a retry.
                    DeviceManager.DetectedDevices.Clear();
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the FDI.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="fdiFileName">Name of the FDI file.</param>
        /// <param name="deviceInformation">The device information to overwrite the device with.</param>
        public CommunicationStatusMessage WriteFDI(EarSide side, string fdiFileName, DetectedDeviceInformation? deviceInformation)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                result = DeviceManager.WriteFDI(side, fdiFileName, deviceInformation);
            }
            catch (Exception ex)
            {
                // Exceptions are turned into a status code so that DoWriteFDI can stop before the
                // next side.
                result = CommunicationStatusMessage.GeneralFailure;
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Implementation for repairing a device where the left or right device was incompletely updated.
        /// </summary>
        /// <param name="side">The side to repair.</param>
        /// <param name="deviceInfo">Device information to update the device with.</param>
        public void RepairAFailedDeviceUpdateAsync(EarSide side, DetectedDeviceInformation? deviceInfo)
        {
            DetectedDeviceInformation? tmpLeftDeviceInfo = null;
            DetectedDeviceInformation? tmpRightDeviceInfo = null;

            // Any side other than Right is treated as Left.
            if (side == EarSide.RIGHT_EAR)
            {
                tmpRightDeviceInfo = deviceInfo;
            }
            else
            {
                tmpLeftDeviceInfo = deviceInfo;
            }

            // deviceInfo must have a value, or Value throws. The temporary file is named after the
            // serial number, for example serial 12345 gives <temp>12345.fdi.
            string filePath = System.IO.Path.GetTempPath() + deviceInfo.Value.SerialNumber + ".fdi";
            WriteFDIData data;
            // The last constructor flag differs depending on whether the backup file already
            // exists.
            if (File.Exists(filePath))
            {
                data = new WriteFDIData(tmpRightDeviceInfo, tmpLeftDeviceInfo, null, filePath, false, false);
            }
            else
            {
                data = new WriteFDIData(tmpRightDeviceInfo, tmpLeftDeviceInfo, null, filePath, false, true);
            }

            WriteFDIAsync(data);
        }

        /// <summary>
        /// Implementation for updating device information.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>Return CommunicationStatusMessage indicating if taks has started successfully or not.</returns>
        public CommunicationStatusMessage UpdateDevice(DeviceUpdateData data)
        {
            AsyncManager.Run(OnUpdateDeviceAsync, ProgressChanged, DeviceUpgradeProcessCompleted, data, false);
            // Only reports that the task was started; the real result arrives through
            // DeviceUpgradeProcessCompleted.
            return CommunicationStatusMessage.Success;
        }

        private void OnUpdateDeviceAsync(object sender, DoWorkEventArgs e)
        {
            if (e != null)
            {
                // Missing or wrongly typed data reports Exception.
                FuseWorkerResult result = new FuseWorkerResult { Result = CommunicationStatusMessage.GeneralFailure };

                DeviceUpdateData data = e.Argument as DeviceUpdateData;
                if (data != null)
                {
                    result = DoDeviceUpdate(data);
                }

                e.Result = result;
            }
        }


        private FuseWorkerResult DoDeviceUpdate(DeviceUpdateData args)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;
            FuseWorkerResult fuseWorkerResult = new FuseWorkerResult();
            Exception exceptionCaught = null;
            DeviceUpdateDataBySide deviceUpdateSide = null;
            try
            {
                if (args == null)
                {
                    throw new Exception("No data was passed for upgrade");
                }

                // With neither side requested, the method returns before the 100% progress update
                // in the finally block.
                if (!args.RightDeviceUpdate.HasValue && !args.LeftDeviceUpdate.HasValue)
                {
                    // Nothing to update on either side.
                    result = CommunicationStatusMessage.CommandFailed;
                    fuseWorkerResult.Result = result;
                    return fuseWorkerResult;
                }

                AsyncManager.UpdateProgress(0, GetString("5687"));

                if (args.RightDeviceUpdate.HasValue)
                {
                    deviceUpdateSide = new DeviceUpdateDataBySide();
                    deviceUpdateSide.DeviceDetected = args.RightDeviceDetected;
                    deviceUpdateSide.DeviceUpdate = args.RightDeviceUpdate;

                    result = UpdateDeviceOnSideSpecific(EarSide.RIGHT_EAR, deviceUpdateSide);
                    if (result == CommunicationStatusMessage.Success)
                    {
                        // The detected device is renamed only after a successful update of its
                        // side.
                        this.DeviceManager.RenameDetectedDeviceName(deviceUpdateSide.DeviceUpdate.Value);
                    }

                    deviceUpdateSide = null;
                }

                // The left ear is updated only if the right ear succeeded or was not requested.
                if (result == CommunicationStatusMessage.Success)
                {
                    if (args.LeftDeviceUpdate.HasValue)
                    {
                        deviceUpdateSide = new DeviceUpdateDataBySide();
                        deviceUpdateSide.DeviceDetected = args.LeftDeviceDetected;
                        deviceUpdateSide.DeviceUpdate = args.LeftDeviceUpdate;
                        AsyncManager.UpdateProgress(0, GetString("5687"));
                        result = UpdateDeviceOnSideSpecific(EarSide.LEFT_EAR, deviceUpdateSide);
                        if (result == CommunicationStatusMessage.Success)
                        {
                            this.DeviceManager.RenameDetectedDeviceName(deviceUpdateSide.DeviceUpdate.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                exceptionCaught = ex;
                // Any error code already set is kept; the exception itself is passed on through
                // Error.
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.GeneralFailure;
                }
            }
            finally
            {
                deviceUpdateSide = null;
                fuseWorkerResult.Error = exceptionCaught;
                fuseWorkerResult.Result = result;

                // Progress is always finished, even after a failure.
                AsyncManager.UpdateProgress(100, string.Empty);
            }

            return fuseWorkerResult;
        }

        private CommunicationStatusMessage UpdateDeviceOnSideSpecific(EarSide side, DeviceUpdateDataBySide deviceUpdateData)
        {
            // this is our default error
            CommunicationStatusMessage result = CommunicationStatusMessage.CommandFailed;
            Product srcInstrumentDriver = null;
            Product updateInstrumentDriver = null;
            try
            {
                // Only continue for a single side with both the detection and the update information present.
                if (side != EarSide.NO_EARS &&
                    side != EarSide.BOTH_EARS &&
                    deviceUpdateData.DeviceDetected != null &&
                    deviceUpdateData.DeviceUpdate != null)
                {

                    //Validate the device
                    srcInstrumentDriver = ValidateDevice(deviceUpdateData.DeviceDetected, ref result, true);
                    updateInstrumentDriver = ValidateDevice(deviceUpdateData.DeviceUpdate, ref result, false);

                    if (srcInstrumentDriver != null && updateInstrumentDriver != null)
                    {
                        deviceUpdateData.SrcInstrumentDriver = srcInstrumentDriver.Driver.ToString();
                        deviceUpdateData.UpdateInstrumentDriver = updateInstrumentDriver.Driver.ToString();

                        // This is needed to see if the accessories need to be backed up.
                        if (srcInstrumentDriver.IsWireless)
                        {
                            deviceUpdateData.NeedsAccessoryBackUp = true;
                        }

                        // The backup file is named after the serial number of the detected device.
                        // It is the same name RepairAFailedDeviceUpdateAsync looks for, apart from
                        // the case of the extension.
                        deviceUpdateData.FDIFileName = System.IO.Path.GetTempPath() +
                            deviceUpdateData.DeviceDetected.Value.SerialNumber.ToString() + ".FDI";

                        // Back up the device
                        result = BackUpDevice(side, deviceUpdateData);

                        // Only continue if the back up piece was successful
                        if (result == CommunicationStatusMessage.Success)
                        {
                            result = RestoreDevice(side, deviceUpdateData);
                        }
                        else if (result == CommunicationStatusMessage.CommandFailed)
                        {
                            result = ActivateProductForFDIWrite(side, deviceUpdateData.DeviceDetected, deviceUpdateData.FDIFileName, true);
                            if (result == CommunicationStatusMessage.Success)
                            {
                                result = WriteFDI(side, deviceUpdateData.FDIFileName, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.GeneralFailure;
                }
            }
            finally
            {
                srcInstrumentDriver = null;
                updateInstrumentDriver = null;
            }

            return result;
        }
    }
}
