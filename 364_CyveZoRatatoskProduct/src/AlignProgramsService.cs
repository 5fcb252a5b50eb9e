namespace CyveZo.Ratatosk.Product.Workflows
{
    using System;
    using System.Linq;

    /// <summary>
    /// Copies the programs of one hearing instrument onto another: each source program onto the
    /// target program of the same type (created when missing), property by property. A property
    /// the target lacks, or holds with another type, is put to the issue handler; without a
    /// handler, or when it answers false, the alignment stops.
    /// </summary>
    public class AlignProgramsService
    {
        public AlignProgramsEventHandler PropertyIssueHandler { get; set; }

        public void AlignPrograms(ref HearingInstrument source, HearingInstrument target)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            if (target == null) { throw new ArgumentNullException(nameof(target)); }

            foreach (var sourceProgram in source.Programs.ToList())
            {
                var targetProgram = target.Programs.FirstOrDefault(p => p.ProgramType == sourceProgram.ProgramType)
                                    ?? target.Programs.CreateProgram(sourceProgram.ProgramType);
                foreach (var sourceProperty in sourceProgram.Properties.Values)
                {
                    HearingInstrumentProperty targetProperty;
                    if (!targetProgram.Properties.TryGetValue(sourceProperty.Name, out targetProperty))
                    {
                        RaiseIssue(AlignProgramsErrorType.MissingPropertyAtTarget, sourceProgram, targetProgram, sourceProperty, null);
                        continue;
                    }
                    if (targetProperty.Type != sourceProperty.Type)
                    {
                        RaiseIssue(AlignProgramsErrorType.PropertyTypesDiffer, sourceProgram, targetProgram, sourceProperty, targetProperty);
                        continue;
                    }
                    targetProperty.Value = sourceProperty.Value;
                }
            }
        }

        private void RaiseIssue(AlignProgramsErrorType errorType, HearingInstrumentProgram sourceProgram, HearingInstrumentProgram targetProgram,
            HearingInstrumentProperty sourceProperty, HearingInstrumentProperty targetProperty)
        {
            var args = new AlignProgramsEventArgs(errorType, sourceProgram, targetProgram, sourceProperty, targetProperty);
            if (PropertyIssueHandler == null || !PropertyIssueHandler(this, args))
            {
                throw new InvalidOperationException($"{errorType}: {sourceProperty.Name} in {sourceProgram.Name}");
            }
        }
    }
}
