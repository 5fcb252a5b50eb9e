/*
 * Maps program settings (environment id, input mode, critical algo status and BLE command offset)
 * to and from GATT variables, with BtleProgramGattMapping deciding where each preset's data sits.
 * When PresetNumber changes, the bits of the previous preset are cleared in the
 * FittedProgramsBitVector property and the new preset's bits are set. If a preset initialization
 * ran just before that change, the program is then re-read from GATT. SynchronizeGNStdFeatures
 * turns standard-feature names into command bytes relative to the BLE command offset. It writes
 * them, padded with 255, into the per-program and global entries of the fitting-block GATT
 * database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;
using CyveZo.Ratatosk.Product.Specialized;
using Environment = CyveZo.Ratatosk.Product.Environment.Environment;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
	[Property("EnvironmentId", typeof(Int32), DefaultValue = 1, IsNotForPreset = true, Description = "Description of the environment the program is supposed to be used in")]
	[Property("CriticalAlgoStatus", typeof(Int16), IsVisibleOn="SoundProcessing", IsNotForPreset = true, Description = "Bitmask describing the algo status")]
	[HasManualStateMaintenance]
	public class BtleProgramConfiguration : BlackboardComponent
	{
		private const string EnvironmentIdGattKey = "GNProgramEnvironmentID";
		private const string InputModeGattKey = "GNInputMode";
		private const string GattAlgoKey = "GNCriticalAlgoStatus";
		/// <summary>
		/// Set by EnableInitialize after PresetHandler.InitializePreset; the next TriggerCommand
		/// reads it and then clears it.
		/// </summary>
		private bool _mustInitialize;

		/// <summary>
		/// Only widens the Int16 to Int32; the value is unchanged.
		/// </summary>
		public static void TransformEnvironment(Int16 currentEnvironmentId, out Int32 environmentId)
		{
			environmentId = currentEnvironmentId;
		}

		[PropertyEncoder(new string[] { "EnvironmentId", "PresetNumber", "MaximumNumberOfNormalPresets", "MaximumNumberOfAutoPresets"})]
		public static IEnumerable<GattVariable>
			EncodeEnvironmentId(Int32 environmentId, Int16 presetNumber, Int32 maximumNumberOfNormalPresets, Int32 maximumNumberOfAutoPresets)
		{
			// Unlike the input mode and algo status encoders, this one also passes the auto preset
			// maximum to the mapping.
			return BtleProgramGattMapping.EncodeIntoByteArray(environmentId, EnvironmentIdGattKey, presetNumber, maximumNumberOfNormalPresets, maximumNumberOfAutoPresets);
		}

		[PropertyDecoder("EnvironmentId"), PropertyDecoderDependencies("PresetNumber", "MaximumNumberOfNormalPresets", "MaximumNumberOfAutoPresets")]
		public static Int32? DecodeEnvironmentId(ReadOnlyCollection<GattVariable> vars, Int16 presetNumber, Int32 maximumNumberOfNormalPresets, Int32 maximumNumberOfAutoPresets)
		{
			return BtleProgramGattMapping.DecodeFromByteArray<Int32>(vars, EnvironmentIdGattKey, presetNumber, maximumNumberOfNormalPresets, maximumNumberOfAutoPresets);
		}

		[PropertyEncoder(new string[] { "InputMode", "PresetNumber", "MaximumNumberOfNormalPresets" })]
		public static IEnumerable<GattVariable> EncodeInputMode(string inputMode, Int16 presetNumber, Int32 maximumNumberOfNormalPresets)
		{
			// A negative preset number produces an empty sequence, and the input mode string is
			// then never converted.
			if (presetNumber < 0)
			{
				yield break;
			}
			var mode = InputModeTypeConverter.ConvertToInputMode(inputMode);

			// The converted mode is narrowed to a byte before encoding.
			var modeEncoded = BtleProgramGattMapping.EncodeIntoByteArray((byte)mode, InputModeGattKey, presetNumber, maximumNumberOfNormalPresets);
			foreach (var data in modeEncoded)
			{
				yield return data;
			}
		}

		[PropertyEncoder(new string[] { "CriticalAlgoStatus", "PresetNumber", "MaximumNumberOfNormalPresets" })]
		public static IEnumerable<GattVariable> CriticalAlgoEncoder(Int16 criticalAlgo, Int16 presetNumber, Int32 maximumNumberOfNormalPresets)
		{
			return BtleProgramGattMapping.EncodeIntoByteArray(criticalAlgo, GattAlgoKey, presetNumber, maximumNumberOfNormalPresets);
		}

		[PropertyDecoder("CriticalAlgoStatus"), PropertyDecoderDependencies("PresetNumber", "MaximumNumberOfNormalPresets")]
		public static Int16? CriticalAlgoDecoder(ReadOnlyCollection<GattVariable> stream, Int16 presetNumber, Int32 maximumNumberOfNormalPresets)
		{
			return BtleProgramGattMapping.DecodeFromByteArray<Int16>(stream, GattAlgoKey, presetNumber, maximumNumberOfNormalPresets);
		}

		[RunAfter("PresetHandler.ReadFromPreset")]
		public void ReadProgramFromGatt()
		{
			// Only the first registered GattVariableSynchronizer is used; if there is none,
			// nothing is read.
			var sync = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is GattVariableSynchronizer) as GattVariableSynchronizer;
			if (sync != null)
			{
				sync.DecodeProgramFromGatt();
			}
		}

		[RunAfter("PresetHandler.InitializePreset")]
		public void EnableInitialize()
		{
			_mustInitialize = true;
		}

		/// <summary>
		/// A value of -1 means no preset's bits have been set yet.
		/// </summary>
		private short _oldPresetNumber = -1;

		[Trigger("PresetNumber")]
		public void TriggerCommand(Int16 presetNumber)
		{
			// The old bits are cleared before the new ones are set, so re-selecting the same
			// preset leaves its bits set. For example, going from 2 to 3 clears preset 2's bits
			// and sets preset 3's.
			if (_oldPresetNumber != -1)
			{
				SetBitFlag(_oldPresetNumber, false);
			}
			if (presetNumber > -1)
			{
				_oldPresetNumber = presetNumber;
				SetBitFlag(_oldPresetNumber, true);
			}
			//If we access 5,6... without first initializing we should read from gatt
			if (presetNumber != -1 && _mustInitialize)
			{
				ReadProgramFromGatt();
			}
			_mustInitialize = false;
		}

		private void SetBitFlag(Int16 index, bool value)
		{
			// BitVector32 is a struct, so the edited copy must be written back to the property at
			// the end of this method.
			var fittedPrograms = (BitVector32)Blackboard.Properties["FittedProgramsBitVector"].Value;
			var normalPresetCount = (int)Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
			// The mapping returns the slot count first and the start index last; an empty result
			// means the preset has no slots, and nothing changes.
			var indices = BtleProgramGattMapping.GetCountAndStartIndex(index, normalPresetCount).ToArray();
			if (!indices.Any())
			{
				return;
			}
			var count = indices.First();
			var startIndex = indices.Last();
			for (var j = 0; j < count; j++)
			{
				// CreateMask() is 1, so this builds the mask for bit startIndex + j. With start 4
				// and count 2, the masks are 16 and 32.
				var mask = BitVector32.CreateMask() << (startIndex + j);
				fittedPrograms[mask] = value;
			}
			Blackboard.Properties["FittedProgramsBitVector"].Value = fittedPrograms;
		}

		#region Ble features

		private const string StdFeatureOffset = "GNStdFeatureOffset";

		[PropertyEncoder(new string[] { "BleCommandOffset", "MaximumCommandId", "BleFeaturesAreAllowed" })]
		public static GattVariable EncodeBleCommand(Int16 cmdOffset, Int16 maxCmdId, Boolean areBleFeaturesAllowed)
		{
			// When BLE features are not allowed, the device receives offset -1 and a maximum
			// command id of 0.
			cmdOffset = areBleFeaturesAllowed ? cmdOffset : (short)-1;
			maxCmdId = areBleFeaturesAllowed ? maxCmdId : (short)0;
			// The value is two bytes of offset followed by two bytes of maximum id, in
			// BitConverter's byte order. On a little-endian machine, offset 100 and maximum 20
			// give 100,0,20,0.
			return new GattVariable(
				StdFeatureOffset,
				BitConverter.GetBytes(cmdOffset).Concat(BitConverter.GetBytes(maxCmdId)).ToArray(),
				0);
		}

		public void SynchronizeGNStdFeatures()
		{
			// Only a GATT database that lies in the fitting block is updated.
			var gattDatabase = Blackboard.StorageLayout.LayoutItems.Values
				.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
			if (gattDatabase == null)
			{
				return;
			}

			var synchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer) as DspCommandSynchronizer;
			// Without any BLE commands there is nothing to translate, so neither entry is touched.
			if (synchronizer == null || synchronizer.BleCommands == null || !synchronizer.BleCommands.Any())
			{
				return;
			}
			SynchronizeProgramStdFeatures(synchronizer.BleCommands, gattDatabase);
			SynchronizeGlobalStdFeatures(synchronizer.BleCommands, gattDatabase);
		}

		private void SynchronizeGlobalStdFeatures(IReadOnlyDictionary<string, Int16> bleCommands, GattDatabaseLayoutItem gattDatabase)
		{
			var presetNumber = (Int16)Blackboard.Properties["PresetNumber"].Value;
			// Global features are written only while preset 0 is active.
			if (presetNumber != 0)
			{
				return;
			}
			var globalBleFeatures = Blackboard.Properties["GlobalBleFeatures"].Value as string[];
			if (globalBleFeatures == null)
			{
				return;
			}
			var bytes = GetBleCommands(globalBleFeatures, bleCommands).ToArray();
			var gattEntry = gattDatabase.Entries.FirstOrDefault(e => e.Name == "GNGlobalStdFeature");
			if (gattEntry == null)
			{
				// Old firmware doesn't have this variable - return
				return;
			}
			// The bytes are padded with 255 up to the entry size, and anything longer is cut off.
			// With size 8, three bytes gain five 255s, and ten bytes keep only the first eight.
			var padSize = Math.Max(gattEntry.Size - bytes.Length, 0);
			var bytesToSet = bytes.Concat(Enumerable.Repeat((byte)255, padSize)).Take(gattEntry.Size).ToArray();
			gattEntry.Value = bytesToSet;
		}

		private void SynchronizeProgramStdFeatures(IReadOnlyDictionary<string, Int16> bleCommands, GattDatabaseLayoutItem gattDatabase)
		{
			var envId = (Int32)Blackboard.Properties["EnvironmentId"].Value;
			var brand = Blackboard.Properties["Brand"].Value as string;
			var mappings = Blackboard.Properties["StdFeaturesMapping"].Value as Dictionary<string, Dictionary<string, string[]>>;
			if (mappings == null || !mappings.Any())
			{
				return;
			}

			var presetNumber = (Int16)Blackboard.Properties["PresetNumber"].Value;
			var normalPresetCount = (int)Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
			// The same slot lookup as SetBitFlag decides which rows of the entry belong to the
			// current preset.
			var indices = BtleProgramGattMapping.GetCountAndStartIndex(presetNumber, normalPresetCount).ToArray();
			if (!indices.Any())
			{
				return;
			}
			var count = indices.First();
			var startIndex = indices.Last();


			var gattEntry = gattDatabase.Entries.FirstOrDefault(e => e.Name == "GNStdFeatures");
			if (gattEntry == null)
			{
				// Old firmware doesn't have this variable - return
				return;
			}
			var bytes = GetBleCommands(GetStdFeatures(brand, envId, mappings), bleCommands).ToArray();
			var padSize = Math.Max(gattEntry.Size - bytes.Length, 0);
			var bytesToSet = bytes.Concat(Enumerable.Repeat((byte)255, padSize)).Take(gattEntry.Size).ToArray();
			// The entry holds a 2D byte array with one row per slot. It is converted to a jagged
			// array so whole rows can be replaced, then converted back.
			var newValue = gattEntry.Value as byte[,];
			var allBytes = ArrayHelper.ToJaggedArray(newValue);
			for (var i = 0; i < count; i++)
			{
				var fieldIndex = startIndex + i;
				// Slots past the last row are skipped rather than written.
				if (fieldIndex >= allBytes.Length)
				{
					break;
				}
				allBytes.SetValue(bytesToSet, fieldIndex);
			}
			gattEntry.Value = ArrayHelper.To2dArray(allBytes);
		}

		private IEnumerable<string> GetStdFeatures(string brand, Int32 environmentId, IReadOnlyDictionary<string, Dictionary<string, string[]>> stdFeatureMappings)
		{
			// Brands without their own mapping fall back to the "CyveZo" mapping, which must
			// then be present or the lookup throws.
			if (!stdFeatureMappings.ContainsKey(brand))
			{
				brand = "CyveZo";
			}
			var mappings = stdFeatureMappings[brand];
			var environments = Blackboard.Properties["Environments"].Value as Environment[];
			if (environments == null)
			{
				return Enumerable.Empty<string>();
			}
			// The name of the first environment whose EnvId matches is used as the key into the
			// brand's mapping.
			var environment = environments.Where(e => e.EnvId == environmentId).Select(e => e.Name).FirstOrDefault();
			if (environment == null || !mappings.ContainsKey(environment))
			{
				return Enumerable.Empty<string>();
			}
			return mappings[environment];
		}

		private IEnumerable<byte> GetBleCommands(IEnumerable<string> features, IReadOnlyDictionary<string, Int16> bleCommands)
		{
			// Because this is an iterator, these properties are read only when the caller
			// enumerates the result; here that happens through ToArray.
			var areBleFeaturesAllowed = (bool)Blackboard.Properties["BleFeaturesAreAllowed"].Value;
			if (!areBleFeaturesAllowed)
			{
				yield break;
			}
			var cmdOffset = (short)Blackboard.Properties["BleCommandOffset"].Value;
			foreach (var feature in features)
			{
				// Each feature name must exist in bleCommands, or the lookup throws. The byte is
				// the command id minus the offset, keeping the low 8 bits; command 130 with offset
				// 100 gives 30.
				yield return (byte)(bleCommands[feature] - cmdOffset);
			}
		}


		#endregion
	}
}
