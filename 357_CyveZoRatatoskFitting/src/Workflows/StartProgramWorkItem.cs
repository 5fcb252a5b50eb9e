/*
 * Starts the selected program on one side, or resynchronizes it if it already runs.
 * StartProgramOnSide filters by ProgramOptions.Side and the instrument's mode, then resolves the
 * program through GetProgram. StartOrSyncProgram chooses between a full start, a full
 * synchronization and an incremental synchronization by comparing against the session's
 * CurrentlyRunningProgram. That slot is updated on success, so later steps see the new program.
 * ProgramOptions must be set, since these methods read it without a null check.
 */
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Product;
using System;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal abstract class StartProgramWorkItem : ProgramActionWorkFlowItem
    {
        public StartProgramWorkItem(FittingSession session) : base(session)
        {
        }

        /// <summary>
        /// Sides outside ProgramOptions.Side, missing instruments and instruments in standby are
        /// skipped without error.
        /// </summary>
        protected void StartProgramOnSide(HearingInstrument hi, Side side)
        {
            if (ProgramOptions.Side != Side.Both && ProgramOptions.Side != side)
                return;

            if (hi == null || hi.Mode == HearingInstrumentMode.Standby)
                return;
            
            RaiseProgressEvent($"Starting program on {side} side");

            HearingInstrumentProgram programToStart = GetProgram(hi, side);
            // Raised here, outside StartOrSyncProgram, so this error is not wrapped in
            // StartStopProgramException.
            if (programToStart == null)
                throw new ArgumentOutOfRangeException($"No program matching the specification could be found on {side} side.");
            
            StartOrSyncProgram(programToStart, side);

            RaiseProgressEvent(100, $"Started program {programToStart.PresetNumber} on {side} side.");
        }

        private void StartOrSyncProgram(HearingInstrumentProgram prog, Side side)
        {
            try
            {
                HearingInstrumentProgram currentlyRunningProgram = this.FittingSession.CurrentlyRunningProgram[side];
                Channel c = Channel.CreateChannel(this.FittingSession.CommunicationDevice, side);
                // A real start is only needed when nothing runs or the running program has a
                // different type. A matching type can be synchronized in place.
                if (currentlyRunningProgram == null || currentlyRunningProgram.ProgramType != prog.ProgramType)
                {
                    // The mute happens before Start, and the finally block unmutes even if Start
                    // throws, so the device is not left muted.
                    if (ShouldMuteWhenStartingProgram)
                    {
                        prog.HearingInstrument.Mute(c);
                        FittingSession.LogTrace($"Muted the device on side {side} before the program (type={prog.ProgramType}, preset number={prog.PresetNumber}) is started");
                    }

                    try
                    {
                        prog.Start(c);
                    }
                    finally
                    {
                        if (ShouldMuteWhenStartingProgram)
                        {
                            prog.HearingInstrument.UnMute(c);
                            FittingSession.LogTrace($"Unmuted the device on side {side}");
                        }
                    }

                    FittingSession.LogTrace($"Program (side={side}, type={prog.ProgramType}, preset number={prog.PresetNumber}) is fully started");
                }
                else if (currentlyRunningProgram != prog)
                {
                    prog.Synchronize(c, SynchronizationType.Full);
                    FittingSession.LogTrace($"Program (side={side}, type={prog.ProgramType}, preset number={prog.PresetNumber}) is fully synchronizated");
                }
                else
                {
                    // The same program is already running, so only gain and data-log changes are
                    // sent.
                    prog.Synchronize(c, SynchronizationType.IncrementalGainAndDataLog);
                    FittingSession.LogTrace($"Program (side={side}, type={prog.ProgramType}, preset number={prog.PresetNumber}) is incrementally synchronizated");
                }

                // The program is recorded as active and running only after start or
                // synchronization succeeded.
                prog.IsActive = true;
                this.FittingSession.CurrentlyRunningProgram[side] = prog;
            }
            catch (Exception ex)
            {
                throw new StartStopProgramException(ex, side, "Failed to start or synchronize program");
            }
        }
    }
}
