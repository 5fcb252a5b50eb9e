/*
 * Encodes telecoil feedback-canceller settings as firmware variables. The encoder always emits
 * tcdfs_enable from the TcdfsEnable property, which is limited to 0 or 1. Only when the
 * Tcdfs.EnableRecipe flag is true does it add the IIR coefficients, FIR coefficients, IIR scale
 * and feedback delay, each converted to 16-bit values. The firmware names come from the
 * TelecoilFirmwareCoefficients constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;

using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    [CyveZo.Ratatosk.Product.Property("TcdfsEnable", typeof(Int32), MinValue = 0, MaxValue = 1, DefaultValue = 0)]
    [ModelDataProperties("TcdfsEnable")]
    public class TelecoilDfsCoefficientsRecipe : CyveZo.Ratatosk.Product.BlackboardComponent
    {
        #region Behaviour A1 and A2 like tuning
        [CyveZo.Ratatosk.Product.PropertyEncoder("Tcdfs.EnableRecipe", "TcdfsEnable", "DfsInitData.ACoefficientsTC", "DfsInitData.BCoefficientsTC", "DfsInitData.BulkDelaysTC", "DfsInitData.BScaleTC")]
        [CyveZo.Ratatosk.Product.NotForPreset()]
        public static IEnumerable<FirmwareVariable> TcdfsEnableEncoder(bool tcdfs_EnableRecipe, Int32 tcdfsEnable, Vector dfsInitData_ACoefficientsTC, Vector dfsInitData_BCoefficientsTC, Vector dfsInitData_BulkDelaysTC, Double dfsInitData_BScaleTC)
        {
            var retVal = new List<FirmwareVariable>();
            // This is added before and independently of the recipe check, so the firmware receives
            // the enable value even when no coefficients are sent.
            retVal.Add(new FirmwareVariable("tcdfs_enable", (Int16)tcdfsEnable));
            if (tcdfs_EnableRecipe)
            {
                // Each A coefficient is negated before fixed-point conversion, and the array is
                // then reversed. For example, [a0, a1, a2] becomes the fixed-point values of [-a2,
                // -a1, -a0].
                retVal.Add(new FirmwareVariable(TelecoilFirmwareCoefficients.IirCoefficients, dfsInitData_ACoefficientsTC.Select(t => Conversions.Single2SFix16((Single)(-t))).ToArray().Reverse().ToArray()));
                // B coefficients keep their sign but are also written in reverse order.
                retVal.Add(new FirmwareVariable(TelecoilFirmwareCoefficients.FirCoefficients, dfsInitData_BCoefficientsTC.Select(t => Conversions.Single2SFix16((Single)t)).Reverse().ToArray()));
                retVal.Add(new FirmwareVariable(TelecoilFirmwareCoefficients.IirScale, (Conversions.Single2SFix16((Single)dfsInitData_BScaleTC))));
                // Only the first bulk delay is used. It is clamped into the Int16 range before the
                // cast, so 40000 is written as 32767 rather than wrapping.
                retVal.Add(new FirmwareVariable(TelecoilFirmwareCoefficients.FeedbackDelay, (Int16)Math.Min(32767, Math.Max(-32768, dfsInitData_BulkDelaysTC[0]))));
            }
            return retVal;
        }
        #endregion Behaviour A1 and A2 like tuning
    }
    /// <summary>
    /// These are the firmware variable names the encoder writes. Enable holds the same text as the
    /// literal used for tcdfs_enable.
    /// </summary>
    public static class TelecoilFirmwareCoefficients
    {
        public const string Enable = "tcdfs_enable";
        public const string IirCoefficients = "tcdfs_iircoeff";
        public const string IirScale = "tcdfs_bscale";
        public const string FeedbackDelay = "tcdfs_fbdelay";
        public const string FirCoefficients = "tcdfs_fircoeff";
    }

}
