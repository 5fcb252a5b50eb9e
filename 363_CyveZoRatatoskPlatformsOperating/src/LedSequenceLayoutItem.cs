/*
 * Encodes named LED blink patterns into two firmware variables and decodes them back again. A
 * pattern string alternates on and off runs, and each letter stands for one of the Unit, Short,
 * Medium, Long or VeryLong durations. EncodeLedSequence packs one pattern into 16-bit words.
 * EncodeLedSequences checks the full key set and concatenates all patterns, each behind its bit
 * count, while recording each pattern's offset. Calculate repeats this whenever a duration, the
 * firmware or the pattern set changes, and before a write, storing the loader-formatted bytes
 * through SetRange; it does nothing until a firmware carrying both symbols is set. After a read,
 * Parse runs the layout backwards and turns bit runs into letters through MapLengthToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    /// <summary>
    /// Fixed-size layout item whose raw data holds both LED firmware variables in loader format;
    /// the constructor sets default durations and one default pattern for every non-Stop sequence.
    /// </summary>
    public class LedSequenceLayoutItem : FixedSizeLayoutItem
    {
        #region LedPlayerSequence enumeration
    	//Must match the enum in LedPlayerSequence.h on target!
    	internal enum LedPlayerSequence
        {
            /// <summary>
            /// Stop is never supplied by the caller: EncodeLedSequences adds it as a one-bit zero
            /// pattern at offset 0, and the remaining names, in this order, form the required key
            /// set.
            /// </summary>
            Stop = 0,
            VolumeChange,
            VolumeLimit,
            Status1,
            Status2,
            Status3,
            Status4,
            StatusAutoPhone,
            StatusDai,
            Program1,
            Program2,
            Program3,
            Program4,
            ProgramAutoPhone,
            ProgramDai,
            LowBatteryWarning,
            NormalStart,
            FlightModeStart,
            StreamerA,
            StreamerB,
            StreamerC,
            Btb,
            BtleConnect,
            BtleDisconnect,
            BtleDemo,
        }
        #endregion

        /// <summary>
        /// Run lengths, counted in bits of the encoded stream, that the letters U, S, M, L and V
        /// stand for.
        /// </summary>
        private int unitValue;
        private int shortValue;
        private int mediumValue;
        private int longValue;
        private int veryLongValue;
        private Firmware firmware;
        private LoaderFormat loaderFormat;
        private LedSequences ledPlayerSequences;
        /// <summary>
        /// Set once callback has been hooked into the first LedSequences instance assigned.
        /// </summary>
        private bool first;

        private const string PatternsName = "osLedSignalingPatterns";
        private const string IndicesName = "osLedSignalingPatternIndecies";

        /// <summary>
        /// Maps an upper-case pattern letter to its run length. N is a zero-length run that joins
        /// two runs of the same level; any other character, lower case included, throws.
        /// </summary>
        private static int MapChar2Length(char c, int u, int s, int m, int l, int v)
        {
            switch (c)
            {
                case 'S':
                    return s;
                case 'L':
                    return l;
                case 'M':
                    return m;
                case 'U':
                    return u;
                case 'V':
                    return v;
                case 'N':
                    return 0;
                default:
                    throw new ArgumentException("c");
            }
        }

        private string MapLengthToString(int length)
        {
            return MapLengthToString(length, false);
        }

        /// <summary>
        /// Turns a decoded run length back into letters. By default a length is rounded up to the
        /// smallest class that holds it, so with the defaults 5 gives "m". Only lengths past
        /// VeryLong switch to eating mode, which emits exact letters joined by "n". With the
        /// defaults, 30 gives "vn" plus eating(6), which is "sn" plus eating(2), which is "un" plus
        /// "u", so the result is "vnsnunu". The thresholds are tested from Unit upward, so the
        /// letters match the encoding only while Unit &lt; Short &lt; Medium &lt; Long &lt;
        /// VeryLong.
        /// </summary>
        private string MapLengthToString(int length, bool eating)
        {
            if (eating)
            {
                if (length <= Unit)
                    return "u";

                if (length < Short)
                    return "un" + MapLengthToString(length - Unit, eating);

                if (length == Short)
                    return "s";

                if (length < Medium)
                    return "sn" + MapLengthToString(length - Short, eating);

                if (length == Medium)
                    return "m";

                if (length < Long)
                    return "mn" + MapLengthToString(length - Medium, eating);

                if (length == Long)
                    return "l";

                if (length < VeryLong)
                    return "ln" + MapLengthToString(length - Long, eating);

                if (length == VeryLong)
                    return "v";

                return "vn" + MapLengthToString(length - VeryLong, eating);
            }
            else
            {
                if (length <= Unit)
                    return "u";

                if (length <= Short)
                    return "s";

                if (length <= Medium)
                    return "m";

                if (length <= Long)
                    return "l";

                if (length <= VeryLong)
                    return "v";

                return "vn" + MapLengthToString(length - VeryLong, true);
            }
        }

        /// <summary>
        /// Total pattern length in bits before padding; it sizes the padding of repeating patterns.
        /// </summary>
        private static int Meassure(string sequence, int u, int s, int m, int l, int v)
        {
            var result = 0;
            foreach (var c in sequence)
            {
                result += MapChar2Length(c, u, s, m, l, v);
            }
            return result;
        }

        /// <summary>
        /// Appends one bit: bits enter at bit 15 and move right, so after 16 shifts the first bit
        /// sits in bit 0. A full word is flushed to the list at the start of the next shift. At bc
        /// 0 this flushes an empty word, which EncodeLedSequence later skips.
        /// </summary>
        private static void ShiftIn(ref short bc, ref ushort word, ushort bit, List<short> bits)
        {
            if (bc%16 == 0)
            {
                bits.Add((short)word);
                word = 0;
            }
            word >>= 1;
            word |= bit;
            bc++;
        }

        /// <summary>
        /// Expects an upper-case pattern; the first letter is an on run and the levels then
        /// alternate. Returns the total bit count and the packed words, with the earliest bit in
        /// bit 0 of the first word.
        /// </summary>
        private static Pair<short, short[]> EncodeLedSequence(string sequence, int u, int s, int m, int l, int v)
        {
            var bits = new List<short>();
            short bc = 0;
            ushort word = 0;

            var seq = sequence;

            var eat = false;
            // A trailing R marks a repeating pattern: it is written three times, each pass padded
            // with off bits up to 60 bits. A pattern of 60 bits or more gets no padding, because
            // the pad loop then runs zero times.
            if (sequence.EndsWith("R"))
            {
                eat = true;
                seq = seq.Substring(0, seq.Length - 1);
            }

            int meassuredLength = Meassure(seq, u, s, m, l, v);

            // Non-repeating patterns get five trailing off bits.
            int eatFactor = eat ? 60 - meassuredLength : 5;

            var loopCount = eat ? 3 : 1;

            for (var j = 0; j < loopCount; j++)
            {
                ushort bit = 0x8000;

                foreach (var c in seq)
                {
                    for (int i = 0; i < MapChar2Length(c, u, s, m, l, v); i++)
                    {
                        ShiftIn(ref bc, ref word, bit, bits);
                    }
                    bit ^= 0x8000; //toggle
                }
                //shift out 0 bits to make LED light fade
                for (var i = 0; i < eatFactor; i++)
                {
                    ShiftIn(ref bc, ref word, 0, bits);
                }
            }

            // Right-aligns the last partial word so that its first bit lands in bit 0; when bc is
            // a multiple of 16 the shift is 0. Example with the defaults: M gives 8 on bits plus 5
            // off bits, so bc is 13, and the word is shifted right by 3 to end as 0x00FF.
            var wordsToFull = 16 - bc%16;
            word >>= wordsToFull%16;
            bits.Add((short)word);

            // Skip(1) drops the empty word flushed by the first ShiftIn.
            return new Pair<short, short[]>(bc, bits.Skip(1).ToArray() );
        }

        /// <summary>
        /// Validates and packs the whole set. First holds the offsets, one per enum value in
        /// declaration order, each pointing at that pattern's bit-count word. Second holds the
        /// packed data, zero-filled up to maxLength.
        /// </summary>
        private static Pair<short[], short[]> EncodeLedSequences(Dictionary<string, string> sequences, int u, int s, int m, int l, int v, int maxLength)
        {
            var toCheck = new List<string>(AllowedStrings);

            if (sequences == null || sequences.Keys.Count == 0)
            {
                throw new ArgumentException("LedSequence must not be null or empty");
            }

            foreach (var kvp in sequences)
            {
                // Keys are compared with their spaces removed, so "Status 1" matches Status1.
                // Removing each matched name from toCheck makes a second key that maps to the same
                // name fail as already defined.
                var key = kvp.Key.Replace(" ", "");
                if (!toCheck.Contains(key))
                {
                    throw new ArgumentException(string.Format("Led sequence key unknown/or already defined: '{0}'", key));
                }
                toCheck.Remove(key);
            }
            if (toCheck.Count() != 0)
            {
                // Missing names are reported with spaces added, so StatusAutoPhone is shown as
                // Status Auto Phone.
                throw new ArgumentException(string.Format("The led sequence key(s): {0} is/are missing", toCheck.Select(ss => ss.AddSpaces()).Aggregate(string.Empty, (ac, ss) => ac = ac + ", " + ss).Substring(2)));
            }
            foreach (var kvp in sequences)
            {
                var testString = kvp.Value.Trim().ToUpper();
                if (testString.EndsWith("R"))
                    testString = testString.Substring(0, testString.Length - 1);
                // Each pattern, once its trailing R is removed, must be nonempty, have an odd
                // letter count and use only S, L, M, U, V and N. The odd count makes it start and
                // end with an on run.
                if (
                    string.IsNullOrEmpty(testString)
                    || (testString.Length % 2 != 1)
                    || testString.ToCharArray().Except(new[] {'S', 'L', 'M', 'U', 'V', 'N'}).Count() != 0)
                {
                    throw new ArgumentException(string.Format("Sequence:'{0}' for key: {1} is illegal",kvp.Value,kvp.Key));
                }
            }

            toCheck.Clear();
            // Stop comes first and the other names follow in enum order, so the offset table lines
            // up with LedPlayerSequence.
            toCheck.Add(LedPlayerSequence.Stop.ToString());
            toCheck.AddRange(AllowedStrings);
            var trimmed = new Dictionary<string, string>();
            foreach (var kvp in sequences)
                trimmed.Add(kvp.Key.Replace(" ", ""), kvp.Value.Trim().ToUpper());
            var encodedLedSequences = new SortedList<string, Pair<short, short[]>>();
            foreach (var kvp in trimmed)
            {
                var res = EncodeLedSequence(kvp.Value, u, s, m, l, v);
                encodedLedSequences.Add(kvp.Key,res);
            }
            // Stop is a single bit in one zero word, so it fills offsets 0 and 1.
            encodedLedSequences.Add(LedPlayerSequence.Stop.ToString(), new Pair<short, short[]>(1, new short[1]));
            var toIndices = new List<short>();
            var toSequences = new List<short>();
            short i1 = 0;
            // Each entry is laid out as its bit count followed by its words, and i1 tracks where
            // the next entry starts. Example with the defaults: Stop is [1, 0] at offset 0. Volume
            // Change is U, 1 on bit plus 5 off bits, so it is [6, 0x0001] at offset 2, and Volume
            // Limit starts at 4.
            foreach (var n in toCheck)
            {
                toSequences.Add(i1);
                toIndices.Add(encodedLedSequences[n].First);
                toIndices.AddRange(encodedLedSequences[n].Second);
                i1 += (short)(1 + encodedLedSequences[n].Second.Count());
            }
            var result = new short[maxLength];
            var arr = toIndices.ToArray();
            // Throws when the packed data is longer than the firmware patterns array.
            if (arr.Length > maxLength)
                throw new ArgumentException("Blink patterns are too complex, try to reduce length/transitions");
            // BlockCopy counts bytes, hence two per short.
            Buffer.BlockCopy(arr, 0, result, 0, toIndices.Count()*2);

            return new Pair<short[], short[]>(toSequences.ToArray(), result);
        }

        /// <summary>
        /// Every enum name except Stop, in value order.
        /// </summary>
        private static IEnumerable<string> AllowedStrings
        {
            get
            {
                return Enum.GetNames(typeof (LedPlayerSequence)).Where(s => s != LedPlayerSequence.Stop.ToString());
            }
        }

        public int Unit
        {
            get { return unitValue; }
            // Re-encodes with the new value. If encoding throws, for example because the patterns
            // no longer fit MaxLength, the old value is restored and re-encoded before the
            // exception goes on. Short, Medium, Long and VeryLong follow the same steps.
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", "Unit value must be positive");
                var oldValue = unitValue;
                try
                {
                    unitValue = value;
                    Calculate();
                }
                catch
                {
                    unitValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        public int Short
        {
            get { return shortValue; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", "Short value must be positive");
                var oldValue = shortValue;
                try
                {
                    shortValue = value;
                    Calculate();
                }
                catch
                {
                    shortValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        public int Medium
        {
            get { return mediumValue; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", "Medium value must be positive");
                var oldValue = mediumValue;
                try
                {
                    mediumValue = value;
                    Calculate();
                }
                catch
                {
                    mediumValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        public int Long
        {
            get { return longValue; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", "Long value must be positive");
                var oldValue = longValue;
                try
                {
                    longValue = value;
                    Calculate();
                }
                catch
                {
                    longValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        public int VeryLong
        {
            get { return veryLongValue; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", "Very long value must be positive");
                var oldValue = veryLongValue;
                try
                {
                    veryLongValue = value;
                    Calculate();
                }
                catch
                {
                    veryLongValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        /// <summary>
        /// A null firmware is accepted and leaves the item unencoded. Otherwise this throws only
        /// when neither LED symbol exists. It then picks the loader format for the processor type,
        /// takes MaxLength from the length of the patterns array and re-encodes.
        /// </summary>
        private void SetFirmware(Firmware fw)
        {
            firmware = fw;
            if (firmware == null)
            {
                return;
            }
            if (!firmware.Variables.Keys.Contains(PatternsName) &&
                !firmware.Variables.Keys.Contains(IndicesName))
            {
                throw new ArgumentException(string.Format("Firmware doesn't contain Led symbols: {0},{1}", PatternsName, IndicesName));
            }
            loaderFormat = LoaderFormat.CreateLoader(firmware.ProcessorType);
            MaxLength = (firmware.Variables[PatternsName].Value as short[]).Length;
            Calculate();
        }

        [CrititcalOrder]
        public Firmware Firmware
        {
            get { return firmware; }
            // On failure the previous firmware is set again through SetFirmware, which re-derives
            // the loader format and MaxLength when that firmware is not null; the error is then
            // rethrown.
            set
            {
                Firmware oldValue = firmware;
                try
                {
                    SetFirmware(value);
                }
                catch
                {
                    SetFirmware(oldValue);
                    throw;
                }
            }
        }

        /// <summary>
        /// Length, in shorts, of the firmware patterns array; EncodeLedSequences pads to it or
        /// rejects anything longer.
        /// </summary>
        private int MaxLength { get; set; }

        [CustomDataSerializer(typeof(LedPlayerSequencesSerializer))]
        public LedSequences LedPlayerSequences
        {
            get
            {
                return ledPlayerSequences;
            }
            // Only the first instance assigned gets callback wired in; later instances are stored
            // as they are. Every assignment re-encodes.
            set
            {
                ledPlayerSequences = value;
                if (!first)
                {
                    ledPlayerSequences.callback = callback;
                    first = true;
                }
                Calculate();
            }
        }

        /// <summary>
        /// Handed to LedSequences as its callback; re-encodes when invoked.
        /// </summary>
        private void callback()
        {
            Calculate();
        }

        /// <summary>
        /// Returns without encoding until a firmware with both symbols and a pattern set are
        /// present, so the setters run in the constructor encode nothing. Otherwise it packs the
        /// patterns, writes them into the firmware variables, formats them with the loader and
        /// stores the bytes from offset 0.
        /// </summary>
        private void Calculate()
        {
            if (Firmware == null)
                return;
            if (!Firmware.Variables.Keys.Contains(PatternsName) ||
                !Firmware.Variables.Keys.Contains(IndicesName))
                return;
            if (LedPlayerSequences == null)
                return;
        	
            var arr = EncodeLedSequences(LedPlayerSequences, Unit, Short, Medium, Long, VeryLong, MaxLength);
            
            var bytes = Format(arr);

            SetRange(0, bytes);
        }

        /// <summary>
        /// Sorts each memory space's blocks by address and merges the ones that touch. Each list
        /// must hold at least one block, which Add guarantees.
        /// </summary>
        private void Optimize(Dictionary<MemorySpace, List<MemoryBlock>> data)
        {
            foreach (var ms in data.Keys.ToList())
            {
                data[ms].Sort((mb1, mb2) => mb1.Address.CompareTo(mb2.Address));
                data[ms] = MergeItems(data[ms][0], data[ms].GetRange(1, data[ms].Count - 1));
            }
        }

        /// <summary>
        /// Walks the sorted blocks recursively. A block that starts exactly at the previous block's
        /// address plus data length is merged into it; otherwise the previous block is closed.
        /// Example: blocks at 0x100 with length 4 and at 0x104 with length 2 become one block at
        /// 0x100 with length 6. Overlapping blocks stay separate.
        /// </summary>
        private static List<MemoryBlock> MergeItems(MemoryBlock mb, List<MemoryBlock> tail)
        {
            if (tail == null || tail.Count == 0)
                return new List<MemoryBlock>(new[] { mb });

            var current = tail[0];
            var rest = tail.GetRange(1, tail.Count - 1);
            var result = new List<MemoryBlock>();

            if (current.Address == mb.Address + mb.Data.Length)
            {
                var newMb = mb.MergeWith(current);
                result.AddRange(MergeItems(newMb, rest));
            }
            else
            {
                result.Add(mb);
                result.AddRange(MergeItems(current, rest));
            }
            return result;
        }

        /// <summary>
        /// Writes the value into the firmware's own variable object, then files its memory block
        /// under that variable's memory space.
        /// </summary>
        private void Add(Dictionary<MemorySpace, List<MemoryBlock>> data, string firmwareVariableName, short[] val)
        {
            var variable = firmware.Variables[firmwareVariableName];
            variable.Value = val;
            if (!data.ContainsKey(variable.MemorySpace))
                data.Add(variable.MemorySpace, new List<MemoryBlock>());
            data[variable.MemorySpace].Add(variable.ToMemoryBlock());
        }

        private byte[] Format(Pair<short[], short[]> inp)
        {
            // Clearing first keeps chunks from an earlier Format or Parse out of the output.
            loaderFormat.ClearChunks();
            var data = new Dictionary<MemorySpace, List<MemoryBlock>>();
            // The packed data goes to the patterns symbol and the offset table to the indices
            // symbol.
            Add(data, PatternsName, inp.Second);
            Add(data, IndicesName, inp.First);

            Optimize(data);

            var ms = new List<MemoryBlock>();
            foreach (var mspace in data.Keys)
            {
                ms.AddRange(data[mspace]);
            }

            loaderFormat.Format(ms);
            return loaderFormat.Data;
        }

        private VariableSymbol ExtractVariable(string name, IEnumerable<MemoryBlock> mbs)
        {
            var vs = firmware.Variables[name];
            // Uses the block whose memory space and start address equal the variable's; First
            // throws when none matches.
            vs.SetFromMemoryBlock(mbs.First(mb => mb.MemorySpace == vs.MemorySpace && mb.Address == vs.Address));
            return vs;
        }

        /// <summary>
        /// Reverses Calculate. It parses RawData with the loader, reads both variables back and
        /// splits the packed data into one slice per sequence. Each decoded nonempty string is
        /// stored under a spaced enum name, starting with the name after Stop.
        /// </summary>
        private void Parse()
        {
            loaderFormat.ClearChunks();
            loaderFormat.Parse(RawData);
            var data = loaderFormat.ChunksAsMemoryBlocks;

            var vsPatterns = ExtractVariable(PatternsName, data);
            var vsIndices = ExtractVariable(IndicesName, data);

            var list = ExtractSequences((short[]) vsPatterns.Value, (short[]) vsIndices.Value);

            var index = 0;

            foreach (var arr in list)
            {
                var str = ConvertToString(arr);
                if (!string.IsNullOrEmpty(str))
                {
                    string key = Enum.GetValues(typeof(LedPlayerSequence)).GetValue(index + 1).ToString().AddSpaces();
                    ledPlayerSequences[key] = str;
                    index++;
                }
            }
        }

        /// <summary>
        /// Skips Stop's two shorts. For each following offset it takes that entry's words, drops
        /// the leading bit count and keeps the rest. The last entry runs to the end of the array,
        /// zero padding included. The stored bit counts are not used.
        /// </summary>
        private static IEnumerable<short[]> ExtractSequences(IEnumerable<short> sequences, IList<short> indices)
        {
            var result = new List<short[]>();
            var seqList = new List<short>(sequences.Skip(2));
            for (var i = 1; i < indices.Count - 1; i++)
            {
                var start = indices[i];
                var count = (short)(indices[i + 1] - start);
                result.Add(seqList.Skip(1).Take(count - 1).ToArray());
                seqList.RemoveRange(0, count);
            }
            result.Add(seqList.Skip(1).ToArray());
            return result;
        }

        private string ConvertToString(IEnumerable<short> subSeq)
        {
            // Rebuilds the bit stream in time order: the words are reversed, each is written as 16
            // binary digits with bit 15 first, and the whole string is reversed, which puts bit 0
            // of the first word first.
            var list = string.Join("", subSeq.Reverse().Select(s => Convert.ToString(s,2).PadLeft(16,'0')).ToArray()).ToCharArray().Reverse().ToList();
            var sb = new StringBuilder();
            var isPause = false;
            var letter = ExtractLetter(list, isPause);
            // Runs alternate on and off. Decoding stops at the first run with no bit of the other
            // level after it, so the final off run and any zero padding yield no letter. Example
            // with the defaults: 0x00FF gives 8 ones followed by zeros, which decodes to "m".
            while (!string.IsNullOrEmpty(letter))
            {
                sb.Append(letter);
                isPause = !isPause;
                letter = ExtractLetter(list, isPause);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Measures the current run as the distance to the first bit of the other level and removes
        /// that run; returns empty when no such bit remains.
        /// </summary>
        private string ExtractLetter(List<char> bits, bool isPause)
        {
            var testBit = isPause ? '1' : '0';
            int len = bits.IndexOf(testBit);
            if (len == -1)
                return string.Empty;

            string s = MapLengthToString(len);
            bits.RemoveRange(0, len);
            return s;
        }

        /// <summary>
        /// Decodes the freshly read data into LedPlayerSequences.
        /// </summary>
        public override void AfterRead()
        {
            base.AfterRead();
            Parse();
        }

        /// <summary>
        /// Re-encodes before the base write, so the written bytes reflect the current durations and
        /// patterns.
        /// </summary>
        public override void BeforeWrite()
        {
            Calculate();
            base.BeforeWrite();
        }

        /// <summary>
        /// The durations are set before the patterns, and none of these steps encodes, because no
        /// firmware is set yet. The defaults name every non-Stop sequence once, keyed with spaces.
        /// </summary>
        public LedSequenceLayoutItem()
            : base("LedSequences", 0xff0000, 2048, true)
        {
            Unit = 1;
            Short = 4;
            Medium = 8;
            Long = 12;
            VeryLong = 24;

            // Normal Start chains V on runs through zero-length N pauses, giving one on run that
            // lasts a multiple of VeryLong.
            var ledDic = new Dictionary<string, string>
            {
                {"Volume Change", "u"},
                {"Volume Limit", "v"},
                {"Status 1", "m"},
                {"Status 2", "mmm"},
                {"Status 3", "mmmmm"},
                {"Status 4", "mmmmmmm"},
                {"Status Auto Phone", "mmmmmmmmm"},
                {"Status Dai", "lls"},
                {"Program 1", "m"},
                {"Program 2", "mmm"},
                {"Program 3", "mmmmm"},
                {"Program 4", "mmmmmmm"},
                {"Program Auto Phone", "mmmmmmmmm"},
                {"Program Dai", "lls"},
                {"Low Battery Warning", "usususususususususususususususu"},
                {"Flight Mode Start", "msmvmsmvmsmvmsm"},
                {"Normal Start",      "vnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnv"},
                {"Streamer A", "lls"},
                {"Streamer B", "lss"},
                {"Streamer C", "llsss"},
                {"Btb", "lssss"},
                {"Btle Connect", "lll"},
                {"Btle Disconnect", "s"},
                {"Btle Demo", "uuu"}
            };
            LedPlayerSequences = new LedSequences(ledDic);
        }

        /// <summary>
        /// Passes every entry except LedPlayerSequences to the base class. The LedPlayerSequences
        /// value is a comma-separated list of key#pattern entries, each written into the current
        /// pattern set, and only the first such entry is read. For example "Btb#lss,Status 1#m"
        /// replaces two patterns and leaves the rest unchanged.
        /// </summary>
        public override void SetCustomData(IEnumerable<KeyValuePair<string, string>> data)
        {
            if (data == null)
            {
                return;
            }
            var lst = data.Where(p => p.Key.CompareTo("LedPlayerSequences") != 0).ToList(); ;
            base.SetCustomData(lst);
            if (!data.Any(p => p.Key.CompareTo("LedPlayerSequences") == 0))
            {
                return;
            }

            var pair = data.First(p => p.Key.CompareTo("LedPlayerSequences") == 0);

            var value = pair.Value;

            var dic = new Dictionary<string, string>(LedPlayerSequences);

            foreach (var entry in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var s = entry.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                LedPlayerSequences[s[0].Trim()] = s[1].Trim();
            }
        }

    }

    /// <summary>
    /// Helper that turns enum names into the spaced keys used for patterns and error messages.
    /// </summary>
    public static class LedExtensions
    {
        /// <summary>
        /// Puts a space before each upper-case letter and before the first digit of each digit run,
        /// then drops the first character, which for a name starting with a capital is the added
        /// space. Examples: StatusAutoPhone gives "Status Auto Phone" and Status1 gives "Status 1".
        /// </summary>
        public static string AddSpaces(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            var res = "";
            var low = s.ToLowerInvariant();
            var numbers = 0;
            for (int i = 0; i < s.Length; i++)
            {
                numbers = char.IsDigit(s[i]) ? numbers + 1 : 0;
                if (s[i] != low[i] || numbers == 1)
                    res += " ";
                res += s[i];
            }
            return res.Substring(1);
        }

    }

}
