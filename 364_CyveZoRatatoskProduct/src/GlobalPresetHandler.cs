using CyveZo.Ratatosk.Communication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk.Product {
  /// <summary>
  /// Manages any global presets and global dsp commands
  /// </summary>
  [HasManualStateMaintenance]
  public class GlobalPresetHandler : BlackboardComponent {
    /// <summary>
    /// The raw bytes last read or written, used to skip writes when the preset has not changed.
    /// </summary>
    private readonly List<byte> cachedData = new List<byte>();

    private GlobalPreset GlobalPreset => (Blackboard.StorageLayout?.LayoutItems.Values.FirstOrDefault(i => i is GlobalPreset)) as GlobalPreset;
    private CyveZo.Ratatosk.NvramLayout.FittingBlock FittingBlock => Blackboard.StorageLayout?.FittingBlock;
    private DspCommandSynchronizer DspCommandSynchronizer {
      get {
        // Only a sound processing blackboard whose firmware has its private osVariables field set
        // is used; the field is read by reflection, so renaming it turns this property into null.
        var soundProcessing = Blackboard.BlackboardsController.Blackboards.FirstOrDefault(b => b.ProgramType == ProgramType.SoundProcessing && ReflectionHelper.GetPrivateField<ReadOnlyDictionary<string, VariableSymbol>>(b.Firmware, "osVariables", true) != null);
        if(soundProcessing == null) {
          return null;
        }

        return soundProcessing.Synchronizers.Values.FirstOrDefault(d => d is BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>) as DspCommandSynchronizer;
      }
    }

    /// <summary>
    /// Block size limit handed to the preset formatter for both parsing and formatting.
    /// </summary>
    private const short FirmwareSymbolBlockMaxSize = 255;

    /// <summary>
    /// Read Global Preset from derived nvram space and extract individual DspCommands into memory
    /// </summary>
    /// <param name="channel">Communication channel</param>
    [RunAfter("FittingBlockHandler.ReadFittingBlock")]
    public void ReadGlobalPreset(Channel channel) {
      if(channel == null) {
        throw new ArgumentNullException("channel");
      }

      if(GlobalPreset == null || FittingBlock == null) {
        throw new ProductException("Missing a global preset or the fitting block");
      }

      // When the preset is part of the fitting block, the copy from the block read earlier is used
      // instead of another device read; this depends on the RunAfter ordering.
      if(FittingBlock.FindItem(GlobalPreset) != null) {
        // Use the cached value for the global preset
        FittingBlock.CopyDataInto(GlobalPreset);
      } else {
        // Read the requested data
        GlobalPreset.Read(channel);
      }

      // Split up global preset in distinct commands, forward DSP (_may_ in its entirety be in OS field space now)
      var globals = new List<DspCommand>();
      var formatter = new PresetFormatter(FirmwareSymbolBlockMaxSize, Blackboard.StorageLayout.Platform.ProcessorType);
      // Only the first part of the parse result is used.
      var memoryBlocks = formatter.ParseIntoMemoryBlocks(GlobalPreset.DspData).First;
      // Throws if no sound processing DSP command synchronizer is found.
      globals.AddRange(memoryBlocks.SelectMany(mb => DspCommandSynchronizer.DecodeCommandsFromMemoryBlock(mb, null)));
      Blackboard.BlackboardsController.GlobalData = globals;

      // Cache the read (raw) data for the next diff
      cachedData.Clear();
      // Caching after the read means a write with nothing changed is skipped.
      cachedData.AddRange(GlobalPreset.RawData);
    }

    /// <summary>
    /// Pack preset into dsp space, will eventually  later be copied to derived nvram space
    /// </summary>
    [RunBefore("StartHandler.FinalizeHearingInstrument")]
    public void FormatGlobalPreset() {
      if(GlobalPreset == null) {
        throw new ProductException("Missing a global preset or the fitting block");
      }

      // Empty all commands from preset
      GlobalPreset.Clear();

      // Insert global preset commands (firmware filters)
      var formatter = new PresetFormatter(FirmwareSymbolBlockMaxSize, Blackboard.StorageLayout.Platform.ProcessorType);
      var data = formatter.Format(SynchronizationType.Global, new BlackboardSynchronizer[] { DspCommandSynchronizer });
      GlobalPreset.SetRange(0, data.ToArray());

      // Replace with most common commands
      Blackboard.BlackboardsController.GlobalData = new List<DspCommand>(Blackboard.BlackboardsController.MostCommonCommands);
      // The global data is taken from a copy of the most common commands before they are cleared.
      Blackboard.BlackboardsController.ClearMostCommonCommands();
    }

    /// <summary>
    /// Write global preset to derived nvram space (the actual global preset, NOT the dsp block it contains!)
    /// </summary>
    /// <param name="channel">communication channel</param>
    [RunBefore("FittingBlockHandler.WriteFittingBlock")]
    public void WriteGlobalPreset(Channel channel) {
      if(channel == null) {
        throw new ArgumentNullException("channel");
      }

      if(GlobalPreset == null || FittingBlock == null) {
        throw new ProductException("Missing a global preset or the fitting block");
      }

      // Nothing is written and the cache is kept when the raw bytes match the last read or write.
      if(PresetHasChanged(GlobalPreset)) {
        // A preset inside the fitting block is only copied into it; the later fitting block write
        // sends it.
        if(FittingBlock.FindItem(GlobalPreset) != null) {
          // Copy preset data into fitting block for upload as part of it
          FittingBlock.CopyDataFrom(GlobalPreset);
        } else {
          // Write the requested data
          GlobalPreset.Write(channel);
        }

        // Cache the written (raw) data for the next diff
        cachedData.Clear();
        cachedData.AddRange(GlobalPreset.RawData);
      }
    }

    private bool PresetHasChanged(GlobalPreset preset) {
      // Check if size or content differs
      if(preset.RawData.Length != cachedData.Count) {
        // A length difference means a change without comparing the bytes.
        return true;
      }

      return Enumerable.Range(0, cachedData.Count).Any(i => preset.RawData[i] != cachedData[i]);
    }
  }
}
