namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku2
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Product;

    /// <summary>
    /// Utility functions for mapping preset related properties to/from Gatt Variables.
    /// </summary>
    public class BtleProgramGattMapping
    {
        /// <summary>
        /// GATT Specification defines the starting index of the named preset in the 
        /// Program packets.
        /// </summary>
        internal static readonly Dictionary<PresetCategory, int> PresetStartIndexInGattTable = new Dictionary<PresetCategory, int>()
        {
            { PresetCategory.DaiPreset, DaiPresetStartInGatt },
            { PresetCategory.AutoPhonePreset, AutoPhonePresetStartInGatt },
            { PresetCategory.SasPreset, SasPresetStartInGatt },
            { PresetCategory.BtbPreset, BtbPresetStartInGatt }
        };

        /// <summary>
        /// Specification defines the number of consecutive GATT elements each of the
        /// 5 different preset types represents. 
        /// </summary>
        internal static readonly Dictionary<PresetCategory, int> NumberOfElementsPerPresetTable = new Dictionary<PresetCategory, int>()
        {
            { PresetCategory.NormalPreset, NumberOfElementsPerNormalPreset },
            { PresetCategory.DaiPreset, NumberOfElementsPerDaiPreset },
            { PresetCategory.AutoPhonePreset, NumberOfElementsPerAutoPhonePreset },
            { PresetCategory.SasPreset, NumberOfElementsPerSasPreset },
            { PresetCategory.BtbPreset, NumberOfElementsPerBtbPreset }
        };

        private const int DaiPresetStartInGatt = 4;

        private const int AutoPhonePresetStartInGatt = 5;

        private const int SasPresetStartInGatt = 6;

        private const int BtbPresetStartInGatt = 9;

        private const int NumberOfElementsPerNormalPreset = 1;

        private const int NumberOfElementsPerDaiPreset = 1;

        private const int NumberOfElementsPerAutoPhonePreset = 1;

        private const int NumberOfElementsPerSasPreset = 3;

        private const int NumberOfElementsPerBtbPreset = 2;

        /// <summary>
        /// Returns an enumerator that has exactly 2 integers. The first integer
        /// identifies the number of GATT elements the given preset number requires
        /// to represent it. The second integer is the starting GATT index this particular
        /// preset will use. If the preset number is invalid, the enumerator is empty.
        /// </summary>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maximumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>an enumerator containing exactly 2 integers, or none</returns>
        internal static IEnumerable<int> GetCountAndStartIndex(short presetNumber, int maximumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            // An unknown category yields nothing, so every caller can test Any() to tell an
            // invalid preset from a valid one.
            PresetCategory category = GetPresetCategory(presetNumber, maximumNumberOfNormalPresets, os_DaiPresetNumber);
            if (category == PresetCategory.Unknown)
            {
                yield break;
            }

            // The count must be yielded first and the start index last, because callers read them
            // with First() and Last(). Adding a third yield would break every caller.
            yield return NumberOfElementsPerPresetTable[category];
            // A normal preset uses its own number as its GATT index. The other categories use
            // fixed slots from the table. For example, with 4 normal presets, preset 5 is the SAS
            // preset and yields count 3 and start 6, so it covers indices 6, 7 and 8.
            yield return (category == PresetCategory.NormalPreset ? presetNumber : PresetStartIndexInGattTable[category]);
        }

        /// <summary>
        /// This function encodes a single programming property and returns them encoded
        /// as enumerable GATT Variables.
        /// </summary>
        /// <param name="propertyValue">this value is undefined, and if equal to null, the function does nothing. May be an array</param>
        /// <param name="gattKey">the name of the GTT key</param>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maximumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>an enumerable object</returns>
        internal static IEnumerable<GattVariable> EncodeProperty(object propertyValue, string gattKey, short presetNumber, int maximumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            if (propertyValue == null)
            {
                yield break;
            }

            // The sequence is a lazy iterator, so Any(), First() and Last() each run
            // GetPresetCategory again. The results stay the same because the inputs do not change.
            IEnumerable<int> propertyStatisticsMaybe = GetCountAndStartIndex(presetNumber, maximumNumberOfNormalPresets, os_DaiPresetNumber);
            if (!propertyStatisticsMaybe.Any())
            {
                yield break;
            }

            // First() is the element count and Last() is the start index, in the order
            // GetCountAndStartIndex yields them.
            int count = propertyStatisticsMaybe.First();
            int start = propertyStatisticsMaybe.Last();
            for (int relativeIndex = 0; relativeIndex < count; relativeIndex++)
            {
                object extractedValue;
                // A non-array value is copied into every element the preset uses. An array
                // supplies one element per GATT index, in order.
                if (propertyValue.GetType().IsArray)
                {
                    Array valueArray = propertyValue as Array;
                    // If the array is shorter than the preset's element count, encoding stops
                    // after the last element. Entries beyond the count are never encoded.
                    if (relativeIndex < valueArray.Length)
                    {
                        extractedValue = valueArray.GetValue(relativeIndex);
                    }
                    else
                    {
                        yield break;
                    }
                }
                else
                {
                    extractedValue = propertyValue;
                }

                // The index is absolute, counted from the preset's start slot. For example, a BTB
                // preset with a two-element array gives indices 9 and 10.
                yield return new GattVariable(gattKey, extractedValue, start + relativeIndex);
            }
        }

        /// <summary>
        /// Decodes a simple property within the GATT variables array. If the property does not exist, or cannot
        /// be retrieved, a null is returned to indicate the failure.
        /// </summary>
        /// <param name="vars">the GATT variable array where to locate it</param>
        /// <param name="gattKey">the GATT key of the property</param>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maximumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>the extract element or null</returns>
        internal static object DecodeSimpleProperty(ReadOnlyCollection<GattVariable> vars, string gattKey, short presetNumber, int maximumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            // The key filter runs before the preset lookup, so a missing key returns null whatever
            // the preset number is.
            IEnumerable<GattVariable> varsWithProperKey = vars.Where((va) => va.Name == gattKey);
            if (varsWithProperKey.Any())
            {
                IEnumerable<int> propertyStatisticsMaybe = GetCountAndStartIndex(presetNumber, maximumNumberOfNormalPresets, os_DaiPresetNumber);
                if (propertyStatisticsMaybe.Any())
                {
                    // Only the start index is read, even for presets that span several elements. A
                    // simple property is taken from its first slot.
                    int start = propertyStatisticsMaybe.Last();
                    GattVariable varFound = varsWithProperKey.FirstOrDefault((va) => va.Index == start);
                    if (varFound != null)
                    {
                        return varFound.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decodes an array property within the GATT variables array. This function
        /// will only decode as many properties as the length of the given array.
        /// </summary>
        /// <typeparam name="T">the element type</typeparam>
        /// <param name="vars">where to extract from</param>
        /// <param name="arrayPropertyValue">the array where data will be put</param>
        /// <param name="gattKey">the GATT key of the property</param>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maximumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>the given array, or null if nothing was found</returns>
        internal static T[] DecodeArrayProperty<T>(ReadOnlyCollection<GattVariable> vars, T[] arrayPropertyValue, string gattKey, short presetNumber, int maximumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            // The caller's array is filled in place and returned, so it must be allocated to the
            // wanted length first.
            if (arrayPropertyValue == null)
            {
                throw new ArgumentNullException("arrayPropertyValue");
            }

            IEnumerable<GattVariable> varsWithProperKey = vars.Where((va) => va.Name == gattKey);
            if (varsWithProperKey.Any())
            {
                IEnumerable<int> propertyStatisticsMaybe = GetCountAndStartIndex(presetNumber, maximumNumberOfNormalPresets, os_DaiPresetNumber);
                if (propertyStatisticsMaybe.Any())
                {
                    int countInGatt = propertyStatisticsMaybe.First();
                    int start = propertyStatisticsMaybe.Last();
                    // The loop stops at whichever is shorter, the preset's element count or the
                    // array length. A larger array keeps its extra entries unchanged.
                    for (int relativeIndex = 0; relativeIndex < countInGatt && relativeIndex < arrayPropertyValue.Length; relativeIndex++)
                    {
                        // FirstOrDefault runs right away, so the lambda sees the current
                        // relativeIndex. If several variables share a key and index, only the
                        // first is used.
                        GattVariable varFound = varsWithProperKey.FirstOrDefault((va) => va.Index == start + relativeIndex);
                        // If an index is missing, the existing array entry is left as it was
                        // instead of being cleared.
                        if (varFound != null)
                        {
                            // SetValue throws if the stored value cannot be assigned to T.
                            arrayPropertyValue.SetValue(varFound.Value, relativeIndex);
                        }
                    }
                }

                // The array is returned whenever the key exists, even when the preset is unknown
                // and nothing was copied. Null means only that the key is absent.
                return arrayPropertyValue;
            }

            return null;
        }

        /// <summary>
        /// Encodes a single byte into a GATT variable.
        /// </summary>
        /// <param name="propertyValue">the value to be encoded</param>
        /// <param name="gattKey">the GATT key of the property</param>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maxmimumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>0 or more encoded GATT variables</returns>
        internal static IEnumerable<GattVariable> EncodeIntoByteArray(byte propertyValue, string gattKey, short presetNumber, int maxmimumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            IEnumerable<int> propertyStatisticsMaybe = GetCountAndStartIndex(presetNumber, maxmimumNumberOfNormalPresets, os_DaiPresetNumber);
            if (propertyStatisticsMaybe.Any())
            {
                // Start is read before count here, but each comes from its fixed position in the
                // two-value sequence.
                int startInGatt = propertyStatisticsMaybe.Last();
                int numberOfGattElements = propertyStatisticsMaybe.First();

                // iterate through all the indicies used
                for (int index = 0; index < numberOfGattElements; index++)
                {
                    // The same byte goes to every element the preset uses. For example, a SAS
                    // preset gets it at indices 6, 7 and 8.
                    yield return new GattVariable(gattKey, propertyValue, startInGatt + index);
                }
            }
        }

        /// <summary>
        /// Encodes a boolean value into GATT bit variables.
        /// </summary>
        /// <param name="value">the value to be encoded</param>
        /// <param name="gattKey">the GATT key of the property</param>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maxmimumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>0 or more encoded GATT bit variables</returns>
        internal static IEnumerable<GattBitVariable> EncodeIntoBitArray(bool value, string gattKey, short presetNumber, int maxmimumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            // Negative preset numbers return nothing before the lookup is done.
            if (presetNumber < 0)
            {
                yield break;
            }

            IEnumerable<int> propertyStatisticsMaybe = GetCountAndStartIndex(presetNumber, maxmimumNumberOfNormalPresets, os_DaiPresetNumber);
            if (propertyStatisticsMaybe.Any())
            {
                int startInGatt = propertyStatisticsMaybe.Last();
                int numberOfGattElements = propertyStatisticsMaybe.First();

                // iterate through all the indicies used
                for (int index = 0; index < numberOfGattElements; index++)
                {
                    yield return new GattBitVariable(gattKey, value, startInGatt + index);
                }
            }
        }

        /// <summary>
        /// Encodes a short (2 byte) property value into two byte indices for each GATT element
        /// used by the given preset.
        /// </summary>
        /// <param name="propertyValue">the value to be encoded</param>
        /// <param name="gattKey">the GATT key of the property</param>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maxmimumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>0 or more (number of indices times 2) encoded GATT variables</returns>
        internal static IEnumerable<GattVariable> EncodeIntoByteArray(short propertyValue, string gattKey, short presetNumber, int maxmimumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            IEnumerable<int> propertyStatisticsMaybe = GetCountAndStartIndex(presetNumber, maxmimumNumberOfNormalPresets, os_DaiPresetNumber);
            if (propertyStatisticsMaybe.Any())
            {
                int startInGatt = propertyStatisticsMaybe.Last();
                int numberOfGattElements = propertyStatisticsMaybe.First();

                // iterate through all the indicies used
                for (int index = 0; index < numberOfGattElements; index++)
                {
                    // BitConverter uses the machine's byte order, so the low byte comes first only
                    // on little-endian hosts. The decoder uses the same call, so the two stay
                    // matched.
                    byte[] bytes = System.BitConverter.GetBytes(propertyValue);
                    // Indices here count bytes, not elements. Each element takes two bytes at 2 ×
                    // index and 2 × index + 1. For example, a SAS preset starting at 6 with 3
                    // elements fills bytes 12 through 17.
                    yield return new GattVariable(gattKey, bytes[0], (startInGatt + index) * 2);
                    yield return new GattVariable(gattKey, bytes[1], (startInGatt + index) * 2 + 1);
                }
            }
        }

        /// <summary>
        /// Encodes an integer directly into the preset numbers presumably contained within the
        /// native GATT Record.
        /// </summary>
        /// <param name="propertyValue">the encoded integer value</param>
        /// <param name="gattKey">the GATT key</param>
        /// <param name="presetNumber">the relative presetNumber (0 to maximumNumberOfNormalPresets or from maximumNumberOfNormalPresets to maximumNumberOfNormalPresets + maximumNumberOfAutoPresets)</param>
        /// <param name="maximumNumberOfNormalPresets">the number of normal presets available</param>
        /// <param name="maximumNumberOfAutoPresets">the number of auto presets available</param>
        /// <returns>between 0 and 4 encoded GATT variables</returns>
        internal static IEnumerable<GattVariable> EncodeIntoByteArray(int propertyValue, string gattKey, short presetNumber, int maximumNumberOfNormalPresets, int maximumNumberOfAutoPresets)
        {
            // The valid range covers normal and auto presets together. For example, 4 normal and 3
            // auto presets accept numbers 0 to 6, and anything else yields nothing.
            if (presetNumber < 0 || presetNumber >= maximumNumberOfNormalPresets + maximumNumberOfAutoPresets)
            {
                yield break;
            }

            // this is the preset number in the proper absolute order
            byte[] bytes = System.BitConverter.GetBytes(propertyValue);
            // An int always gives four bytes, so this yields exactly four variables.
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each preset owns a 4-byte block at presetNumber × 4. For example, preset 3
                // writes bytes 12, 13, 14 and 15.
                yield return new GattVariable(gattKey, bytes[i], presetNumber * 4 + i);
            }
        }

        /// <summary>
        /// Decodes an integer from the preset numbers presumably contained within the native GATT
        /// Record. This method requires that the scanned GATT variables are ordered in a proper
        /// manner.
        /// </summary>
        /// <param name="stream">the collection of ordered GATT variabls</param>
        /// <param name="gattKey">the GATT key of the property</param>
        /// <param name="presetNumber">the relative presetNumber (0 to maximumNumberOfNormalPresets or from maximumNumberOfNormalPresets to maximumNumberOfNormalPresets + maximumNumberOfAutoPresets)</param>
        /// <param name="maximumNumberOfNormalPresets">the number of normal presets available</param>
        /// <param name="maximumNumberOfAutoPresets">the number of auto presets available</param>
        /// <returns>the non-null integer, or null if not found or out of the given range</returns>
        internal static int? DecodeFromByteArray(ReadOnlyCollection<GattVariable> stream, string gattKey, short presetNumber, int maximumNumberOfNormalPresets, int maximumNumberOfAutoPresets)
        {
            // This check matches the range used by the int encoder, so decoding refuses the same
            // preset numbers that encoding skips.
            if (presetNumber < 0 || presetNumber >= maximumNumberOfNormalPresets + maximumNumberOfAutoPresets)
            {
                return null;
            }

            // Only the first variable with this key is used. Its Value must hold the whole record
            // as one byte array, not single bytes.
            GattVariable gattVariable = stream.FirstOrDefault((g) => g.Name == gattKey);
            if (gattVariable == null || gattVariable.Value == null)
            {
                return null;
            }

            byte[] array = gattVariable.Value as byte[];
            // Four bytes must be available from presetNumber × 4. For example, a 16-byte array
            // accepts presets 0 to 3, and preset 4 gives offset 16, which is past Length − 4 = 12.
            if (array == null || presetNumber * 4 > array.Length - 4)
            {
                return null;
            }

            // This reads the same byte order the encoder wrote with BitConverter.GetBytes.
            return System.BitConverter.ToInt32(array, presetNumber * 4);
        }

        /// <summary>
        /// Decodes a short from the preset numbers presumably contained within the native GATT Record.
        /// This method requires that the scanned GATT variables are ordered in a proper manner.
        /// </summary>
        /// <param name="stream">the collection of ordered GATT variabls</param>
        /// <param name="gattKey">the GATT key of the property</param>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maximumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>the non-null short, or null if not found or out of the given range</returns>
        internal static short? DecodeFromByteArray(ReadOnlyCollection<GattVariable> stream, string gattKey, short presetNumber, int maximumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            IEnumerable<int> propertyStatisticsMaybe = GetCountAndStartIndex(presetNumber, maximumNumberOfNormalPresets, os_DaiPresetNumber);
            if (propertyStatisticsMaybe.Any())
            {
                // Only the preset's first element is decoded, even when the preset spans several
                // elements.
                int startInGatt = propertyStatisticsMaybe.Last();

                GattVariable gattVariable = stream.FirstOrDefault((g) => g.Name == gattKey);
                if (gattVariable == null || gattVariable.Value == null)
                {
                    return null;
                }

                byte[] array = gattVariable.Value as byte[];
                // Two bytes must fit from offset startInGatt × 2. For example, the BTB start 9
                // needs offset 18, so the array must be at least 20 bytes long.
                if (array == null || startInGatt * 2 > array.Length - 2)
                {
                    return null;
                }

                // This mirrors the short encoder, which places the first element's bytes at
                // startInGatt × 2.
                return System.BitConverter.ToInt16(array, startInGatt * 2);
            }

            return null;
        }

        /// <summary>
        /// Converts a preset number into a preset category.
        /// </summary>
        /// <param name="presetNumber">an absolute preset number, where the normal presets are between 0 and maximumNumberOfNormalPresets - 1</param>
        /// <param name="maximumNumberOfNormalPresets">associated with the preset number, which can be obtained by calling the device specific hardware configuration interface</param>
        /// <param name="os_DaiPresetNumber">associated with the device configuration, and determines what gatt values are assigned to the preset</param>
        /// <returns>the preset category</returns>
        internal static PresetCategory GetPresetCategory(short presetNumber, int maximumNumberOfNormalPresets, short os_DaiPresetNumber)
        {
            // The negative check must come first so that negative numbers are not counted as
            // normal presets.
            if (presetNumber < 0)
            {
                return PresetCategory.Unknown;
            }

            // The configured DAI preset number maps to its own GATT slot; 0 or less means no DAI
            // preset.
            if (os_DaiPresetNumber > 0 && presetNumber == os_DaiPresetNumber)
            {
                return PresetCategory.DaiPreset;
            }

            // Normal presets fill 0 to maximumNumberOfNormalPresets − 1. The special presets
            // follow straight after, in fixed order.
            if (presetNumber < maximumNumberOfNormalPresets)
            {
                return PresetCategory.NormalPreset;
            }

            // The first number after the normal range is the auto phone preset. For example, with
            // 4 normal presets, 4 is auto phone, 5 is SAS and 6 is BTB.
            if (presetNumber == maximumNumberOfNormalPresets)
            {
                return PresetCategory.AutoPhonePreset;
            }

            if (presetNumber == maximumNumberOfNormalPresets+1)
            {
                return PresetCategory.SasPreset;
            }

            if (presetNumber == maximumNumberOfNormalPresets+2)
            {
                return PresetCategory.BtbPreset;
            }

            // Any number beyond the three fixed slots after the normal range is unknown.
            return PresetCategory.Unknown;
        }
    }
}
