using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Ble.Contracts;
using System;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The final programming workflow item, writes program data (incl gains) into the RAM image 
    ///  and transfer it to the firmware.
    /// </summary>
    internal abstract class FinalProgrammingWorkFlowItem : WorkFlowItem
    {


        public FinalProgrammingWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
        }


        /// <summary>
        /// Specifies the options for writing data to the hearing-instruments
        /// </summary>
        internal FittingSessionFinalProgrammingOptions Options { get; set; }


        protected void InstrumentOnFinalProgrammingProgress(object sender, HearingInstrumentFinalProgrammingProgressEventArgs e)
        {
            // Converts the operation count to a percentage. For example, 3 of 12 gives 25.
            // TotalNumberOfOperations must be non-zero or the division throws.
            RaiseProgressEvent(e.CurrentOperationNumber * 100 / e.TotalNumberOfOperations, e.WhatAmIDoing);
        }


        protected void FinalProgrammingSide(HearingInstrument instrument, Side side, int pct = 0)
        {
            // Binaural options program every side. Otherwise only sides included in Options.Side
            // are programmed.
            if (Options.Side != Side.Both)
            {
                if (!side.IncludesSide(Options.Side))
                {
                    logger.Debug($"FinalProgramming configured for side={Options.Side} - skipping side={side}");
                    return;
                }

            }

            RaiseProgressEvent(pct, $"Doing final programming on {side} side");
            FittingSession.LogTrace($"Doing final programming on {side} side");

            // The progress handler is attached just for this call and always detached in finally,
            // even when channel creation or programming throws.
            instrument.OnFinalProgrammingProgress += InstrumentOnFinalProgrammingProgress;

            try
            {
                Channel channel;
                try
                {
                    channel = Channel.CreateChannel(FittingSession.CommunicationDevice, side);
                }
                catch (Exception ex)
                {
                    throw new Product.FittingSessionExceptions.FinalProgrammingException(ex.Message, side,
                        Product.FittingSessionExceptions.FinalProgrammingErrorCode.CreateChannelException, ex);
                }

                using (channel)
                {
                    instrument.FinalProgramming(channel);
                }
                FittingSession.LogTrace($"Done final programming on {side} side");

                // When we do final programming, we don't know if what is running 
                // afterwards. Therefore, we need to read program status, when we need to.
                FittingSession.CurrentlyRunningProgram[side] = null;
            }
            finally
            {

                instrument.OnFinalProgrammingProgress -= InstrumentOnFinalProgrammingProgress;

                RaiseProgressEvent($"Final programming done on {side} side.");
            }
        }



    }
}
