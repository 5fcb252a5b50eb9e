/*
 * Blackboard component for application and preset-program properties: it stores the firmware entry
 * point as ApplicationStartAddress, validates program names and their length limits, and converts
 * ProgramName and InputMode to and from per-preset GATT variables through BtleProgramGattMapping.
 * Two foreign encoders write the start address and preset beep count into firmware symbols,
 * returning null when the symbol is absent. Names read back are padded or cut to the configured
 * length range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
  /// <summary>
  /// PresetNumber defaults to -1, which DecodeProgramName treats as no preset and
  /// EncodeNumberOfButtonBeeps writes as 0.
  /// </summary>
  [Property("ApplicationStartAddress", typeof(short), DefaultValue = (short)0)]
  [Property("ApplicationNvramLoadAddress", typeof(short), DefaultValue = (short)0, Description = "Address of the application code slot")]
  [Property("PresetNumber", typeof(short), DefaultValue = (short)-1)]
  [Property("DoBeepWhenArrivingAtPreset", typeof(bool), DefaultValue = true)]
  [Property("ProgramName", typeof(string[]), IsVisibleOn = "SoundProcessing", DefaultValue = new string[] { "Unused", "Unused", "Unused" })]
  [Property("ProgramNameMinLength", typeof(int), FromConfiguration = true, DefaultValue = 3, MinValue = 0)]
  [Property("ProgramNameMaxLength", typeof(int), FromConfiguration = true, DefaultValue = 27, MinValue = 0)]
  [Property("UnusedProgramName", typeof(string), IsVisibleOn = "SoundProcessing", DefaultValue = "Unused", AllowedValues = new string[] { "Unused" })]
  public class ApplicationProgramHandling : BlackboardComponent
  {
    // Variable names handed to BtleProgramGattMapping and GattVariable for the category and name
    // entries.
    private static readonly String LEAProgramCategory = "LEAProgramCategory";
    private static readonly String LEAProgramName = "LEAProgramName";  

    // Marked to run before the preset write trigger, so the property holds the current entry point
    // when presets are written.
    [RunBefore("PresetHandler.WriteToPresetTrigger")]
    public void SetApplicationStartAddress()
    {
      var startAddress = (short)this.Blackboard.Firmware.EntryPoint;
      this.Blackboard.Properties["ApplicationStartAddress"].Value = startAddress;
    }

    [ForeignEntityEncoder("ApplicationStartAddress")]
    static public ForeignFirmwareVariable EncodeApplicationStartAddress(ReadOnlyDictionary<String, VariableSymbol> foreignVariables, short applicationStartAddress)
    {
      // Firmware without this symbol gets nothing written.
      if (!foreignVariables.ContainsKey("VY_Init_Ptr"))
      {
        return null;
      }

      return new ForeignFirmwareVariable("VY_Init_Ptr", applicationStartAddress);
    }

    // Accepts exactly three non-null names, each with a length in [minLen, maxLen] inclusive; with
    // the defaults 3 and 27, "Unused" passes and "TV" fails.
    [PropertyValidator("ProgramName", "ProgramNameMinLength", "ProgramNameMaxLength")]
    static public void ValidateProgramName(string[] val, int minLen, int maxLen)
    {
      if (val == null)
      {
        throw new PropertyValidationException("ProgramName Must be not be null");
      }

      if (val.Length != 3)
      {
        throw new PropertyValidationException("ProgramName must be an string[] of 3 elements");
      }

      if (val.Any(p => p == null || p.Length < minLen || p.Length > maxLen))
      {
        throw new PropertyValidationException("Element must not be null." +
          "The number of characters per element must be in range[" + minLen + ", " + maxLen + "]");
      }
    }

    [PropertyValidator("ProgramNameMinLength", "ProgramNameMaxLength")]
    static public void ValidateMinLength(int minLen, int maxLen)
    {
      if (minLen > maxLen)
      {
        throw new PropertyValidationException("ProgramNameMinLength should not be larger than ProgramNameMaxLength");
      }
    }

    // Same rule as ValidateMinLength, registered with ProgramNameMaxLength listed first.
    [PropertyValidator("ProgramNameMaxLength", "ProgramNameMinLength")]
    static public void ValidateMaxLength(int maxLen, int minLen)
    {
      if (maxLen < minLen)
      {
        throw new PropertyValidationException("ProgramNameMaxLength should not be smaller than ProgramNameMinLength");
      }
    }

    [PropertyEncoder("ProgramName", "PresetNumber", "MaximumNumberOfNormalPresets")]
    static public IEnumerable<GattVariable> EncodeProgramName(string[] programName, short presetNumber, int maximumNumberOfNormalPresets)
    {
      return BtleProgramGattMapping.EncodeProperty(programName, ApplicationProgramHandling.LEAProgramName, presetNumber, maximumNumberOfNormalPresets);
    }

    [PropertyDecoder("ProgramName")]
    [PropertyDecoderDependencies("PresetNumber", "MaximumNumberOfNormalPresets", "ProgramNameMinLength", "ProgramNameMaxLength", "UnusedProgramName")]
    static public string[] DecodeProgramName(
      System.Collections.ObjectModel.ReadOnlyCollection<GattVariable> vars, 
      short presetNumber, 
      int maximumNumberOfNormalPresets, 
      int minLen,
      int maxLen,
      string unusedName)
    {
      // A negative number, including the default -1, means no preset, so nothing is decoded.
      if (presetNumber < 0)
      {
        return null;
      }

      var defaultVal = new string[] { unusedName, unusedName, unusedName };
      var arr = BtleProgramGattMapping.DecodeArrayProperty<string>(
        vars, 
        defaultVal, 
        ApplicationProgramHandling.LEAProgramName, 
        presetNumber, 
        maximumNumberOfNormalPresets);

      // Normalises decoded names so they fit the ProgramName validator's length range.
      if (arr != null)
      {
        arr = arr.Select(n => SetName(n, minLen, maxLen)).ToArray();
      }

      return arr;
    }

    // With minLen 3 and maxLen 27, "A" becomes "A" plus two spaces and a 30-character name keeps
    // its first 27; names in range are returned as they are.
    static private string SetName(string n, int minLen, int maxLen)
    {
      if (n == null)
      {
        throw new ArgumentNullException("name should not be null");
      }

      if (n.Length < minLen)
      {
       return n.PadRight(minLen);
      }

      if (n.Length > maxLen)
      {
        return n.Substring(0, maxLen);
      }

      return n;
    }

    // Runs lazily: the checks and per-index variables happen only when the result is enumerated.
    // An undefined category or an empty count/start result yields nothing.
    [PropertyEncoder("InputMode", "PresetNumber", "MaximumNumberOfNormalPresets")]
    static public IEnumerable<GattVariable> EncodeProgramCategory(string inputMode, short presetNumber, int maximumNumberOfNormalPresets)
    {
      var presetCategory = BtleProgramGattMapping.GetPresetCategory(presetNumber, maximumNumberOfNormalPresets);
      if (presetCategory == PresetCategory.Undefined)
      {
        yield break;
      }

      var i = BtleProgramGattMapping.GetCountAndStartIndex(presetNumber, maximumNumberOfNormalPresets);
      if (!i.Any())
      {
        yield break;
      }

      // GetCountAndStartIndex gives the count first and the start index last.
      var count = i.First();
      var start = i.Last();
      // relativeIndex is used for the category byte, then for the index and incremented in the
      // same expression; with count 2 and start 10 this yields indices 10 and 11 for relative
      // indices 0 and 1.
      for (var relativeIndex = 0; relativeIndex < count; )
      {
        var pcByte = GetProgramCategory(presetCategory, inputMode, relativeIndex);
        yield return new GattVariable(
          ApplicationProgramHandling.LEAProgramCategory,
          pcByte,
          start + (relativeIndex++));
      }
    }

    // The firmware value is one-based: preset 0 writes 1, and the default -1 writes 0.
    [ForeignEntityEncoder("PresetNumber")]
    static public ForeignFirmwareVariable EncodeNumberOfButtonBeeps(ReadOnlyDictionary<String, VariableSymbol> foreignVariables, short presetNumber)
    {
      if (!foreignVariables.ContainsKey("VY_PRGBEEPNUM"))
      {
        return null;
      }

      return new ForeignFirmwareVariable("VY_PRGBEEPNUM", (short)(presetNumber + 1));
    }

    // Chooses the byte from preset category and input mode: DAI uses the table for DAIMic1 and
    // TelecoilMic1, Tic recognises only TelecoilMic1, and TicCic gives 0xC9 only at relative index
    // 1; any unmatched case returns 1.
    static private byte GetProgramCategory(PresetCategory presetCategory, string inputMode, int relativeIndex)
    {
      var dis = new List<KeyValuePair<string, byte>> 
        { 
          new KeyValuePair<string, byte>("DAIMic1", 0xff),
          new KeyValuePair<string, byte>("TelecoilMic1", 0xc8)
        }.ToDictionary(p => p.Key, p => p.Value);

      switch (presetCategory)
      {
        case PresetCategory.DAI:
          return dis.ContainsKey(inputMode) ? dis[inputMode] : (byte)1;

        case PresetCategory.AutoDemo:
          return 0xff;

        case PresetCategory.Tic:
          return "TelecoilMic1".Equals(inputMode) ? (byte)0xc8 : (byte)1;
              
        case PresetCategory.Cic:
          return 0xc9;

        case PresetCategory.TicCic:
            if (relativeIndex == 1) 
            {
              return 0xC9;
            }
          return 1;
      }

      return 1; // Do simplex beep by default.
    }
  }
}
