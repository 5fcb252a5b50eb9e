/*
 * Turns the chosen enable recipe and the DFS init data into the firmware variables for AFX-DFS.
 * The enable value is always written. The coefficient, delay and scale variables follow only for a
 * recipe starting with 'On.', and the rear set is added only for 'On.Dual'.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Algorithm.Palpatine6
{
    [PropertyAttribute("AfxdfsEnable", typeof(int), MinValue = 0, MaxValue = 16, DefaultValue = 0)]
    [ModelDataPropertiesAttribute("AfxdfsEnable")]
    public class AfxdfsCoefficientsRecipe : BlackboardComponent
    {
        [PropertyEncoder("Afxdfs.EnableRecipe", "AfxdfsEnable", "DfsInitData.ACoefficients", "DfsInitData.BCoefficients", "DfsInitData.CCoefficients", "DfsInitData.BulkDelays", "DfsInitData.BScale")]
        [NotForPreset]
        public static IEnumerable<FirmwareVariable> AfxdfsEnableEncoder(
            string afxdfs_EnableRecipe,
            int afxdfsEnable,
            Vector dfsInitData_ACoefficients,
            Vector dfsInitData_BCoefficients,
            Vector dfsInitData_CCoefficients,
            Vector dfsInitData_BulkDelays,
            double dfsInitData_BScale
            )
        {
            List<FirmwareVariable> tempList = new List<FirmwareVariable>();
            tempList.Add(new FirmwareVariable("afxdfs_enable", (short)afxdfsEnable));
            if (afxdfs_EnableRecipe.StartsWith("On.", StringComparison.Ordinal))
            {
                // The A coefficients are negated before conversion to 16-bit fixed point, and like
                // the other coefficient arrays they are written in reverse order.
                tempList.Add(new FirmwareVariable("afxdfs_iircoeff", dfsInitData_ACoefficients.Select(t => Conversions.Single2SFix16((float)-t)).ToArray().Reverse().ToArray()));
                tempList.Add(new FirmwareVariable("afxdfs_fircoeff", dfsInitData_BCoefficients.Select(t => Conversions.Single2SFix16((float)t)).Reverse().ToArray()));
                // The bulk delay is clamped to the short range before the cast, so a delay of
                // 40000 becomes 32767 instead of wrapping.
                tempList.Add(new FirmwareVariable("afxdfs_fbdelay", (short)Math.Min(short.MaxValue, Math.Max(short.MinValue, dfsInitData_BulkDelays[0]))));
                if (afxdfs_EnableRecipe.Equals($"On.{DfsEnableMode.InputType.Dual}"))
                {
                    tempList.Add(new FirmwareVariable("afxdfs_fircoeffRear", dfsInitData_CCoefficients.Select(t => Conversions.Single2SFix16((float)t)).Reverse().ToArray()));
                    // A delay vector with a single entry is resized to two, so that the rear delay
                    // can be read at index 1.
                    if (dfsInitData_BulkDelays.Length < 2)
                    {
                        dfsInitData_BulkDelays.resize(2); // Backward compatibility
                    }
                    tempList.Add(new FirmwareVariable("afxdfs_fbdelayRear", (short)Math.Min(short.MaxValue, Math.Max(short.MinValue, dfsInitData_BulkDelays[1]))));
                }
                tempList.Add(new FirmwareVariable("afxdfs_bscale", Conversions.Single2SFix16((float)dfsInitData_BScale)));
            }
            // For an 'Off' recipe, or any text not starting with 'On.', the list holds only
            // afxdfs_enable.
            return tempList;
        }
    }
}
