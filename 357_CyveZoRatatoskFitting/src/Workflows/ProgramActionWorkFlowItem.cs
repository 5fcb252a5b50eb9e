/*
 * Base class for workflow steps that act on a program in each hearing instrument. GetProgram picks
 * the program for one side, either from the session's running program or from the optional
 * ProgramOptions. The start and synchronization subclasses call it from their side loops.
 * SideToSideSynchronization resolves both sides' programs and passes them to
 * SynchronizationHelper. ProgramOptions has to be assigned before execution, because when it is
 * null the selection and synchronization rules fall back to the session's current state.
 */
using CyveZo.Ratatosk.Product;
using System.Linq;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal abstract class ProgramActionWorkFlowItem : WorkFlowItem
    {
        internal StartProgramOptions ProgramOptions { get; set; }

        /// <summary>
        /// A null ProgramOptions counts as no muting.
        /// </summary>
        protected internal bool ShouldMuteWhenStartingProgram => ProgramOptions != null && ProgramOptions.ShouldMuteWhenStartingProgram;

        public ProgramActionWorkFlowItem(FittingSession session) : base(session)
        {
            // Steps run sequentially by default and allow both monaural and binaural sessions.
            // Subclasses can overwrite this in their own constructors.
            this.ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
        }

        /// <summary>
        /// Returns null when no program fits. For a preset type that has no preset number on this
        /// side, a trace is logged first.
        /// </summary>
        protected HearingInstrumentProgram GetProgram(HearingInstrument hi, CyveZo.Ratatosk.Side side)
        {
            // Without options, the program already running on this side is used.
            if (ProgramOptions == null)
            {
                HearingInstrumentProgram p = this.FittingSession.CurrentlyRunningProgram[side];
                if (p == null)
                {
                    // Lets try to find a dirty program instead.
                    return hi.Programs.FirstOrDefault(
                        p2 => p2.PresetType == CyveZo.Ratatosk.Product.PresetType.NoPreset 
                            && p2.IsDirty 
                            && p2.IsActive);
                }
                return p;
            }

            // An explicitly assigned per-side program takes priority over the type and preset
            // rules below.
            if (side == Side.Left && ProgramOptions.LeftHearingInstrumentProgram != null)
                return ProgramOptions.LeftHearingInstrumentProgram;

            if (side == Side.Right && ProgramOptions.RightHearingInstrumentProgram != null)
                return ProgramOptions.RightHearingInstrumentProgram;

            // A non-preset type always gets a newly created program rather than a lookup of an
            // existing one.
            if (ProgramOptions.ProgramType != ProgramType.Preset)
                return hi.Programs.CreateProgram(ProgramOptions.ProgramType);

            // Preset programs are matched by number. For example, a preset number of 3 for this
            // side selects the first program whose PresetNumber is 3.
            int? presetNumber = ProgramOptions.GetPresetNumber(side);
            if (!presetNumber.HasValue)
            {
                FittingSession.LogTrace($"Unable to find the program for side:{side} due to missing preset number");
                return null;
            }
            return hi.Programs.FirstOrDefault(p => p.PresetNumber == presetNumber.Value);
        }

        /// <summary>
        /// Does nothing unless both instruments are present and both sides resolve to a program. A
        /// binaural session is therefore required.
        /// </summary>
        protected void SideToSideSynchronization()
        {
            if (this.FittingSession.LeftInstrument == null || this.FittingSession.RightInstrument == null)
                return;
            var leftProg = GetProgram(this.FittingSession.LeftInstrument, Side.Left);
            if (leftProg == null) return;

            var rightProg = GetProgram(this.FittingSession.RightInstrument, Side.Right);
            if (rightProg == null) return;

            // With options present, their Side decides which direction or extent is synchronized.
            // Without options, synchronization covers Both.
            Side? side = ProgramOptions?.Side;

            if (ProgramOptions == null)
            {
                FittingSession.LogTrace("SideToSideSynchronization: No ProgramOptions specified. Synchronizing Both");
                side = Side.Both;
            }

            SynchronizationHelper.SideToSideSynchronization(leftProg, rightProg, side.Value);
        }
    }
}
