/*
 * Keeps a table of preset start addresses in the storage layout and tracks which preset slots are
 * in use. PresetTable decodes each 4-byte entry, where zero means empty, and encodes addresses
 * back. PresetTableHandler finds that item on the blackboard, fills it from the fitting block or a
 * channel, and writes it back the same way. It also keeps a committed copy of what was last read
 * or written. Slot ranges for normal and auto presets come from configuration properties, which
 * Initialize reads lazily before any command uses them, and static encoders and decoders map
 * preset properties to firmware variables.
 */
using static CyveZo.Algorithm.Core.ArrayExt;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;
using CyveZo.Ratatosk.Product.Specialized;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    /// <summary>
    /// Layout item whose bytes form an array of 4-byte preset entries; a zero entry means the slot
    /// holds no preset.
    /// </summary>
    public class PresetTable : NvramLayout.FixedSizeLayoutItem
    {
        private const Int32 Offset = 0x04;

        /// <summary>
        /// Bias added to every nonzero stored address; the expression evaluates to
        /// Product.Preset.SizeOfHeader.
        /// </summary>
        private Int32 MagicValue { get { return Product.Preset.SizeOfHeader + 4 - 4; } }

        public Int32[] Table
        {
            get
            {
                // A new array is decoded on every access, so changing it does not reach the stored
                // bytes; write through the indexer or SetAddressOfPreset instead.
                Int32[] ret = new Int32[this.NumberOfEntries];

                for (Int32 i = 0; i < this.NumberOfEntries; i++)
                {
                    // Entry i starts at byte offset i << 2, e.g. entry 5 at byte 20.
                    Int32 v = GetInt32(i << 2);

                    // Zero stays zero so empty slots remain recognisable; only nonzero words have
                    // their 16-bit halves swapped and the bias removed, the reverse of the setter.
                    if (v != 0)
                        v = v.SwapUpperAndLower16Bits() - this.MagicValue;

                    ret[i] = v;
                }

                return ret;
            }
        }

        public Int32 this[Int32 x]
        {
            get
            {
                // Only the getter checks the range; x is an entry index, not a byte offset.
                if (x < 0 || x >= NumberOfEntries)
                    throw new ArgumentOutOfRangeException("x");

                Int32 s = GetInt32(x << 2).SwapUpperAndLower16Bits();

                if (s != 0)
                    return s - this.MagicValue;
                else
                    return 0;
            }
            // Reverse of the getter: a nonzero value gets the bias added, then the halves are
            // swapped and the word is stored at byte offset x << 2; writing 0 stores 0 and marks
            // the slot empty.
            set
            {
                Int32 v = value;

                if (v != 0)
                    v = v + this.MagicValue;

                SetData(x << 2, v.SwapUpperAndLower16Bits());
            }
        }

        public void CopyTo(Int32[] copy)
        {
            this.Table.CopyTo(copy, 0);
        }

        public Boolean GetInUse(Int32 x)
        {
            return (this[x] == 0 ? false : true);
        }

        /// <summary>
        /// The default 66-byte size gives 16 entries (66 &gt;&gt; 2, the two extra bytes ignored),
        /// so 13 regular presets remain after the three fast-load slots, matching Preset0 to
        /// Preset12 and FastLoadPreset0 to FastLoadPreset2 in FindNameForPresetNumber.
        /// </summary>
        public Int32 MaximumNumberOfPresets { get { return this.NumberOfEntries - NumberOfFastloadPresets; } }
        private const Int32 NumberOfFastloadPresets = 3;

        /// <summary>
        /// Decode number of entries from size in bytes
        /// </summary> 
        public Int32 NumberOfEntries { get { return this.Size >> 2; } }

        /// <summary>
        /// Default placement: start address 0x8000, 66 bytes.
        /// </summary>
        public PresetTable() : this(0x8000, 66) { }

        public PresetTable(Int32 startAddress, Int32 size)
            : base("PresetTable", startAddress, (Int16)size)
        {
        }

        /// <summary>
        /// Same encoding as the indexer setter but without a range check; idx is an entry index.
        /// </summary>
        public void SetAddressOfPreset(Int32 idx, Int32 value)
        {
            Int32 v = 0;

            if (value != 0)
                v = value + this.MagicValue;

            SetData(idx << 0x02, v.SwapUpperAndLower16Bits());
        }

        /// <summary>
        /// Checks whether the PresetTable has changed relative to committed memory in the specialized firmware algorithms
        /// </summary>
        /// <param name="committedPresetTable">The data to be checked relative to</param>
        /// <returns>True if changed, othewise False</returns>
        public Boolean HasChangedFrom(Int32[] committedPresetTable)
        {
            // Compares decoded values entry by entry; committedPresetTable must hold at least
            // NumberOfEntries values.
            return Enumerable.Range(0, this.NumberOfEntries).Any(i => this.Table[i] != committedPresetTable[i]);
        }
    }

    /// <summary>
    /// Configurable preset counts; the defaults of 4 normal and 2 auto presets become the slot
    /// ranges set up in Initialize.
    /// </summary>
    [Property("NumberOfButtonsPresets", typeof(Int16), DefaultValue = (Int16)3, MinValue = (Int16)0)]
    [Property("MaximumNumberOfPresets", typeof(Int32), DefaultValue = 16, MinValue = 16, MaxValue = 16, FromConfiguration = true, IsVisibleOn = "", IsShared = true)]
    [Property("MaximumNumberOfAutoPresets", typeof(Int32), DefaultValue = 2, MinValue = 1, MaxValue = 2, FromConfiguration = true, IsVisibleOn = "", IsShared = true)]
    [Property("MaximumNumberOfNormalPresets", typeof(Int32), DefaultValue = 4, MinValue = 1, MaxValue = 4, FromConfiguration = true, IsVisibleOn = "", IsShared = true)]
    [Property("Os.IsAutoPhonePresetEnabled", typeof(Boolean), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsSasPresetEnabled", typeof(Boolean), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [HasManualStateMaintenance]
    public class PresetTableHandler : BlackboardComponent
    {
        #region Fields

        /// <summary>
        /// Set once Initialize has read the configuration; the slot ranges are not re-read
        /// afterwards.
        /// </summary>
        private bool IsInitialized { get; set; }

        /// <summary>
        /// Slot layout from configuration: normal presets occupy entries _minNormal to _maxNormal -
        /// 1, auto presets start at _minAuto and span _autoNumber entries, and _size is the length
        /// of the initial committed copy.
        /// </summary>
        int _autoNumber;
        int _minAuto;
        int _minNormal;
        int _normalNumber;
        int _maxNormal;

        int _size;

        /// <summary>
        /// Decoded table as last read from or written to the product, used to tell which presets
        /// can be loaded, as opposed to the live table that commands edit.
        /// </summary>
        int[] _commitedPresetTable;

        #endregion

        #region Other Utility methods

        /// <summary>
        /// Null when the blackboard has no storage layout; the read and write paths then use the
        /// channel.
        /// </summary>
        public NvramLayout.FittingBlock FittingBlock
        {
            get
            {
                if (this.Blackboard.StorageLayout != null) return this.Blackboard.StorageLayout.FittingBlock;
                return null;
            }
        }

        /// <summary>
        /// First CombinedPreset layout item, if any; FindPresetByPresetNumber consults it before
        /// looking presets up by name.
        /// </summary>
        private CombinedPreset CombinedPreset
        {
            get
            {
                if (Blackboard.StorageLayout != null)
                    return Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is CombinedPreset) as CombinedPreset;
                else
                    return null;
            }
        }

        #endregion

        #region Constants

        private const String OsIsAutoPhonePresetEnabledFirmwareVariableName = "osAppPresetPhone";
        private const String OsIsSasPresetEnabledFirmwareVariableName = "osAppPresetSAS";
        private const String OsAppLastButtonPresetName = "osAppLastButtonPreset";

        #endregion

        #region Initialize

        private void Initialize()
        {
            if (IsInitialized) return;

            _size = (Int32)this.Blackboard.Properties["MaximumNumberOfPresets"].Value;
            _autoNumber = (Int32)this.Blackboard.Properties["MaximumNumberOfAutoPresets"].Value;
            _normalNumber = (Int32)this.Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
            _minNormal = 0;
            // With the defaults (4 normal, 2 auto), normal presets use entries 0 to 3 and auto
            // presets start at entry 4, so they use entries 4 and 5.
            _maxNormal = _normalNumber + _minNormal;
            _minAuto = _maxNormal;

            // Starts as all zeros, so every preset counts as unreadable until a read or write
            // replaces it.
            _commitedPresetTable = Enumerable.Repeat(0, _size).ToArray();

            IsInitialized = true;
        }

        public PresetTableHandler()
        {
            this._presetTable = null;
        }

        #endregion

        #region Table handling

        /// <summary>
        /// Snapshot of the committed copy taken by Backup and put back by Restore.
        /// </summary>
        private Int32[] _backup;

        private PresetTable _presetTable;
        /// <summary>
        /// Resolved from the blackboard's layout items on first use and cached; throws
        /// AlgorithmException when no item named PresetTable exists.
        /// </summary>
        private PresetTable PresetTable
        {
            get
            {
                this.Initialize();

                if (this._presetTable != null) return this._presetTable;
             
                if (!Blackboard.LayoutItems.ContainsKey("PresetTable"))
                    throw new AlgorithmException("PresetTable doesn't exist in StorageLayout: " + this.Blackboard.StorageLayout.Name);
                this._presetTable = (PresetTable)Blackboard.LayoutItems["PresetTable"];

                return this._presetTable;
            }
        }

        /// <summary>
        /// Read the preset table from the fitting block or directly from the product
        /// </summary>
        [RunAfter("FittingBlockHandler.ReadFittingBlock")]
        public void ReadPresetTableFromFittingBlock(Channel channel)
        {
            // When a fitting block exists, the table is copied out of it rather than read from the
            // product, so the channel is dropped.
            ReadPresetTable(FittingBlock != null ? (Channel)null : channel);
        }
        private void ReadPresetTable(Channel channel)
        {
            this.Initialize();

            // Cleared first so GetErrorState reports only a failure of this read.
            _errorState = null;
            try
            {
                if (channel != null)
                    this.PresetTable.Read(channel);
                else
                {
                    if (this.FittingBlock != null)
                        this.FittingBlock.CopyDataInto(this.PresetTable);
                }

                // Replaces the committed copy with one sized to the actual table, so its length
                // matches NumberOfEntries even if that differs from MaximumNumberOfPresets.
                _commitedPresetTable = new Int32[this._presetTable.Table.Length];
                this.PresetTable.CopyTo(this._commitedPresetTable);
            }
            catch (Exception e)
            {
                // On any failure the live table is zeroed, marking every slot empty, and the
                // exception is stored instead of thrown, so callers must check GetErrorState.
                if (this._presetTable != null)
                    for (Int32 i = 0; i < this._presetTable.Table.Length; ++i)
                        _presetTable[i] = 0;
                _errorState = e;
            }
        }

        private System.Exception _errorState;
        public System.Exception GetErrorState()
        {
            return _errorState;
        }

        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void SetNumberOfButtonPresets()
        {
            // A value of -1 for Os.DaiPresetNumber means the number is not fixed; the count of
            // nonzero normal slots is used instead, e.g. two used normal slots give 2.
            Int16 numberOfButtonsPresets = (Int16)Blackboard.Properties["Os.DaiPresetNumber"].Value;
            if (numberOfButtonsPresets == -1)
            {
                Initialize();
                numberOfButtonsPresets = (Int16)ActivePresets(PresetType.NormalPreset).Count();
            }
            // NumberOfButtonsPresetsEncoder turns this into the firmware value count minus one.
            Blackboard.Properties["NumberOfButtonsPresets"].Value = numberOfButtonsPresets;
        }

        /// <summary>
        /// Write the preset table into the fitting block or directly into the product
        /// </summary>
        [RunBefore("FittingBlockHandler.WriteFittingBlock")]
        public void WritePresetTableIntoFittingBlock(Channel channel)
        {
            // Mirror of the read path: with a fitting block, the table goes into it and is written
            // along with it.
            WritePresetTable(FittingBlock != null ? (Channel)null : channel);
        }
        private void WritePresetTable(Channel channel)
        {
            this.Initialize();

            if (channel != null)
                this.PresetTable.Write(channel);
            else
            {
                if (this.FittingBlock != null)
                    this.FittingBlock.CopyDataFrom(this.PresetTable);
            }

            // After a write the product matches the live table, so the committed copy is refreshed
            // in place; it must be at least NumberOfEntries long.
            this.PresetTable.CopyTo(_commitedPresetTable);
        }

        #endregion

        #region Commands

        [SharedCommand]
        public IEnumerable<Int32> ActivePresets(PresetType type)
        {
            Initialize();

            // Any type other than NormalPreset, including All, selects the auto range.
            Int32 begin = (type == PresetType.NormalPreset ? _minNormal : _minAuto);

            // Yields absolute table indices, not positions in the slice, because begin is
            // incremented per element; with the defaults, an auto slice where only entry 5 is
            // nonzero yields 5.
            return PresetTable.Table.SubArray(begin, type == PresetType.NormalPreset ? _normalNumber : _autoNumber).Select(s => new { index = begin++, value = s }).Where(q => q.value != 0).Select(z => z.index);

        }

        [SharedCommand]
        public Int32 FindNumberOfUnused(PresetType type)
        {
            Initialize();

            // All spans no single range, so it is reported as unlimited.
            if (type == PresetType.All)
                return Int32.MaxValue;

            Int32 begin = (type == PresetType.NormalPreset ? _minNormal : _minAuto);

            return PresetTable.Table.SubArray(begin, type == PresetType.NormalPreset ? _normalNumber : _autoNumber).Count(p => p == 0);
        }

        /// <summary>
        /// Backup operations
        /// </summary>
        [SharedCommand]
        public void Backup()
        {
            Initialize();
            // Backs up the committed copy only; the live table is untouched.
            _backup = (Int32[])_commitedPresetTable.Clone();
        }

        /// <summary>
        /// Restore operations
        /// </summary>
        [SharedCommand]
        public void Restore()
        {
            Initialize();
            // Requires an earlier Backup; cloning keeps later edits to the committed copy from
            // changing the snapshot.
            this._commitedPresetTable = (Int32[])_backup.Clone();
        }

        [SharedCommand]
        public Int32 FindFree(PresetType type)
        {
            Initialize();

            Int32 begin = (type == PresetType.NormalPreset ? _minNormal : _minAuto);
            // Numbers slots the same way as ActivePresets; the first zero entry is the free slot.
            var q = PresetTable.Table.SubArray(begin, type == PresetType.NormalPreset ? _normalNumber : _autoNumber).Select(s => new { index = begin++, value = s }).FirstOrDefault(p => p.value == 0);

            // No zero entry in the range means the range is full.
            if (q == null)
                return -1;
            else
                return q.index;
        }

        /// <summary>
        /// Determines whether this preset memory from the preset at the index specified can be loaded.
        /// </summary>
        /// <param name="index">The index.</param> 
        [SharedCommand]
        public Boolean CanReadPresetAtPresetNumber(Int32 index)
        {
            Initialize();

            // Uses the committed copy, so a slot set in the live table but not yet written still
            // reads as unavailable.
            return _commitedPresetTable != null ? this._commitedPresetTable[index] != 0 : false;
        }

        /// <summary>
        /// Mark preset as used in the committed copy
        /// </summary>
        /// <param name="index"></param>
        [SharedCommand]
        public void SetPresetUsedInCopy(Int32 index)
        {
            Initialize();

            // Any nonzero value marks the slot as readable for CanReadPresetAtPresetNumber; the
            // live table is not changed.
            if (_commitedPresetTable != null) 
                _commitedPresetTable[index] = unchecked((Int32)0xDEADBEAF);
        }

        [SharedCommand]
        public void ClearPresetUsed(Int32 index)
        {
            Initialize();
            // Writing 0 marks the slot empty in the live table; the product sees it after the next
            // write.
            this.PresetTable.SetAddressOfPreset(index, 0x0000);
        }

        [SharedCommand]
        public void SetPresetUsed(Int32 index)
        {
            Initialize();

            var preset = this.FindPresetByPresetNumber(index);

            if (preset == null)
                throw new ProductException("Unable to find the preset for preset number: " + index);

            // Stores the preset's start address, which the table encodes with the bias and half
            // swap.
            this.PresetTable.SetAddressOfPreset(index, preset.StartAddress);
        }

        [SharedCommand]
        public Int32 GetAddressOfPreset(Int32 index)
        {
            Initialize();
            // A used slot returns its decoded stored address, and an empty one falls back to the
            // layout item's own start address; the indexer throws ArgumentOutOfRangeException for
            // an index outside the table.
            if (this.PresetTable[index] != 0)
                return this._presetTable[index];
            else
            {
                var t = (NvramLayout.LayoutItem)this.FindPresetByPresetNumber(index);

                if (t == null)
                    throw new ProductException("Unable to find the preset for preset number: " + index);

                return t.StartAddress;
            }
        }

        [SharedCommand]
        public Boolean GetInUse(Int32 index)
        {
            Initialize();
            return this.PresetTable.GetInUse(index);
        }

        [SharedCommand]
        public String FindNameForPresetNumber(Int32 presetNumber)
        {
            Initialize();

            // Numbers above 12 are fast-load presets counted from 13, e.g. 13 gives
            // FastLoadPreset0 and 15 gives FastLoadPreset2; -1 maps to OsPreset, and anything
            // below -1 throws ArgumentException.
            if (presetNumber > 12)
                return "FastLoadPreset" + (presetNumber - 0x0D).ToString(System.Globalization.CultureInfo.InvariantCulture);
            else if (presetNumber >= 0 && presetNumber <= 12)
                return "Preset" + presetNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
            else if (presetNumber == -1)
                return "OsPreset";
            else
                throw new ArgumentException("Preset number is invalid");
        }

        [SharedCommand]
        public Preset FindPresetByPresetNumber(Int32 presetNumber)
        {
            var combinedPreset = this.CombinedPreset;
            // A preset held by the combined preset item takes precedence over a separately named
            // layout item.
            if (combinedPreset != null && combinedPreset[presetNumber] != null)
                return combinedPreset[presetNumber];

            var name = this.FindNameForPresetNumber(presetNumber);
            // Returns null when no layout item has that name; an item of another type under that
            // name fails the cast.
            if (Blackboard.LayoutItems.ContainsKey(name)) return (Preset)Blackboard.LayoutItems[name];
            return null;
        }

        #endregion

        #region Product.Properties

        [PropertyEncoder("NumberOfButtonsPresets")]
        public static FirmwareVariable NumberOfButtonsPresetsEncoder(Int16 numberOfButtonsPresets)
        {
            // Stored as the last button preset index, so 3 button presets become 2 and 0 becomes
            // -1.
            return new FirmwareVariable(OsAppLastButtonPresetName, (Int16)(numberOfButtonsPresets - 1));
        }

        [PropertyEncoder("Os.IsAutoPhonePresetEnabled", "MaximumNumberOfNormalPresets")]
        public static FirmwareVariable IsAutoPhonePresetEnabledEncoder(Boolean isAutoPhonePresetEnabled, Int32 maximumNumberOfNormalPresets)
        {
            // When enabled, the phone preset points at the first slot after the normal presets (4
            // with the defaults, the first auto slot); -1 disables it.
            return new FirmwareVariable(OsIsAutoPhonePresetEnabledFirmwareVariableName, (Int16)(isAutoPhonePresetEnabled ? maximumNumberOfNormalPresets : -1));
        }

        [PropertyDecoder("Os.IsAutoPhonePresetEnabled")]
        [PropertyDecoderDependencies("MaximumNumberOfNormalPresets")]
        public static Boolean? IsAutoPhonePresetEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars, Int32 maximumNumberOfNormalPresets)
        {
            var isAutoPhoneEnabledVariable = vars.FirstOrDefault(va => va.Name == "osAppPresetPhone");
            if (isAutoPhoneEnabledVariable != null)
            {
                // Only the exact value maximumNumberOfNormalPresets decodes as enabled; any other
                // value, including -1, gives false, and a missing variable gives null.
                return (Int16)isAutoPhoneEnabledVariable.Value == maximumNumberOfNormalPresets;
            }
            return null;
        }

        [PropertyEncoder("Os.IsSasPresetEnabled", "MaximumNumberOfNormalPresets")]
        public static FirmwareVariable IsSasPresetEnabledEncoder(Boolean isSasPresetEnabled, Int32 maximumNumberOfNormalPresets)
        {
            // SAS uses the slot after the phone preset (5 with the defaults, the second auto
            // slot); -1 disables it.
            return new FirmwareVariable(OsIsSasPresetEnabledFirmwareVariableName, (Int16)(isSasPresetEnabled ? maximumNumberOfNormalPresets + 1 : -1));
        }

        [PropertyDecoder("Os.IsSasPresetEnabled")]
        [PropertyDecoderDependencies("MaximumNumberOfNormalPresets")]
        public static Boolean? IsSasPresetEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars, Int32 maximumNumberOfNormalPresets)
        {
            var isSasPresetEnabledVariable = vars.FirstOrDefault(va => va.Name == "osAppPresetSAS");
            if (isSasPresetEnabledVariable != null)
            {
                // Same rule as the phone decoder, compared against maximumNumberOfNormalPresets +
                // 1.
                return (Int16)isSasPresetEnabledVariable.Value == maximumNumberOfNormalPresets + 1;
            }
            return null;
        }


        #endregion
    }
}
