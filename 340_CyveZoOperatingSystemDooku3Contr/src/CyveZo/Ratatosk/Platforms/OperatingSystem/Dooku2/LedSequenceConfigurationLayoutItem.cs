/*
 * Keeps a set of named LED blink sequences, written as strings of duration letters, in step with
 * two firmware arrays: a flat pattern table and a table of start offsets into it. Setting a timing
 * length, the firmware or the sequence set re-runs Calculate. Calculate validates and encodes the
 * strings, packs both arrays through a processor-specific loader format, and writes the bytes into
 * this layout item at offset 0. After a read, Parse goes the other way, pulling both arrays out of
 * the raw data and turning each bit run back into letters. Setters that fail restore the previous
 * value and recalculate before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Product;
using NLog;
using CyveZo.XPlatform.Transform;


namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku2
{
    /// <summary>
    /// Layout item whose raw data is produced from LedPlayerSequences and the five timing lengths,
    /// and is parsed back into LedPlayerSequences after a read.
    /// </summary>
    public class LedSequenceLayoutItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// Firmware symbol names for the pattern table and the offset table; lookups in
        /// Firmware.Variables use them exactly as written.
        /// </summary>
        const string PatternsName = "osLedSignalingPatterns";
        const string IndicesName = "osLedSignalingPatternIndecies";

        /// <summary>
        /// Declaration order matters: the encoder lays out sequences in this order with Stop first,
        /// and Parse names decoded entries by position, so reordering changes the stored layout.
        /// </summary>
        internal enum LedPlayerSequence
        {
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
            BtleDemo
        }

        /// <summary>
        /// Turns one sequence letter into a bit count using the supplied lengths. N has length
        /// zero, so it separates two runs of the same level without a gap. Only the upper-case
        /// letters listed are accepted; anything else throws.
        /// </summary>
        static int MapChar2Length(char c, int u, int s, int m, int l, int v)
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

        /// <summary>
        /// Inverse of MapChar2Length for a run of bits. Without eating, a length is rounded up to
        /// the next named length (with defaults, 3 becomes s and 9 becomes l). Above VeryLong, or
        /// while eating, the run is split into exact pieces joined by n. Example with defaults 1,
        /// 4, 8, 12, 24: 30 gives vn + eating(6) = vn + sn + eating(2) = vnsnunu, that is 24+4+1+1.
        /// </summary>
        string MapLengthToString(int length, bool eating = false)
        {
            if (eating)
            {
                if (length <= Unit) return "u";
                if (length < Short) return "un" + MapLengthToString(length - Unit, true);
                if (length == Short) return "s";
                if (length < Medium) return "sn" + MapLengthToString(length - Short, true);
                if (length == Medium) return "m";
                if (length < Long) return "mn" + MapLengthToString(length - Medium, true);
                if (length == Long) return "l";
                if (length < VeryLong) return "ln" + MapLengthToString(length - Long, true);
                if (length == VeryLong) return "v";
                return "vn" + MapLengthToString(length - VeryLong, true);
            }
            else
            {
                if (length <= Unit) return "u";
                if (length <= Short) return "s";
                if (length <= Medium) return "m";
                if (length <= Long) return "l";
                if (length <= VeryLong) return "v";
                return "vn" + MapLengthToString(length - VeryLong, true);
            }
        }

        /// <summary>
        /// Length in bits of U. Each of the five length setters rejects values below 1, then
        /// recalculates; if Calculate throws, the old value is put back and recalculated before the
        /// exception is passed on.
        /// </summary>
        int _unitValue;
        public int Unit
        {
            get { return _unitValue; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Unit value must be positive");
                }

                var oldValue = _unitValue;
                try
                {
                    _unitValue = value;
                    Calculate();
                }
                catch
                {
                    // Restores the previous value and re-encodes, so the raw data again matches
                    // the restored settings.
                    _unitValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        int _shortValue;
        public int Short
        {
            get { return _shortValue; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Short value must be positive");
                }

                var oldValue = _shortValue;
                try
                {
                    _shortValue = value;
                    Calculate();
                }
                catch
                {
                    _shortValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        int _mediumValue;
        public int Medium
        {
            get { return _mediumValue; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Medium value must be positive");
                }

                var oldValue = _mediumValue;
                try
                {
                    _mediumValue = value;
                    Calculate();
                }
                catch
                {
                    _mediumValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        int _longValue;
        public int Long
        {
            get { return _longValue; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Long value must be positive");
                }

                var oldValue = _longValue;
                try
                {
                    _longValue = value;
                    Calculate();
                }
                catch
                {
                    _longValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        int _veryLongValue;
        /// <summary>
        /// Length of V; it is also the largest piece MapLengthToString emits before it splits a run
        /// with n.
        /// </summary>
        public int VeryLong
        {
            get { return _veryLongValue; }
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Very long value must be positive");
                }

                var oldValue = _veryLongValue;
                try
                {
                    _veryLongValue = value;
                    Calculate();
                }
                catch
                {
                    _veryLongValue = oldValue;
                    Calculate();
                    throw;
                }
            }
        }

        Firmware _firmware;
        /// <summary>
        /// A null firmware is accepted and leaves encoding idle, since Calculate returns early.
        /// Otherwise the loader format and MaxLength are taken from this firmware before encoding.
        /// </summary>
        void SetFirmware(Firmware fw)
        {
            _firmware = fw;
            if (_firmware == null) return;
            // Rejects a firmware that has neither LED symbol.
            if (!_firmware.Variables.Keys.Contains(PatternsName) && !_firmware.Variables.Keys.Contains(IndicesName))
            {
                throw new ArgumentException(string.Format("Firmware doesn't contain Led symbols: {0},{1}", PatternsName, IndicesName));
            }

            _loaderFormat = LoaderFormat.CreateLoader(_firmware.ProcessorType);
            // MaxLength is the number of shorts in the firmware's pattern array. The encoded
            // pattern table must fit in it and is zero-padded up to it.
            MaxLength = ((short[])_firmware.Variables[PatternsName].Value).Length;
            Calculate();
        }

        [CrititcalOrder]
        public Firmware Firmware
        {
            get { return _firmware; }
            set
            {
                var oldValue = _firmware;
                try
                {
                    // If the new firmware is rejected or cannot be encoded, the previous one is
                    // set again before rethrowing.
                    SetFirmware(value);
                }
                catch
                {
                    SetFirmware(oldValue);
                    throw;
                }
            }
        }

        int MaxLength { get; set; }

        LoaderFormat _loaderFormat;

        /// <summary>
        /// Assigning a set re-encodes it. The _first flag attaches Callback only on the first
        /// assignment, so edits made through that first object also re-encode.
        /// </summary>
        [CustomDataSerializer(typeof(LedPlayerSequencesSerializer))]
        public LedSequences LedPlayerSequences
        {
            get { return _ledPlayerSequences; }
            set
            {
                _ledPlayerSequences = value;
                if (!_first)
                {
                    _ledPlayerSequences.callback = Callback;
                    _first = true;
                }
                Calculate();
            }
        }

        void Callback()
        {
            Calculate();
        }

        LedSequences _ledPlayerSequences;
        bool _first;

        /// <summary>
        /// Returns without touching the raw data until a firmware with both symbols and a sequence
        /// set are present. The constructor depends on this because it sets the lengths before any
        /// firmware exists.
        /// </summary>
        void Calculate()
        {
            if (Firmware == null) return;
            if (!Firmware.Variables.Keys.Contains(PatternsName) || !Firmware.Variables.Keys.Contains(IndicesName)) return;
            if (LedPlayerSequences == null) return;

            // Encoding validates the whole set and may throw; the property setters catch that to
            // roll back.
            var pair = EncodeLedSequences(LedPlayerSequences, Unit, Short, Medium, Long, VeryLong, MaxLength);

            var d = Format(pair);
            // The formatted loader bytes replace the item's content from offset 0.
            SetRange(0, d);
        }

        /// <summary>
        /// Sorts each memory space's blocks by address and merges neighbours that touch. Each list
        /// holds at least one block here, because Add creates a list only when it adds a block to
        /// it.
        /// </summary>
        void Optimize(Dictionary<MemorySpace, List<MemoryBlock>> data)
        {
            foreach (var ms in data.Keys.ToList())
            {
                data[ms].Sort((mb1, mb2) => mb1.Address.CompareTo(mb2.Address));
                data[ms] = MergeItems(data[ms][0], data[ms].GetRange(1, data[ms].Count - 1));
            }
        }

        /// <summary>
        /// Recursive merge over an address-sorted list. A block starting exactly where mb ends is
        /// folded into mb; otherwise mb is emitted and merging continues from that block. Example:
        /// a block at 0x100 with 0x20 bytes and a block at 0x120 become one block at 0x100.
        /// </summary>
        static List<MemoryBlock> MergeItems(MemoryBlock mb, List<MemoryBlock> tail)
        {
            if (tail == null || tail.Count == 0) return new List<MemoryBlock> { mb };
            var first = tail[0];
            var tl = tail.GetRange(1, tail.Count - 1);
            var result = new List<MemoryBlock>();
            if (first.Address == mb.Address + mb.Data.Length)
            {
                var merged = mb.MergeWith(first);
                result.AddRange(MergeItems(merged, tl));
            }
            else
            {
                result.Add(mb);
                result.AddRange(MergeItems(first, tl));
            }

            return result;
        }

        void Add(Dictionary<MemorySpace, List<MemoryBlock>> data, string firmwareVariableName, short[] val)
        {
            // Writes the array into the firmware's own variable symbol, then takes that symbol's
            // memory block, so the block carries the new data at the symbol's address.
            var vs = _firmware.Variables[firmwareVariableName];
            vs.Value = val;

            if (!data.ContainsKey(vs.MemorySpace)) data.Add(vs.MemorySpace, new List<MemoryBlock>());

            data[vs.MemorySpace].Add(vs.ToMemoryBlock());
        }

        byte[] Format(Pair<short[], short[]> inp)
        {
            // Chunks left from an earlier format or parse are cleared, so the output holds only
            // this result.
            _loaderFormat.ClearChunks();

            var data = new Dictionary<MemorySpace, List<MemoryBlock>>();
            // Second of the pair is the pattern table and First is the offset table, as
            // EncodeLedSequences returns them.
            Add(data, PatternsName, inp.Second);
            Add(data, IndicesName, inp.First);

            Optimize(data);

            // group by memoryspace
            var items = new List<MemoryBlock>();
            foreach (var k in data.Keys)
            {
                items.AddRange(data[k]);
            }

            _loaderFormat.Format(items);
            return _loaderFormat.Data;
        }

        VariableSymbol ExtractVariable(string name, IEnumerable<MemoryBlock> mbs)
        {
            // Finds the block whose memory space and address match the symbol exactly; First
            // throws if the parsed data has no such block.
            var vs = _firmware.Variables[name];
            vs.SetFromMemoryBlock(mbs.First(mb => mb.MemorySpace == vs.MemorySpace && mb.Address == vs.Address));
            return vs;
        }

        void Parse()
        {
            // RawData must already hold the item's bytes; AfterRead calls base.AfterRead before
            // Parse for this reason.
            _loaderFormat.ClearChunks();
            _loaderFormat.Parse(RawData);

            var mbs = _loaderFormat.ChunksAsMemoryBlocks;
            var patterns = ExtractVariable(PatternsName, mbs);
            var indices = ExtractVariable(IndicesName, mbs);

            var seqs = ExtractSequences((short[])patterns.Value, (short[])indices.Value);

            int counter = 0;
            foreach (var seq in seqs)
            {
                var ss = ConvertToString(seq);
                if (string.IsNullOrEmpty(ss))
                {
                    continue;
                }

                // counter + 1 skips Stop, so the n-th non-empty decoded sequence takes the
                // (n+1)-th enum name. For example, counter 0 gives VolumeChange, then Volume
                // Change via AddSpaces. Empty results do not advance counter.
                var key = Enum.GetValues(typeof(LedPlayerSequence)).GetValue(counter + 1).ToString().AddSpaces();

                _ledPlayerSequences[key] = ss;

                counter++;
            }
        }

        /// <summary>
        /// Splits the flat pattern table back into per-sequence word arrays. The first two shorts
        /// are Stop's bit count and word and are dropped. Each later entry is a bit-count header
        /// followed by len - 1 data words, where len is the gap between neighbouring offsets. The
        /// last entry has no following offset, so it takes everything left, including the zero
        /// padding up to MaxLength.
        /// </summary>
        static IEnumerable<short[]> ExtractSequences(IEnumerable<short> sequences, IList<short> indices)
        {
            var result = new List<short[]>();
            var seqList = new List<short>(sequences.Skip(2));
            for (int i = 1; i < indices.Count - 1; i++)
            {
                var from = indices[i];
                var len = (short)(indices[i + 1] - from);

                result.Add(seqList.Skip(1).Take(len - 1).ToArray());

                seqList.RemoveRange(0, len);
            }

            // The last sequence
            result.Add(seqList.Skip(1).ToArray());

            return result;
        }

        string ConvertToString(IEnumerable<short> subSeq)
        {
            // Builds a time-ordered bit list. Each word becomes 16 binary digits, and reversing
            // both the word order and the joined string puts bit 0 of the first word first,
            // matching how ShiftIn fills words.
            List<char> bits = string.Join("", subSeq.Reverse().Select(s => Convert.ToString(s, 2).PadLeft(16, '0')).ToArray()).Reverse().ToList();

            var sb = new StringBuilder();
            var isPause = false;
            // Runs alternate between lit (1) and dark (0), starting lit. Decoding stops when the
            // bit that would end the next run no longer occurs, so trailing dark padding is
            // dropped.
            var letter = ExtractLetter(bits, isPause);
            while (!string.IsNullOrEmpty(letter))
            {
                sb.Append(letter);
                isPause = !isPause;
                letter = ExtractLetter(bits, isPause);
            }

            return sb.ToString();
        }

        string ExtractLetter(List<char> bits, bool isPause)
        {
            // A lit run ends at the first 0 and a dark run at the first 1, so the index equals the
            // run length; for example 1111 followed by 0 gives 4, which maps to s with the default
            // lengths.
            char cTarget = isPause ? '1' : '0';
            int index = bits.IndexOf(cTarget);
            if (index == -1)
            {
                return string.Empty;
            }

            // Uses rounding-up mode, so the decoded letters follow the current lengths.
            var result = MapLengthToString(index);
            bits.RemoveRange(0, index);

            return result;
        }

        /// <summary>
        /// Parse runs after the base read, so RawData holds the freshly read bytes.
        /// </summary>
        public override void AfterRead()
        {
            base.AfterRead();

            Parse();
        }

        public override void BeforeWrite()
        {
            // Re-encodes before the base write, so the bytes written reflect the current sequences
            // and lengths.
            Calculate();

            base.BeforeWrite();
        }

        /// <summary>
        /// The lengths are set before any firmware exists, so these assignments only store values.
        /// The default set must name every sequence except Stop, because the encoder requires all
        /// of them.
        /// </summary>
        public LedSequenceLayoutItem()
            : base("LedSequences", 0xff0000, 2048, true)
        {
            Unit = 1;
            Short = 4;
            Medium = 8;
            Long = 12;
            VeryLong = 24;

            var seqs = new Dictionary<string, string>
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
                                       {"Normal Start", "vnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnvnv"},
                                       {"Streamer A", "lls"},
                                       {"Streamer B", "lss"},
                                       {"Streamer C", "llsss"},
                                       {"Btb", "lssss"},
                                       {"Btle Connect", "lll"},
                                       {"Btle Disconnect", "s"},
                                       {"Btle Demo", "uuu"}
                                   };

            LedPlayerSequences = new LedSequences(seqs);
        }

        #region Encode


        /// <summary>
        /// Every sequence name except Stop; a sequence set must contain each of these keys exactly
        /// once.
        /// </summary>
        static IEnumerable<string> AllowedStrings { get { return Enum.GetNames(typeof(LedPlayerSequence)).Where(s => s != LedPlayerSequence.Stop.ToString()); } }

        /// <summary>
        /// Total bit count of a sequence; for example MSM with the default lengths is 8+4+8 = 20.
        /// </summary>
        static int Meassure(string sequence, int u, int s, int m, int l, int v)
        {
            return sequence.Sum(x => MapChar2Length(x, u, s, m, l, v));
        }

        /// <summary>
        /// Shifts one bit in at the top of word, so earlier bits move toward bit 0. Before every
        /// 16th bit, the very first included, the current word is pushed and reset. This adds a
        /// leading empty word that EncodeLedSequence later drops.
        /// </summary>
        static void ShiftIn(ref short bc, ref ushort word, ushort bit, List<short> bits)
        {
            if (bc % 16 == 0)
            {
                bits.Add((short)word);
                word = 0;
            }

            word >>= 1;
            word |= bit;
            bc += 1;
        }

        /// <summary>
        /// Encodes one upper-case sequence as alternating lit and dark runs, starting lit, followed
        /// by dark padding, and returns its bit count with the packed words. A trailing R makes
        /// three copies, each padded with 60 - length dark bits so each spans 60 bits when length
        /// is at most 60; otherwise 5 dark bits follow one copy. Example with defaults: U gives 1
        /// lit + 5 dark = 6 bits, packed as the single word 0x0001.
        /// </summary>
        static Pair<short, short[]> EncodeLedSequence(string sequence, int u, int s, int m, int l, int v)
        {
            var bits = new List<short>();

            short numberOfBits = 0;
            ushort word = 0;

            var seq = sequence;
            var isRepeat = sequence.EndsWith("R");
            if (isRepeat)
            {
                seq = seq.Substring(0, seq.Length - 1);
            }

            var length = Meassure(seq, u, s, m, l, v);
            var bitsToInsert = isRepeat ? 60 - length : 5;
            for (var n = 0; n < (isRepeat ? 3 : 1); n++)
            {
                ushort bit = 0x8000;

                // the sequence
                foreach (var c in seq)
                {
                    for (var i = 0; i < MapChar2Length(c, u, s, m, l, v); i++)
                    {
                        ShiftIn(ref numberOfBits, ref word, bit, bits);
                    }
                    // Convert to opposite bit
                    bit ^= 0x8000;
                }

                for (var i = 0; i < bitsToInsert; i++)
                {
                    ShiftIn(ref numberOfBits, ref word, 0, bits);
                }
            }

            // Right-aligns the last partial word so its first bit sits at bit 0; for an exact
            // multiple of 16 the shift is 16 % 16 = 0. For 6 bits, 0x0400 >> 10 = 0x0001.
            var unusedBits = 16 - numberOfBits % 16;
            word >>= unusedBits % 16;

            bits.Add((short)word);

            // Skip(1) drops the empty word ShiftIn pushed before the first bit.
            return new Pair<short, short[]>(numberOfBits, bits.Skip(1).ToArray());
        }

        static Pair<short[], short[]> EncodeLedSequences(Dictionary<string, string> sequences, int u, int s, int m, int l, int v, int maxLength)
        {
            // LedSequence is a object with the patterns for all the led sequences
            var allowedSequences = new List<string>(AllowedStrings);
            // The whole set is validated before anything is encoded. Keys, with spaces removed,
            // must each name a distinct non-Stop sequence, and all of them must be present. Each
            // value, after trimming, upper-casing and removing one trailing R, must be non-empty,
            // have odd length and use only S, L, M, U, V and N.
            if (sequences == null || sequences.Keys.Count == 0)
            {
                throw new ArgumentException("LedSequence must not be null or empty");
            }

            foreach (var kvp in sequences)
            {
                var key = kvp.Key.Replace(" ", "");
                if (!allowedSequences.Contains(key))
                {
                    // Also reached when two keys collapse to the same name, such as Status 1 and
                    // Status1, because the first one already removed the name from the list.
                    throw new ArgumentException(string.Format("Led sequence key unknown/or already defined: '{0}'", key));
                }

                // Remove from the wish list
                allowedSequences.Remove(key);
            }

            if (allowedSequences.Count() != 0)
            {
                throw new ArgumentException(string.Format("The led sequence key(s): {0} is/are missing", allowedSequences.Select(ss => ss.AddSpaces()).Aggregate(string.Empty, (ac, ss) => ac += ", " + ss).Substring(2)));
            }

            foreach (var kvp in sequences)
            {
                var seq = kvp.Value.Trim().ToUpper();
                if (seq.EndsWith("R"))
                {
                    seq = seq.Substring(0, seq.Length - 1);
                }

                // Odd length makes every sequence start and end with a lit run.
                if (string.IsNullOrEmpty(seq) || seq.Length % 2 != 1 || seq.ToCharArray().Except(new[] { 'S', 'L', 'M', 'U', 'V', 'N' }).Count() != 0)
                {
                    throw new ArgumentException(string.Format("Sequence:'{0}' for key: {1} is illegal", kvp.Value, kvp.Key));
                }
            }

            // The layout order is Stop followed by the enum order, whatever the order of the input
            // dictionary.
            allowedSequences.Clear();
            allowedSequences.Add(LedPlayerSequence.Stop.ToString());
            allowedSequences.AddRange(AllowedStrings);

            var filteredSequences = sequences.ToDictionary(kp3 => kp3.Key.Replace(" ", ""), kp3 => kp3.Value.Trim().ToUpper());

            var paterns = new SortedList<string, Pair<short, short[]>>();
            foreach (var kvpLedSeq in filteredSequences)
            {
                var pair = EncodeLedSequence(kvpLedSeq.Value, u, s, m, l, v);

                paterns.Add(kvpLedSeq.Key, pair);
            }

            // Add Stop
            paterns.Add(LedPlayerSequence.Stop.ToString(), new Pair<short, short[]>(1, new short[] { 0 }));

            var flatMap = new List<short>();
            var indexMap = new List<short>();
            short nextPos = 0;

            // Each entry is its bit count followed by its words, and indexMap records where the
            // entry starts. Example: Stop at 0 takes 2 shorts, so Volume Change starts at 2; its
            // default u is (6, [1]), so Volume Limit starts at 4.
            foreach (var key in allowedSequences)
            {
                indexMap.Add(nextPos);

                flatMap.Add(paterns[key].First);
                flatMap.AddRange(paterns[key].Second);

                nextPos += (short)(1 + paterns[key].Second.Count());
            }

            var arr = new short[maxLength];
            var final = flatMap.ToArray();
            // The flat table must fit the firmware array; a shorter table is left zero-padded to
            // MaxLength.
            if (final.Length > maxLength)
            {
                throw new ArgumentException("Blink patterns are too complex, try to reduce length/transitions");
            }

            // BlockCopy counts bytes, hence the count times sizeof(short).
            Buffer.BlockCopy(final, 0, arr, 0, flatMap.Count() * sizeof(short));
            return new Pair<short[], short[]>(indexMap.ToArray(), arr);
        }

        #endregion

        #region Decoding

        /// <summary>
        /// Passes every entry except LedPlayerSequences to the base, then applies that entry as
        /// comma-separated name#sequence pairs, for example Btb#lssss,Btle Demo#uuu. Each pair is
        /// assigned through the sequence set's indexer with name and letters trimmed. A pair with
        /// no part after # throws when s[1] is read.
        /// </summary>
        public override void SetCustomData(IEnumerable<KeyValuePair<string, string>> data)
        {
            if (data == null)
            {
                return;
            }

            var d = data.Where(p => p.Key.CompareTo("LedPlayerSequences") != 0).ToList();
            base.SetCustomData(d);

            if (!data.Any(p => p.Key.CompareTo("LedPlayerSequences") == 0))
            {
                return;
            }

            var pair = data.First(p => p.Key.CompareTo("LedPlayerSequences") == 0);
            var seqs = pair.Value;

            foreach (var seq in seqs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var s = seq.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                LedPlayerSequences[s[0].Trim()] = s[1].Trim();
            }
        }

        #endregion
    }

    public static class LedExtensions
    {
        /// <summary>
        /// Inserts a space before each character that changes when lower-cased and before the first
        /// digit of each digit run, then drops the first character of the result. Example:
        /// StatusAutoPhone becomes Status Auto Phone, and Program1 becomes Program 1.
        /// </summary>
        public static string AddSpaces(this string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var result = "";
            var low = s.ToLowerInvariant();
            var digitsCounter = 0;
            for (var i = 0; i < s.Length; i++)
            {
                digitsCounter = char.IsDigit(s[i]) ? digitsCounter + 1 : 0;
                if (s[i] != low[i] || digitsCounter == 1)
                {
                    result += " ";
                }

                result += s[i];
            }

            return result.Substring(1);
        }
    }
}
