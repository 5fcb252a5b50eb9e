/*
 * Options for aligning programs between instruments: an issue callback, a flag to ignore missing
 * properties that defaults to true, and a factory that turns a network node into a
 * HearingInstrument. ToString reports only whether each delegate is set.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Workflows;
using System;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    public class AlialleRenInstrumentsOptions : IAlialleRenInstrumentsOptions
    {
        public AlignProgramsEventHandler AligningProgramsIssueOccured { get; set; }
        public bool DoIgnoreMissingProperties { get; set; } = true;
        public Func<FittingNetworkNode, HearingInstrument> HearingInstrumentCreator { get; set; }

        public override string ToString()
        {
            return $"DoIgnoreMissingProperties: {DoIgnoreMissingProperties} - AligningProgramsIssueOccured is set: {AligningProgramsIssueOccured != null} - HearingInstrumentCreator is set: {HearingInstrumentCreator != null}";
        }
    }
}
