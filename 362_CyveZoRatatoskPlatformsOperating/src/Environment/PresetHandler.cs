using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1.Environment
{
    /// <summary>
    /// Handles the parsing and generation of Presets
    /// </summary>
    [HasManualStateMaintenance]
    public class PresetHandler : BlackboardComponent
    {
        #region Constants & Fields
        /// <summary>
        /// The size of the block of data sent from the tool to the hearing instrument at one time during the 
        /// loading of also the firmware symbol table. In prior methods, the driver would break the symbol 
        /// table up into 64 byte pieces and send each piece individually across. This methodology was fine for
        /// a legacy platform when the symbol table was small but for this platform, the symbol table is very large.
        /// Therefore, we need to have a method that sends much larger amounts of the symbol table across. To keep the 
        /// flexibility, we have decided to cap the amount of data that the driver can send at one time to only 255 
        /// bytes (which is the maximum size that we could allow as we sent the size of the chunk as a 1-byte value 
        /// through the protocol. The number of required bytes will be determined by taking the size of the symbol table
        /// and dividing it by 255.
        /// </summary>
        private const short FirmwareSymbolBlockMaxSize = 255;
        #endregion

        #region Properties
        /// <summary>
        /// Each synchronizer getter returns null when the blackboard holds none, and every caller
        /// has to allow for that.
        /// </summary>
        private ForeignEntitySynchronizer ForeignEntitySynchronizer
        {
            get { return Blackboard.Synchronizers.ContainsKey(typeof(ForeignEntitySynchronizer).FullName) ? (ForeignEntitySynchronizer)Blackboard.Synchronizers[typeof(ForeignEntitySynchronizer).FullName] : null; }
        }

        private DspCommandSynchronizer DspCommandSynchronizer
        {
            get
            {
                var name = typeof(DspCommandSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(name) ? (DspCommandSynchronizer)Blackboard.Synchronizers[name] : null;
            }
        }

        private FirmwareVariableSynchronizer FirmwareVariableSynchronizer
        {
            get
            {
                var name = typeof(FirmwareVariableSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(name) ? (FirmwareVariableSynchronizer)Blackboard.Synchronizers[name] : null;
            }
        }

        private PersistentVariableSynchronizer PersistentVariableSynchronizer
        {
            get
            {
                var name = typeof(PersistentVariableSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(name) ? (PersistentVariableSynchronizer)Blackboard.Synchronizers[name] : null;
            }
        }

        private EnvironmentSynchronizer EnvironmentSynchronizer
        {
            get
            {
                var name = typeof(EnvironmentSynchronizer).FullName;
                return Blackboard.Synchronizers.ContainsKey(name) ? (Product.Environment.EnvironmentSynchronizer)Blackboard.Synchronizers[name] : null;
            }
        }

        public FittingBlock FittingBlock
        {
            get
            {
                if (Blackboard.StorageLayout != null)
                    return Blackboard.StorageLayout.FittingBlock;
                return null;
            }
        }

        /// <summary>
        /// Gets the Environment Specific Preset Data
        /// </summary>
        private GlobalPreset GlobalPreset
        {
            get
            {
                return Blackboard.StorageLayout != null ? Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(i => i is GlobalPreset) as GlobalPreset : null;
            }
        }

        /// <summary>
        /// Gets the Environment Neutral Preset Data
        /// </summary>
        private Product.Environment.CombinedPreset CombinedPreset
        {
            get
            {
                return Blackboard.StorageLayout != null ? Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is Product.Environment.CombinedPreset) as Product.Environment.CombinedPreset : null;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The fast-load preset holds only a loader that sets VY_Init_Ptr to the firmware entry
        /// point. There are no DSP commands or persistent data in it.
        /// </summary>
        private void FormatFastLoadPreset(ProcessorType processorType, Product.Preset preset)
        {
            preset.Clear();

            var fwVariable = Blackboard.Firmware.Variables["VY_Init_Ptr"];
            fwVariable.Value = Blackboard.Firmware.EntryPoint.ToInt16Array();

            var loader = LoaderFormat.CreateLoader(processorType);

            preset.SeekToDspData();
            // The layout here is 2 dummy bytes, a 2-byte loader size, the loader code and a 2-byte
            // zero end. For example, a 100-byte loader gives 106 bytes in all.
            preset.Append(new byte[] { 0XFF, 0XFF }); // Dummy data right before.


            loader.Format(new[] { fwVariable.ToMemoryBlock() });

            // The loader size is written as a short, so a loader of more than 32767 bytes would
            // wrap.
            var loaderCodeSizeInByte = (short)loader.Data.Length;
            preset.Append(BitConverter.GetBytes(loaderCodeSizeInByte));                  // Add loader code size in byte.
            preset.Append(loader.Data);     // Add loader code.

            preset.Append(new byte[]{0,0});    // Add dummy end.
        }

        /// <summary>
        /// Formats the preset to be written to NV.
        /// </summary>
        private void FormatPreset(ProcessorType processorType, Product.Preset preset, bool isOsPreset)
        {
            // Clear preset
            preset.Clear();

            // Write DSP stuff
            preset.SeekToDspData();

            // The environment block comes first in the DSP area. Without a synchronizer, the
            // invalidated environment id takes its place, so the layout ParsePreset expects stays
            // the same.
            if(EnvironmentSynchronizer != null)
            { 
                preset.Append(EnvironmentSynchronizer.FormatAsRawData());
                EnvironmentSynchronizer.Presynchronize(SynchronizationType.Environment); 
            }
            else
                preset.Append(BitConverter.GetBytes(Product.Environment.EnvironmentPreset.InvalidatedEnvironmentId));

            // An OS preset (preset number -1) leaves out foreign entities. Common data is
            // formatted only when a global preset exists.
            var p = new CyveZo.Ratatosk.Product.PresetFormatter(FirmwareSymbolBlockMaxSize, processorType).Format((GlobalPreset != null) ? SynchronizationType.Common : SynchronizationType.Environment, 
                                          DspCommandSynchronizer, FirmwareVariableSynchronizer, isOsPreset ? null : ForeignEntitySynchronizer);
            preset.Append(p.ToArray());
            
            // Write persistent stuff
            preset.SeekToPersistentData();
            var pvs = PersistentVariableSynchronizer;
            if (pvs != null)
            {
                var stream = pvs.CreateAssembledItems();
                byte[] buffer = new byte[stream.Length];
                // A single Read is assumed to fill the whole buffer from the assembled stream.
                stream.Read(buffer, 0, (int)stream.Length);
                preset.Append(buffer);
            }
        }

		/// <summary>
		/// After parsing, the raw data is cached so that WriteToPreset can skip writes that would
		/// not change anything.
		/// </summary>
		public void ParsePreset(ProcessorType processorType, Product.Preset preset)
        {
			byte[] binaryData = new List<Byte>(preset.DspDataArea).ToArray();

			PresetFormatter presetFormatter = new PresetFormatter(FirmwareSymbolBlockMaxSize, processorType);

			if (EnvironmentSynchronizer != null)
			{
				EnvironmentSynchronizer.UnpackFromRawData(binaryData);
			}

			// The first 2 bytes are skipped as the environment id, matching what FormatPreset
			// writes when no environment synchronizer exists.
			presetFormatter.Parse(binaryData.Skip(2).ToArray(), 
              DspCommandSynchronizer, FirmwareVariableSynchronizer, ForeignEntitySynchronizer);

			// Read persistent data
			binaryData = new byte[preset.PersistentVariablesDataSize];
			preset.PersistentVariablesArea.CopyTo(binaryData, 0);

			using (var stream = new MemoryStream(binaryData))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				if (PersistentVariableSynchronizer != null)
				{
					PersistentVariableSynchronizer.DisassembleAndDecode(reader.BaseStream);
				}
			}

			// update blackboard
			Blackboard.Initialize();

			// store loaded preset data.
			_cachedData.Clear();
			_cachedData.AddRange(preset.RawData);
        }

        public void WriteToPreset(Channel channel, int presetNumber, ProgramType programType)
        {
            if (channel == null) throw new ArgumentNullException("channel", "Missing channel");
            if (this.FittingBlock == null) throw new PlatformException("Missing fitting block.");
            // -1 is allowed and selects the OS preset, which is formatted without foreign
            // entities.
            if (presetNumber < -1) throw new ArgumentException("presetNumber");

			Product.Preset preset = InternalWriteToPreset(Blackboard.StorageLayout.Platform.ProcessorType, presetNumber, programType);

            // The device is written only when the newly formatted bytes differ from the last ones
            // that were read or written.
            if (PresetHasChanged(preset))
            {
                // Presets that belong to the combined preset are not written here, but the cache
                // is still updated.
                if (this.CombinedPreset == null || this.CombinedPreset[presetNumber] == null)
                {
                    // Presets held in the fitting block are copied into that block and not written
                    // straight to the device.
                    if (this.FittingBlock != null && this.FittingBlock.FindItem(preset) != null)
                        this.FittingBlock.CopyDataFrom(preset);
                    else
                        preset.Write(channel);
                }
                _cachedData.Clear();
                _cachedData.AddRange(preset.RawData);
            }
        }

        public void WriteToPresetTrigger()
        {
            // Hook for external plugins
        }

		public Product.Preset InternalWriteToPreset(ProcessorType processorType, int presetNumber, ProgramType programType)
        {
			Product.Preset preset = FindPresetByPresetNumber(presetNumber);
			if (preset == null)
			{
				throw new ProductException(String.Format("Unable to find the preset for preset number: {0}", presetNumber));
			}

			int startAddress = (int)Blackboard.Commands["StartHandler.GetApplicationStartAddressInNvRam"].Invoke(programType);
			// The trigger runs before formatting, so that plugins can change blackboard state that
			// then goes into the preset.
			Blackboard.Commands["PresetHandler.WriteToPresetTrigger"].Invoke();

			// Both preset writers set layout version 3 and the application address before the
			// payload is formatted.
			preset.StructureLayoutVersion = 3;
			preset.ApplicationAddress = startAddress;

			// Format preset
			FormatPreset(processorType, preset, presetNumber == -1);

			return preset;
		}

        public Product.Preset WriteFastLoadPreset(ProcessorType processorType, int presetNumber, ProgramType programType)
        {
            // Find preset name
            string presetName = (string)Blackboard.Commands["PresetTableHandler.FindNameForPresetNumber"].Invoke(presetNumber);

            int startAddress = (int)Blackboard.Commands["StartHandler.GetApplicationStartAddressInNvRam"].Invoke(programType);
            Blackboard.Commands["PresetHandler.WriteToPresetTrigger"].Invoke();

			// Here there is no combined-preset lookup and no null check. An unknown name throws
			// from the dictionary indexer.
			Product.Preset preset = (Product.Preset)Blackboard.LayoutItems[presetName];

            preset.StructureLayoutVersion = 3;
            preset.ApplicationAddress = startAddress;

			FormatFastLoadPreset(processorType, preset);

            return preset;

        }

        public void ReadFromPreset(Channel channel, int presetNumber)
        {
            if (channel == null) throw new ArgumentNullException("channel", "Missing channel");
            if (this.FittingBlock == null) throw new PlatformException("Missing fitting block.");

			Product.Preset preset = FindPresetByPresetNumber(presetNumber);
			if (preset == null)
			{
				throw new ProductException(String.Format("Unable to find the preset for preset number: {0}", presetNumber));
			}

            // Fitting-block data is copied in, or the device is read, only for presets outside the
            // combined preset. Combined presets are parsed from what they already hold.
            if (this.CombinedPreset == null || this.CombinedPreset[presetNumber] == null)
            {
                if (this.FittingBlock != null && this.FittingBlock.FindItem(preset) != null)
                    this.FittingBlock.CopyDataInto(preset);
                else
                    preset.Read(channel);
            }

            ParsePreset(Blackboard.StorageLayout.Platform.ProcessorType, preset);
        }

        public void InitializePreset(int presetNumber)
        {

        }

        /// <summary>
        /// This holds the last raw preset bytes that were parsed or written. It is empty at start,
        /// so the first write always goes through.
        /// </summary>
        private readonly List<byte> _cachedData = new List<byte>();

        private bool PresetHasChanged(Product.Preset preset)
        {
            // Any difference in length counts as a change before the bytes are compared one by
            // one.
            if (preset.RawData.Length != _cachedData.Count)
                return true;
            return Enumerable.Range(0, _cachedData.Count).Any(i => preset.RawData[i] != _cachedData[i]);
        }

        private Product.Preset FindPresetByPresetNumber(int presetNumber)
        {
            // The combined preset takes priority over the layout item found by the preset's name.
            if (CombinedPreset != null && CombinedPreset[presetNumber] != null)
            {
                return (Product.Preset)CombinedPreset[presetNumber];
            }

            // Find preset name
            string presetName = (string)Blackboard.Commands["PresetTableHandler.FindNameForPresetNumber"].Invoke(presetNumber);

            if (Blackboard.LayoutItems.ContainsKey(presetName))
            {
                return (CyveZo.Ratatosk.Product.Preset)Blackboard.LayoutItems[presetName];
            }
            // return null if nothing was found for this preset number.
            return null;
        }
        #endregion
    }
}
