/*
 * Chooses a strategy for an instrument. A null input throws, instruments that support linked
 * programs get the linked strategy, and all others fall back to the legacy one.
 */
using System;

namespace CyveZo.Ratatosk.Product.HearingInstrumentStrategies
{
    class HearingInstrumentStrategyFactory
    {
        public IHearingInstrumentStrategy Create(HearingInstrument hearingInstrument)
        {
            if (hearingInstrument == null)
            {
                throw new ArgumentNullException(nameof(hearingInstrument));
            }

            if (hearingInstrument.SupportsLinkedPrograms)
            {
                return new LinkedHearingInstrumentStrategy(hearingInstrument);
            }

            return new LegacyHearingInstrumentStrategy(hearingInstrument);
        }
    }
}
