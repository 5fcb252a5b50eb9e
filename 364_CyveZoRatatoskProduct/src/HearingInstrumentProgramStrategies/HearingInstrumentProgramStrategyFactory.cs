/*
 * Picks the strategy for a program: the linked strategy when its instrument supports linked
 * programs, otherwise the legacy one.
 */
using System;

namespace CyveZo.Ratatosk.Product.HearingInstrumentProgramStrategies
{
    internal class HearingInstrumentProgramStrategyFactory
    {
        public IHearingInstrumentProgramStrategy Create(HearingInstrumentProgram program)
        {
            if (program == null)
            {
                throw new ArgumentNullException(nameof(program));
            }

            var hearingInstrument = program.HearingInstrument;
            
            // A program with no HearingInstrument falls back to the legacy strategy and does not
            // throw.
            if (hearingInstrument != null && hearingInstrument.SupportsLinkedPrograms)
            {
                return new LinkedHearingInstrumentProgramStrategy(program);
            }

            return new LegacyHearingInstrumentProgramStrategy(program);
        }
    }
}
