/*
 * A blackboard component that converts per-program values to and from GATT variables through
 * BtleProgramGattMapping: environment id, input mode, critical algo status and the BLE command
 * offset. The preset number and the preset maximums passed with each value select its slot. When
 * PresetNumber changes, TriggerCommand moves the FittedProgramsBitVector bits from the previous
 * preset to the new one. If EnableInitialize ran since the last trigger, it then decodes the
 * program back from the GATT synchronizer. SynchronizeGNStdFeatures writes BLE command bytes,
 * relative to BleCommandOffset and padded with 0xFF, into the current program's GNStdFeatures
 * rows, and for preset 0 also into GNGlobalStdFeature.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PropertyAttribute = Product.PropertyAttribute;

    /// <summary>
    /// The order of the GattInputModes array decides the byte that EncodeInputMode writes for each
    /// mode, so reordering or inserting names changes the encoded values of existing modes.
    /// </summary>
    [Product.PropertyAttribute("EnvironmentId", typeof (int), DefaultValue = 1, IsNotForPreset = true, Description = "Description of the environment the program is supposed to be used in")]
    [Product.PropertyAttribute("CriticalAlgoStatus", typeof (short), IsVisibleOn = "SoundProcessing", IsNotForPreset = true, Description = "Bitmask describing the algo status")]
    [Product.PropertyAttribute("GattInputModes", typeof(string[]), FromConfiguration = true, DefaultValue = new[] { "Bass3Monitor", "Bass3Focus", "TelecoilUnequalized", "Mic2", "Mic2Unequalized", "DAIUnequalized", "DAIMic1", "ExternalStreamingMic1", "Omni", "TelecoilMic1", "AdaptiveDirectionality", "AdaptiveDirectionalitySoftSwitching", "Bass2Monitor", "Bass2FocusHyperCardiod"}, Description = "The names of the input modes that are allowed to be put in the Gatt.")]
    [Product.HasManualStateMaintenance]
    public class BtleProgramConfiguration : Product.BlackboardComponent
    {
        // The encoder and decoder of a value must use the same key so the decoder reads the bytes
        // the encoder wrote.
        private const string EnvironmentIdGattKey = "GNProgramEnvironmentID";
        private const string InputModeGattKey = "GNInputMode";
        private const string GattAlgoKey = "GNCriticalAlgoStatus";
        // -1 means no preset has had its bits set yet, so the first trigger has nothing to clear.
        private short oldPresetNumber = -1;
        // Set by EnableInitialize and cleared at the end of every TriggerCommand, so one
        // initialization allows at most one GATT read, on the next preset trigger.
        private bool mustInitialize = false;

        public static void TransformEnvironment(short currentEnvironmentId, out int environmentId)
        {
            // Only widens the short to an int; the value is unchanged.
            environmentId = currentEnvironmentId;
        }

        [Product.PropertyEncoder("EnvironmentId", "PresetNumber", "MaximumNumberOfNormalPresets", "MaximumNumberOfAutoPresets")]
        public static IEnumerable<Product.GattVariable> EncodeEnvironmentId(int environmentId, short presetNumber, int maximumNumberOfNormalPresets, int maximumNumberOfAutoPresets)
        {
            // Unlike the input mode and algo encoders, this one also passes the auto preset
            // maximum to the mapping.
            return Product.BtleProgramGattMapping.EncodeIntoByteArray(environmentId, EnvironmentIdGattKey, presetNumber, maximumNumberOfNormalPresets, maximumNumberOfAutoPresets);
        }

        [Product.PropertyDecoder("EnvironmentId")]
        [Product.PropertyDecoderDependencies("PresetNumber", "MaximumNumberOfNormalPresets", "MaximumNumberOfAutoPresets")]
        public static int? DecodeEnvironmentId(ReadOnlyCollection<Product.GattVariable> vars, short presetNumber, int maximumNumberOfNormalPresets, int maximumNumberOfAutoPresets)
        {
            // Must get the same preset number and maximums as EncodeEnvironmentId, or it looks in
            // a different slot from the one that was written.
            return Product.BtleProgramGattMapping.DecodeFromByteArray(vars, EnvironmentIdGattKey, presetNumber, maximumNumberOfNormalPresets, maximumNumberOfAutoPresets);
        }

        [Product.PropertyEncoder("InputMode", "PresetNumber", "MaximumNumberOfNormalPresets", "GattInputModes")]
        public static IEnumerable<Product.GattVariable> EncodeInputMode(string inputMode, short presetNumber, int maximumNumberOfNormalPresets, string[] gattInputModes)
        {
            // A negative preset number produces no GATT variables at all.
            if (presetNumber < 0)
                yield break;
            // 255 is written when the mode is not in the allowed list or the list is null.
            var index = (byte) 255;
            if (gattInputModes != null && gattInputModes.Contains(inputMode))
            {
                // The index is the mode's position in the list: with the default list, "Mic2"
                // encodes as 3.
                index = (byte) Array.IndexOf(gattInputModes, inputMode);
            }

            // Only the normal preset maximum is passed here, so input modes map only into normal
            // preset slots.
            foreach (var gattVariable in Product.BtleProgramGattMapping.EncodeIntoByteArray(index, InputModeGattKey, presetNumber, maximumNumberOfNormalPresets))
            {
                yield return gattVariable;
            }
        }

        [Product.PropertyEncoder("CriticalAlgoStatus", "PresetNumber", "MaximumNumberOfNormalPresets")]
        public static IEnumerable<Product.GattVariable> CriticalAlgoEncoder(short criticalAlgo, short presetNumber, int maximumNumberOfNormalPresets)
        {
            return Product.BtleProgramGattMapping.EncodeIntoByteArray(criticalAlgo, GattAlgoKey, presetNumber, maximumNumberOfNormalPresets);
        }

        [Product.PropertyDecoder("CriticalAlgoStatus")]
        [Product.PropertyDecoderDependencies("PresetNumber", "MaximumNumberOfNormalPresets")]

        public static short? CriticalAlgoDecoder(ReadOnlyCollection<Product.GattVariable> stream, short presetNumber, int maximumNumberOfNormalPresets)
        {

           return Product.BtleProgramGattMapping.DecodeFromByteArray(stream, GattAlgoKey, presetNumber, maximumNumberOfNormalPresets);
        }

        [Product.RunAfter("PresetHandler.ReadFromPreset")]
        public void ReadProgramFromGatt()
        {
            // Only the first GattVariableSynchronizer is used; with none registered the read is
            // skipped through the null-conditional call.
            var sync = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is Product.GattVariableSynchronizer) as Product.GattVariableSynchronizer;
            sync?.DecodeProgramFromGatt();
        }

        [Product.RunAfter("PresetHandler.InitializePreset")]
        public void EnableInitialize()
        {
            this.mustInitialize = true;
        }

        [Product.Trigger("PresetNumber")]
        public void TriggerCommand(short presetNumber)
        {
            // The previous preset's bits are cleared first, so after a switch from preset 2 to
            // preset 5 only preset 5's range stays set.
            if (oldPresetNumber != -1)
            {
                SetBitFlag(oldPresetNumber, false);
            }

            // Negative preset numbers clear the old bits without setting new ones, and
            // oldPresetNumber keeps the last valid preset.
            if (presetNumber > -1)
            {
                oldPresetNumber = presetNumber;
                SetBitFlag(oldPresetNumber, true);
            }

            // The read happens only when initialization armed it and the preset is not -1.
            if (presetNumber != -1 && this.mustInitialize)
            {
                ReadProgramFromGatt();
            }

            // The arm is consumed even when no read took place.
            this.mustInitialize = false;
        }

        private void SetBitFlag(short index, bool value)
        {
            // Without a FittedProgramsBitVector property the method does nothing.
            var prop = Blackboard.Properties.Values.Where(p => p.Name == "FittedProgramsBitVector").FirstOrDefault();
            if (prop != null)
            {
                var vector = prop.Value as bool[];
                var presetnums = (int) Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
                // GetCountAndStartIndex yields the count first and the start index last; an empty
                // result means the preset has no slot.
                var startIndex = Product.BtleProgramGattMapping.GetCountAndStartIndex(index, presetnums).ToArray();
                if (!startIndex.Any())
                    return;
                var count = startIndex.First();
                var start = startIndex.Last();
                // Ranges that would fall outside the vector are skipped rather than partly
                // written.
                if (count < 0 || start < 0 || start >= vector.Length || start + count > vector.Length)
                    return;
                for (var i = 0; i < count; i++)
                {
                    vector[start + i] = value;
                }

                // The modified array is assigned back so the change goes through the property's
                // setter.
                Blackboard.Properties["FittedProgramsBitVector"].Value = vector;
            }
        }

        private const string StdFeatureOffset = "GNStdFeatureOffset";

        [Product.PropertyEncoder("BleCommandOffset", "MaximumCommandId", "BleFeaturesAreAllowed")]
        public static Product.GattVariable EncodeBleCommand(short cmdOffset, short maxCmdId, bool areBleFeaturesAllowed)
        {
            // When BLE features are not allowed, offset -1 and maximum 0 are encoded whatever the
            // inputs were.
            cmdOffset = areBleFeaturesAllowed ? cmdOffset : (short)-1;
            maxCmdId = areBleFeaturesAllowed ? maxCmdId : (short)0;
            // Four bytes: the offset, then the maximum, each in BitConverter's machine order, so
            // on a little-endian machine offset 100 and maximum 120 give 64 00 78 00.
            return new Product.GattVariable(StdFeatureOffset, BitConverter.GetBytes(cmdOffset).Concat(BitConverter.GetBytes(maxCmdId)).ToArray(), 0);
        }

        public void SynchronizeGNStdFeatures()
        {
            // Only a GATT layout item inside the fitting block is updated; without one nothing is
            // synchronized.
            var gatt = Blackboard.StorageLayout.LayoutItems.Values.Where(l => l is Product.GattDatabaseLayoutItem && l.IsInFittingBlock).FirstOrDefault() as Product.GattDatabaseLayoutItem;
            if (gatt == null)
            {
                return;
            }

            var cmds = Blackboard.Synchronizers.Values.Where(s => s is Product.DspCommandSynchronizer).FirstOrDefault() as Product.DspCommandSynchronizer;
            // Nothing is written unless the DSP command synchronizer has BLE commands.
            if (cmds?.BleCommands == null || !cmds.BleCommands.Any()) return;
            SynchronizeProgramStdFeatures(cmds.BleCommands, gatt);
            SynchronizeGlobalStdFeatures(cmds.BleCommands, gatt);
        }

        private void SynchronizeGlobalStdFeatures(Dictionary<string, short> bleCmds, Product.GattDatabaseLayoutItem gattdb)
        {
            var presetNumber = (short)Blackboard.Properties["PresetNumber"].Value;
            // Global features are written only while preset 0 is current.
            if (presetNumber != 0) return;
            var globalFeatures = Blackboard.Properties["GlobalBleFeatures"].Value as string[];
            if (globalFeatures == null) return;
            var stdFeatures = GetBleCmds(globalFeatures, bleCmds).ToArray();
            var gnGlobalStdFeatureEntry = gattdb.Entries.FirstOrDefault(e => e.Name == "GNGlobalStdFeature");
            if (gnGlobalStdFeatureEntry == null) return;
            // The bytes are padded with 0xFF up to the entry size and cut to that size, so 3
            // commands in an 8-byte entry give 3 command bytes and 5 bytes of 0xFF.
            var stuffingLength = Math.Max(gnGlobalStdFeatureEntry.Size - stdFeatures.Length, 0);
            var stuffingBytes = Enumerable.Repeat((byte)0xff, stuffingLength);
            var totalOutArray = stdFeatures.Concat(stuffingBytes).Take((int)gnGlobalStdFeatureEntry.Size).ToArray();
            gnGlobalStdFeatureEntry.Value = totalOutArray;
        }

        private void SynchronizeProgramStdFeatures(Dictionary<string, short> bleCmds, Product.GattDatabaseLayoutItem gattdb)
        {
            var envId = (int)Blackboard.Properties["EnvironmentId"].Value;
            var brand = Blackboard.Properties["Brand"].Value as string;
            var stdFeatureMappings = Blackboard.Properties["StdFeaturesMapping"].Value as Dictionary<string, Dictionary<string, string[]>>;
            if (stdFeatureMappings == null || !stdFeatureMappings.Any())
                return;
            var presetNumber = (short)Blackboard.Properties["PresetNumber"].Value;
            var numberOfPresets = (int)Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
            // The same count and start index as SetBitFlag, so the rows written here match the
            // preset's bits in the vector.
            var startIndex = Product.BtleProgramGattMapping.GetCountAndStartIndex(presetNumber, numberOfPresets).ToArray();
            if (!startIndex.Any())
                return;
            var count = startIndex.First();
            var start = startIndex.Last();
            var gnStdFeaturesEntry = gattdb.Entries.FirstOrDefault(e => e.Name == "GNStdFeatures");
            if (gnStdFeaturesEntry == null) return;
            // Feature names come from the brand and environment mapping and become command bytes.
            var stdFeatures = GetBleCmds(GetStdFeatures(brand, envId, stdFeatureMappings), bleCmds).ToArray();
            var stuffingLength = Math.Max(gnStdFeaturesEntry.Size - stdFeatures.Length, 0);
            var stuffingBytes = Enumerable.Repeat((byte) 255, stuffingLength);
            var totalOutArray = stdFeatures.Concat(stuffingBytes).Take((int) gnStdFeaturesEntry.Size).ToArray();
            // The entry holds one row per program slot; in jagged form whole rows can be replaced,
            // so count 2 at start 4 overwrites rows 4 and 5, and rows past the end are skipped.
            var multiProgramArrays = (gnStdFeaturesEntry.Value as byte[,]).ToJaggedArray();
            for (var i = 0; i < count; i ++)
            {
                var index = start + i;
                if (index >= multiProgramArrays.Length) break;
                multiProgramArrays.SetValue(totalOutArray, index);
            }
            // Converted back to a two-dimensional array before it is stored in the entry.
            gnStdFeaturesEntry.Value = multiProgramArrays.To2dArray();
        }

        private IEnumerable<string> GetStdFeatures(string brand, int environmentId, Dictionary<string, Dictionary<string, string[]>> stdFeatureMappings)
        {
            // Brands without their own mapping fall back to the "CyveZo" entry, which must then
            // exist or the lookup throws.
            if (!stdFeatureMappings.ContainsKey(brand))
                brand = "CyveZo";
            var brandStdFeatures = stdFeatureMappings[brand];
            // The environment id is turned into a name through the Environments property; the
            // result is empty when the list is missing, no environment has that id, or the brand
            // has no entry for that name.
            var ifEnvs = Blackboard.Properties["Environments"].Value as Product.Environment.Environment[];
            if (ifEnvs == null) return Enumerable.Empty<string>();
            var ifEnv = ifEnvs.Where(e => e.EnvId == environmentId).Select(e => e.Name).FirstOrDefault();
            return ifEnv == null || !brandStdFeatures.ContainsKey(ifEnv) ? Enumerable.Empty<string>() : brandStdFeatures[ifEnv];
        }

        private IEnumerable<byte> GetBleCmds(IEnumerable<string> features, Dictionary<string, short> bleCmds)
        {
            // When BLE features are not allowed no bytes come out, and the callers then fill the
            // entries entirely with 0xFF.
            if (!(bool) Blackboard.Properties["BleFeaturesAreAllowed"].Value)
                yield break;
            var cmdOffset = (short) Blackboard.Properties["BleCommandOffset"].Value;
            // Each byte is the command id minus the offset, so command 105 with offset 100 gives
            // 5; a feature name missing from bleCmds throws KeyNotFoundException.
            foreach (var f in features)
                    yield return (byte)(bleCmds[f] - cmdOffset);
        }
    }
}
