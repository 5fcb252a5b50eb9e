using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// The program to start or stop, per side: an explicit program, or a program type with a preset number.
    /// </summary>
    public class StartProgramOptions
    {
        public Side Side { get; set; }

        public ProgramType ProgramType { get; set; }

        /// <summary>
        /// The preset number of both sides, unless a side has its own.
        /// </summary>
        public int? PresetNumber { get; set; }

        public int? LeftPresetNumber { get; set; }

        public int? RightPresetNumber { get; set; }

        public HearingInstrumentProgram LeftHearingInstrumentProgram { get; set; }

        public HearingInstrumentProgram RightHearingInstrumentProgram { get; set; }

        public bool ShouldMuteWhenStartingProgram { get; set; }

        public int? GetPresetNumber(Side side)
        {
            var sidePresetNumber = side == Side.Left ? LeftPresetNumber : side == Side.Right ? RightPresetNumber : null;
            return sidePresetNumber ?? PresetNumber;
        }
    }
}
