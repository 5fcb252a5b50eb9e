/*
 * Sends the program chosen by GetProgram to one instrument using the configured
 * SynchronizationType, which defaults to an incremental gain and data-log update. SynchronizeSide
 * splits the work into channel creation, program lookup and synchronization. It wraps each stage's
 * failure in a SynchronizeException with its own error code, so callers can tell where it failed.
 */
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Product;
using System;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal abstract class SynchronizationWorkFlowItem : ProgramActionWorkFlowItem
    {
        public SynchronizationType SynchronizationType { get; set; }

        protected SynchronizationWorkFlowItem(FittingSession session) : base(session)
        {
            this.SynchronizationType = SynchronizationType.IncrementalGainAndDataLog;
        }

        /// <summary>
        /// pct only sets the percentage of the first progress event, and the closing event carries
        /// no percentage. Missing or standby instruments are skipped.
        /// </summary>
        protected void SynchronizeSide(HearingInstrument instrument, Side side, int pct = 0)
        {
            if (instrument == null || instrument.Mode == HearingInstrumentMode.Standby)
                return;

            RaiseProgressEvent(pct, $"Synchronizing on {side} side");

            Channel c;
            try
            {
                c = Channel.CreateChannel(this.FittingSession.CommunicationDevice, side);
            }
            catch (Exception ex)
            {
                throw new SynchronizeException(ex.Message, side, SynchronizeErrorCode.CreateChannelException, ex);
            }

            HearingInstrumentProgram prog;
            try
            {
                prog = GetProgram(instrument, side);
            }
            catch (Exception ex)
            {
                throw new SynchronizeException(ex.Message, side, SynchronizeErrorCode.GetProgramException, ex);
            }
            // When no program is found, synchronization is skipped without error, and the final
            // message reports preset -1.
            if (prog != null)
            {
                try
                {
                    prog.Synchronize(c, this.SynchronizationType);
                }
                catch (Exception ex)
                {
                    throw new SynchronizeException(ex.Message, side, SynchronizeErrorCode.ProgramSynchronizeException, ex);
                }
            }
            RaiseProgressEvent($"Synchronization done on {side} side of program {(prog == null ? -1 : prog.PresetNumber)}.");
        }
    }
}
