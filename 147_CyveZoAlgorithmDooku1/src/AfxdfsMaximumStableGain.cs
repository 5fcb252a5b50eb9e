/*
 * Picks which DFS initialization data is in use and derives the measured maximum stable gain curve
 * from it. ChangeDfsInitDataToError puts either the regular or the error init data into
 * DfsInitDataInUse, which also drives the Afxdfs mode domain. SetupMaximumStableGainAfxMeasured
 * takes the omni or dual curve from that data according to input mode, init type and bandwidth.
 * SetupMaximumStableGainMeasured then combines that curve with the telecoil curve, keeping the
 * lower gain per frequency when both exist.
 */
using System;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    [Property("MaximumStableGainMeasured", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), DefaultValue = null)]
    [Property("MaximumStableGainAfxMeasured", typeof(Curve), IsVisibleOn = "", DefaultValue = null)]
    [Property("MaximumStableGainTelecoilMeasured", typeof(Curve), IsVisibleOn = "", DefaultValue = null)]
    [Property("EnableMaximumStableGainFromTelecoilDfs", typeof(bool), DefaultValue = false, IsVisibleOn = "", Description = "Property to disable MSG based on TC-DFS - used in AlgoLabTest only")]
    [Property("UseErrorDfsInitData", typeof(bool), FromConfiguration = true, DefaultValue = false, IsShared = true)]
    [Property("DfsInitData", typeof(DfsCalibration), CustomSerializerType = typeof(DfsCalibrationSerializer), IsShared = true, DefaultValue = "0061510000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000")]
    [Property("DfsInitializationDfsInitDataWhenError", typeof(DfsCalibration), IsShared = true)]
    [Property("DfsInitDataInUse", typeof(DfsCalibration), CustomSerializerType = typeof(DfsCalibrationSerializer), IsShared = true)]

    [ModelDataProperties("InputMode")]
    public class AfxdfsMaximumStableGain : BlackboardComponent
    {
        #region Use Real TC DFS MSG described in FAS7985
        // The error data replaces the regular data only when it is non-null and
        // UseErrorDfsInitData is set. A null error set with the flag on falls back to DfsInitData.
        // The output is a ShallowCopy of the chosen source rather than the shared property object.
        [PropertyTransformation]
        public static void ChangeDfsInitDataToError(DfsCalibration dfsInitData, DfsCalibration dfsInitializationDfsInitDataWhenError, bool useErrorDfsInitData, out DfsCalibration dfsInitDataInUse)
        {
            if (dfsInitializationDfsInitDataWhenError != null && useErrorDfsInitData)
            {
                dfsInitDataInUse = dfsInitializationDfsInitDataWhenError.ShallowCopy();
            }
            else
            {
                dfsInitDataInUse = dfsInitData.ShallowCopy();
            }
        }

        // There are three cases. With no AFX curve, the telecoil curve is used only if
        // EnableMaximumStableGainFromTelecoilDfs is set, and the result is otherwise null. With an
        // AFX curve but no telecoil curve, the AFX curve is used. With both curves, CalculateMin
        // combines them whatever the flag says.
        [PropertyTransformation()]
        public static void SetupMaximumStableGainMeasured(
            bool enableMaximumStableGainFromTelecoilDfs,
            Curve maximumStableGainAfxMeasured, Curve maximumStableGainTelecoilMeasured,
            out Curve maximumStableGainMeasured)
        {
            if (maximumStableGainAfxMeasured == null)
            {
                if (enableMaximumStableGainFromTelecoilDfs)
                {
                    maximumStableGainMeasured = maximumStableGainTelecoilMeasured;
                }
                else
                {
                    maximumStableGainMeasured = null;
                }
            }
            else if (maximumStableGainTelecoilMeasured == null)
            {
                maximumStableGainMeasured = maximumStableGainAfxMeasured;
            }
            else
            {
                maximumStableGainMeasured = CalculateMin(maximumStableGainAfxMeasured, maximumStableGainTelecoilMeasured);
            }
        }

        // Gives null unless the init data exists, matches the current bandwidth and has a type
        // that covers the input mode. Omni input needs TypeOmni or TypeOmniAndDual, dual input
        // needs TypeOmniAndDual, and any other input type leaves the result null.
        [PropertyTransformation]
        public static void SetupMaximumStableGainAfxMeasured(
            string inputMode, DfsCalibration dfsInitDataInUse, int bandwidth,
            out Curve maximumStableGainAfxMeasured)
        {
            maximumStableGainAfxMeasured = null;
            if (dfsInitDataInUse != null && dfsInitDataInUse.Bandwidth == bandwidth)
            {
                switch (DfsEnableMode.CheckInputMode(inputMode))
                {
                    case DfsEnableMode.InputType.Omni:
                        // FAS3223.2: 6.1.1 Reference Modes
                        if (dfsInitDataInUse.Mode == DfsInitProp.DfsType.TypeOmni || dfsInitDataInUse.Mode == DfsInitProp.DfsType.TypeOmniAndDual)
                        {
                            // A missing stored curve returns early with the null set above.
                            if (dfsInitDataInUse.MaximumStableGainOmni == null) return;
                            // A Clone is returned instead of the curve held inside the init data.
                            maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainOmni.Clone();
                        }
                        break;
                    case DfsEnableMode.InputType.Dual:
                        if (dfsInitDataInUse.Mode == DfsInitProp.DfsType.TypeOmniAndDual)
                        {
                            if (dfsInitDataInUse.MaximumStableGainDual == null) return;
                            maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainDual.Clone();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Used to find maximum stable gain based on two curves AFX and TC. For each average bins return the Min.
        /// </summary>
        private static Curve CalculateMin(Curve maximumStableGainOmni, Curve maximumStableGainTc)
        {
            double[] maximumStableGainDecibels = new double[maximumStableGainOmni.Frequencies.Count];
            for (int zFreqIdx = 0; zFreqIdx < maximumStableGainOmni.Frequencies.Count; zFreqIdx++)
            {
                // The result uses the AFX curve's frequency grid. Bins below the telecoil curve's
                // first frequency keep the AFX value, and the other bins take the lower of the AFX
                // value and the telecoil value given by the Curve indexer at that frequency.
                // Example: if the telecoil curve starts at 500 Hz, a 250 Hz bin keeps its AFX
                // value, while a 1000 Hz bin with 20 dB AFX and 15 dB telecoil gives 15 dB.
                // First() throws if the telecoil curve has no frequencies.
                if (maximumStableGainOmni.Frequencies[zFreqIdx] >= maximumStableGainTc.Frequencies.First())
                {
                    maximumStableGainDecibels[zFreqIdx] = Math.Min(maximumStableGainOmni.Decibels[zFreqIdx], maximumStableGainTc[maximumStableGainOmni.Frequencies[zFreqIdx]]);

                }
                else
                {
                    maximumStableGainDecibels[zFreqIdx] = maximumStableGainOmni.Decibels[zFreqIdx];
                }
            }

            return CurveHelper.CreateCurve(maximumStableGainOmni.Frequencies, maximumStableGainDecibels);
        }
        #endregion
    }
}
