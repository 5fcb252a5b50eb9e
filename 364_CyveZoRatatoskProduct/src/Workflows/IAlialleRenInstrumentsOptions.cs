namespace CyveZo.Ratatosk.Product.Workflows
{
    using System;
    using CyveZo.Ratatosk.Communication;

    /// <summary>
    /// Options for <see cref="AlialleRenInstrumentsWorkflow"/>
    /// </summary>
    public interface IAlialleRenInstrumentsOptions
    {
        /// <summary>
        /// Ignore the missing properties on the target side.
        /// </summary>
        bool DoIgnoreMissingProperties { get; set; }

        /// <summary>
        /// Align programs event handler
        /// </summary>
        AlignProgramsEventHandler AligningProgramsIssueOccured { get; set; }

        /// <summary>
        /// Method that creates the Hearing Instrument against which the left hearing instrument should be aligned
        /// </summary>
        Func<FittingNetworkNode, HearingInstrument> HearingInstrumentCreator { get; set; }
    }
}
