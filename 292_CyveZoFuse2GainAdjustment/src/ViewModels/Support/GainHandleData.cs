using System.Collections.Generic;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels.Support
{
    /// <summary>
    /// Structure which holds logic relevant to GainHandle data.
    /// </summary>
    internal class GainHandleData
    {
        public short[] ReferenceFrequencies { get; private set; }

        public GainHandleMapping DisplayGainHandles { get; private set; }

        /// <summary>
        /// Keeps the given array and mapping by reference, so later changes by the caller show
        /// through.
        /// </summary>
        public GainHandleData(short[] referencedFrequencies, GainHandleMapping displayGainHandles)
        {
            ReferenceFrequencies = referencedFrequencies;
            DisplayGainHandles = displayGainHandles;
        }
    }

    /// <summary>
    /// Structure which holds logic relevant to two or three handle mapping.
    /// </summary>
    internal class GainHandleMapping
    {
        public Dictionary<short, IEnumerable<short>> Grouping { get; set; }
        public short[] Frequencies { get; set; }

        /// <summary>
        /// Grouping starts empty and non-null; Frequencies stays null until set.
        /// </summary>
        public GainHandleMapping()
        {
            Grouping = new Dictionary<short, IEnumerable<short>>();
        }
    }
}
