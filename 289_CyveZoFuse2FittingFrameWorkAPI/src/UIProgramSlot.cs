/*
 * Holds one program slot for an ear side and slot type. The slot is filled from an IUIProgram by
 * InitializeProperties and resolves its environment description ID through the
 * AvailableEnvironments lookup. Setting EnvironmentId to zero marks the slot as having no program.
 */
using System.Collections.Generic;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	public class UIProgramSlot : IUIProgramSlot
	{
		private short _EnvironmentId;

		public int ProgramDisplayNameLength { get; private set; }

		public string ProgramDisplayName { get; set; }

		public short EnvironmentId
		{
			get => _EnvironmentId;
			set
			{
				// Only a real change to zero clears HasProgramOnSlot. A non-zero ID never sets it
				// back to true; only InitializeProperties does that.
				if (_EnvironmentId == value)
				{
					return;
				}

				_EnvironmentId = value;
				if (_EnvironmentId == 0)
					HasProgramOnSlot = false;
			}
		}

		public string EnvironmentDescriptionStringId { get; set; }

		public Dictionary<short, string> AvailableEnvironments { get; private set; }

		public bool HasProgramOnSlot { get; private set; }

		public int ProgramIndex { get; private set; }

		public EarSide Side { get; }

		public IUIProgram UIProgram { get; private set; }

		public UIProgramSlotType SlotType { get; }

		public bool NeedsToHaveProgramOnOtherSide { get; set; }

		/// <summary>
		/// Side and SlotType are get-only, so this constructor leaves them at their default values.
		/// </summary>
		public UIProgramSlot()
		{
		}

		public UIProgramSlot(EarSide side, UIProgramSlotType slotType)
		{
			Side = side;
			SlotType = slotType;
		}

		/// <summary>
		/// A null program updates only the environments and the index, and earlier program data
		/// stays as it was.
		/// </summary>
		internal void InitializeProperties(IUIProgram program, int programIndex, Dictionary<short, string> availableEnvironments, bool addUiProgram = false)
		{
			AvailableEnvironments = availableEnvironments;
			ProgramIndex = programIndex;
			if (program != null)
			{
				HasProgramOnSlot = true;
				ProgramDisplayNameLength = program.ProgramDisplayNameLength;
				// HasProgramOnSlot is set to true first, so a program whose environment is 0 and
				// differs from the current ID turns it back to false through the setter.
				EnvironmentId = program.EnvironmentId;
				UIProgram = program;
				ProgramDisplayName = program.DisplayName;
			}
		}

		public string GetDisplayNameIdFromEnvironment()
		{
			var environmentDescriptionStringId = string.Empty;
			// Returns an empty string when there is no lookup or the ID is not in it.
			if (AvailableEnvironments != null && AvailableEnvironments.ContainsKey(EnvironmentId))
			{
				environmentDescriptionStringId = AvailableEnvironments[EnvironmentId];
			}

			return environmentDescriptionStringId;
		}

		public override string ToString()
		{
			// For example, a slot without a display name at index 3 gives "NULL|3".
			return $"{ProgramDisplayName ?? "NULL"}|{ProgramIndex}";
		}
	}
}
