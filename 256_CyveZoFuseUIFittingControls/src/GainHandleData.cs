/*
 * Pairs a set of reference frequencies with a handle mapping for display. Both are set once in the
 * constructor and can only be read afterwards.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse.UI.FittingControls
{
    internal class GainHandleData
    {
        public IEnumerable<double> ReferenceFrequencies { get; private set; }

        public GainHandleMapping DisplayGainHandles { get; private set; }

        public GainHandleData(IEnumerable<double> referencedFrequencies, GainHandleMapping displayGainHandles)
        {
            this.ReferenceFrequencies = referencedFrequencies;
            this.DisplayGainHandles = displayGainHandles;
        }
    }
}
