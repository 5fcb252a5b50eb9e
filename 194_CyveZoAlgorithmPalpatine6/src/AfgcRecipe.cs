/*
 * Turns AFGC blackboard properties into firmware variables, using the symbol names held in
 * AfgcFirmwareVariable. AfgcCtrlEncode packs the range, beta minimum and gain minimum into a
 * seven-element short array for the control structure. AfgcEnableEncode always emits the enable
 * flag. When the enable recipe selects Omni or Dual, it also emits that input's feedback reference
 * gain vector twice, under the gain name and under its copy name.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.BlackboardSpace.CodeGeneration;
using CyveZo.Ratatosk.Product.Presentation;

#endregion

namespace CyveZo.Algorithm.Palpatine6
{
  /// <summary>
  /// Each property returns a fixed symbol name that a FirmwareVariable is constructed with.
  /// </summary>
  public static class AfgcFirmwareVariable
  {
    public static string Enable { get { return "afgcEnable"; } }
    public static string FeedbackReferenceGain { get { return "afgcFbRefGain"; } }
    public static string FeedbackReferenceGainCopy { get { return "afgcFbRefGainCopy"; } }
    public static string ConfigurationStructure { get { return "afgc_Ctrl"; } }
    public static string ParameterStructure { get { return "afgc_Param"; } }
  }

  [AlgorithmDoc("",
      @"-
      ")]
  [Configuration("Description", "Build and encode the Afgc SPA variable.")]

  [ModelDataProperties("Afgc.Range", "Afgc.GainMin", "AfgcEnable")]
  [Property("AfgcEnable", typeof(Int32), MinValue = 0, MaxValue = 1, DefaultValue = 0)]
  [Property("Afgc.Range", typeof(double), MinValue = -0.9, MaxValue = 1.0, DefaultValue = -0.5)]
  [Property("Afgc.GainMin", typeof(int), MinValue = -30, MaxValue = 0, DefaultValue = -30)]
  public class AfgcRecipe : BlackboardComponent
  {
    #region firmware encoding

    [PropertyEncoder("Afgc.Range", "Afgc.GainMin", "Afgc.BetaMin", "Afxdfs.Upscale", "Afxdfs.ClampSumScale")]
    [NotForPreset]
    public static FirmwareVariable AfgcCtrlEncode(
        double afgc_Range,
        int afgc_GainMin,
        double afgc_BetaMin,
        int afxdfs_Upscale,
        int afxdfs_ClampSumScale)
    {
      // Positions matter here. Index 0 holds the range as signed fixed-point, index 2 the beta
      // minimum and index 6 the gain minimum, both converted from dB by Db2DspDb. Index 5 holds a
      // constant fixed-point value, and indexes 1, 3 and 4 are written as zero.
      var value = new short[]
                      {
                        (short) Ratatosk.Numeric.Conversions.Single2SFix16((float)afgc_Range),
                        0,
                        (short) Ratatosk.Numeric.Conversions.Db2DspDb((float) afgc_BetaMin),
                        (short) 0,
                        (short) 0,
                        (short) Ratatosk.Numeric.Conversions.Single2SFix16(0.000030517578125f),
                        (short) Ratatosk.Numeric.Conversions.Db2DspDb((float) afgc_GainMin)
                      };

      return new FirmwareVariable(AfgcFirmwareVariable.ConfigurationStructure, value);
    }

    [PropertyEncoder("Afgc.EnableRecipe", "AfgcEnable", "Afgc.FeedbackPathReferenceGain.Omni", "Afgc.FeedbackPathReferenceGain.Dual")]
    [NotForPreset]
    public static IEnumerable<FirmwareVariable> AfgcEnableEncode(string afgc_EnableRecipe, int afgcEnable,
      Vector afgc_FeedbackPathReferenceGain_Omni, Vector afgc_FeedbackPathReferenceGain_Dual)
    {
      // The enable flag is emitted even when the recipe is "Off", so its value follows the
      // AfgcEnable property rather than the recipe.
      var varList = new List<FirmwareVariable> { new FirmwareVariable(AfgcFirmwareVariable.Enable, (short)afgcEnable) };
      // Recipe strings come from SetActualAfgcEnableRecipe, and string.Equals compares them
      // ordinally and case-sensitively. "Off" or any other value matches neither branch, and only
      // the flag is returned.
      if (afgc_EnableRecipe.Equals("On." + DfsEnableMode.InputType.Omni.ToString()))
      {
        // Each dB element is converted with Db2DspDb; the copy variable gets an identical
        // conversion of the same vector.
        varList.Add(new FirmwareVariable(AfgcFirmwareVariable.FeedbackReferenceGain,
                                         afgc_FeedbackPathReferenceGain_Omni.Select(s => Conversions.Db2DspDb((float) s)).ToArray()));
        varList.Add(new FirmwareVariable(AfgcFirmwareVariable.FeedbackReferenceGainCopy,
                                         afgc_FeedbackPathReferenceGain_Omni.Select(s => Conversions.Db2DspDb((float) s)).ToArray()));
      }
      else if (afgc_EnableRecipe.Equals("On." + DfsEnableMode.InputType.Dual.ToString()))
      {
        // Mirrors the Omni branch but uses the dual-input reference gain vector.
        varList.Add(new FirmwareVariable(AfgcFirmwareVariable.FeedbackReferenceGain,
                                         afgc_FeedbackPathReferenceGain_Dual.Select(s => Conversions.Db2DspDb((float) s)).ToArray()));
        varList.Add(new FirmwareVariable(AfgcFirmwareVariable.FeedbackReferenceGainCopy,
                                         afgc_FeedbackPathReferenceGain_Dual.Select(s => Conversions.Db2DspDb((float) s)).ToArray()));
      }
      return varList;
    }

    #endregion
  }
}
