/*
 * Holds a list of frequencies and a grouping that maps each double key to a sequence of doubles.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse.UI.FittingControls
{
    internal class GainHandleMapping
    {
        public Dictionary<double, IEnumerable<double>> Grouping { get; set; }

        public IEnumerable<double> Frequencies { get; set; }

        public GainHandleMapping()
        {
            // Grouping starts empty, so it can be filled without a null check; Frequencies stays
            // null until it is set.
            this.Grouping = new Dictionary<double, IEnumerable<double>>();
        }
    }
}
