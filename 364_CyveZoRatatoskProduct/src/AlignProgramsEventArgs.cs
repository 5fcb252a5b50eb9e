using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Describes a property that could not be aligned from a source program to a target program.
    /// </summary>
    public class AlignProgramsEventArgs : EventArgs
    {
        public AlignProgramsEventArgs(AlignProgramsErrorType alignProgramsErrorType, HearingInstrumentProgram sourceProgram, HearingInstrumentProgram targetProgram, HearingInstrumentProperty sourceProperty, HearingInstrumentProperty targetProperty)
        {
            AlignProgramsErrorType = alignProgramsErrorType;
            SourceProgram = sourceProgram;
            TargetProgram = targetProgram;
            SourceProperty = sourceProperty;
            TargetProperty = targetProperty;
        }

        public AlignProgramsErrorType AlignProgramsErrorType { get; private set; }

        public HearingInstrumentProgram SourceProgram { get; private set; }

        public HearingInstrumentProgram TargetProgram { get; private set; }

        public HearingInstrumentProperty SourceProperty { get; private set; }

        public HearingInstrumentProperty TargetProperty { get; private set; }
    }
}
