/*
 * Builds, on first use, one static lookup from each gain handle size to its GainHandleData. Every
 * entry pairs the nine-handle frequencies with a GainHandleMapping. That mapping holds the
 * frequency set for that handle count and a Grouping table. Each Grouping key frequency lists the
 * frequencies gathered under it. Sizes 10 to 17 share one mapping from GetHigherHandleto9Mapping.
 * Size 9 gets a mapping with no groupings added. Sizes 8 down to 2 get their own hand-written
 * groupings.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.FittingControls
{
    class MappingMatrix
    {
        /// <summary>
        /// Passed as the first argument to every GainHandleData entry, and also used as the
        /// frequency set of the nine-handle mapping.
        /// </summary>
        private static IEnumerable<double> _9FrequencyHandle = HandlesConstants.NineHandleFrequencies;
        /// <summary>
        /// Stays null until Matrix is first read, and is filled once and then reused.
        /// </summary>
        private static Dictionary<CyveZo.Fuse.Common.GainHandleSizes, GainHandleData> _Matrix;

        public static Dictionary<CyveZo.Fuse.Common.GainHandleSizes, GainHandleData> Matrix
        {
            get
            {
                // The first read builds the whole table, and later reads return the same
                // dictionary.
                if (_Matrix == null)
                {
                    InitializeMatrix();
                }
                return _Matrix;
            }
        }

        /// <summary>
        /// The method uses Dictionary.Add, so each size key and each grouping key within one
        /// mapping must appear only once, or Add throws.
        /// </summary>
        private static void InitializeMatrix()
        {
            _Matrix = new Dictionary<CyveZo.Fuse.Common.GainHandleSizes, GainHandleData>();
            // One instance is created here and stored under four sizes, so a change to it through
            // one size is seen through all four.
            GainHandleMapping higherHandleMapping = GetHigherHandleto9Mapping();
            GainHandleMapping _9FrequencyMapping = new GainHandleMapping
            {
                Frequencies = _9FrequencyHandle
            };
            GainHandleMapping _8FrequencyMapping = new GainHandleMapping
            {
                Frequencies = HandlesConstants.EightHandleFrequencies
            };
            // Neighbouring groups may overlap: 750 is listed under both 500 and 1000.
            _8FrequencyMapping.Grouping.Add(500, new[] { 500.0, 750.0 });
            _8FrequencyMapping.Grouping.Add(1000, new[] { 750.0, 1000.0 });

            GainHandleMapping _7FrequencyMapping = new GainHandleMapping
            {
                Frequencies = HandlesConstants.SevenHandleFrequencies
            };
            _7FrequencyMapping.Grouping.Add(500, new[] { 500.0, 750.0 });
            _7FrequencyMapping.Grouping.Add(1000, new[] { 750.0, 1000.0, 1500.0 });
            _7FrequencyMapping.Grouping.Add(2000, new[] { 1500.0, 2000.0 });

            GainHandleMapping _6FrequencyMapping = new GainHandleMapping
            {
                Frequencies = HandlesConstants.SixHandleFrequencies
            };
            _6FrequencyMapping.Grouping.Add(500, new[] { 500.0, 750.0 });
            _6FrequencyMapping.Grouping.Add(1000, new[] { 750.0, 1000.0, 1500.0 });
            _6FrequencyMapping.Grouping.Add(2000, new[] { 1500.0, 2000.0, 3000.0 });

            GainHandleMapping _4FrequencyMapping = new GainHandleMapping
            {
                Frequencies = HandlesConstants.FourHandleFrequencies
            };
            // With four handles, the group at 1000 spans 750, 1000, 1500 and 2000, while the group
            // at 3000 holds 3000 alone.
            _4FrequencyMapping.Grouping.Add(250, new[] { 250.0, 500.0, 750.0 });
            _4FrequencyMapping.Grouping.Add(1000, new[] { 750.0, 1000.0, 1500.0, 2000.0 });
            _4FrequencyMapping.Grouping.Add(3000, new[] { 3000.0 });
            _4FrequencyMapping.Grouping.Add(6000, new[] { 4000.0, 6000.0 });

            GainHandleMapping _3FrequencyMapping = new GainHandleMapping
            {
                Frequencies = HandlesConstants.ThreeHandleFrequencies
            };
            _3FrequencyMapping.Grouping.Add(250, new[] { 250.0, 500.0, 750.0 });
            _3FrequencyMapping.Grouping.Add(1000, new[] { 750.0, 1000.0, 1500.0, 2000.0, 3000.0 });
            _3FrequencyMapping.Grouping.Add(6000, new[] { 2000.0, 3000.0, 4000.0, 6000.0 });

            GainHandleMapping _2FrequencyMapping = new GainHandleMapping
            {
                Frequencies = HandlesConstants.TwoHandleFrequencies
            };
            // With two handles, all frequencies up to 1500 fall under 250, and 2000 through 6000
            // fall under 6000.
            _2FrequencyMapping.Grouping.Add(250, new[] { 250.0, 500.0, 750.0, 1000.0, 1500.0 });
            _2FrequencyMapping.Grouping.Add(6000, new[] { 2000.0, 3000.0, 4000.0, 6000.0 });

            // The four sizes from 17 down to 10 get the same higherHandleMapping object, and only
            // the mapping differs between sizes.
            _Matrix.Add(GainHandleSizes.GainHandle17, new GainHandleData(_9FrequencyHandle, higherHandleMapping));
            _Matrix.Add(GainHandleSizes.GainHandle14, new GainHandleData(_9FrequencyHandle, higherHandleMapping));
            _Matrix.Add(GainHandleSizes.GainHandle12, new GainHandleData(_9FrequencyHandle, higherHandleMapping));
            _Matrix.Add(GainHandleSizes.GainHandle10, new GainHandleData(_9FrequencyHandle, higherHandleMapping));
            _Matrix.Add(GainHandleSizes.GainHandle9, new GainHandleData(_9FrequencyHandle, _9FrequencyMapping));
            _Matrix.Add(GainHandleSizes.GainHandle8, new GainHandleData(_9FrequencyHandle, _8FrequencyMapping));
            _Matrix.Add(GainHandleSizes.GainHandle7, new GainHandleData(_9FrequencyHandle, _7FrequencyMapping));
            _Matrix.Add(GainHandleSizes.GainHandle6, new GainHandleData(_9FrequencyHandle, _6FrequencyMapping));
            _Matrix.Add(GainHandleSizes.GainHandle4, new GainHandleData(_9FrequencyHandle, _4FrequencyMapping));
            _Matrix.Add(GainHandleSizes.GainHandle3, new GainHandleData(_9FrequencyHandle, _3FrequencyMapping));
            _Matrix.Add(GainHandleSizes.GainHandle2, new GainHandleData(_9FrequencyHandle, _2FrequencyMapping));
        }

        /// <summary>
        /// The method maps selected keys from the seventeen-handle frequency set to lists of
        /// frequencies, such as 1250 to 1000 and 1500, and 5000 to 4000 and 6000.
        /// </summary>
        private static GainHandleMapping GetHigherHandleto9Mapping()
        {
            GainHandleMapping higherHandleMapping = new GainHandleMapping
            {
                Frequencies = HandlesConstants.SeventeenHandleFrequencies
            };
            higherHandleMapping.Grouping.Add(315, new[] { 250.0 });
            higherHandleMapping.Grouping.Add(400, new[] { 500.0 });
            // Keys 630 and 800 share this one array instance, so both map to 750.
            var g = new[] { 750.0 };
            higherHandleMapping.Grouping.Add(630, g);
            higherHandleMapping.Grouping.Add(800, g);
            higherHandleMapping.Grouping.Add(1250, new[] { 1000.0, 1500.0 });
            higherHandleMapping.Grouping.Add(1600, new[] { 1500.0 });
            higherHandleMapping.Grouping.Add(2500, new[] { 2000.0, 3000.0 });
            higherHandleMapping.Grouping.Add(3150, new[] { 3000.0 });
            higherHandleMapping.Grouping.Add(5000, new[] { 4000.0, 6000.0 });
            higherHandleMapping.Grouping.Add(6300, new[] { 6000.0 });
            return higherHandleMapping;
        }
    }
}
