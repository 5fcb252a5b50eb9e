/*
 * Splits one layout item into a list of EnvironmentPreset objects that sit back to back, starting
 * MinimumSize bytes past the item's start. AfterRead cuts the item's bytes into the presets, and
 * FormatCombinedPreset writes them back in the same order. Changing NumberOfPresets throws the old
 * presets away and puts blank ones in their place.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product.Environment
{
    public class CombinedPreset : VariableSizeLayoutItem
    {
        private EnvironmentPreset[] presets;

        public int NumberOfPresets
        {
            get { return numberOfPresets; }
            set
            {
                if (value < 0)
                    throw new System.ArgumentOutOfRangeException("The number of presets must be non-negative");

                // Setting the current count again returns here, so the loaded presets are kept;
                // any other value replaces every preset with a new blank one.
                if (value == numberOfPresets)
                    return;

                numberOfPresets = value;

                InitializeIndividualPresets();
            }
        }

        private int FirstPresetAddress { get { return StartAddress + MinimumSize; } }

        public Preset this[int x]
        {
            // ElementAtOrDefault gives null for an index outside the array instead of throwing.
            get { return presets.ElementAtOrDefault(x); }
        }

        public ReadOnlyCollection<Preset> Presets
        {
            get { return new ReadOnlyCollection<Preset>(presets); }
        }

        public CombinedPreset()
            : base("CombinedPreset", 0, 2884)
        {
            InitializeIndividualPresets();
        }

        public override void AfterRead()
        {
            var restRange = GetRange(0, Size - MinimumSize);
            var readIndex = 0;

            foreach (var preset in presets)
            {
                preset.StartAddress = FirstPresetAddress + readIndex;
                // Each preset reads from where the one before it ended. readIndex then moves on by
                // the size the preset reports, so with sizes 10 and 12 the presets start at
                // offsets 0 and 10.
                preset.Read(restRange.Skip(readIndex).ToArray());
                readIndex += preset.Size;
            }
        }

        public override void BeforeWrite()
        {
            foreach (var preset in presets)
                preset.BeforeWrite();

            base.BeforeWrite();
        }

        public void FormatCombinedPreset()
        {
            // The item is cleared first, then each preset's RawData is written at the running
            // offset. The offsets match the ones AfterRead uses.
            Clear();

            var index = 0;

            foreach (var preset in presets)
            {
                preset.StartAddress = FirstPresetAddress + index;

                preset.BeforeWrite();

                SetRange(index, preset.RawData);

                index += preset.Size;
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor, so a new item gets seven presets.
        /// </summary>
        private int numberOfPresets = 7;

        private void InitializeIndividualPresets()
        {
            presets = new EnvironmentPreset[NumberOfPresets];

            for (var i = 0; i < presets.Length; i++)
                presets[i] = new EnvironmentPreset() { StartAddress = FirstPresetAddress };
        }
    }
}
