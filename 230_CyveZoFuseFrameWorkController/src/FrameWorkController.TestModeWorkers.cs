/*
 * Implements the worker and completion handlers that drive test mode on a pair of hearing
 * instruments: writing test settings, restoring the backed-up fitting, rebooting, and re-detecting
 * and reconnecting devices. Each operation runs one ear at a time, right ear before left. When a
 * right-ear pass completes it starts the left-ear pass, and the left-ear pass ends with
 * DoFinalProgrammingOnInstruments. The handlers share _TestSide, BackupElement, the
 * _RightFound/_LeftFound flags and the session's active products. Handlers that chain through
 * events subscribe just before starting the next step and unsubscribe themselves on entry, so each
 * subscription fires once per run.
 */
using System;
using System.ComponentModel;
using System.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Private methods

        /// <summary>
        /// Background worker body that turns the test side's program slots into test-mode programs,
        /// one slot per test preference. It reports its outcome in e.Result, which
        /// OnTransferCompleted reads.
        /// </summary>
        private void OnTransfer(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Only a single ear can be processed here. NO_EARS or BOTH_EARS returns early, and
                // so do a missing preference list or product, without setting any result.
                if (_TestSide == EarSide.NO_EARS || _TestSide == EarSide.BOTH_EARS)
                    return;

                var testPreferences = GetTestPreferences(_TestSide);
                var activeProduct = _Session.GetActiveProduct(_TestSide);

                if (testPreferences == null || activeProduct == null)
                    return;

                // The product needs at least one specification flagged for test mode. Without one,
                // the error is passed to ExceptionHandler and the worker reports GeneralFailure
                // before any slot is touched.
                if (!_Session.GetActiveProduct(_TestSide).ProductStore.Specifications.Where(s => s.IsTestModeSpec).Any())
                {
                    ExceptionHandler.HandleException(new Exception(string.Format("Specification file for product {0} is not ready for Test Mode", _Session.GetActiveProduct(_TestSide).ProductStore.ProductName)));
                    e.Result = CommunicationStatusMessage.GeneralFailure;
                    return;
                }

                // foreach program
                ProgramSlot programSlot = null;
                // These locals are reset for every preference inside the loop, so values chosen
                // for one slot do not carry over to the next.
                Specification spec = null;
                int? gain;
                gain = null;
                bool satisfies = false;
                int programid = 1;
                string environmentid = "Basic";
                // Clean up Extra programs
                CleanExtraPrograms(testPreferences.Where(p => ((PreferenceEnum)p).Value.ID != "None").Count(), activeProduct.AvailablePrograms);
                // Turn off satisfy to set fog values
                if (activeProduct.IsSatisfyAvailable && activeProduct.IsSatisfyEnabled)
                {
                    activeProduct.IsSatisfyEnabled = false;
                }
                if (!activeProduct.IsPushButtonEnabled())
                {
                    activeProduct.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.ManualProgramSwitch, true, true);
                }
                // Preference i maps to AvailablePrograms[i]. If there are more preferences than
                // slots, the indexer throws and the catch below reports GeneralFailure.
                for (int i = 0; i < testPreferences.Count; i++)
                {
                    programSlot = activeProduct.AvailablePrograms[i];
                    if (((PreferenceEnum)testPreferences[i]).Value.ID != "None")
                    {
                        // An empty slot gets a new Program numbered i + 1, so the third preference
                        // (i = 2) creates program 3. Slots that already hold a program keep it.
                        if (programSlot.Program == null)
                        {
                            programid = i + 1;
                            programSlot.SetProgram(new Program(activeProduct, _Session, this, programid), true);
                        }

                        satisfies = false;
                        spec = null;
                        gain = null;
                        environmentid = "Basic";
                        // Each preference ID selects three things: an environment, an optional
                        // reference gain and whether microphone/telecoil balancing is applied. An
                        // ID not listed keeps the Basic defaults with no gain and no balancing.
                        switch (((PreferenceEnum)testPreferences[i]).Value.ID)
                        {
                            case "FOG":
                                environmentid = "Basic";
                                gain = null;
                                satisfies = false;
                                break;
                            case "RefANSI":
                                environmentid = "Basic";
                                // Takes the first test-mode specification of the ANSI type. If
                                // none exists, gain stays null and the slot is handled like FOG.
                                spec = _Session.GetActiveProduct(_TestSide).ProductStore.Specifications.Where(s => s.IsTestModeSpec && s.SpecType.Equals(ANSI)).FirstOrDefault();
                                if (spec != null)
                                {
                                    // int.Parse throws on a value that is not an integer. The
                                    // exception ends the whole loop in the catch with
                                    // GeneralFailure.
                                    gain = int.Parse(spec.Value);
                                }
                                satisfies = false;
                                break;
                            case "RefIEC":
                                environmentid = "Basic";
                                // Same as RefANSI but looks up the SPECIEC0 specification type.
                                spec = _Session.GetActiveProduct(_TestSide).ProductStore.Specifications.Where(s => s.IsTestModeSpec && s.SpecType.Equals(SPECIEC0)).FirstOrDefault();
                                if (spec != null)
                                {
                                    gain = int.Parse(spec.Value);
                                }
                                satisfies = false;
                                break;
                            case "TFOG":
                                // The T-prefixed variants use the slot's telecoil environment
                                // instead of Basic and set satisfies, so the balancing block below
                                // runs for them.
                                environmentid = programSlot.GetTCoilEnvironmentID();
                                gain = null;
                                satisfies = true;
                                break;
                            case "TRefANSI":
                                environmentid = programSlot.GetTCoilEnvironmentID();
                                // Telecoil variant of RefANSI: the gain comes from the ANSI
                                // test-mode spec, and balancing is applied as well.
                                spec = _Session.GetActiveProduct(_TestSide).ProductStore.Specifications.Where(s => s.IsTestModeSpec && s.SpecType.Equals(ANSI)).FirstOrDefault();
                                if (spec != null)
                                {
                                    gain = int.Parse(spec.Value);
                                }
                                satisfies = true;
                                break;
                            case "TRefIEC":
                                environmentid = programSlot.GetTCoilEnvironmentID();
                                // Telecoil variant of RefIEC: the gain comes from the SPECIEC0
                                // test-mode spec, and balancing is applied as well.
                                spec = _Session.GetActiveProduct(_TestSide).ProductStore.Specifications.Where(s => s.IsTestModeSpec && s.SpecType.Equals(SPECIEC0)).FirstOrDefault();
                                if (spec != null)
                                {
                                    gain = int.Parse(spec.Value);
                                }
                                satisfies = true;
                                break;
                        }
                        // set to correct environment: Basic, tCoil and gain setting
                        programSlot.SetCurrentEnvironment(environmentid);

                        // reset to default settings
                        programSlot.ResetAllFeaturesValue();

                        // Feature values are written after ResetAllFeaturesValue, so the reset
                        // does not undo them.
                        if (satisfies)
                        {
                            // A feature that is absent shows up as a null Value on the lookup
                            // result, and its setting is then skipped.
                            var remotemute = programSlot.Program.Environment.Features.Where(f => f.Value.RatatoskID == RemoteControlMute).FirstOrDefault();
                            var mic = programSlot.Program.Environment.Features.Where(f => f.Value.RatatoskID == "MicTelBalance").FirstOrDefault();
                            var micrem = programSlot.Program.Environment.Features.Where(f => f.Value.RatatoskID == "TelBalance").FirstOrDefault();
                            // The microphone balance defaults to -90. When a remote-control mute
                            // feature exists, mute is switched on and the balance becomes -3
                            // instead. For example, a TFOG slot with mute, MicTelBalance and
                            // TelBalance present gets mute true, MicTelBalance -3 and TelBalance
                            // 0.
                            int micfaffect = -90;
                            if (remotemute.Value != null)
                            {
                                SetFeatureOnProgram(programSlot.Program.Side, programSlot.Program.ProgramIndex, remotemute.Value.RatatoskID, true);
                                micfaffect = -3;
                            }
                            if (mic.Value != null)
                            {
                                SetFeatureOnProgram(programSlot.Program.Side, programSlot.Program.ProgramIndex, mic.Value.RatatoskID, micfaffect);
                            }
                            if (micrem.Value != null)
                            {
                                SetFeatureOnProgram(programSlot.Program.Side, programSlot.Program.ProgramIndex, micrem.Value.RatatoskID, 0);
                            }
                        }

                        // A null gain is passed for FOG, TFOG, unknown IDs and references whose
                        // spec is missing. Otherwise the parsed spec value is passed, for example
                        // "20" becomes 20.
                        programSlot.Program.SetGainsForFactorySettings(gain);
                        
                    }
                }
                // Success is reported only after every preference has been processed. Slots whose
                // preference is "None" are left as they are.
                e.Result = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                // Any exception in the pass, from parsing, indexing or the product calls, is
                // reported through ExceptionHandler and turned into GeneralFailure.
                ExceptionHandler.HandleException(ex);
                e.Result = CommunicationStatusMessage.GeneralFailure;
            }
        }

        /// <summary>
        /// Runs after the device read that precedes a test-settings transfer. It unsubscribes
        /// itself first so a later read does not re-enter this path.
        /// </summary>
        void FrameworkController_ReadProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            ReadProcessCompleted -= new FuseWorkerCompletedEventHandler(FrameworkController_ReadProcessCompleted);

            if (e != null && (CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success)
            {
                // Snapshots the current fitting of the test side into BackupElement. OnRestore
                // later writes this snapshot back, so it must be taken before OnTransfer changes
                // the programs.
                BackupElement = DataConversions.ToActiveProductElement(_Session.GetActiveProduct(_TestSide), _Session);
                SetModifiedTimeStamp(_TestSide, DeviceManager.RightFullDetectedDevice, DeviceManager.LeftFullDetectedDevice);

                // Starts OnTransfer in the background, with OnTransferCompleted handling its
                // result.
                AsyncManager.Run(OnTransfer, null, OnTransferCompleted, true);
            }
            else
            {
                // A failed or missing read skips the transfer and goes straight to the completion
                // path with GeneralFailure for the test side.
                OnTransferCompleted(_TestSide, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.GeneralFailure }, false));
            }
        }

        /// <summary>
        /// Chains the per-ear transfers. A successful right-ear pass moves on to the left ear, and
        /// a successful left-ear pass writes both instruments. Failure or a pending cancel ends the
        /// sequence for the current test side.
        /// </summary>
        void OnTransferCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (e != null && (CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success &&
                !AsyncManager.IsCancelPending)
            {
                switch (_TestSide)
                {
                    case EarSide.RIGHT_EAR:
                        // After the right pass, a present but disconnected left product fails the
                        // left side without attempting its transfer.
                        if (_Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsConnected)
                        {
                            OnBackupTransferTestSettingsCompleted(EarSide.LEFT_EAR, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.GeneralFailure }, false));
                            return;
                        }
                        TransferTestSettingOnSide(EarSide.LEFT_EAR);
                        break;
                    case EarSide.LEFT_EAR:
                        // The final write covers both instruments, so either side being present
                        // but disconnected fails the operation for BOTH_EARS.
                        if ((_Session.ActiveProductRight != null && !_Session.ActiveProductRight.IsConnected) ||
                            (_Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsConnected))
                        {
                            OnBackupTransferTestSettingsCompleted(EarSide.BOTH_EARS, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.GeneralFailure }, false));
                            return;
                        }

                        // TimestampSave is set to DateTimeOffset.MinValue before the final write.
                        _Session.TimestampSave = DateTimeOffset.MinValue;

                        // The flag is set and the one-shot write handler subscribed before
                        // DoFinalProgrammingOnInstruments starts, so the write's completion
                        // reaches FrameworkController_WriteTestSettingsProcessCompleted.
                        IsTransferringTestSettings = true;
                        WriteProcessCompleted += FrameworkController_WriteTestSettingsProcessCompleted;
                        DoFinalProgrammingOnInstruments();

                        break;
                }
            }
            else
            {
                // Failure or cancellation is reported for whichever side was being processed,
                // carrying the worker's own result.
                OnBackupTransferTestSettingsCompleted(_TestSide, e);
            }
        }

        /// <summary>
        /// Ends the final write of test settings. It detaches itself and clears
        /// IsTransferringTestSettings before reporting for both ears.
        /// </summary>
        void FrameworkController_WriteTestSettingsProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            WriteProcessCompleted -= FrameworkController_WriteTestSettingsProcessCompleted;
            IsTransferringTestSettings = false;

            OnBackupTransferTestSettingsCompleted(EarSide.BOTH_EARS, e);
        }

        /// <summary>
        /// Common end point of the test-settings transfer. The side travels in sender; a sender
        /// that is not an EarSide returns with no event raised.
        /// </summary>
        void OnBackupTransferTestSettingsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (!(sender is EarSide))
                return;

            EarSide side = (EarSide)sender;

            // Entering test settings marks the side as not restored, whatever the outcome.
            SetIsRestored(side, false);

            if (e != null && (CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success)
            {
                // Only on success is the side marked ready for test and the reboot sequence
                // through ExitProgrammingModeAsync started.
                SetIsReadyForTest(side, true);

                ExitProgrammingModeAsync();
            }
            // Gain clamping is set back from _UseGainClamping on both success and failure, before
            // subscribers are notified.
            _Session.UseGainClamping = _UseGainClamping;
            if (BackupTransferTestSettingsCompleted != null)
                BackupTransferTestSettingsCompleted(side, e);
        }

        /// <summary>
        /// Background reboot of both ears. Status monitors and communication monitoring are stopped
        /// first for each side.
        /// </summary>
        void OnRebooting(object sender, DoWorkEventArgs e)
        {
            ToggleInstrumentStatusMonitors(EarSide.RIGHT_EAR, false);
            StopCommunicationMonitoring(EarSide.RIGHT_EAR);
            ToggleInstrumentStatusMonitors(EarSide.LEFT_EAR, false);
            StopCommunicationMonitoring(EarSide.LEFT_EAR);

            try
            {
                // Each side is tried separately so a right-ear failure does not stop the left
                // reboot. Because the left attempt writes e.Result last, the reported result is
                // the left side's outcome.
                RebootSide(EarSide.RIGHT_EAR);
                e.Result = CommunicationStatusMessage.Success;
            }
            catch
            {
                e.Result = CommunicationStatusMessage.GeneralFailure;
            }

            try
            {
                RebootSide(EarSide.LEFT_EAR);
                e.Result = CommunicationStatusMessage.Success;
            }
            catch
            {
                e.Result = CommunicationStatusMessage.GeneralFailure;
            }
        }

        /// <summary>
        /// Reports reboot results per side, left first. A product that is still connected counts as
        /// GeneralFailure, and a disconnected one as Success, since RebootSide marks rebooted
        /// products Disconnected.
        /// </summary>
        void OnRebootCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (RebootCompleted != null)
            {
                if (_Session.ActiveProductLeft != null)
                {
                    RebootCompleted(EarSide.LEFT_EAR, new FuseWorkerCompletedEventArgs(
                        new FuseWorkerResult() { Result = _Session.ActiveProductLeft.IsConnected ? CommunicationStatusMessage.GeneralFailure : CommunicationStatusMessage.Success }, false));
                }

                if (_Session.ActiveProductRight != null)
                {
                    RebootCompleted(EarSide.RIGHT_EAR, new FuseWorkerCompletedEventArgs(
                        new FuseWorkerResult() { Result = _Session.ActiveProductRight.IsConnected ? CommunicationStatusMessage.GeneralFailure : CommunicationStatusMessage.Success }, false));
                }
            }
        }

        #region Detecting

        /// <summary>
        /// Called for each device found during detection. It matches serial numbers against the
        /// sought right and left devices and stops detection once both are found.
        /// </summary>
        void DeviceManager_DeviceDetected(DetectedDeviceInformation deviceInfo)
        {
            // A side is checked only while it is sought (HasValue) and not yet found. The same
            // serial number can therefore satisfy both sides if both sought devices share it.
            if (_RightDevice.HasValue && !_RightFound)
            {
                if (_RightDevice.Value.SerialNumber == deviceInfo.SerialNumber)
                {
                    // Detected sought right device
                    _RightFound = true;
                }
            }

            if (_LeftDevice.HasValue && !_LeftFound)
            {
                if (_LeftDevice.Value.SerialNumber == deviceInfo.SerialNumber)
                {
                    // Detected sought left device
                    _LeftFound = true;
                }
            }

            if (_RightFound && _LeftFound)
                this.DeviceManager.StopDetect();
        }

        /// <summary>
        /// Detection has ended. Both detection handlers are detached, then DetectCompleted reports
        /// right, left and both, where both succeeds only if each side was found.
        /// </summary>
        void DeviceManager_DetectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            this.DeviceManager.DeviceDetected -= DeviceManager_DeviceDetected;
            this.DeviceManager.DetectProcessCompleted -= DeviceManager_DetectProcessCompleted;

            if (DetectCompleted != null)
            {
                DetectCompleted(EarSide.RIGHT_EAR, new FuseWorkerCompletedEventArgs(
                    new FuseWorkerResult() { Result = _RightFound ? CommunicationStatusMessage.Success : CommunicationStatusMessage.GeneralFailure }, false));

                DetectCompleted(EarSide.LEFT_EAR, new FuseWorkerCompletedEventArgs(
                    new FuseWorkerResult() { Result = _LeftFound ? CommunicationStatusMessage.Success : CommunicationStatusMessage.GeneralFailure }, false));

                DetectCompleted(EarSide.BOTH_EARS, new FuseWorkerCompletedEventArgs(
                    new FuseWorkerResult() { Result = (_RightFound && _LeftFound) ? CommunicationStatusMessage.Success : CommunicationStatusMessage.GeneralFailure }, false));
            }

            // Continues only when both devices were found, or when _IgnoreMissingDevice is set and
            // at least one was. For example, with only the right found and ignoring allowed, the
            // left device and product are cleared and the right side goes on. If neither was
            // found, nothing further happens and no reconnect event is raised.
            if ((_IgnoreMissingDevice && (_RightFound || _LeftFound))
                || (_RightFound && _LeftFound))
            {
                if (!_RightFound)
                {
                    DeviceManager.ClearDevice(EarSide.RIGHT_EAR);
                    _Session.ClearActiveProducts(EarSide.RIGHT_EAR);
                }

                if (!_LeftFound)
                {
                    DeviceManager.ClearDevice(EarSide.LEFT_EAR);
                    _Session.ClearActiveProducts(EarSide.LEFT_EAR);
                }

                // activeProductFound can only become true while ReconnectStarted has a subscriber.
                // Without one, the code takes the direct success path below.
                var activeProductFound = false;
                if (ReconnectStarted != null)
                {
                    if (_RightFound && _Session.ActiveProductRight != null && !_Session.ActiveProductRight.IsConnected)
                    {
                        activeProductFound = true;
                        ReconnectStarted(EarSide.RIGHT_EAR, null);
                    }

                    if (_LeftFound && _Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsConnected)
                    {
                        activeProductFound = true;
                        ReconnectStarted(EarSide.LEFT_EAR, null);
                    }
                }

                // A found side whose product is disconnected needs a device-level reconnect first.
                // Otherwise the connect handler is invoked directly with a Success result and a
                // null sender.
                if (activeProductFound)
                {
                    DeviceManager.ConnectProcessCompleted += DeviceManager_ConnectProcessCompleted;
                    DeviceManager.ReconnectAsync(EarSide.NO_EARS);
                }
                else
                {
                    DeviceManager_ConnectProcessCompleted(null, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.Success }, true));
                }
            }
        }

        /// <summary>
        /// After device-level connection, moves on to connecting the hearing instruments, or
        /// reports reconnect failure for both ears. e.Result is cast without a null check on e.
        /// </summary>
        void DeviceManager_ConnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            DeviceManager.ConnectProcessCompleted -= DeviceManager_ConnectProcessCompleted;

            if ((CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success)
            {
                // Now try to establish serial communication
                ConnectProcessCompleted += FrameworkController_ConnectProcessCompleted;
                ConnectHearingInstruments();
            }
            else
            {
                if (ReconnectCompleted != null)
                {
                    ReconnectCompleted(EarSide.BOTH_EARS, new FuseWorkerCompletedEventArgs(
                        new FuseWorkerResult() { Result = CommunicationStatusMessage.GeneralFailure }, false));
                }
            }
        }

        /// <summary>
        /// Final step of reconnecting. It detaches itself and, if anyone listens, reports the
        /// outcome through ReconnectCompleted.
        /// </summary>
        void FrameworkController_ConnectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            ConnectProcessCompleted -= FrameworkController_ConnectProcessCompleted;

            if (ReconnectCompleted != null)
            {
                if ((CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success)
                {
                    // When missing devices were tolerated, each side not found is reported as
                    // NoDeviceAttached before the combined BOTH_EARS result, which passes the
                    // connect result through unchanged.
                    if (_IgnoreMissingDevice)
                    {
                        if (!_LeftFound)
                            ReconnectCompleted(EarSide.LEFT_EAR, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.NoDeviceAttached }, false));
                        if (!_RightFound)
                            ReconnectCompleted(EarSide.RIGHT_EAR, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.NoDeviceAttached }, false));
                    }
                    ReconnectCompleted(EarSide.BOTH_EARS,e);
                }
                else
                {
                    ReconnectCompleted(EarSide.BOTH_EARS, new FuseWorkerCompletedEventArgs(
                        new FuseWorkerResult() { Result = CommunicationStatusMessage.GeneralFailure }, false));
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Background worker that writes BackupElement back onto the test side's product. Every
        /// check throws, so every problem ends in the catch as GeneralFailure.
        /// </summary>
        void OnRestore(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (_TestSide == EarSide.NO_EARS || _TestSide == EarSide.BOTH_EARS)
                    throw new ArgumentNullException("Argument cannot be null");

                var activeProduct = _Session.GetActiveProduct(_TestSide);
                if (activeProduct == null)
                    throw new Exception("Product cannot be null");

                if (BackupElement == null)
                    throw new Exception("BackupElement cannot be null");

                // Keeps at least one program. A backup with null, zero or one program gives 1, and
                // one with three programs gives 3. This count is passed to CleanExtraPrograms
                // before the backup is applied.
                int programcount = 1;
                if (BackupElement.Programs != null && BackupElement.Programs.Count > 1)
                    programcount = BackupElement.Programs.Count;

                CleanExtraPrograms(programcount, activeProduct.AvailablePrograms);

                // Copies the backed-up fitting onto the active product for _TestSide.
                DataConversions.ToActiveProduct(BackupElement, activeProduct, _Session, _TestSide, false);

                e.Result = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                e.Result = CommunicationStatusMessage.GeneralFailure;
            }
        }

        /// <summary>
        /// Chains the per-ear restores the same way as OnTransferCompleted does for transfers:
        /// right leads to RestoreSide for the left ear, and left leads to the final write with
        /// IsRestoring set.
        /// </summary>
        void OnRetrieveDataCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (e != null &&
                (CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success &&
                !AsyncManager.IsCancelPending)
            {
                switch (_TestSide)
                {
                    case EarSide.RIGHT_EAR:
                        if (_Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsConnected)
                        {
                            OnRestoreSettingsCompleted(EarSide.LEFT_EAR, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.GeneralFailure }, false));
                            return;
                        }
                        RestoreSide(EarSide.LEFT_EAR);
                        break;
                    case EarSide.LEFT_EAR:
                        // Both present products must be connected for the final write; otherwise
                        // the restore fails for BOTH_EARS.
                        if ((_Session.ActiveProductRight != null && !_Session.ActiveProductRight.IsConnected) ||
                            (_Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsConnected))
                        {
                            OnRestoreSettingsCompleted(EarSide.BOTH_EARS, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.GeneralFailure }, false));
                            return;
                        }

                        IsRestoring = true;
                        // One-shot subscription made before the write starts, so its completion
                        // reaches FrameworkController_WriteProcessCompleted.
                        WriteProcessCompleted += FrameworkController_WriteProcessCompleted;
                        DoFinalProgrammingOnInstruments();

                        break;
                }
            }
            else
            {
                OnRestoreSettingsCompleted(_TestSide, e);
            }
        }

        /// <summary>
        /// Ends the final restore write. It detaches itself, clears IsRestoring and reports for
        /// both ears.
        /// </summary>
        void FrameworkController_WriteProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            WriteProcessCompleted -= FrameworkController_WriteProcessCompleted;
            IsRestoring = false;
            OnRestoreSettingsCompleted(EarSide.BOTH_EARS, e);
        }

        /// <summary>
        /// Ends a restore. On success the backup objects are disposed, the side's test preferences
        /// are cleared and the side is marked restored. On failure it is marked not restored, and
        /// the event is raised either way.
        /// </summary>
        void OnRestoreSettingsCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            if (!(sender is EarSide))
                return;

            if (e != null && (CommunicationStatusMessage)e.Result == CommunicationStatusMessage.Success)
            {
                DisposeBackupObjects();

                SetTestPreferences((EarSide)sender, null);
                SetIsRestored((EarSide)sender, true);
            }
            else
            {
                SetIsRestored((EarSide)sender, false);
            }

            if (RestoreSettingsCompleted != null)
                RestoreSettingsCompleted((EarSide)sender, e);
        }

        /// <summary>
        /// Returns the stored device-modified time for a single ear. BOTH_EARS, NO_EARS and any
        /// other value give null.
        /// </summary>
        DateTimeOffset? ModifiedTimeStamp(EarSide side)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR: return _ModifiedTimeStampLeft;
                case EarSide.RIGHT_EAR: return _ModifiedTimeStampRight;
                case EarSide.BOTH_EARS: return null;
                case EarSide.NO_EARS: return null;
            }

            return null;
        }

        /// <summary>
        /// The ear is chosen by _TestSide, not by the side argument. Only that ear's timestamp is
        /// updated, using DateTimeOffset.MinValue when its detected device is absent.
        /// </summary>
        void SetModifiedTimeStamp(EarSide side, DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            switch (_TestSide)
            {
                case EarSide.LEFT_EAR:
                    _ModifiedTimeStampLeft = leftDevice.HasValue ? leftDevice.Value.DateModified : DateTimeOffset.MinValue;
                    break;
                case EarSide.RIGHT_EAR:
                    _ModifiedTimeStampRight = rightDevice.HasValue ? rightDevice.Value.DateModified : DateTimeOffset.MinValue;
                    break;
            }
        }
        /// <summary>
        /// Raises RebootStarted for both ears, then runs OnRebooting in the background with
        /// OnRebootCompleted reporting per side.
        /// </summary>
        void ExitProgrammingModeAsync()
        {
            if (RebootStarted != null)
                RebootStarted(EarSide.BOTH_EARS, null);

            AsyncManager.Run(OnRebooting, null, OnRebootCompleted, false);
        }

        /// <summary>
        /// Reboots one side only if its product exists and is connected. It then disconnects the
        /// instrument object, if there is one, and marks the product Disconnected, which
        /// OnRebootCompleted reads as success.
        /// </summary>
        void RebootSide(EarSide side)
        {
            var activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null && activeProduct.IsConnected)
            {
                this.DeviceManager.RebootDevices(side, false);

                var instrument = GetInstrumentObject(side);
                if (instrument != null)
                {
                    instrument.Disconnect();
                }

                activeProduct.SetConnectionStatus(ActiveProductState.Disconnected);
            }
        }
        #endregion
    }
}
