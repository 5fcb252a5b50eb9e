using System;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Ratatosk.Product.Environment {
	/// <summary>
	/// Class for managing the build and read/write of the preset for CombinedPreset
	/// </summary>
	public class CombinedPresetHandler : BlackboardComponent {
		/// <summary>
		/// Null when no storage layout is loaded, so callers check this before using it.
		/// </summary>
		private FittingBlock FittingBlock {
			get { return Blackboard.StorageLayout?.FittingBlock; }
		}

		/// <summary>
		/// Takes the first CombinedPreset among the layout items. Null when there is no layout or
		/// no such item.
		/// </summary>
		private CombinedPreset CombinedPreset {
			get { return Blackboard.StorageLayout?.LayoutItems.Values.FirstOrDefault(l => l is CombinedPreset) as CombinedPreset; }
		}

		/// <summary>
		/// Must run after the fitting block is read, because the preset is filled from the fitting
		/// block's data.
		/// </summary>
		[RunAfter("FittingBlockHandler.ReadFittingBlock")]
		public void ReadCombinedPreset(Channel channel) {
			if (channel == null) {
				throw new ArgumentNullException("channel");
			}
			// Both items are needed to copy, so a missing one fails hard instead of leaving the
			// preset half filled.
			if (FittingBlock == null || CombinedPreset == null) {
				throw new ProductException("Missing the fitting block or the combined preset");
			}

			// Fill up the combined preset with the data from the fitting block
			FittingBlock.CopyDataInto(CombinedPreset);
		}

		/// <summary>
		/// Runs before finalizing, so the in-use flags are recorded on the preset table before the
		/// instrument is finalized.
		/// </summary>
		[RunBefore("StartHandler.FinalizeHearingInstrument")]
		public void FormatCombinedPreset() {
			if (CombinedPreset == null) {
				throw new ProductException("Missing the combined preset");
			}

			// Do the housekeeping
			CombinedPreset.FormatCombinedPreset();

			// Now record the IsInUse state on to the PresetTableEntry
			for (int i = 0; i < CombinedPreset.NumberOfPresets; i++) {
				// Only presets reported as in use are marked. Unused ones keep whatever flags they
				// already had.
				if ((bool) Blackboard.Commands["PresetTableHandler.GetInUse"].Invoke(i))
				{
					Blackboard.Commands["PresetTableHandler.SetPresetUsed"].Invoke(i);
					Blackboard.Commands["PresetTableHandler.SetPresetUsedInCopy"].Invoke(i);
				}
			}
		}

		/// <summary>
		/// Must run before the fitting block is written, so the written block carries the preset's
		/// current data.
		/// </summary>
		[RunBefore("FittingBlockHandler.WriteFittingBlock")]
		public void WriteCombinedPreset(Channel channel) {
			if (channel == null) {
				throw new ArgumentNullException("channel");
			}
			if (CombinedPreset == null || FittingBlock == null) {
				throw new ProductException("Missing a combined preset or the fitting block");
			}

			// Fill up the fitting block with the the data from the combined preset
			FittingBlock.CopyDataFrom(CombinedPreset);
		}

		/// <summary>
		/// Returns 0 instead of throwing when there is no combined preset.
		/// </summary>
		public int MaximumNumberOfPresets() {
			if (CombinedPreset == null) {
				return 0;
			}
			return CombinedPreset.NumberOfPresets;
		}
	}
}
