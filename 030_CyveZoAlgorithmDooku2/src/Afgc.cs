/*
 * Derives AFGC settings from other properties: whether steering is on, whether the steering
 * configuration is "MIE" or "BTE", and the enable flag and mode recipe chosen from the DFS mode
 * list by the shadow-mode name. It also declares the firmware symbol names that the fixed feedback
 * gain encoder writes. Each transformation is static, reads only its arguments and sets a single
 * out parameter, so they share no state and need no call order.
 */
using System.Linq;
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics;
using System;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Firmware symbol names come in BTE and MIE pairs; the steering-scale constants map to
    /// "dir_gain_scale" names and the beta constants to "beta_min" names.
    /// </summary>
    public static class AfgcFbRefGainStaticSymbol
    {
        public const string AfgcFixedLoopGainDfsBte = "afgc_fixed_loop_gain_dfs_bte";
        public const string AfgcFixedLoopGainDfsMie = "afgc_fixed_loop_gain_dfs_mie";
        public const string AfgcDirGainBte = "afgc_dir_gain_bte";
        public const string AfgcDirGainMie = "afgc_dir_gain_mie";
        public const string AfgcSteeringScaleBte = "afgc_dir_gain_scale_bte";
        public const string AfgcSteeringScaleMie = "afgc_dir_gain_scale_mie";
        public const string AfgcBetaFreMinBte = "afgc_beta_min_bte";
        public const string AfgcBetaFreMinMie = "afgc_beta_min_mie";
    }

    /// <summary>
    /// The headroom bound comes from configuration, is shared, and is limited to 0 to 30 with a
    /// default of 14.
    /// </summary>
    [ModelDataProperties("AfgcFeedbackReferenceGainRecipe", "AfgcEnable", "AfgcModeRecipe")]
    [Property("AfgcHeadroomBound", typeof(int),
        FromConfiguration = true,
        IsShared = true,
        MinValue = 0, MaxValue = 30, DefaultValue = 14,
        Description = "Maximum headroom expected from the feedback canceler")]
    public class Afgc : BlackboardComponent
    {
        [PropertyTransformation]
        public static void CalculateAfgcSteeringEnable(string inputMode, string afxdfsCoefficientsRecipe, bool actualAfxdfsInitFree, out bool afgcSteeringEnable)
        {
            // Steering can be on only for the input modes listed below; any other mode falls to
            // the default branch and gives false.
            switch (InputModeTypeConverter.ConvertToInputMode(inputMode))
            {
                case InputModeType.CIC:
                case InputModeType.Telecoil:
                case InputModeType.CICstatic:
                case InputModeType.Standard:
                case InputModeType.Standard_VC:
                case InputModeType.Cross:
                case InputModeType.Left_Appl:
                case InputModeType.Right_Appl:
                case InputModeType.Remote:
                case InputModeType.Remote_VC:
                case InputModeType.AutoCross_FC:
                    // For example, Standard mode with actualAfxdfsInitFree false and a recipe
                    // other than "Disable" gives true, while the same mode with init-free true
                    // gives false.
                    if (!actualAfxdfsInitFree && afxdfsCoefficientsRecipe != "Disable")
                    {
                        afgcSteeringEnable = true;
                        return;
                    }
                    else
                    {
                        afgcSteeringEnable = false;
                        return;
                    }
                default:
                    afgcSteeringEnable = false;
                    return;
            }
        }

        [PropertyTransformation]
        public static void CalculateAfgcSteeringMode(DfsCalibration dfsInitData, string inputMode, out string afgcSteeringConfiguration)
        {
            // Both conditions are needed for "MIE": a Hybrid calibration with an input mode that
            // is not Advanced still yields "BTE".
            if (dfsInitData.Mode == DfsInitProp.DfsType.Hybrid && DfsEnableMode.CheckInputMode(inputMode) == DfsInputType.Advanced)
                afgcSteeringConfiguration = "MIE";
            else
                afgcSteeringConfiguration = "BTE";
        }

        [PropertyTransformation]
        public static void SetActualAfgcEnableRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out bool afgcEnable)
        {
            // Single throws when no mode, or more than one, has this exact name; string.Equals
            // compares ordinally and is case-sensitive.
            afgcEnable = dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfgcEnable;
        }

        [PropertyTransformation]
        public static void SetActualAfgcModeRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out string afgcModeRecipe)
        {
            // Uses the same name lookup as SetActualAfgcEnableRecipe, so the enable flag and the
            // mode recipe always come from the same DfsMode entry.
            afgcModeRecipe = dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfgcMode;
        }
    }
}
