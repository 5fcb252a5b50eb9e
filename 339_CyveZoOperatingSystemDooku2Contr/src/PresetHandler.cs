/*
 * Builds, writes, reads and parses preset images in nonvolatile storage, using the synchronizers
 * registered on the blackboard as the data source and sink. On a write, InternalWriteToPreset
 * finds the preset and FormatPreset lays out environment data, synchronizer data and persistent
 * variables. WriteToPreset then stores the image only if its bytes differ from _cachedData, going
 * to the fitting block or the channel. A read fills the preset from the same places, and
 * ParsePreset unpacks it back into the synchronizers, reinitializes the blackboard and refreshes
 * _cachedData. Each synchronizer accessor returns null when that synchronizer is not registered,
 * and the formatting and parsing steps check for that.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;
using CyveZo.Ratatosk.Product.Specialized;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [HasManualStateMaintenance]
    public class PresetHandler : BlackboardComponent
    {
        private ForeignEntitySynchronizer ForeignEntitySynchronizer
        {
            get
            {
                // Synchronizers are keyed by the full type name, so a missing registration yields
                // null rather than an exception.
                return Blackboard.Synchronizers.ContainsKey(typeof(ForeignEntitySynchronizer).FullName)
                           ? (ForeignEntitySynchronizer)Blackboard.Synchronizers[typeof(ForeignEntitySynchronizer).FullName]
                           : null;
            }
        }
        private DspCommandSynchronizer DspCommandSynchronizer
        {
            get
            {
                string key = typeof(DspCommandSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(key)
                           ? (DspCommandSynchronizer)Blackboard.Synchronizers[key]
                           : null;
            }
        }
        private FirmwareVariableSynchronizer FirmwareVariableSynchronizer
        {
            get
            {
                string key = typeof(FirmwareVariableSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(key)
                           ? (FirmwareVariableSynchronizer)Blackboard.Synchronizers[key]
                           : null;
            }
        }
        private PersistentVariableSynchronizer PersistentVariableSynchronizer
        {
            get
            {
                string key = typeof(PersistentVariableSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(key)
                           ? (PersistentVariableSynchronizer)Blackboard.Synchronizers[key]
                           : null;
            }
        }
        private EnvironmentSynchronizer EnvironmentSynchronizer
        {
            get
            {
                string key = typeof(EnvironmentSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(key)
                           ? (EnvironmentSynchronizer)Blackboard.Synchronizers[key]
                           : null;
            }
        }
        public FittingBlock FittingBlock
        {
            get
            {
                return Blackboard.StorageLayout != null ? Blackboard.StorageLayout.FittingBlock : null;
            }
        }
        private GlobalPreset GlobalPreset
        {
            get
            {
                if (Blackboard.StorageLayout != null)
                {
                    // Takes the first layout item of this type; returns null when there is no
                    // storage layout or no such item.
                    LayoutItem item = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(i => i is GlobalPreset);
                    if (item != null)
                    {
                        return item as GlobalPreset;
                    }
                }
                return null;
            }
        }
        private CombinedPreset CombinedPreset
        {
            get
            {
                if (Blackboard.StorageLayout != null)
                {
                    LayoutItem item = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is CombinedPreset);
                    if (item != null)
                    {
                        return item as CombinedPreset;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Raw bytes of the preset last parsed or written. PresetHasChanged compares new images
        /// against them. The list starts empty, so the first write counts as a change.
        /// </summary>
        private readonly List<byte> _cachedData = new List<byte>();

        private const short FirmwareSymbolBlockMaxSize = 255;

        /// <summary>
        /// Fills the DSP area with a two-byte 0xFF prefix, the loader data's length as a 16-bit
        /// value from BitConverter (machine byte order), the loader data itself and a two-byte zero
        /// suffix. The loader data is built from the VY_Init_Ptr variable. Example: 6 loader
        /// elements on a little-endian host give 06 00 before the data.
        /// </summary>
        private void FormatFastLoadPreset(ProcessorType processorType, Preset preset)
        {
            preset.Clear();

            VariableSymbol vyInitPtr = Blackboard.Firmware.Variables["VY_Init_Ptr"];
            // Set before formatting, because the memory block handed to the loader is taken from
            // this variable after the assignment.
            vyInitPtr.Value = Blackboard.Firmware.EntryPoint.ToInt16Array();

            LoaderFormat loaderFormat = LoaderFormat.CreateLoader(processorType);

            preset.SeekToDspData();
            preset.Append(new byte[] { 0xFF, 0xFF });
            loaderFormat.Format(new MemoryBlock[] { vyInitPtr.ToMemoryBlock() });

            short loaderWordSize = (short)loaderFormat.Data.Length;
            preset.Append(BitConverter.GetBytes(loaderWordSize));
            preset.Append(loaderFormat.Data);

            preset.Append(new byte[] { 0x00, 0x00 });
        }

        /// <summary>
        /// The DSP area holds an environment header followed by the formatter's synchronizer bytes.
        /// The persistent area holds the assembled persistent variables. The synchronizer set is
        /// the same in both branches; only the synchronization type differs.
        /// </summary>
        private void FormatPreset(ProcessorType processorType, Preset preset, bool isOsPreset)
        {
            preset.Clear();

            preset.SeekToDspData();

            if (EnvironmentSynchronizer != null)
            {
                preset.Append(EnvironmentSynchronizer.FormatAsRawData());
                // Called only after the environment bytes have been appended, so the header
                // reflects the state before the merge presynchronization.
                EnvironmentSynchronizer.Presynchronize(SynchronizationType.Merge);
            }
            else
            {
                // ParsePreset skips just the first two DSP bytes before parsing synchronizer data,
                // so the data reads back correctly only when this header takes two bytes.
                preset.Append(BitConverter.GetBytes(EnvironmentPreset.InvalidatedEnvironmentId));
            }

            var presetFormatter = new PresetFormatter(FirmwareSymbolBlockMaxSize, processorType);

            BlackboardSynchronizer[] synchronizersToUse;
            SynchronizationType synchronizationType;

            if (GlobalPreset != null)
            {
                // For global presets we want the data that has been altered.

                synchronizationType = SynchronizationType.Modified;
                // An OS preset (preset number -1) leaves a null slot in place of the foreign
                // entity synchronizer, so foreign entities are left out of it.
                synchronizersToUse = new BlackboardSynchronizer[]
                                         {
                                             DspCommandSynchronizer,
                                             FirmwareVariableSynchronizer,
                                             isOsPreset ? null : ForeignEntitySynchronizer
                                         };
            }
            else
            {
                synchronizationType = SynchronizationType.Merge;
                synchronizersToUse = new BlackboardSynchronizer[] { DspCommandSynchronizer, FirmwareVariableSynchronizer, isOsPreset ? null : ForeignEntitySynchronizer };
            }

            var byteEnumerable = presetFormatter.Format(synchronizationType, synchronizersToUse);
            preset.Append(byteEnumerable.ToArray());

            preset.SeekToPersistentData();

            PersistentVariableSynchronizer persistentVariableSynchronizer = PersistentVariableSynchronizer;
            if (persistentVariableSynchronizer != null)
            {
                Stream persistentDataStream = persistentVariableSynchronizer.CreateAssembledItems();
                var data = new Byte[persistentDataStream.Length];
                persistentDataStream.Read(data, 0, (int)persistentDataStream.Length);
                preset.Append(data);
            }
        }

        /// <summary>
        /// Reverses FormatPreset in the same order. The environment synchronizer unpacks from the
        /// whole DSP area, the formatter parses from offset 2, and the persistent area is decoded
        /// separately. The blackboard is then reinitialized and the raw bytes are cached, so
        /// writing straight back an unchanged preset is skipped.
        /// </summary>
        public void ParsePreset(ProcessorType processorType, Preset preset)
        {
            var dspDataArray = new List<Byte>(preset.DspDataArea).ToArray();
            var presetFormatter = new PresetFormatter(FirmwareSymbolBlockMaxSize, processorType);

            if (EnvironmentSynchronizer != null)
            {
                EnvironmentSynchronizer.UnpackFromRawData(dspDataArray);
            }

            presetFormatter.Parse(dspDataArray.Skip(2).ToArray(), DspCommandSynchronizer, FirmwareVariableSynchronizer, ForeignEntitySynchronizer);

            // The buffer is sized by PersistentVariablesDataSize, so CopyTo needs the area to fit
            // within that size.
            dspDataArray = new Byte[preset.PersistentVariablesDataSize];
            preset.PersistentVariablesArea.CopyTo(dspDataArray, 0);
            // Disposing the reader also disposes the memory stream; the reader itself is used only
            // for its BaseStream.
            using (var binaryReader = new BinaryReader(new MemoryStream(dspDataArray)))
            {
                if (PersistentVariableSynchronizer != null)
                {
                    PersistentVariableSynchronizer.DisassembleAndDecode(binaryReader.BaseStream);
                }
            }

            Blackboard.Initialize();

            _cachedData.Clear();
            _cachedData.AddRange(preset.RawData);
        }

        /// <summary>
        /// Accepts -1 as the OS preset number; anything lower is rejected. Throws when the channel
        /// or the fitting block is missing.
        /// </summary>
        public void WriteToPreset(Channel channel, int presetNumber, ProgramType programType)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "Missing channel");
            }
            if (FittingBlock == null)
            {
                throw new PlatformException("Missing fitting block.");
            }
            if (presetNumber < -1)
            {
                throw new ArgumentException("presetNumber");
            }

            var preset = InternalWriteToPreset(Blackboard.StorageLayout.Platform.ProcessorType, presetNumber, programType);

            // Should only write if the preset has changed.
            if (PresetHasChanged(preset))
            {
                if (CombinedPreset == null || CombinedPreset[presetNumber] == null)
                {
                    // A preset held in the fitting block is copied into it instead of being
                    // written over the channel.
                    if (FittingBlock != null && FittingBlock.FindItem(preset) != null)
                    {
                        FittingBlock.CopyDataFrom(preset);
                    }
                    else
                    {
                        preset.Write(channel);
                    }
                }

                _cachedData.Clear();
                _cachedData.AddRange(preset.RawData);
            }
        }

        /// <summary>
        /// Has no body; both write paths invoke it through the blackboard command table before
        /// formatting.
        /// </summary>
        public void WriteToPresetTrigger()
        {
            return;
        }

        /// <summary>
        /// Resolves the preset, fetches the application start address for the program type and
        /// stamps layout version 3 with that address before formatting. Throws ProductException
        /// when the number maps to no preset. Nothing is written to storage here.
        /// </summary>
        public Preset InternalWriteToPreset(ProcessorType processorType, int presetNumber, ProgramType programType)
        {
            Preset preset = FindPresetByPresetNumber(presetNumber);
            if (preset == null)
            {
                throw new ProductException(String.Format("Unable to find the preset for preset number: {0}", presetNumber));
            }

            int address = (int)Blackboard.Commands["StartHandler.GetApplicationStartAddressInNvRam"].Invoke(programType);

            Blackboard.Commands["PresetHandler.WriteToPresetTrigger"].Invoke();

            preset.StructureLayoutVersion = 3;
            preset.ApplicationAddress = address;

            FormatPreset(processorType, preset, presetNumber == -1);
            return preset;
        }

        /// <summary>
        /// Resolves the preset only through the preset table name, without consulting the combined
        /// preset, and fills it with the loader-only layout. The result is returned without being
        /// written or cached.
        /// </summary>
        public Preset WriteFastLoadPreset(ProcessorType processorType, int presetNumber, ProgramType programType)
        {
            var presetName = (String)Blackboard.Commands["PresetTableHandler.FindNameForPresetNumber"].Invoke(presetNumber);
            int appStart = (int)Blackboard.Commands["StartHandler.GetApplicationStartAddressInNvRam"].Invoke(programType);
            Blackboard.Commands["PresetHandler.WriteToPresetTrigger"].Invoke();

            Preset preset = (Preset)Blackboard.LayoutItems[presetName];

            preset.StructureLayoutVersion = 3;
            preset.ApplicationAddress = appStart;

            FormatFastLoadPreset(processorType, preset);
            return preset;
        }

        /// <summary>
        /// Mirrors WriteToPreset: combined presets are not read here, fitting block presets are
        /// copied out of the block, and others are read over the channel. Parsing then runs in
        /// every case.
        /// </summary>
        public void ReadFromPreset(Channel channel, int presetNumber)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel", "Missing channel");
            }
            if (FittingBlock == null)
            {
                throw new PlatformException("Missing fitting block.");
            }

            Preset preset = FindPresetByPresetNumber(presetNumber);
            if (preset == null)
            {
                throw new ProductException(String.Format("Unable to find the preset for preset number: {0}", presetNumber));
            }

            if (CombinedPreset == null || CombinedPreset[presetNumber] == null)
            {
                if (FittingBlock != null && FittingBlock.FindItem(preset) != null)
                {
                    FittingBlock.CopyDataInto(preset);
                }
                else
                {
                    preset.Read(channel);
                }
            }

            ParsePreset(Blackboard.StorageLayout.Platform.ProcessorType, preset);
        }

        public void InitializePreset(int presetNumber)
        {
            return;
        }

        /// <summary>
        /// Compares the length first, then byte by byte. For example, an empty cache against a
        /// 512-byte image returns true at once.
        /// </summary>
        private Boolean PresetHasChanged(Preset preset)
        {
            if (preset.RawData.Length != _cachedData.Count)
            {
                return true;
            }
            return Enumerable.Range(0, _cachedData.Count).Any(i => preset.RawData[i] != _cachedData[i]);
        }

        /// <summary>
        /// A combined preset entry takes precedence. Otherwise the number is mapped to a layout
        /// name through the preset table command, and null is returned when no layout item has that
        /// name.
        /// </summary>
        private Preset FindPresetByPresetNumber(int presetNumber)
        {
            if (CombinedPreset != null && CombinedPreset[presetNumber] != null)
            {
                return CombinedPreset[presetNumber];
            }

            String layoutName = (String)Blackboard.Commands["PresetTableHandler.FindNameForPresetNumber"].Invoke(presetNumber);

            if (Blackboard.LayoutItems.ContainsKey(layoutName))
            {
                return (Preset)Blackboard.LayoutItems[layoutName];
            }

            return null;
        }
    }
}
