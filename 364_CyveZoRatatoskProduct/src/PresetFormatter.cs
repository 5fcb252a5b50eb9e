// <summary>
//   Defines the PresetFormatter type.
// </summary>

// -----------------------------------------------------------------------

namespace CyveZo.Ratatosk.Product
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using NvramLayout;
    using Product.Properties;

    /// <summary>
    /// Responsible for formatting and parsing presets.
    /// </summary>
    public class PresetFormatter
    {
        /// <summary>
        /// Upper limit on the size of the formatted firmware variable block. It is enforced only
        /// when foreign entities are included.
        /// </summary>
        private readonly int maxSymbolSize;

        private readonly LoaderFormat formatter;

        /// <summary>
        /// Per-chunk header length in bytes: 4 by default, and 6 for Mm2, Mm3 and Mm4.
        /// </summary>
        private readonly int dspChunkHeader = 4;

        /// <summary>
        /// Initializes a new instance of the <see cref="PresetFormatter"/> class.
        /// </summary>
        /// <param name="maxSymbolSize">Max symbol size in bytes.</param>
        /// <param name="procType">Target processor type.</param>
        public PresetFormatter(int maxSymbolSize, ProcessorType procType)
        {
            this.maxSymbolSize = maxSymbolSize;
            this.formatter = LoaderFormat.CreateLoader(procType);

            switch (procType)
            {
                case ProcessorType.Mm2:
                case ProcessorType.Mm3:
                case ProcessorType.Mm4:
                    this.dspChunkHeader += 2;
                    break;
            }
        }

        /// <summary>
        /// Formats synchronizers into the appropriate types and layouts in a preset.
        /// </summary>
        /// <param name="synchronizers">Synchronizers to format for preset.</param>
        /// <returns>A formatted preset byte array</returns>
        public IEnumerable<byte> Format(params BlackboardSynchronizer[] synchronizers)
        {
            return this.Format(SynchronizationType.ForPreset, synchronizers);
        }

        /// <summary>
        /// Formats synchronizers into the appropriate types and layouts in a preset. Allows for change in how large a part of the synchronizers should be read.
        /// </summary>
        /// <param name="synchronizationType">Decides whether all or only changed items are written. Used in OS fitting.</param>
        /// <param name="synchronizers"> Synchronizers to format for preset.</param>
        /// <returns> A formatted preset byte array.</returns>
        public IEnumerable<byte> Format(SynchronizationType synchronizationType, params BlackboardSynchronizer[] synchronizers)
        {
            // Layout: the DSP command blocks come first, then one firmware variable block, then a
            // 2-byte zero terminator.
            var dspData = new List<byte>(this.FormatDspCommands(synchronizers.FirstOrDefault(s => s is BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>), synchronizationType));
            var firmwareVariableData = this.FormatFirmwareVars(synchronizers.FirstOrDefault(s => s is FirmwareVariableSynchronizer), synchronizers.FirstOrDefault(s => s is ForeignEntitySynchronizer));

            dspData.AddRange(firmwareVariableData);

            // Add end of preset marker.
            dspData.AddRange(new byte[2]);

            return dspData;
        }

        /// <summary>
        /// Parses a preset and sets the values in the synchronizer.
        /// </summary>
        /// <param name="rawData">Raw byte array from the preset holding the DSP data.</param>
        /// <param name="synchronizers">A set of synchronizers that will be updated from the raw data.</param>
        public void Parse(byte[] rawData, params BlackboardSynchronizer[] synchronizers)
        {
            var blocks = this.ParseIntoMemoryBlocks(rawData);

            // The first list holds blocks flagged with bit 15 (DSP commands). The second holds the
            // unflagged firmware variable blocks.
            ParseDspCommands(blocks.First, synchronizers.FirstOrDefault(s => s is BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>));

            ParseFirmwareVars(blocks.Second, synchronizers.FirstOrDefault(s => s is FirmwareVariableSynchronizer), synchronizers.FirstOrDefault(s => s is ForeignEntitySynchronizer));
        }

        /// <summary>
        /// Parses raw byte array from a preset into a Pair(DspCommand memory blocks, FirmwareVariable memory blocks).
        /// </summary>
        /// <param name="rawData">Raw content of a preset.</param>
        /// <returns>A pair of DspCommand and FirmwareVariable memory blocks.</returns>
        public Pair<List<MemoryBlock>, List<MemoryBlock>> ParseIntoMemoryBlocks(byte[] rawData)
        {
            var dataBlocks = new List<MemoryBlock>();
            var commandBlocks = new List<MemoryBlock>();
            // Null input gives two empty lists, not an exception.
            if (rawData == null)
            {
                return new Pair<List<MemoryBlock>, List<MemoryBlock>>(commandBlocks, dataBlocks);
            }

            int index = 0;
            bool isDspCommand = true;

            while (index < rawData.Length)
            {
                // Each record starts with a little-endian 16-bit length. Bit 15 marks DSP command
                // data, and the low 14 bits give the byte count.
                var size = BitConverter.ToInt16(rawData, index);

                // If the size indicates an end, we are done.
                if (size == 0)
                {
                    // A zero length is the end-of-preset marker written by Format.
                    break;
                }

                // X or Y mem? X has Bit 15 set.
                var isWordSymbols = (size & 0x8000) != 0;

                // Remove the X/Y flag so that the size is correct.
                size &= 0x3FFF;
                // Skips past the 2-byte length prefix to the record payload.
                index += 2;

                var block = ExArray.GetRange(rawData, index, size);

                this.formatter.Parse(block);

                foreach (var memoryBlock in this.formatter.ChunksAsMemoryBlocks)
                {
                    if (isWordSymbols)
                    {
                        commandBlocks.Add(memoryBlock);

                        if (!isDspCommand)
                        {
                            // Every command block must come before the first data block. A command
                            // block that appears after a data block means the layout is corrupt.
                            throw new FirmwareException("Format is corrupted. A preset is supposed to be 0/n DSPCommandBlocks and/or 0/n DSPVariablesBlocks");
                        }
                    }
                    else
                    {
                        dataBlocks.Add(memoryBlock);
                        isDspCommand = false;
                    }
                }

                // Moves to the next length prefix. This uses the length of the extracted range,
                // which can be shorter than size near the end of the array.
                index += block.Length;
            }

            return new Pair<List<MemoryBlock>, List<MemoryBlock>>(commandBlocks, dataBlocks);
        }
        
        /// <summary>
        /// A utility function for parsing array of memory block for FirmwareVariables
        /// </summary>
        /// <param name="dspVariablesBlocks">Collection of MemoryBlock readed from preset</param>
        /// <param name="synchronizer">FirmwareVariableSynchronizer used for unpacking</param>
        /// <param name="synchronizer2">InternalCommandSynchronizer used for unpacking</param>
        private static void ParseFirmwareVars(
            List<MemoryBlock> dspVariablesBlocks,
            BlackboardSynchronizer synchronizer,
            BlackboardSynchronizer synchronizer2)
        {
            if (synchronizer != null)
            {
                synchronizer.UnpackFromMemoryBlocks(dspVariablesBlocks);
            }

            if (synchronizer2 != null)
            {
                synchronizer2.UnpackFromMemoryBlocks(dspVariablesBlocks);
            }
        }

        /// <summary>
        /// A utility function for parsing array of memory blocks for DspCommands
        /// </summary>
        /// <param name="commandBlocks">Collection of MemoryBlock readed from preset</param>
        /// <param name="synchronizer">DspCommandSynchronizer used for unpacking</param>
        private static void ParseDspCommands(IEnumerable<MemoryBlock> commandBlocks, BlackboardSynchronizer synchronizer)
        {
            if (synchronizer == null)
            {
                return;
            }

            synchronizer.UnpackFromMemoryBlocks(commandBlocks);
        }

        /// <summary>
        /// Formats DspCommands based on the <see cref="PresetFormatter.formatter"/> specified.
        /// It can be either word or byte code formatting - it depends on the processor type.
        /// A synchronization type can also be specified.
        /// </summary>
        /// <param name="synchronizer">A DspCommandSynchronizer holding the Dsp Commands for writing.</param>
        /// <param name="synchronizationType">Decides whether all or only changed items are written. Used in OS fitting.</param>
        /// <returns>A byte array that represents DspCommands.</returns>
        private IEnumerable<byte> FormatDspCommands(BlackboardSynchronizer synchronizer, SynchronizationType synchronizationType = SynchronizationType.ForPreset)
        {
            var dspData = new List<byte>();
            var dspSynchronizer = synchronizer as BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>;

            if (dspSynchronizer != null)
            {
                // Set before formatting; it controls how the command synchronizer sizes its
                // blocks.
                dspSynchronizer.OverrideSize = true;

                foreach (var block in dspSynchronizer.FormatAsMemoryBlocks(synchronizationType))
                {
                    // Chunks are cleared on every pass, so each command block must produce exactly
                    // one chunk, checked below.
                    this.formatter.ClearChunks();

                    this.formatter.Format(block);

                    if (this.formatter.NumberOfChunks != 1)
                    {
                        throw new SynchronizationException(Resources.ChunksAndBlocks);
                    }

                    int size = this.formatter.Data.Length;

                    // Indicate DSPCommand(s) in X-mem OR in word-code (depends on the target DSP chip)
                    var sizeWithFlags = (short)(0x8000 | size);
                    dspData.AddRange(BitConverter.GetBytes(sizeWithFlags));
                        
                    dspData.AddRange(this.formatter.Data);
                }
            }

            return dspData;
        }
        
        /// <summary>
        /// Formats FittingFirmwareVariable and InternalCommand synchronizer to a byte array based on the loader layout from NvramLayout namespace.
        /// </summary>
        /// <param name="synchronizer">FirmwareVariable synchronizer.</param>
        /// <param name="synchronizer2">InternalCommand synchronizer.</param>
        /// <returns>A byte array that represents the FittingFirmare layout parsed by NvramLayout.</returns>
        private IEnumerable<byte> FormatFirmwareVars(BlackboardSynchronizer synchronizer, BlackboardSynchronizer synchronizer2)
        {
            var firmwareVars = new List<byte>();
            var firmwareVariableSynchronizer = synchronizer as FirmwareVariableSynchronizer;

            if (firmwareVariableSynchronizer != null)
            {
                // Firmware variables are split into X and Y parts before they are formatted.
                firmwareVariableSynchronizer.ShouldSplitXy(true);
                var blocks = new List<MemoryBlock>(firmwareVariableSynchronizer.FormatAsMemoryBlocks(SynchronizationType.ForPreset));

                if (synchronizer2 != null)
                {
                    // Foreign entity blocks are appended to the firmware variable blocks and
                    // formatted into the same record.
                    var b = synchronizer2.FormatAsMemoryBlocks(SynchronizationType.ForPreset);
                    if (b == null)
                    {
                        throw new System.InvalidOperationException("Synchronizer failed to format as memory blocks");
                    }

                    blocks.AddRange(b);    
                }

                this.formatter.Format(blocks);

                // The length is written without bit 15, so the parser reads this record as data
                // blocks, not commands.
                var dataSize = (short)this.formatter.Data.Length;

                // The maxSymbolSize limit applies only when foreign entities are included;
                // firmware variables alone are never rejected for size.
                if (dataSize > this.maxSymbolSize && synchronizer2 != null)
                {
                    throw new SynchronizationException(Resources.TooBigFirmwareSymbolBlock);
                }

                firmwareVars.AddRange(BitConverter.GetBytes(dataSize));

                firmwareVars.AddRange(this.formatter.Data);
            }

            return firmwareVars;
        }
    }
}
