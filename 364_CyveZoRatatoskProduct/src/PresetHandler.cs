//  <summary>
// This is a collection of commands that perform handling and formatting of presets with respect to
// external allocation formats.
//  </summary>
namespace CyveZo.Ratatosk.Product
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using NvramLayout;

    /// <summary>
    /// Responsible for formatting and parsing presets.
    /// </summary>
    [HasManualStateMaintenance]
    public class PresetHandler : BlackboardComponent
    {
        /// <summary>
        /// The maximum size of a firmware symbol.
        /// </summary>
        private const short FirmwareSymbolBlockMaxSize = 255;

        /// <summary>
        /// Cach for data loaded from preset
        /// </summary>
        private readonly List<byte> cachedData = new List<byte>();

        /// <summary>
        /// Gets the fitting block from storage header.
        /// </summary>
        public FittingBlock FittingBlock => this.Blackboard.StorageLayout?.FittingBlock;

        /// <summary>
        /// Gets the ForeignEntity synchronizer.
        /// </summary>
        /// <value>The ForeignEntity synchronizer.</value>
        private ForeignEntitySynchronizer ForeignEntitySynchronizer => this.Blackboard.Synchronizers.ContainsKey(typeof(ForeignEntitySynchronizer).FullName) ? (ForeignEntitySynchronizer)this.Blackboard.Synchronizers[typeof(ForeignEntitySynchronizer).FullName] : null;

        /// <summary>
        /// Gets the DSP Command synchronizer.
        /// </summary>
        /// <value>The DSP Command synchronizer.</value>
        private BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>> DspCommandSynchronizer => this.Blackboard.Synchronizers.Values.FirstOrDefault(s => s is BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>) as BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>;

        /// <summary>
        /// Gets the FirmwareVariable synchronizer.
        /// </summary>
        /// <value>The FirmwareVariable synchronizer.</value>
        private FirmwareVariableSynchronizer FirmwareVariableSynchronizer
        {
            get
            {
                var n = typeof(FirmwareVariableSynchronizer).FullName;
                return this.Blackboard.Synchronizers.ContainsKey(n) ? (FirmwareVariableSynchronizer)this.Blackboard.Synchronizers[n] : null;
            }
        }

        /// <summary>
        /// Gets the PersistentVariables synchronizer.
        /// </summary>
        /// <value>The PersistentVariables synchronizer.</value>
        private PersistentVariableSynchronizer PersistentVariableSynchronizer
        {
            get
            {
                var n = typeof(PersistentVariableSynchronizer).FullName;
                return this.Blackboard.Synchronizers.ContainsKey(n) ? (PersistentVariableSynchronizer)this.Blackboard.Synchronizers[n] : null;
            }
        }

        /// <summary>
        /// Formats a serial preset in fitted blocks.
        /// </summary>
        /// <param name="processorType">Type of processor to format for.</param>
        /// <param name="preset">Preset to format.</param>
        private void FormatFastLoadPreset(ProcessorType processorType, Preset preset)
        {
            preset.Clear();

            // Set NextPresetPointer to software
            var ptr = this.Blackboard.Firmware.Variables.Values.FirstOrDefault(v => v.Name.ToUpperInvariant() == "VY_INIT_PTR");
            // The preset's only content is the init pointer set to the firmware entry point. This
            // throws if no variable named VY_INIT_PTR exists.
            ptr.Value = (short)this.Blackboard.Firmware.EntryPoint;

            using (var formatter = LoaderFormat.CreateLoader(processorType))
            {
                preset.SeekToDspData();
                formatter.Format(new MemoryBlock[] { ptr.ToMemoryBlock() });
                var size = (short)formatter.Data.Length;

                // Length prefix, then the loader data, then a 2-byte zero terminator, the same
                // framing that ParseIntoMemoryBlocks reads.
                preset.Append(System.BitConverter.GetBytes(size));
                preset.Append(formatter.Data);
                preset.Append(new byte[2]); // end of preset
            }
        }

        /// <summary>
        /// Formats a preset in fitted blocks.
        /// </summary>
        /// <param name="processorType">Type of processor to format for.</param>
        /// <param name="preset">Preset to format.</param>
        /// <param name="isOsPreset">True will ignore the foreign synchronizers.</param>
        private void FormatPreset(ProcessorType processorType, Preset preset, bool isOsPreset)
        {
            // Copies the raw data before it is cleared.
            var originalData = new byte[preset.RawData.Length];
            preset.RawData.CopyTo(originalData, 0);

            preset.Clear();

            preset.SeekToDspData();

            var presetFormatter = new PresetFormatter(FirmwareSymbolBlockMaxSize, processorType);
            // Preset number -1 formats without foreign entities.
            var result = presetFormatter.Format(this.DspCommandSynchronizer, this.FirmwareVariableSynchronizer, isOsPreset ? null : this.ForeignEntitySynchronizer);
            preset.Append(result.ToArray());

            // Add persistent variables
            // Always format for preset...
            preset.SeekToPersistentData();
            var synchronizer = this.PersistentVariableSynchronizer;
            if (synchronizer != null)
            {
                var stream = synchronizer.CreateAssembledItems();
                var pvarData = new byte[stream.Length];
                // The stream is at position 0, so a single read fills the whole buffer.
                stream.Read(pvarData, 0, (int)stream.Length);
                preset.Append(pvarData);
            }
        }

        /// <summary>
        /// Parses the preset to update the synchronizers.
        /// </summary>
        /// <param name="processorType">Type of processor to parse for.</param>
        /// <param name="preset">The preset to parse.</param>
        public void ParsePreset(ProcessorType processorType, Preset preset)
        {
            // Parse DSP Data withing preset.
            var rawData = new List<byte>(preset.DspDataArea).ToArray();

            var presetFormatter = new PresetFormatter(FirmwareSymbolBlockMaxSize, processorType);
            // The firmware and foreign entity synchronizers both unpack from the same list of data
            // blocks.
            presetFormatter.Parse(rawData, this.DspCommandSynchronizer, this.FirmwareVariableSynchronizer, this.ForeignEntitySynchronizer);

            // Parse persistent data within preset.
            rawData = new byte[preset.PersistentVariablesDataSize];
            preset.PersistentVariablesArea.CopyTo(rawData, 0);
            using (var stream = new MemoryStream(rawData))
            {
                using (var reader = new BinaryReader(stream))
                {
                    if (this.PersistentVariableSynchronizer != null)
                    {
                        // The stream is passed directly, so decoding starts at the beginning of
                        // the persistent area.
                        this.PersistentVariableSynchronizer.DisassembleAndDecode(reader.BaseStream);
                    }
                }
            }
            
            // Initialize runs only after all synchronizers have been unpacked, so it sees the
            // values just read.
            this.Blackboard.Initialize();

            // Cache the data.
            this.cachedData.Clear();
            // The cache is set to the bytes just read, so writing back an unchanged preset is
            // skipped.
            this.cachedData.AddRange(preset.RawData);
        }

        /// <summary>
        /// Writes to a preset.
        /// </summary>
        /// <param name="channel">Channel to write to.</param>
        /// <param name="presetNumber">Preset to write.</param>
        /// <param name="programType">ProgramType for the preset to write.</param>
        public void WriteToPreset(Channel channel, int presetNumber, ProgramType programType)
        {
            if (channel == null)
            {
                throw new System.ArgumentNullException("channel");
            }

            // -1 is allowed and selects formatting without foreign entities.
            if (presetNumber < -1)
            {
                throw new System.ArgumentException("presetNumber");
            }

            // Gather preset for writing
            var preset = this.InternalWriteToPreset(this.Blackboard.StorageLayout.Platform.ProcessorType, presetNumber, programType);
           
            // Check that preset has changed since last write...
            if (!this.PresetHasChanged(preset))
            {
                // Not changed, do nothing
                return;
            }

            // Presets held in the fitting block are copied into it instead of being written over
            // the channel.
            if (this.FittingBlock != null && this.FittingBlock.FindItem(preset) != null)
            {
                this.FittingBlock.CopyDataFrom(preset);
            }
            else
            {
                preset.Write(channel);
            }

            // Cache the data
            this.cachedData.Clear();
            // The cache is updated only after a write, so an unchanged preset leaves it as it was.
            this.cachedData.AddRange(preset.RawData);
        }

        /// <summary>
        /// Stub function for specific platforms.
        /// </summary>
        public void WriteToPresetTrigger()
        {
            // Stub
        }

        /// <summary>
        /// Formats synchronizers into a preset ready for writing.
        /// </summary>
        /// <param name="processorType"> Type of processor to format for.</param>
        /// <param name="presetNumber">Preset to write.</param>
        /// <param name="programType">ProgramType for the preset to write.</param>
        /// <returns>The formatted preset.</returns>
        public Preset InternalWriteToPreset(ProcessorType processorType, int presetNumber, ProgramType programType)
        {
            string presetName = (string)this.Blackboard.Commands["PresetTableHandler.FindNameForPresetNumber"].Invoke(presetNumber);
            int appAddress = (int)this.Blackboard.Commands["StartHandler.GetApplicationStartAddressInNvRam"].Invoke(programType);

            // Give the platforms a way to set common properties and commands that should be written to all presets.
            this.Blackboard.Commands["PresetHandler.WriteToPresetTrigger"].Invoke();

            var preset = (Preset)this.Blackboard.LayoutItems[presetName];
            // The structure layout version is always set to 3 before formatting.
            preset.StructureLayoutVersion = 3;
            preset.ApplicationAddress = appAddress;

            this.FormatPreset(processorType, preset, presetNumber == -1);

            return preset;
        }

        /// <summary>
        /// Formats a fast load preset.
        /// </summary>
        /// <param name="processorType"> Type of processor to format for.</param>
        /// <param name="presetNumber">Preset to write.</param>
        /// <param name="programType">ProgramType for the preset to write.</param>
        /// <returns>The formatted preset.</returns>
        public Preset WriteFastLoadPreset(ProcessorType processorType, int presetNumber, ProgramType programType)
        {
            string presetName = (string)this.Blackboard.Commands["PresetTableHandler.FindNameForPresetNumber"].Invoke(presetNumber);
            int appAddress = (int)this.Blackboard.Commands["StartHandler.GetApplicationStartAddressInNvRam"].Invoke(programType);

            // Give the platforms a way to set common properties and commands that should be written to all presets.
            this.Blackboard.Commands["PresetHandler.WriteToPresetTrigger"].Invoke();

            var preset = (Preset)this.Blackboard.LayoutItems[presetName];
            preset.StructureLayoutVersion = 3;
            preset.ApplicationAddress = appAddress;

            this.FormatFastLoadPreset(processorType, preset);

            return preset;
        }

        /// <summary>
        /// Reads from a preset.
        /// </summary>
        /// <param name="channel">Bus to use for the read.</param>
        /// <param name="presetNumber">Preset to read.</param>
        public void ReadFromPreset(Channel channel, int presetNumber)
        {
            if (channel == null)
            {
                throw new System.ArgumentNullException("channel");
            }

            string presetName = (string)this.Blackboard.Commands["PresetTableHandler.FindNameForPresetNumber"].Invoke(presetNumber);

            var preset = (Preset)this.Blackboard.LayoutItems[presetName];

            // A preset held in the fitting block is taken from it and not read over the channel.
            if (this.FittingBlock != null && this.FittingBlock.FindItem(preset) != null)
            {
                this.FittingBlock.CopyDataInto(preset);
            }
            else
            {
                preset.Read(channel);
            }
            
            this.ParsePreset(this.Blackboard.StorageLayout.Platform.ProcessorType, preset);
        }

        /// <summary>
        /// Initializes a preset.
        /// </summary>
        /// <param name="presetNumber">Preset to initialize.</param>
        public void InitializePreset(int presetNumber)
        {
        }

        /// <summary>
        /// Checks whether a preset has changed compared to its cached data.
        /// </summary>
        /// <param name="preset">The preset in question.</param>
        /// <returns>True whether the preset has changed.</returns>
        private bool PresetHasChanged(Preset preset)
        {
            // If the cache is of different size, it must have changed.
            if (preset.RawData.Length != this.cachedData.Count)
            {
                return true;
            }

            // Check that each data point is the same.
            return Enumerable.Range(0, this.cachedData.Count).Any(i => preset.RawData[i] != this.cachedData[i]);
        }
    }
}
