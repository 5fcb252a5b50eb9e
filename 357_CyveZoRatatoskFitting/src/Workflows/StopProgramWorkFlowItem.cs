/*
 * Stops whichever program the session records as running on a side and clears that record. The
 * sides are chosen by this class's own Side property, not by ProgramOptions.
 */
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Product;
using System;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal abstract class StopProgramWorkFlowItem : ProgramActionWorkFlowItem
    {
        internal Side Side { get; set; }

        public StopProgramWorkFlowItem(FittingSession session) : base(session)
        {
            this.Protocols = Protocols.JSONProtocol | Protocols.BinaryProtocol;
        }

        /// <summary>
        /// Sides not selected by Side, missing or standby instruments and sides with nothing
        /// running return without stopping anything.
        /// </summary>
        protected void StopProgramOnSide(HearingInstrument hi, Side side)
        {
            try
            {
                if (this.Side != Side.Both && this.Side != side)
                    return;

                if (hi == null || hi.Mode == HearingInstrumentMode.Standby || this.FittingSession.CurrentlyRunningProgram[side] == null)
                    return;

                HearingInstrumentProgram programToStop = this.FittingSession.CurrentlyRunningProgram[side];

                RaiseProgressEvent($"Stopping program on {side} side.");

                // The program stops over a new channel for this side. Only afterward is the
                // running slot cleared, so a failed stop keeps the old record.
                programToStop.Stop(Channel.CreateChannel(this.FittingSession.CommunicationDevice, side));

                this.FittingSession.CurrentlyRunningProgram[side] = null;
                FittingSession.LogTrace($"Program (side={side}, type={programToStop.ProgramType}, preset number={programToStop.PresetNumber}) is stopped");

                RaiseProgressEvent(100, $"Stopped program on {side} side.");
            }
            catch (Exception ex)
            {
                throw new StartStopProgramException(ex, side);
            }
        }
    }
}
