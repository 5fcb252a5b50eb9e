/*
 * Manages the programs of one hearing instrument through its program collection and product: it
 * counts, creates, deletes and swaps programs, and it starts, reads and synchronizes them per ear.
 * The running program of each ear, the set of blocked ears and the two per-ear lock objects are
 * static, so every instance shares them. Calls to Synchronize are debounced: each one stores the
 * newest request and restarts a one-shot 500 ms timer, whose Elapsed handler runs
 * SynchronizeWithoutTimer; that method takes the ear's lock and calls SynchronizeLocked.
 * StartProgram records the running program and then either starts it, launches a background full
 * sync, or synchronizes it at once. Dispose detaches and disposes the timer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    public class RatatoskInstrumentPrograms : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Taken from the instrument in the constructor; every count, create, delete and swap goes
        /// to this collection.
        /// </summary>
        private HearingInstrumentProgramCollection _Programs;
        private IRatatoskProduct _Product;

        /// <summary>
        /// Debounce interval for Synchronize, in milliseconds.
        /// </summary>
        private const int _SyncTimerWait = 500; //Milliseconds
        /// <summary>
        /// One-shot timer created in the constructor; each Synchronize call restarts it, so only
        /// the last request within 500 ms is carried out.
        /// </summary>
        private Timer _SynchronizeTimer;
        /// <summary>
        /// Per instance: true while a start or a sync is talking to the device. SyncBlocked returns
        /// true while it is set, so syncs that arrive in that time are dropped rather than queued.
        /// </summary>
        private bool _Synchonizing = false;
        /// <summary>
        /// Static, one lock per ear, shared by all instances; starting, synchronizing and executing
        /// a command on an ear all take that ear's lock.
        /// </summary>
        internal static readonly object SyncLockLeft = new object();
        internal static readonly object SyncLockRight = new object();
        internal bool Muted { get; set; }

        /// <summary>
        /// Static record of the program last started on each ear, shared by all instances;
        /// synchronization only goes ahead for the program recorded here.
        /// </summary>
        private static HearingInstrumentProgram _RunningProgramLeft = null;
        private static HearingInstrumentProgram _RunningProgramRight = null;
        /// <summary>
        /// Static set of ears whose synchronization is blocked; it grows through GetCombinedSide
        /// and shrinks through GetFilteredSide.
        /// </summary>
        private static EarSide _SyncBlockedSide = EarSide.NO_EARS;
        /// <summary>
        /// Pending request stored by Synchronize and read by the timer handler; each new request
        /// overwrites it.
        /// </summary>
        private HearingInstrumentProgram _SyncProgram = null;
        private Channel _SyncChannel = null;
        private bool _SyncFullSync = false;

        #endregion

        #region CTOR

        /// <summary>
        /// Hidden so that an instance always has a program collection, a product and a timer.
        /// </summary>
        private RatatoskInstrumentPrograms()
        {
        }

        public RatatoskInstrumentPrograms(HearingInstrument hearingInstrument, IRatatoskProduct product)
        {
            if (hearingInstrument == null) { throw new ArgumentNullException("hearingInstrument"); }
            if (product == null) { throw new ArgumentNullException("product"); }

            _Programs = hearingInstrument.Programs;
            _Product= product;

            // StartSynctimer calls Start without a null check, so the timer has to exist before
            // any Synchronize call.
            InitializeSynctimer();
        }

        #endregion

        #region Public methods

        public static void BlockSynchronization()
        {
            // BOTH_EARS contains both sides, so the right ear and then the left ear are added.
            BlockSynchronization(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// Each requested ear is added while holding that ear's lock, so the call waits for any
        /// start, sync or command that is running on that ear.
        /// </summary>
        public static void BlockSynchronization(EarSide side)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                lock (SyncLockRight)
                {
                    _SyncBlockedSide = _SyncBlockedSide.GetCombinedSide(EarSide.RIGHT_EAR);
                }
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                lock (SyncLockLeft)
                {
                    _SyncBlockedSide = _SyncBlockedSide.GetCombinedSide(EarSide.LEFT_EAR);
                }
            }

            // Logs the whole blocked set after the change, not only the side that was passed in.
            Logger.LogDebugData("Blocking Synchronization " + _SyncBlockedSide.ToString(), false);
        }

        public static void UnblockSynchronization()
        {
            UnblockSynchronization(EarSide.BOTH_EARS);
        }

        /// <summary>
        /// Does nothing when no ear is blocked; otherwise it narrows the blocked set with
        /// GetFilteredSide using the given side.
        /// </summary>
        public static void UnblockSynchronization(EarSide side)
        {
            if (_SyncBlockedSide != EarSide.NO_EARS)
            {
                Logger.LogDebugData("Unblocking Synchronization " + side.ToString(), false);
                _SyncBlockedSide = _SyncBlockedSide.GetFilteredSide(side);
            }
        }

        /// <summary>
        /// Checks the channel of the pending timer request; it is null until Synchronize has stored
        /// one.
        /// </summary>
        private bool SyncBlocked()
        {
            return SyncBlocked(_SyncChannel);
        }

        /// <summary>
        /// Returns true while this instance is starting or synchronizing, or while
        /// DeviceManager.DeviceBooted is set, whatever the channel. Otherwise it returns true only
        /// when the channel's ear is in the blocked set; a null channel counts as not blocked.
        /// </summary>
        private bool SyncBlocked(Channel channel)
        {
            // If we are synchronizing or Device booting, stop any current actions
            if (_Synchonizing || DeviceManager.DeviceBooted)
            {
                return true;
            }

            bool isBlocked = false;

            if (channel != null)
            {
                // Any side other than Right is treated as the left ear.
                EarSide side = channel.Side == Side.Right ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;

                if (_SyncBlockedSide.ContainsSide(side))
                {
                    isBlocked = true;
                }
            }

            return isBlocked;
        }

    /// <summary>
    /// Adds the normal presets in use to the free normal slots; for example, 3 in use and 2 free
    /// give 5. Returns 0 when there is no collection.
    /// </summary>
    public int GetMaximumNumberofPrograms()
        {
            int retVal = 0;

            if (_Programs != null)
            {
                retVal = _Programs.GetProgramsOfPresetType(PresetType.NormalPreset).Count() + _Programs.GetNumberOfFreePresetsOfPresetType(PresetType.NormalPreset);
            }

            return retVal;
        }

        /// <summary>
        /// Returns 0 when there is no collection.
        /// </summary>
        public int GetNumberofFreeAutoPresets()
        {
            int retVal = 0;

            if (_Programs != null)
            {
                retVal = _Programs.GetNumberOfFreePresetsOfPresetType(PresetType.AutoPreset);
            }

            return retVal;
        }

        /// <summary>
        /// Defaults to a SoundProcessing program.
        /// </summary>
        public HearingInstrumentProgram CreateProgram()
        {
            return CreateProgram(ProgramType.SoundProcessing);
        }

        public HearingInstrumentProgram CreateProgram(ProgramType type)
        {
            Logger.LogDebugData("RAT - Creating program " + type.ToString(), false);

            return _Programs.CreateProgram(type);
        }

        /// <summary>
        /// Clears the shared record for the given ears. The next StartProgram on such an ear then
        /// sees no running program and starts the program directly instead of syncing it.
        /// </summary>
        internal static void ResetRunningProgramField(EarSide side)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                _RunningProgramRight = null;
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                _RunningProgramLeft = null;
            }
        }

        /// <summary>
        /// Static and independent of any instance; it takes no ear lock before reading the program
        /// from the channel.
        /// </summary>
        public static void Read(HearingInstrumentProgram program, Channel channel)
        {
            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }
            if (channel == null) { throw new ArgumentNullException("You must provide a valid Channel."); }

            Logger.LogDebugData("RAT - Reading program " + program.ProgramType.ToString() + " " + channel.Side.ToString(), false);
            program.ReadProgram(channel);
        }

        public void DeleteProgram(HearingInstrumentProgram program)
        {
            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }

            // The casts to object force a reference comparison, so only this exact instance is
            // removed; an equal but different instance is left alone and nothing is reported.
            if(_Programs.Any(p => (object)p == (object)program))
            {
                Logger.LogDebugData("RAT - Deleting program " + program.ProgramType.ToString(), false);
                _Programs.RemoveProgram(program);
            }
        }

        /// <summary>
        /// Has three cases. If nothing is running, or the running program has a different
        /// ProgramType, the program is started under the ear lock and recorded. If a different
        /// program of the same type is running, the program is recorded and a full sync runs in the
        /// background. If the program is already running, it is synchronized at once without a full
        /// sync. Returns GeneralFailure when any exception is caught and handled, otherwise
        /// Success.
        /// </summary>
        public CommunicationStatusMessage StartProgram(HearingInstrumentProgram program, Channel channel)
        {
            // Cancels a pending debounced sync so that it cannot fire during the start; this
            // happens even before the arguments are checked.
            StopSyncTimer();

            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }
            if (channel == null) { throw new ArgumentNullException("You must provide a valid Channel."); }

            EarSide side = GetEarSideFromChannel(channel);

            CommunicationStatusMessage status = CommunicationStatusMessage.Success;

            string ear = channel.Side.ToString();

            string swTimerTag = "StartingProgram" + ear;

            try
            {
                // The comparison uses HearingInstrumentProgram.Equals, so "same program" means
                // whatever that override decides.
                HearingInstrumentProgram CurrProgram = GetRunningProgram(side);

                if (CurrProgram == null || program.Equals(CurrProgram) == false)
                {
                    if (program.ProgramType == ProgramType.SoundProcessing)
                    {
                        // Mute is set only for SoundProcessing programs, from this instance's
                        // Muted value, before the program is started or synced.
                        _Product.ExecuteCommand("VolumeControl.SetMuteEnable", Muted);
                    }

                    //If we're not staring the same program together i.e. Program != CurrProgram ... then don't sync
                    if (CurrProgram == null || program.ProgramType != CurrProgram.ProgramType)
                    {
                        // The timing entry is closed in the finally block, which runs only when
                        // the synchronizing flag is still set.
                        Logger.LogTimeStudyStart(swTimerTag);

                        //Start programs and set state for synchonization locker
                        _Synchonizing = true;

                        if (channel.Side == Side.Right)
                        {
                            lock (SyncLockRight)
                            {
                                program.Start(channel);
                            }
                        }
                        else
                        {
                            lock (SyncLockLeft)
                            {
                                program.Start(channel);
                            }
                        }
                        // Recorded only after Start returns; if Start throws, the previous running
                        // program stays recorded.
                        SetRunningProgram(side, program);
                    }
                    else //Start program A on ear B together with program A in ear A
                    {
                        //Will do a sync that make sure all blackboard values are initialized
                        SetRunningProgram(side, program);
                        // Runs on a pool thread, so StartProgram returns Success before the sync
                        // has finished.
                        FullSyncAsync(channel);
                    }
                }
                else //Switch back to a allready running program
                {
                    // Goes through the ear lock and the block check like any other sync.
                    SynchronizeWithoutTimer(program, channel, false);
                }

                status = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

                status = CommunicationStatusMessage.GeneralFailure;
            }
            finally
            {
                // SynchronizeLocked clears the flag itself, so only the direct-start case arrives
                // here with it set. Clearing it lets SyncBlocked allow syncs again.
                if (_Synchonizing)
                {
                    _Synchonizing = false;
        
                    Logger.LogTimeStudyEnd(swTimerTag, "RAT - Starting program " + program.ProgramType.ToString() + " " + ear);
                }
            }

            return status;
        }

        /// <summary>
        /// At most one full-sync task per ear per instance; a request made while one is running is
        /// ignored.
        /// </summary>
        private Task fullSyncRightTask;
        private Task fullSyncLeftTask;
        private void FullSyncAsync(Channel channel)
        {
            if (channel.Side == Side.Right)
            {
                if (fullSyncRightTask == null || fullSyncRightTask.IsCompleted)
                {
                    // The channel is passed as the task's state argument and cast back inside the
                    // lambda.
                    fullSyncRightTask = Task.Factory.StartNew(c =>
                    {
                        FullSyncRight((Channel)c);
                    }, channel);
                }
            }
            else
            {
                if (fullSyncLeftTask == null || fullSyncLeftTask.IsCompleted)
                {
                    fullSyncLeftTask = Task.Factory.StartNew(c =>
                    {
                        FullSyncLeft((Channel)c);
                    }, channel);
                }
            }
        }

        /// <summary>
        /// Keeps fully syncing until the recorded right-ear program stops changing. For example,
        /// with A recorded it syncs A; if StartProgram records B in the meantime, B no longer
        /// equals A, so it syncs B, then B equals B and the loop ends. It stops at once when the
        /// record is null, for instance after ResetRunningProgramField.
        /// </summary>
        private void FullSyncRight(Channel channel)
        {
            try
            {
                //etablish a lock so it can't be overwritten
                HearingInstrumentProgram runningProgram = null;

                while (_RunningProgramRight != null && (runningProgram == null || _RunningProgramRight.Equals(runningProgram) == false))
                {
                    runningProgram = _RunningProgramRight;

                    SynchronizeWithoutTimer(runningProgram, channel, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Cleared even after a failure, so FullSyncAsync can start a new task later.
                fullSyncRightTask = null;
            }
        }

        /// <summary>
        /// Same loop as FullSyncRight, using the left-ear record and task field.
        /// </summary>
        private void FullSyncLeft(Channel channel)
        {
            try
            {
                //etablish a lock so it can't be overwritten
                HearingInstrumentProgram runningProgram = null;

                while (_RunningProgramLeft != null && (runningProgram == null || _RunningProgramLeft.Equals(runningProgram) == false))
                {
                    runningProgram = _RunningProgramLeft;

                    SynchronizeWithoutTimer(runningProgram, channel, true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                fullSyncLeftTask = null;
            }
        }

        /// <summary>
        /// AutoReset false means each Start produces a single Elapsed event.
        /// </summary>
        private void InitializeSynctimer()
        {
            if (_SynchronizeTimer == null)
            {
                _SynchronizeTimer = new Timer(_SyncTimerWait);

                _SynchronizeTimer.AutoReset = false;
                _SynchronizeTimer.Elapsed += new ElapsedEventHandler(SynchronizeTimer_Elapsed);
            }
        }

        private void StartSynctimer()
        {
            // Stopping before starting restarts the countdown from the full 500 ms.
            StopSyncTimer();

            _SynchronizeTimer.Start();
        }

        private void StopSyncTimer()
        {
            if (_SynchronizeTimer != null && _SynchronizeTimer.Enabled == true)
            {
                _SynchronizeTimer.Stop();
            }
        }

        /// <summary>
        /// Runs on a timer thread. The block is checked against the stored request's channel, and
        /// SynchronizeLocked checks it again under the lock.
        /// </summary>
        private void SynchronizeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (SyncBlocked() == false)
            {
                if (_SyncProgram != null && _SyncChannel != null)
                {
                    SynchronizeWithoutTimer(_SyncProgram, _SyncChannel, _SyncFullSync);
                }
            }
            else
            {
                Logger.LogDebugData("RAT - Synchronizing BLOCKED " + _SyncProgram.ProgramType.ToString() + " " + _SyncChannel.Side.ToString(), false);
            }
        }

        /// <summary>
        /// Queues the request only when the ear is not blocked and the program is the one recorded
        /// as running there; otherwise the request is dropped. Calls at 0, 200 and 400 ms therefore
        /// lead to one sync at about 900 ms, with the last arguments.
        /// </summary>
        public void Synchronize(HearingInstrumentProgram program, Channel channel, bool fullSync = false)
        {
            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }
            if (channel == null) { throw new ArgumentNullException("You must provide a valid Channel."); }

            EarSide side = GetEarSideFromChannel(channel);

            HearingInstrumentProgram CurrRunningProgram = GetRunningProgram(side);

            // Checks the channel passed in, so only a block on this request's ear can drop this
            // request.
            if (SyncBlocked(channel) == false)
            {
                if (CurrRunningProgram != null && program.Equals(CurrRunningProgram) == true)
                {
                    _SyncProgram = program;
                    _SyncChannel = channel;
                    _SyncFullSync = fullSync;
                    StartSynctimer();
                }
            }
            else
            {
                Logger.LogDebugData("RAT - Synchronizing BLOCKED " + program.ProgramType.ToString() + " " + channel.Side.ToString(), false);
            }
        }

        /// <summary>
        /// Taking the ear's lock keeps this sync from overlapping a start, another sync or a
        /// command on the same ear, while the other ear can proceed at the same time.
        /// </summary>
        internal void SynchronizeWithoutTimer(HearingInstrumentProgram program, Channel channel, bool fullSync = false)
        {
            if (channel.Side == Side.Right)
            {
                lock (SyncLockRight)
                {
                    SynchronizeLocked(program, channel, fullSync);
                }
            }
            else
            {
                lock (SyncLockLeft)
                {
                    SynchronizeLocked(program, channel, fullSync);
                }
            }
        }

        /// <summary>
        /// Expects the caller to hold the ear's lock. The running program is checked again here
        /// because it may have changed since the request was queued. Failures are wrapped with the
        /// ear side, handled and not rethrown.
        /// </summary>
        private void SynchronizeLocked(HearingInstrumentProgram program, Channel channel, bool fullSync = false)
        {
            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }
            if (channel == null) { throw new ArgumentNullException("You must provide a valid Channel."); }

            // Stops the pending timer so that a queued request does not repeat this sync right
            // afterwards.
            StopSyncTimer();

            if (SyncBlocked(channel) == true)
            {
                Logger.LogDebugData("RAT - Synchronizing BLOCKED " + program.ProgramType.ToString() + " " + channel.Side.ToString(), false);
                return;
            }

            string ear = channel.Side.ToString();
            string tag = "SyncTime" + ear;
            Logger.LogTimeStudyStart(tag);

            try
            {
                EarSide side = GetEarSideFromChannel(channel);

                HearingInstrumentProgram CurrRunningProgram = GetRunningProgram(side);

                if (CurrRunningProgram != null && program.Equals(CurrRunningProgram) == true)
                {
                    // While this flag is set, concurrent Synchronize calls see the ear as blocked.
                    _Synchonizing = true;

                    if(fullSync)
                    {
                        // A full sync goes through the program's blackboard; a normal sync goes
                        // through the program itself.
                        program.Blackboard.Synchronize(channel, SynchronizationType.Full);
                    }
                    else
                    {
                        program.Synchronize(channel);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(new DFuseException(string.Format("Failed to Synchronize the {1} Program: [{0}]", ex.Message, channel.Side.ToString()), ExceptionSeverity.Intermediate, 0, ex));
            }
            finally
            {
                // Cleared even when the sync fails, so later syncs are not blocked for good.
                _Synchonizing = false;

                string msgFull = fullSync ? "Full " : "";
                Logger.LogTimeStudyEnd(tag, msgFull + "Synchonize " + ear);
            }
        }

        /// <summary>
        /// Static; it only sets PresetType on the given program.
        /// </summary>
        public static void UpdatePresetModeOnProgram(HearingInstrumentProgram program, ProgramPresetMode presetMode)
        {
            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }

            // Any mode other than Manual or Automatic maps to PresetType.NoPreset.
            program.PresetType = presetMode == ProgramPresetMode.Normal ? PresetType.NormalPreset : presetMode == ProgramPresetMode.AutoProgram ? PresetType.AutoPreset : PresetType.NoPreset;
        }

        public static bool DoesPropertyExistOnProgram(HearingInstrumentProgram program, string propertyID)
        {
            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }
            if (propertyID == null) { throw new ArgumentNullException("You must provide a valid property ID."); }

            // A property exists when the program's property dictionary holds this ID as a key.
            return program.Properties.ContainsKey(propertyID);
        }

        /// <summary>
        /// Static. When a channel is given, the command runs under that ear's lock; otherwise the
        /// overload without a channel runs with no lock. A missing command or a failing execution
        /// is wrapped, handled and turned into a null return, so null also stands for failure.
        /// </summary>
        public static object ExecuteCommand(HearingInstrumentProgram program, Channel channel, string CommandName, params object[] Parameters)
        {
            if (program == null) { throw new ArgumentNullException("You must provide a valid HearingInstrumentProgram."); }

            Logger.LogDebugData("RAT - Executing Command: " + CommandName + " on program " + program.ProgramType.ToString(), false);

            try
            {
                if (program.Commands.ContainsKey(CommandName) == false)
                {
                    // Thrown inside the outer try, so it is handled there and ends in a null
                    // return instead of reaching the caller.
                    throw new DFuseException("Failed to execute the command " + CommandName + ". It does not exist on the program", ExceptionSeverity.Intermediate, 0);
                }
                else
                {
                    if (channel != null)
                    {
                        try
                        {
                            if (channel.Side == Side.Right)
                            {
                                lock (SyncLockRight)
                                {
                                    return program.Commands[CommandName].Execute(channel, Parameters);
                                }
                            }
                            else
                            {
                                lock (SyncLockLeft)
                                {
                                    return program.Commands[CommandName].Execute(channel, Parameters);
                                }
                            }
                        }
                        catch (Exception commandException)
                        {
                            throw new DFuseException("Unable to execute command " + CommandName + " on program.", ExceptionSeverity.Intermediate, 0, commandException);
                        }
                    }
                    else
                    {
                        try
                        {
                            return program.Commands[CommandName].Execute(Parameters);
                        }
                        catch (Exception commandException)
                        {
                            throw new DFuseException("Unable to execute command " + CommandName + " on program.", ExceptionSeverity.Intermediate, 0, commandException);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns true when the collection swap does not throw; a failure is handled and gives
        /// false.
        /// </summary>
        internal bool SwapPrograms(HearingInstrumentProgram program1, HearingInstrumentProgram program2)
        {
            if (program1 == null || program2 == null) { throw new ArgumentNullException("You must provide two valid HearingInstrumentProgram instances to use this method."); }

            bool success = false;

            try
            {
                _Programs.SwapPrograms(program1, program2);
                success = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return success;
        }

        #endregion
    
        #region Support methods

        /// <summary>
        /// A null channel gives NO_EARS, for which GetRunningProgram returns null.
        /// </summary>
        private EarSide GetEarSideFromChannel(Channel channel)
        {
            EarSide side = EarSide.NO_EARS;

            if (channel != null)
            {
                side = channel.Side == Side.Right ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            }

            return side;
        }

        /// <summary>
        /// Only RIGHT_EAR and LEFT_EAR are stored; NO_EARS and BOTH_EARS leave both records
        /// unchanged.
        /// </summary>
        private void SetRunningProgram(EarSide side, HearingInstrumentProgram program)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                _RunningProgramRight = program;
                return;
            }

            if (side == EarSide.LEFT_EAR)
            {
                _RunningProgramLeft = program;
            }
        }

        /// <summary>
        /// NO_EARS and BOTH_EARS give null.
        /// </summary>
        private HearingInstrumentProgram GetRunningProgram(EarSide side)
        {
            HearingInstrumentProgram program = null;

            if (side == EarSide.RIGHT_EAR)
            {
                program = _RunningProgramRight;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                program = _RunningProgramLeft;
            }

            return program;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Detaches the handler before disposing the timer; the static running-program records, the
        /// blocked set and the background tasks are not touched.
        /// </summary>
        public void Dispose()
        {
            _SynchronizeTimer.Elapsed -= SynchronizeTimer_Elapsed;
            _SynchronizeTimer.Dispose();
        }
        #endregion
   }
}
