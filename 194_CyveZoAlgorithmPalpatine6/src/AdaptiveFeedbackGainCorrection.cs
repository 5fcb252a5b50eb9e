/*
 * Derives AFGC settings through static property transformations. The offset-adjusted feature scale
 * comes from the configured scale, the upscale factor and per-option offset rules. The enable and
 * mode recipes come from the DFS mode whose name equals the shadow mode. The enable recipe is
 * either "Off" or "On." followed by an input type name, which is the form
 * AfgcRecipe.AfgcEnableEncode compares against.
 */
#region

using System;
using System.ComponentModel;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.BlackboardSpace.CodeGeneration;
using CyveZo.Ratatosk.Product.Presentation;

#endregion

namespace CyveZo.Algorithm.Palpatine6
{
  [AlgorithmDoc("",
      @"-
      ")]
  [Configuration("Description", "Afb component contains the Afgc altorigthm and AFGC SPA variable.")]
  [Property("Afgc.Release", typeof(double), FromConfiguration = true, MinValue = 0.00003, MaxValue = 0.99996, DefaultValue = 0.03)]
  [Property("Afgc.Attack", typeof(double), FromConfiguration = true, MinValue = 0.00003, MaxValue = 0.99996, DefaultValue = 0.7)]
  [Property("Afgc.FeatureScale", typeof(int), FromConfiguration = true, MinValue = -27, MaxValue = 27, DefaultValue = 27, Description = @"Min:-27,Max:27"
        )]
  [Property("Afgc.FeatureScaleOffseted", typeof(int), MinValue = -(0 + 3 + 7 + 0) * 6, MaxValue = (0 + 3 + 7 + 0) * 6, DefaultValue = 0)]
  [Property("OffsetRulesAfgcFeatureScale", typeof(ParameterOffsets), FromConfiguration = true, CustomSerializerType = typeof(ParameterOffsetSerializer), DefaultValue = "{AfxMedium:3;AfxFast:7"
        , Description = @"unit in dB"
        )]
  public class AdaptiveFeedbackGainCorrection : BlackboardComponent
  {
    [PropertyTransformation]
    public static void AfgcFeatureScaleTransformation(
        string chosenOffsetOptions,
        int afgc_FeatureScale,
        ParameterOffsets offsetRulesAfgcFeatureScale,
        int afxdfs_Upscale,
        out int afgc_FeatureScaleOffseted)
    {
      // Each doubling of the upscale adds 6, with an upscale of 4 as the zero point: upscale 4
      // gives log2 4 − 2 = 0, so innerValue = FeatureScale + 6, and upscale 8 gives FeatureScale +
      // 12; the offset chosen by chosenOffsetOptions is applied afterwards.
      double innerValue = afgc_FeatureScale + 6.0 + 6.0 * (Math.Log10(afxdfs_Upscale) / Math.Log10(2.0) - 2);
      afgc_FeatureScaleOffseted = (int)offsetRulesAfgcFeatureScale.ApplyOffsetTo(innerValue, chosenOffsetOptions);
    }

    [PropertyTransformation]
    public static void SetActualAfgcEnableRecipe(string afxdfs_ShadowMode, DfsMode[] dfs_Modes, string inputMode, out string afgc_EnableRecipe)
    {
      var mode = DfsEnableMode.CheckInputMode(inputMode);
      // An unrecognised input mode falls back to Omni, so an enabled recipe always names a
      // concrete input type.
      mode = (mode == DfsEnableMode.InputType.Unknown) ? DfsEnableMode.InputType.Omni : mode;

      // Single throws if no DFS mode, or more than one, has a name equal to the shadow mode.
      if (dfs_Modes.Single(s => s.Name.Equals(afxdfs_ShadowMode)).AfgcEnable)
      {
        afgc_EnableRecipe = ("On." + mode).ToString();
      }
      else
      {
        afgc_EnableRecipe = ("Off");
      }
    }

    [PropertyTransformation]
    public static void SetActualAfgcModeRecipe(string afxdfs_ShadowMode, DfsMode[] dfs_Modes, out string afgc_ModeRecipe)
    {
      // The mode string is copied unchanged from the matching DFS mode, and Single again requires
      // exactly one match.
      afgc_ModeRecipe = dfs_Modes.Single(s => s.Name.Equals(afxdfs_ShadowMode)).AfgcMode;
    }
  }
}
