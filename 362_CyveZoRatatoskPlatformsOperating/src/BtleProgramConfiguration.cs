/*
 * Maps per-preset program settings (environment id, input mode and critical algo status) to and
 * from GATT variables, and keeps the GATT feature tables in step with the blackboard. The static
 * encoders and decoders pass each value to BtleProgramGattMapping together with a GATT key, the
 * preset number and the preset limits. A PresetNumber change moves the preset's bits in
 * FittedProgramsBitVector, and it decodes the program from GATT only when EnableInitialize ran
 * before that change. SynchronizeGNStdFeatures turns feature names into command bytes relative to
 * BleCommandOffset and writes them, padded with 0xff, into the per-program and global feature
 * entries.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    using CyveZo.Algorithm.Dooku1;
    using CyveZo.Ratatosk.Product;
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product.Environment;

    /// <summary>
    /// In the GattInputModes default, a mode's position is the byte that EncodeInputMode writes, so
    /// reordering or inserting entries changes the encoded values.
    /// </summary>
    [Property("EnvironmentId", typeof(int),
        DefaultValue = 1,
        IsNotForPreset = true,
        Description = "Description of the environment the program is supposed to be used in")]
    [Property("CriticalAlgoStatus", typeof(short),
        IsVisibleOn = "SoundProcessing",
        IsNotForPreset = true,
        Description = "Bitmask describing the algo status")]
    [Property("GattInputModes", typeof(InputModeType[]), FromConfiguration = true,
        DefaultValue = new[] { InputModeType.TSM_Off, InputModeType.TSM_Normal, InputModeType.TSM_Noise_Front,
            InputModeType.RF_Noise_Front, InputModeType.RF_Opened_Front, InputModeType.TSM_Headset, InputModeType.Software_Testmode,
            InputModeType.Software_TestmodeTSM, InputModeType.Software_Off, InputModeType.Software_AlgoTest, InputModeType.Software_Normal,
            InputModeType.Software_PhoneMic, InputModeType.Software_Partner, InputModeType.Software_OpenEar, InputModeType.Software_Headset,
            InputModeType.Software_Bav, InputModeType.TSM_Bav_Front, InputModeType.Software_Avatest, InputModeType.RF_Opened_Back,
            InputModeType.RF_Opened_Omni, InputModeType.Hearing_Aid_Demo },
        Description = "The names of the input modes that are allowed to be put in the Gatt.")]
    [HasManualStateMaintenance]
    public class BtleProgramConfiguration : BlackboardComponent
    {
        // These keys name the GATT variables. Each encoder and its matching decoder must use the
        // same key.
        private const string EnvironmentIdGattKey = "GNProgramEnvironmentID";
        private const string InputModeGattKey = "GNInputMode";
        private const string GattAlgoKey = "GNCriticalAlgoStatus";
        // EnableInitialize sets this flag. The next PresetNumber trigger reads it and then clears
        // it.
        private bool _mustInitialize;

        // The short is only widened to int, so an id of 3 comes out as 3.
        public static void TransformEnvironment(short currentEnvironmentId, out int environmentId)
        {
            environmentId = currentEnvironmentId;
        }

        // This takes the same key and the same three preset arguments as EncodeEnvironmentId, so a
        // decoded value is read from where the encoder wrote it.
        [PropertyDecoder("EnvironmentId")]
        [PropertyDecoderDependencies(new[] { "PresetNumber", "MaximumNumberOfNormalPresets", "MaximumNumberOfAutoPresets" })]
        public static int? DecodeEnvironmentId(ReadOnlyCollection<GattVariable> vars,
                                    short presetNumber, int maximumNumberOfNormalPresets, int maximumNumberOfAutoPresets)
        {
            return BtleProgramGattMapping.DecodeFromByteArray(
                vars,
                EnvironmentIdGattKey,
                presetNumber,
                maximumNumberOfNormalPresets,
                maximumNumberOfAutoPresets);
        }

        [PropertyEncoder(new[] { "EnvironmentId", "PresetNumber", "MaximumNumberOfNormalPresets", "MaximumNumberOfAutoPresets" })]
        public static IEnumerable<GattVariable> EncodeEnvironmentId(int environmentId,
                                    short presetNumber, int maximumNumberOfNormalPresets, int maximumNumberOfAutoPresets)
        {
            return BtleProgramGattMapping.EncodeIntoByteArray(
                environmentId,
                EnvironmentIdGattKey,
                presetNumber,
                maximumNumberOfNormalPresets,
                maximumNumberOfAutoPresets);
        }

        [PropertyEncoder(new[] { "InputMode", "PresetNumber", "MaximumNumberOfNormalPresets", "GattInputModes" })]
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public static IEnumerable<GattVariable> EncodeInputMode(string inputMode,
                                                                short presetNumber,
                                                                int maximumNumberOfNormalPresets,
                                                                InputModeType[] gattInputModes)
        {
            // A negative preset number produces no GATT variables at all.
            if (presetNumber < 0)
            {
                yield break;
            }

            // 0xff is written when the converted mode is not in gattInputModes or the list is
            // null. For example, TSM_Normal with the default list gives index 1, and a mode that
            // is not listed gives 0xff.
            byte inputModeIndex = 0xff;
            var converted = InputModeTypeConverter.ConvertToInputMode(inputMode);
            if (gattInputModes != null && gattInputModes.Contains(converted))
            {
                // Array.IndexOf returns the first match, so if the list has duplicates, the
                // earliest position is encoded.
                inputModeIndex = (byte)Array.IndexOf(gattInputModes, converted);
            }

            // Unlike the environment id, only the normal-preset limit is passed on here.
            foreach (var gattVariable in BtleProgramGattMapping.EncodeIntoByteArray(inputModeIndex,
                                                                                    InputModeGattKey,
                                                                                    presetNumber,
                                                                                    maximumNumberOfNormalPresets))
            {
                yield return gattVariable;
            }
        }

        [PropertyEncoder(new[] { "CriticalAlgoStatus", "PresetNumber", "MaximumNumberOfNormalPresets" })]
        public static IEnumerable<GattVariable> CriticalAlgoEncoder(short criticalAlgo,
                                                                    short presetNumber,
                                                                    int maximumNumberOfNormalPresets)
        {
            // The status is passed to the mapping helper as a short, under its own key.
            return BtleProgramGattMapping.EncodeIntoByteArray(criticalAlgo,
                                                              GattAlgoKey,
                                                              presetNumber,
                                                              maximumNumberOfNormalPresets);
        }


        [PropertyDecoder("CriticalAlgoStatus")]
        [PropertyDecoderDependencies(new[] { "PresetNumber", "MaximumNumberOfNormalPresets" })]
        public static Int16? CriticalAlgoDecoder(ReadOnlyCollection<GattVariable> stream,
                                                 short presetNumber,
                                                 int maximumNumberOfNormalPresets)
        {
            // This mirrors CriticalAlgoEncoder with the same key and preset arguments.
            return BtleProgramGattMapping.DecodeFromByteArray(stream,
                                                              GattAlgoKey,
                                                              presetNumber,
                                                              maximumNumberOfNormalPresets);
        }

        [RunAfter("PresetHandler.ReadFromPreset")]
        public void ReadProgramFromGatt()
        {
            // Only the first GattVariableSynchronizer registered on the blackboard is used. If
            // there is none, nothing is decoded.
            var gattVariableSynchronizer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is GattVariableSynchronizer) as GattVariableSynchronizer;
            if (gattVariableSynchronizer != null)
            {
                gattVariableSynchronizer.DecodeProgramFromGatt();
            }
        }

        [RunAfter("PresetHandler.InitializePreset")]
        public void EnableInitialize()
        {
            // This only arms the flag. The decode itself happens on the next PresetNumber trigger.
            _mustInitialize = true;
        }

        [Trigger("PresetNumber")]
        public void TriggerCommand(short presetNumber)
        {
            // The previous preset's bits are cleared first, so only the current preset stays
            // marked.
            if (_oldPresetNumber != -1)
            {
                SetBitFlag(_oldPresetNumber, false);
            }

            // A preset number of -1 is not recorded. The old preset stays remembered, and its bits
            // are cleared again on the next trigger.
            if (presetNumber > -1)
            {
                _oldPresetNumber = presetNumber;
                SetBitFlag(_oldPresetNumber, true);
            }

            if (presetNumber != -1 && _mustInitialize)
            {
                ReadProgramFromGatt();
            }

            // The flag is reset on every trigger, even when no read took place, so an initialize
            // request only affects the very next preset change.
            _mustInitialize = false;
        }

        private void SetBitFlag(short index, bool value)
        {
            var vector = (BitVector32)Blackboard.Properties["FittedProgramsBitVector"].Value;
            var maximumNumberOfNormalPresets = (int)Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
            // The helper's result holds the count as its first element and the start index as its
            // last. An empty result means the preset has no slot, and nothing changes.
            var countAndStartIndex = BtleProgramGattMapping.GetCountAndStartIndex(index, maximumNumberOfNormalPresets).ToArray();
            if (!countAndStartIndex.Any())
            {
                return;
            }

            var count = countAndStartIndex.First();
            var startIndex = countAndStartIndex.Last();
            for (int i = 0; i < count; i++)
            {
                // CreateMask() returns 1, so with count 2 and start index 4, the masks are 1 << 4
                // (16) and 1 << 5 (32), and both bits are set to value.
                vector[BitVector32.CreateMask() << (startIndex + i)] = value;
            }

            // BitVector32 is a struct, so the changed copy must be stored back, or the update is
            // lost.
            Blackboard.Properties["FittedProgramsBitVector"].Value = vector;
        }

        [PropertyEncoder(new[] { "BleCommandOffset", "MaximumCommandId", "BleFeaturesAreAllowed" })]
        public static GattVariable EncodeBleCommand(short cmdOffset, short maxCmdId, bool areBleFeaturesAllowed)
        {
            // When BLE features are not allowed, the offset becomes -1 and the maximum command id
            // becomes 0.
            cmdOffset = areBleFeaturesAllowed ? cmdOffset : (short)-1;
            maxCmdId = areBleFeaturesAllowed ? maxCmdId : (short)0;
            // This gives four bytes: the offset first, then the maximum command id, each as 2
            // bytes in BitConverter's machine byte order.
            return new GattVariable(StdFeatureOffset, BitConverter.GetBytes(cmdOffset).Concat(BitConverter.GetBytes(maxCmdId)).ToArray(), 0);
        }

        public void SynchronizeGNStdFeatures()
        {
            // Only a GATT database that is part of the fitting block is updated.
            var gattDatabase = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
            if (gattDatabase == null)
            {
                return;
            }

            var gnprog = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer) as DspCommandSynchronizer;
            // Without BLE commands, no names can be translated, so both feature entries are left
            // unchanged.
            if (gnprog == null || gnprog.BleCommands == null || !gnprog.BleCommands.Any())
            {
                return;
            }

            // The per-program entry is written first. The global entry is written only for preset
            // 0.
            SynchronizeProgramStdFeatures(gnprog.BleCommands, gattDatabase);
            SynchronizeGlobalStdFeatures(gnprog.BleCommands, gattDatabase);
        }

        private void SynchronizeGlobalStdFeatures(IReadOnlyDictionary<string, short> bleCommands, GattDatabaseLayoutItem gattDatabase)
        {
            // The global feature mask is written only while preset 0 is selected.
            if ((short)Blackboard.Properties["PresetNumber"].Value != 0)
            {
                return;
            }

            var globalFeatures = Blackboard.Properties["GlobalBleFeatures"].Value as string[];
            if (globalFeatures == null)
            {
                return;
            }

            var globalFeatureEntryBytes = GetBleCommands(globalFeatures, bleCommands).ToArray();

            var comfortable = gattDatabase.Entries.FirstOrDefault(e => e.Name == "GNGlobalStdFeature");
            if (comfortable == null)
            {
                return;
            }

            // The mask is padded with 0xff and cut to the entry size. With size 8 and 3 command
            // bytes, it holds the 3 bytes plus five 0xff. With 10 command bytes, only the first 8
            // are kept.
            var numberOfUnusedBytes = Math.Max(comfortable.Size - globalFeatureEntryBytes.Length, 0);
            var comfortableFeatureMask = globalFeatureEntryBytes.Concat(Enumerable.Repeat((byte)0xff, numberOfUnusedBytes)).Take(comfortable.Size).ToArray();

            comfortable.Value = comfortableFeatureMask;
        }

        private void SynchronizeProgramStdFeatures(IReadOnlyDictionary<string, short> bleCommands, GattDatabaseLayoutItem gattDatabase)
        {
            var environmentId = (int)Blackboard.Properties["EnvironmentId"].Value;
            var brand = Blackboard.Properties["Brand"].Value as string;
            var featuresMapping = Blackboard.Properties["StdFeaturesMapping"].Value as Dictionary<string, Dictionary<string, string[]>>;
            // A missing or empty brand-to-environment mapping leaves GNStdFeatures unchanged.
            if (featuresMapping == null || !featuresMapping.Any())
            {
                return;
            }

            var index = (short)Blackboard.Properties["PresetNumber"].Value;
            var maximumNumberOfNormalPresets = (int)Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
            // This uses the same slot calculation as SetBitFlag, so the feature rows line up with
            // the preset's bits.
            var countAndStartIndex = BtleProgramGattMapping.GetCountAndStartIndex(index, maximumNumberOfNormalPresets).ToArray();
            if (!countAndStartIndex.Any())
            {
                return;
            }

            var count = countAndStartIndex.First();
            var startIndex = countAndStartIndex.Last();
            var stdFeature = gattDatabase.Entries.FirstOrDefault(e => e.Name == "GNStdFeatures");
            if (stdFeature == null)
            {
                return;
            }

            var stdFeatureEntryBytes = GetBleCommands(GetStdFeatures(brand, environmentId, featuresMapping), bleCommands).ToArray();
            var numberOfUnusedBytes = Math.Max(stdFeature.Size - stdFeatureEntryBytes.Length, 0);
            var stdFeatures = stdFeatureEntryBytes.Concat(Enumerable.Repeat((byte)0xff, numberOfUnusedBytes)).Take(stdFeature.Size).ToArray();

            // The entry holds a 2D byte array. It is turned into rows so that the preset's whole
            // rows can be replaced, and then it is turned back.
            var values = ArrayHelper.ToJaggedArray(stdFeature.Value as byte[,]);
            for (int i = 0; i < count; i++)
            {
                var j = startIndex + i;
                // Rows past the end of the table are skipped instead of growing the table.
                if (j >= values.Length)
                {
                    break;
                }

                values.SetValue(stdFeatures, j);
            }

            stdFeature.Value = ArrayHelper.To2dArray(values);
        }

        private IEnumerable<string> GetStdFeatures(string brand, int environmentId, IReadOnlyDictionary<string, Dictionary<string, string[]>> stdFeatureMappings)
        {
            // Brands without their own mapping fall back to the "CyveZo" entry, which must then
            // exist or the lookup below throws.
            if (!stdFeatureMappings.ContainsKey(brand))
            {
                brand = "CyveZo";
            }

            var mapping = stdFeatureMappings[brand];

            // If there is no environment list, or no mapping entry for the environment's name, the
            // result is empty, and the entry then becomes all 0xff after padding.
            var environments = Blackboard.Properties["Environments"].Value as CyveZo.Ratatosk.Product.Environment.Environment[];
            if (environments == null)
            {
                return Enumerable.Empty<string>();
            }

            // When several environments share the id, the first one's name is used.
            var environmentName = environments.Where(e => e.EnvId == environmentId).Select(e => e.Name).FirstOrDefault();
            if (environmentName == null || !mapping.ContainsKey(environmentName))
            {
                return Enumerable.Empty<string>();
            }

            var result = mapping[environmentName];

            return result;
        }

        private IEnumerable<byte> GetBleCommands(IEnumerable<string> features, IReadOnlyDictionary<string, short> bleCommands)
        {
            // When BLE features are not allowed, nothing is yielded, so the callers write masks of
            // all 0xff. The check runs lazily, when the callers enumerate with ToArray.
            if (!(bool)Blackboard.Properties["BleFeaturesAreAllowed"].Value)
            {
                yield break;
            }

            var cmdOffset = (short)Blackboard.Properties["BleCommandOffset"].Value;

            foreach (var name in features)
            {
                // Each byte is the command id relative to the offset. For example, command 0x125
                // with offset 0x120 gives 5. The cast keeps only the low 8 bits.
                yield return (byte)(bleCommands[name] - cmdOffset);
            }
        }

        // This is the key of the GATT variable that EncodeBleCommand builds.
        private const string StdFeatureOffset = "GNStdFeatureOffset";
        // -1 means that no preset's bits have been set yet, so the first trigger has nothing to
        // clear.
        private short _oldPresetNumber = -1;
    }
}
