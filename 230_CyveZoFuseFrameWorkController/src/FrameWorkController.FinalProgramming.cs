/*
 * Brings a fitting session's program slots into line with what a connected instrument reports, and
 * runs the final write of session settings to one or both instruments as a background job.
 * DoFinalProgrammingOnInstruments hands OnWriteHisAsync to AsyncManager. That worker suspends
 * program handling and UI refresh and runs PreWriteHI for each side in parallel. It then sets a
 * do-not-boot flag per side, writes through DeviceManager and writes InfoSpace data. Finally it
 * clears the flags, runs PostWriteHI in parallel and restarts the running program. Progress lives
 * in the shared _CurrentStep and _TotalSteps fields, which the DeviceManager progress handler
 * reads and advances during the write. For legacy devices, environment ids go through the
 * session's legacy mapper delegates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.ADL;
using Environment = CyveZo.Fuse.Domain.Environment;


namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// The FrameWorkController holds all shared ressources 
    /// for the different components/modules/controls in the Farame Work.
    /// It alse exposes methods that coordinate process logic in 
    /// the framework.
    /// </summary>
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region FittingTypes
        /// <summary>
        /// Makes the session's active normal and accessory program slots match the instrument's
        /// slot counts and environment ids. Excess session programs are removed, missing ones are
        /// added and initially fitted, and environments are corrected in place. It may throw when
        /// the instrument's counts cannot be represented by the product.
        /// </summary>
        private void SynchronizeProgramCountFromDevice(EarSide side)
        {
            // A single ear is required, because the product and instrument lookups below are per
            // side.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
                return;

            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            IRatatoskProduct ratProduct = GetInstrumentObject(side);

            // A fresh instrument carries no programs of its own yet, so there is nothing to
            // synchronize from it.
            if (activeProduct == null || ratProduct == null || ratProduct.IsFreshInstrument())
                return;

            if (activeProduct.State == ActiveProductState.None)
                return;

            bool isLegacyDevice = IsLegacyDevice(activeProduct);

            // Counts of active slots as reported by the instrument, per preset mode; the session
            // is adjusted to these.
            int instrumentNormalSlotCount = ratProduct.GetActiveSlotCount(ProgramPresetMode.Normal);
            int instrumentAccessorySlotCount = ratProduct.GetActiveSlotCount(ProgramPresetMode.Accessory);

            // The normal count is capped at the product's slot capacity, so the session is never
            // asked to hold more programs than it has slots for.
            if (instrumentNormalSlotCount > activeProduct.AvailablePrograms.MaxSlots)
                instrumentNormalSlotCount = activeProduct.AvailablePrograms.MaxSlots;


            // When the first accessory slot is not of auto program type "Magnet", one instrument
            // accessory slot is taken off the count. The Magnet-only handling at the end of this
            // method then does nothing for such slots.
            if (instrumentAccessorySlotCount > 0 && activeProduct.AccessoryPrograms.Count > 0)
            {
                ProgramSlot programSlot = activeProduct.AccessoryPrograms[0];

                if (programSlot != null && programSlot.AutoProgramType != "Magnet")
                {
                    instrumentAccessorySlotCount--;
                }
            }

            // An instrument reporting no normal programs cannot be represented in the session, so
            // the error is reported to the handler and rethrown to the caller.
            if (instrumentNormalSlotCount < 1)
            {
                Exception ex = new Exception("Invalid Normal Slot Count");
                ExceptionHandler.HandleException(ex);
                throw ex;
            }

            // All three conditions must hold to throw. The instrument's total must exceed the
            // product's normal plus accessory capacity, the product must be wireless, and the
            // session must hold more accessory programs than the instrument.
            if (instrumentNormalSlotCount + instrumentAccessorySlotCount > activeProduct.AvailablePrograms.MaxSlots + activeProduct.AccessoryPrograms.Count
                && activeProduct.ProductStore.IsWireless == true
                && activeProduct.AccessoryPrograms.Count > instrumentAccessorySlotCount)
            {
                Exception ex = new Exception("The number of programs in the device exceeds the capability of this product");
                ExceptionHandler.HandleException(ex);
                throw ex;
            }

            // Example: 6 active session programs and an instrument count of 4 give 2 to remove; a
            // negative result means programs must be added below instead.
            int programsToRemove = activeProduct.AvailablePrograms.Count(ps => (ps.IsActive)) - instrumentNormalSlotCount;

            // Remove any excess programs that are in the session but not on the instrument. 
            while (programsToRemove > 0)
            {
                // Programs are removed from the end, one at a time. If the current program is the
                // one removed, it first moves to slot 0's program. The count is recomputed after
                // each removal, so the loop ends once the active count reaches the instrument
                // count.
                ProgramSlot programSlot = activeProduct.AvailablePrograms.Where(ps => (ps.IsActive)).LastOrDefault();

                //reset ActiveProgram if it is going to be removed
                if (activeProduct.CurrentProgram == programSlot.Program)
                    activeProduct.CurrentProgram = activeProduct.AvailablePrograms[0].Program;

                //remove the local copy of the ProgramSlot
                activeProduct.AvailablePrograms.Remove(programSlot);

                //another loop to check the remove was successful
                programsToRemove = activeProduct.AvailablePrograms.Count(ps => (ps.IsActive)) - instrumentNormalSlotCount;
            }

            // Add any programs that are on the instrument but not in the session.            
            int programsToAdd = instrumentNormalSlotCount
                              - activeProduct.AvailablePrograms.Count(ps => (ps.IsActive));

            // Example: instrument count 4 and 3 active session programs give one pass of the loop
            // below.
            if (programsToAdd > 0)
            {
                for (int i = 0; i < programsToAdd; i++)
                {
                    // When no free slot is left, a critical exception is reported and the loop
                    // goes on to the next iteration rather than stopping.
                    if (activeProduct.AvailablePrograms.NextAvailableSlot != null)
                    {
                        ProgramSlot nextAvailableSlot = activeProduct.AvailablePrograms.NextAvailableSlot;
                        if (nextAvailableSlot != null)
                        {
                            // The slot's position plus one is used as the program index when
                            // reading the instrument's environment id. For example, the free slot
                            // at list position 3 reads index 4.
                            int indexOfProgramSlot = activeProduct.AvailablePrograms.IndexOf(nextAvailableSlot) + 1;

                            //compare device programs with session programs
                            long environmentId = Convert.ToInt64(GetFittingSoftWareDataItem(side, "FittingSoftwareData.EnvironmentId", indexOfProgramSlot));
                            // The instrument's numeric environment id is matched against the
                            // slot's allowed environments by Number; a miss leaves clifEnv null.
                            Environment clifEnv = nextAvailableSlot.Environments.Find(ev => ev.Number == environmentId);

                            long Talrelio_3_4_environmentId = environmentId;

                            // For legacy devices, environment id 4096 is swapped for
                            // _NaturalDirectionalityIDTalrelio when the migrate mapper returns
                            // "BasicPlusSoftSwitching" unchanged. The lookup is then repeated with
                            // the swapped id.
                            if (isLegacyDevice)
                            {
                                if (Session.Instance.LegacyMigrateEnvironmentMapper != null)
                                {
                                    if (environmentId == 4096
                                        && "BasicPlusSoftSwitching" == _Session.LegacyMigrateEnvironmentMapper("BasicPlusSoftSwitching"))
                                    {
                                        Talrelio_3_4_environmentId = _NaturalDirectionalityIDTalrelio;
                                        clifEnv = nextAvailableSlot.Environments.Find(ev => ev.Number == Talrelio_3_4_environmentId);
                                    }
                                }
                            }

                            // An empty string here marks that no allowed environment matched the
                            // instrument's id.
                            string environmentIdStr = clifEnv != null ? clifEnv.ID : string.Empty;

                            // With no match, a slot that has no program is skipped without adding
                            // anything, so fewer programs than programsToAdd may end up added.
                            // Otherwise the slot's first allowed environment is used as a
                            // fallback.
                            if (string.IsNullOrEmpty(environmentIdStr))
                            {
                                //In this situation add any normal programs from another pool
                                if (nextAvailableSlot.Program == null)
                                    continue;
                                activeProduct.AvailablePrograms.AddNewProgramSetEnvironment(nextAvailableSlot.Environments.First().ID);
                            }
                            else
                            {
                                activeProduct.AvailablePrograms.AddNewProgramSetEnvironment(environmentIdStr);
                            }

                            //power on fit the last added program
                            ProgramSlot newProgramSlot = activeProduct.AvailablePrograms.LastOrDefault();
                            // The newly added slot is taken as the last in the list. It gets an
                            // initial fit only if its program has no fitting rule yet, so existing
                            // fittings are not overwritten.
                            if (newProgramSlot != null && newProgramSlot.IsActive)
                            {
                                if (newProgramSlot.Program.FittingRule == null)
                                {
                                    //just like on first power on of an instrument
                                    newProgramSlot.InitialFit();
                                }
                            }
                        }
                    }
                    else
                    {
                        // The message uses the loop counter i, not a slot index.
                        ExceptionHandler.HandleException(new DFuseException(string.Format("Could no longer add a regular program at slot {0}", i), ExceptionSeverity.Critical));
                    }
                }
            }

            //update the environment id of the session programs from the instrument
            for (int i = instrumentNormalSlotCount - 1; i >= 0; i--)
            {
                // Walks the first instrumentNormalSlotCount slots from last to first. Each active
                // slot with a program and environment is checked against the environment id the
                // instrument stores for that program's index.
                ProgramSlot programSlot = activeProduct.AvailablePrograms[i];
                if (programSlot != null && programSlot.IsActive && programSlot.Program != null && programSlot.Program.Environment != null)
                {
                    // Here the lookup uses the program's own ProgramIndex, unlike the add loop,
                    // which derives the index from the slot position.
                    long environmentId = Convert.ToInt64(GetFittingSoftWareDataItem(side, "FittingSoftwareData.EnvironmentId", programSlot.Program.ProgramIndex));
                    if (isLegacyDevice)
                    {
                        if (Session.Instance.LegacyMigrateEnvironmentMapper != null)
                        {
                            // This is the same legacy swap of id 4096 as in the add loop, so both
                            // loops compare against the same mapped id.
                            if (environmentId == 4096
                                && "BasicPlusSoftSwitching" == _Session.LegacyMigrateEnvironmentMapper("BasicPlusSoftSwitching"))
                            {
                                environmentId = _NaturalDirectionalityIDTalrelio;
                            }
                        }
                    }
                    // The environment is replaced only when the ids differ and the instrument's id
                    // is among the slot's allowed environments; an unknown id leaves the session
                    // value untouched.
                    if (programSlot.Program.Environment.Number != environmentId)
                    {
                        Environment env = programSlot.Environments.Find(ev => ev.Number == environmentId);
                        if (env != null)
                        {
                            programSlot.Program.Environment = env;
                        }
                    }
                }
            }

            // accessory programs
            if (activeProduct.AccessoryPrograms.Count > 0 && instrumentAccessorySlotCount > 0)
            {
                // Only the first accessory slot is handled, and only when its auto program type is
                // "Magnet".
                ProgramSlot programSlot = activeProduct.AccessoryPrograms[0];
                if (programSlot != null && programSlot.AutoProgramType == "Magnet")
                {
                    // The accessory program's environment id is read from program index 5 on the
                    // instrument.
                    long autoPhoneEnvironmentId = Convert.ToInt64(GetFittingSoftWareDataItem(side, "FittingSoftwareData.EnvironmentId", 5));
                    // An id of 0 removes an active Magnet slot from the session. The current
                    // program moves to the first normal slot first if it pointed at the removed
                    // program.
                    if (autoPhoneEnvironmentId == 0)
                    {
                        //now we only have one accessory program.
                        //when there are 2 or more, we need some changes
                        if (programSlot.IsActive)
                        {
                            // if phone program is active, we need to take care the exception situation.
                            //reset ActiveProgram if it is going to be removed
                            if (activeProduct.CurrentProgram == programSlot.Program)
                                activeProduct.CurrentProgram = activeProduct.AvailablePrograms[0].Program;

                            //remove the local copy of the ProgramSlot
                            activeProduct.AccessoryPrograms.Remove(programSlot);
                        }
                    }
                    else
                    {
                        // A non-zero id with an inactive slot adds a program, using the matching
                        // environment or else the first allowed one. The first accessory slot then
                        // gets an initial fit if it has no fitting rule.
                        if (!programSlot.IsActive)
                        {
                            Environment targetEnv = programSlot.Environments.Find(ev => ev.Number == autoPhoneEnvironmentId);
                            string targetEnvId = targetEnv != null ? targetEnv.ID : string.Empty;
                            if (string.IsNullOrEmpty(targetEnvId))
                            {
                                activeProduct.AccessoryPrograms.AddNewProgramSetEnvironment(programSlot.Environments.First().ID);
                            }
                            else
                            {
                                activeProduct.AccessoryPrograms.AddNewProgramSetEnvironment(targetEnvId);
                            }

                            ProgramSlot phoneProgramSlot = activeProduct.AccessoryPrograms.FirstOrDefault();
                            if (phoneProgramSlot != null && phoneProgramSlot.IsActive)
                            {
                                if (phoneProgramSlot.Program.FittingRule == null)
                                {
                                    phoneProgramSlot.InitialFit();
                                }
                            }
                        }
                        else
                        {
                            // When the slot is already active, only its environment is updated,
                            // and only if the instrument's id is found among the slot's allowed
                            // environments.
                            if (programSlot.Program.Environment.Number != autoPhoneEnvironmentId)
                            {
                                Environment env = programSlot.Environments.Find(ev => ev.Number == autoPhoneEnvironmentId);
                                if (env != null)
                                {
                                    programSlot.Program.Environment = env;
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns 1 when the legacy mapper turns environmentId into "BasicPlusSoftSwitching" and a
        /// migrate mapper is set; otherwise it returns 0. A result of 1 also raises the per-side
        /// flag that marks the ear as needing migration.
        /// </summary>
        private long GetMigratedEnvironmentId(long environmentId, EarSide side)
        {
            long migratedEnvironmentId = 0;
            bool legacyMigrate = false;
            string targetEnvironment = string.Empty;

            // Without a legacy mapper, targetEnvironment stays empty, so the result is 0 and no
            // flag is set.
            if (_Session.LegacyEnvironmentMapper != null)
            {
                targetEnvironment = _Session.LegacyEnvironmentMapper(environmentId.ToString());
            }

            if (targetEnvironment == "BasicPlusSoftSwitching" && _Session.LegacyMigrateEnvironmentMapper != null)
            {
                migratedEnvironmentId = 1;
                legacyMigrate = true;
            }

            // Only RIGHT_EAR and LEFT_EAR set a flag; NO_EARS or BOTH_EARS return 1 without
            // flagging anything.
            if (legacyMigrate && migratedEnvironmentId > 0)
            {
                if (side == EarSide.RIGHT_EAR)
                    _NeedsMigrationToAllAroundRight = true;
                else if (side == EarSide.LEFT_EAR)
                    _NeedsMigrationToAllAroundLeft = true;
            }

            return migratedEnvironmentId;
        }
        #endregion

        #region UIProgramming
        /// <summary>
        /// Passed to AsyncManager as the completion handler, so UI subscribers receive the worker's
        /// Result when final programming ends.
        /// </summary>
        public event FuseWorkerCompletedEventHandler WriteProcessCompleted; //Public event to allow for DoWorkCompleted to be raised to the CyveZo UI
        /// <summary>
        /// Starts final programming as a background job and returns at once. GeneralFailure is
        /// returned unless starting the job throws, in which case WriteFailed is returned. The
        /// write's own outcome is carried by the Result that OnWriteHisAsync sets for
        /// WriteProcessCompleted.
        /// </summary>
        public CommunicationStatusMessage DoFinalProgrammingOnInstruments()
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.GeneralFailure;
            try
            {            
                // Passes OnWriteHisAsync as the worker and ProgressChanged for progress, along
                // with WriteProcessCompleted.
                AsyncManager.Run(OnWriteHisAsync, ProgressChanged, WriteProcessCompleted, null, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = CommunicationStatusMessage.WriteFailed;
            }
            return result;
        }

        /// <summary>
        /// Runs only when both instruments exist and are BLE devices and both expose
        /// "Os.IsE2EBLEModeEnabled". If the two values differ, both are set to true. Two matching
        /// values, true or false, are left as they are.
        /// </summary>
        private void CheckAndSetUpBleRunningMode()
        {
            IRatatoskProduct rightRatProduct = GetInstrumentObject(EarSide.RIGHT_EAR);
            IRatatoskProduct leftRatProduct = GetInstrumentObject(EarSide.LEFT_EAR);
            if (rightRatProduct != null && leftRatProduct != null && rightRatProduct.IsBLEDevice() && leftRatProduct.IsBLEDevice())
            {
                IRatatoskProperty leftE2EBleMode = leftRatProduct.GetPropertyObject("Os.IsE2EBLEModeEnabled");
                IRatatoskProperty rightE2EBleMode = rightRatProduct.GetPropertyObject("Os.IsE2EBLEModeEnabled");
                if (rightE2EBleMode != null && leftE2EBleMode != null)
                {
                    // The property values are cast straight to bool.
                    bool leftValue = (bool)leftE2EBleMode.Get();
                    bool rightValue = (bool)rightE2EBleMode.Get();
                    if (leftValue != rightValue)
                    {
                        rightE2EBleMode.Set(true);
                        leftE2EBleMode.Set(true);
                    }
                }
            }
        }

        /// <summary>
        /// The background worker behind DoFinalProgrammingOnInstruments. It always writes a
        /// CommunicationStatusMessage into e.Result: Success unless DeviceManager.WriteHIs reports
        /// otherwise or an exception turns it into WriteFailed. The finally block restores session,
        /// dongle and monitoring state whatever happens.
        /// </summary>
        private void OnWriteHisAsync(object sender, DoWorkEventArgs e)
        {
            CommunicationStatusMessage commResult = CommunicationStatusMessage.Success;
            EarSide connectedSide = EarSide.NO_EARS;

            // The step counters are shared fields that
            // DeviceManager_FinalProgramming_ProgressChanged also reads. They are reset to 0 at
            // the end.
            _TotalSteps = 5;
            _CurrentStep = 0;
            Task tskPreWriteHI_R = null;
            Task tskPreWriteHI_L = null;
            
            try
            {
                connectedSide = _Session.GetConnectedSide();

                // The dongle LED shows the firmware read/write state for the whole run. It is set
                // back to Idle in the finally block.
                DeviceManager.FittingDongleSetLedStatus(connectedSide, FittingDongleStatus.FirmwareReadWriteAction);

                // Always disable RefreshUI events during final programming 
                _Session.SendDisableUIRefreshEvent(EarSide.BOTH_EARS);

                int numSides = connectedSide == EarSide.BOTH_EARS ? 2 : 1;
                // Example: with both ears, numSides is 2 and the total becomes 5*2 + 4*2 = 18;
                // with one ear it is 5 + 4 = 9.
                _TotalSteps = (_TotalSteps * numSides) + (4 * numSides);

                AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, GetString("3953"));    //Writing Data

                // Program handling stays suspended and both sides are held in sync until the write
                // completes. Communication monitoring is paused for the connected side; all of
                // these are undone in the finally block or by SynchronizeRelease.
                _Session.IsProgramHandlingSuspended = true;
                SynchronizeHold(EarSide.BOTH_EARS);
                PauseCommunicationMonitoring(connectedSide);

                InitializeAssistAppSaveTimeStamp();

                if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                {
                    string messageRightProgress = string.Format(_StringServiceManager.GetStringValueByID("4065"), GetEarSideString(EarSide.RIGHT_EAR));    //"Applying settings for right side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, messageRightProgress);
                    // Each side's PreWriteHI runs on its own task, so the two sides are prepared
                    // in parallel. Both tasks are awaited before any flag is set on the
                    // instruments.
                    tskPreWriteHI_R = Task.Factory.StartNew(() => { PreWriteHI(EarSide.RIGHT_EAR, true, false); });
                    _CurrentStep += 1;
                }
                if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
                {
                    string messageLeftProgress = string.Format(_StringServiceManager.GetStringValueByID("4065"), GetEarSideString(EarSide.LEFT_EAR));    //"Applying settings for left side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, messageLeftProgress);
                    tskPreWriteHI_L = Task.Factory.StartNew(() => { PreWriteHI(EarSide.LEFT_EAR, true, false); });
                    _CurrentStep += 1;
                }

                // Waits for whichever tasks were started and clears the references, so the same
                // two variables can be reused for the PostWriteHI tasks.
                WaitForTasksAndClear(ref tskPreWriteHI_R, ref tskPreWriteHI_L);

                if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                {
                    string message = string.Format(_StringServiceManager.GetStringValueByID("4065"), GetEarSideString(EarSide.RIGHT_EAR));    //"Applying settings for right side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, message);

                    // The FinalProgramming do-not-boot flag is set on each side before the write
                    // and reset only after WriteHIs and the InfoSpace writes.
                    SetDoNotBootFlagInInstrument(EarSide.RIGHT_EAR, FuseDoNotBootFlag.FinalProgramming);

                    _CurrentStep += 1;
                }
                if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
                {
                    string message = string.Format(_StringServiceManager.GetStringValueByID("4065"), GetEarSideString(EarSide.LEFT_EAR));    //"Applying settings for left side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, message);

                    SetDoNotBootFlagInInstrument(EarSide.LEFT_EAR, FuseDoNotBootFlag.FinalProgramming);

                    _CurrentStep += 1;
                }

            // In a binaural fitting, the BLE mode of both ears is aligned before the write.
            // Ear-to-ear synchronization values are set up with true before WriteHIs and with
            // false after a successful write.
            if (_Session.IsBinaural)
                {
                    CheckAndSetUpBleRunningMode();
                SetUpEarToEarSynchronizationValues(true);
            }

                AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, _StringServiceManager.GetStringValueByID("3960"));    //Writing...
                try
                {
                    // The progress handler is attached only for the duration of WriteHIs, and the
                    // finally block detaches it even if the write throws, so it never fires for
                    // later DeviceManager work.
                    DeviceManager.ProgressChanged += DeviceManager_FinalProgramming_ProgressChanged;
                    commResult = DeviceManager.WriteHIs();
                }
                finally
                {
                    DeviceManager.ProgressChanged -= DeviceManager_FinalProgramming_ProgressChanged;
                }
    			//Always increment _CurrentStep after a side has been 'programmed' e.g. SetDoNotBootFlagInInstrument, SetUpEarToEarSynchronizationValues, DeviceManager.WriteHIs, AsyncManager.ReportProgress
                _CurrentStep += 1;

                // The post-write ear-to-ear setup is skipped when WriteHIs did not return Success.
                if (commResult == CommunicationStatusMessage.Success && _Session.IsBinaural)
                    SetUpEarToEarSynchronizationValues(false);

                if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                {
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, _StringServiceManager.GetStringValueByID("3960"));    //Writing...
                    // InfoSpace data is written per side after the main write and before the
                    // do-not-boot flag is reset.
                    WriteInfoSpaceData(EarSide.RIGHT_EAR);
                    _CurrentStep += 1;
                }
                if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
                {
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, _StringServiceManager.GetStringValueByID("3960"));    //Writing...
                    WriteInfoSpaceData(EarSide.LEFT_EAR);
                    _CurrentStep += 1;
                }

                if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                {
                    string message = string.Format(_StringServiceManager.GetStringValueByID("4066"), GetEarSideString(EarSide.RIGHT_EAR));    //"Restoring settings for right side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, message);

                    // The FinalProgramming do-not-boot flag is cleared on each side once its data
                    // has been written.
                    ResetDoNotBootFlagInInstrument(EarSide.RIGHT_EAR, FuseDoNotBootFlag.FinalProgramming);
                    
                    _CurrentStep += 1;
                }
                if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
                {
                    string message = string.Format(_StringServiceManager.GetStringValueByID("4066"), GetEarSideString(EarSide.LEFT_EAR));    //"Restoring settings for left side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, message);

                    ResetDoNotBootFlagInInstrument(EarSide.LEFT_EAR, FuseDoNotBootFlag.FinalProgramming);
                    
                    _CurrentStep += 1;
                }
                
                if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                {
                    string message = string.Format(_StringServiceManager.GetStringValueByID("4066"), GetEarSideString(EarSide.RIGHT_EAR));    //"Restoring settings for right side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, message);
                    // PostWriteHI runs for both sides in parallel, reusing the pre-write task
                    // variables.
                    tskPreWriteHI_R = Task.Factory.StartNew(() => { PostWriteHI(EarSide.RIGHT_EAR); });
                    _CurrentStep += 1;
                }
                if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
                {
                    string message = string.Format(_StringServiceManager.GetStringValueByID("4066"), GetEarSideString(EarSide.LEFT_EAR));    //"Restoring settings for left side device..."
                    AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps, message);
                    tskPreWriteHI_L = Task.Factory.StartNew(() => { PostWriteHI(EarSide.LEFT_EAR); });
                    _CurrentStep += 1;
                }

                WaitForTasksAndClear(ref tskPreWriteHI_R, ref tskPreWriteHI_L);

                // Both sides are released from the hold taken before the write; the catch block
                // also releases them if an exception occurs.
                SynchronizeRelease(EarSide.BOTH_EARS);

                AsyncManager.UpdateProgress(_TotalSteps, _TotalSteps, GetString("4067"));   //Activating instrument settings..

                // 118126: suppress restart the device to make settings take effect. since 2.17
                // but add that unconditional restart back. since 2.19
                if (!_Session.IsInTestMode) //Blocked the feature if we are in testmode
                {
                    // Outside test mode, the running program is restarted on each connected side.
                    // The restart tasks are stored in fields and are not awaited here.
                    StartRunningProgramAsync(connectedSide);
                }
            }
            catch (Exception ex)
            {
                // Any exception turns the result into WriteFailed and releases the synchronization
                // hold.
                ExceptionHandler.HandleException(ex);
                commResult = CommunicationStatusMessage.WriteFailed;

                SynchronizeRelease(EarSide.BOTH_EARS);
            }
            finally
            {
                e.Result = commResult;

                // HI dirty flags are cleared only after a successful write.
                if (commResult == CommunicationStatusMessage.Success)
                {
                    _Session.ClearAllDirtyFlags(DirtyFlag.HI);
                }

                // The instrument programs dirty flag is cleared for both ears regardless of the
                // result or which side was connected.
                ClearInstrumentProgramsDirtyFlag(EarSide.LEFT_EAR);
                ClearInstrumentProgramsDirtyFlag(EarSide.RIGHT_EAR);

                _Session.IsProgramHandlingSuspended = false;

                DeviceManager.FittingDongleSetLedStatus(connectedSide, FittingDongleStatus.Idle);

                ResumeCommunicationMonitoring(connectedSide);//273629

                // Restore RefreshUI events after final programming finnished
                _Session.SendEnableUIRefreshEvent(EarSide.BOTH_EARS);

                // The counters are zeroed so the progress handler sees no active write afterwards.
                _TotalSteps = 0;
                _CurrentStep = 0;
            }
            
        }

        /// <summary>
        /// Writes InfoSpace data to a single connected instrument; NO_EARS and BOTH_EARS do
        /// nothing. When the product's algo package is "P4", algo InfoSpace data is written as
        /// well.
        /// </summary>
        private void WriteInfoSpaceData(EarSide side)
        {
            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    break;
                default:
                    ActiveProduct activeProduct = _Session.GetActiveProduct(side);
                    IRatatoskProduct ratProduct = GetInstrumentObject(side);
                    if (ratProduct != null && ratProduct.IsConnected)
                    {
                        InfoSpace.Write(ratProduct);
                        if (activeProduct.ProductStore.AlgoPackage == "P4")
                        {
                            AlgoInfoSpace.Write(ratProduct);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps DeviceManager progress onto the step counters during WriteHIs, as quarters:
        /// increment is ProgressPercentage / 25, so 0 to 24 gives 0 and 100 gives 4. Updates happen
        /// only while AsyncManager is running and _CurrentStep is below
        /// _HIWriteMaxProgressPercentage times _TotalSteps.
        /// </summary>
        void DeviceManager_FinalProgramming_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e != null)
            {
                int progress = e.ProgressPercentage;
                int increment = (progress / 25);

                if (increment > 0 && AsyncManager.IsRunning && _CurrentStep < _HIWriteMaxProgressPercentage * _TotalSteps)
                {
                    // An increment of 4 (100 percent) is added to _CurrentStep permanently.
                    // Smaller increments are only displayed as _CurrentStep plus increment and do
                    // not change the counter. Example: progress 60 gives 2, so step 5 is shown as
                    // 7 while the counter stays 5.
                    if (increment == 4)
                    {
                        // this part works so fast, just let the progress to be done
                        _CurrentStep += increment;
                        AsyncManager.UpdateProgress(_CurrentStep, _TotalSteps);
                    }
                    else
                    {
                        AsyncManager.UpdateProgress(_CurrentStep + increment, _TotalSteps);
                    }
                }
            }
        }

        /// <summary>
        /// Starts StartProgram on a separate task for each side contained in side, using that
        /// side's current program index. The tasks are kept in _TskStartProgramAsyncRight and
        /// _TskStartProgramAsyncLeft.
        /// </summary>
        private void StartRunningProgramAsync(EarSide side)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                _TskStartProgramAsyncRight = Task.Factory.StartNew<CommunicationStatusMessage>(() => StartProgram(EarSide.RIGHT_EAR, GetProgramIndex(EarSide.RIGHT_EAR)));
            }
            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                _TskStartProgramAsyncLeft = Task.Factory.StartNew<CommunicationStatusMessage>(() => StartProgram(EarSide.LEFT_EAR, GetProgramIndex(EarSide.LEFT_EAR)));
            }
        }

        /// <summary>
        /// Sets the instrument's BLE brand name, and the same brand on every program of that side.
        /// A model name containing RalvatiaSignature has the signature removed and written back,
        /// and the brand becomes the signature. Any other non-empty brand is replaced by
        /// ConvertBrandName().
        /// </summary>
        private void UpdateBLEBrandNameFromSession(EarSide side)
        {
            IRatatoskProduct ratProduct = GetInstrumentObject(side);
            if (ratProduct == null)
                return;
            string brand = ratProduct.GetBLEDeviceBrandName();
            string modelName = ratProduct.GetBLEDeviceModelName();
            if (!string.IsNullOrEmpty(modelName) && modelName.Contains(RalvatiaSignature))
            {
                modelName = modelName.Replace(RalvatiaSignature, "").Trim();
                ratProduct.SetBLEDeviceModelName(modelName);
                brand = RalvatiaSignature;
            }

            // An empty brand is not converted and is written to the instrument and its programs as
            // it is.
            if (!string.IsNullOrEmpty(brand) && !brand.Equals(RalvatiaSignature))
            {
                brand = ConvertBrandName();
            }
            ratProduct.SetBLEDeviceBrandName(brand);

            // Any side other than RIGHT_EAR uses LeftPrograms.
            Dictionary<int, IRatatoskProgram> programs = side == EarSide.RIGHT_EAR ? RightPrograms : LeftPrograms;

            if (programs != null)
            {
                foreach (int programIndex in programs.Keys)
                {
                    programs[programIndex].SetBLEDeviceBrandName(brand);
                }

            }
        }

        /// <summary>
        /// Prepares one instrument's data before the write. It validates BLE program names, sets
        /// program fitting data and the DAI preset, and then either resets or sets the fitting
        /// data. It also handles network address, BLE brand, assist app and patient data, and ends
        /// with analog VC and the volume button threshold. isResetDevice selects the restore path,
        /// which skips patient and BLE device writes.
        /// </summary>
        public void PreWriteHI(EarSide side, bool applyPreferences, bool isResetDevice)
        {
            IRatatoskProduct ratProduct = GetInstrumentObject(side);
            if (ratProduct == null)
                return;

            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct == null)
                return;

            // Any side other than RIGHT_EAR is logged under the left-ear time study name.
            string timeStudyName = side == EarSide.RIGHT_EAR ? "PreWriteHIRightEar" : "PreWriteHILeftEar";

            try
            {
                Logger.LogTimeStudyStart(timeStudyName);

                // Programs are marked with the Custom preset mode before any fitting data is set.
                MarkProgramsPresetMode(side, ProgramPresetMode.Custom);

                // For wireless BLE products, each program's display name is validated against its
                // environment name and auto program type. The whole set of names is then validated
                // together.
                if (activeProduct.IsWireless && ratProduct.IsBLEDevice())
                {
                    RCProgramNamesValidation valid = new RCProgramNamesValidation(_Session);
                    foreach (ProgramSlot programSlot in activeProduct.AllSlots)
                    {
                        if (programSlot.Program != null && programSlot.Program.Environment != null && programSlot.Program.Environment.Name != null)
                        {
                            programSlot.Program.DisplayName = valid.ValidateBLEProgramNameLength(programSlot.Program.Environment.Name.ToString(), programSlot.AutoProgramType, programSlot.Program.DisplayName);      
                        }
                    }

                    valid.ValidateProgramNames();
                }

                SetProgramFittingData(activeProduct);
                SetDAIPresetNumber(activeProduct, ratProduct);
                // A reset writes default fitting data; otherwise session fitting data is written,
                // with preferences applied when applyPreferences is true.
                if (isResetDevice)
                {
                    // This was a "factory reset" of the fitting data
                    ResetFittingData(activeProduct, ratProduct);
                }
                else
                {
                    SetFittingData(activeProduct, ratProduct, applyPreferences);
                }

                // The partner network address is cleared on reset or in a monaural fitting, so the
                // instrument is not left linked to another device.
                if (isResetDevice || !_Session.IsBinaural)
                {
                    ratProduct.ResetOtherNetworkAddress();
                }

                if (activeProduct.IsWireless && ratProduct.IsBLEDevice())
                {
                    UpdateBLEBrandNameFromSession(side);
                    // For a wireless BLE product, MFI support chooses the path. With it, assist
                    // app values are prepared and, unless resetting, the patient first name and
                    // BLE device list are written. Without it, BLE discoverability is turned off.
                    if (activeProduct.IsMFISupported)
                    {
                        PreWriteAssistAppValues(side, isResetDevice);

                        // Prevent modification of patient information for device in restore
                        if (!isResetDevice)
                        {
                            SetDevicePatientFirstName(side);
                            WriteBLEDevices(side);//273629                  
                        }
                    }
                    else
                    {
                        IRatatoskProperty deviceBeingDiscoverable = ratProduct.GetPropertyObject("Os.IsBleEnabled");
                        if (deviceBeingDiscoverable != null)
                        {
                            deviceBeingDiscoverable.Set(false);
                        }
                    }
                }

                // Analog VC features and the volume button threshold are set last, after all
                // fitting data is in place.
                SetAnalogVCFeatures(activeProduct, ratProduct);

                SetVolumeButtonThresoldToMinimum(activeProduct, ratProduct);
            }
            finally
            {
                // The time study is closed in finally, so it ends even when a step throws.
                Logger.LogTimeStudyEnd(timeStudyName,
                    string.Format("PreWriteHI for Ear ->{0}", side == EarSide.RIGHT_EAR ? "Right" : "Left"));
            }
        }
        #endregion
    }
}
