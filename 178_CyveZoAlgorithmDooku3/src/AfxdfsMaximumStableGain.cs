/*
 * Derives the measured maximum stable gain curve from DFS calibration data through static property
 * transformations. The out parameter of each transformation has the same name as an input of
 * another. ChangeDfsInitDataToError picks the calibration in use. ChooseMaximumStableGainCurve
 * narrows the requested curve choice to what the input mode allows.
 * SetupMaximumStableGainAfxMeasured reads the matching curve out of that calibration, and
 * SetupMaximumStableGainMeasured merges it with the telecoil curve, using CalculateMin for a
 * per-frequency minimum when both exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    // The class attributes declare the properties these transformations read and write.
    // DfsInitDataInUse is what the curve transformations consume, so the switch to error data in
    // ChangeDfsInitDataToError reaches every curve derived below.
    [ModelDataProperties("InputMode")]
    [Property("MaximumStableGainMeasured", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), DefaultValue = null)]
    [Property("MaximumStableGainAfxMeasured", typeof(Curve), IsVisibleOn = "", DefaultValue = null)]
    [Property("MaximumStableGainTelecoilMeasured", typeof(Curve), IsVisibleOn = "", DefaultValue = null)]
    [Property("ActualChooseMaximumStableGainCurve", typeof(string), IsVisibleOn = "SoundProcessing", Description = "MSG Plot curve in AlgoLabTest")]
    [Property("DesiredChooseMaximumStableGainCurve", typeof(string), DefaultValue = "Default", IsVisibleOn = "SoundProcessing", Description = "MSG Plot curve in AlgoLabTest")]
    [Property("EnableMaximumStableGainFromTelecoilDfs", typeof(bool), DefaultValue = false, IsVisibleOn = "", Description = "Property to disable MSG based on TC-DFS - used in AlgoLabTest only")]
    [Property("UseErrorDfsInitData", typeof(bool), FromConfiguration = true, DefaultValue = false, IsShared = true)]
    [Property("DfsInitData", typeof(DfsCalibration), CustomSerializerType = typeof(DfsCalibrationSerializer), IsShared = true, DefaultValue = "0061510000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000")]
    [Property("DfsInitializationDfsInitDataWhenError", typeof(DfsCalibration), IsShared = true)]
    [Property("DfsInitDataInUse", typeof(DfsCalibration), CustomSerializerType = typeof(DfsCalibrationSerializer), IsShared = true)]
    public class AfxdfsMaximumStableGain : BlackboardComponent
    {
        // The error calibration replaces DfsInitData only when it exists and UseErrorDfsInitData
        // is set. With the flag set but no error calibration, the normal DfsInitData is used.
        [PropertyTransformation]
        static public void ChangeDfsInitDataToError(DfsCalibration dfsInitData, DfsCalibration dfsInitializationDfsInitDataWhenError, bool useErrorDfsInitData, out DfsCalibration dfsInitDataInUse)
        {
            if (dfsInitializationDfsInitDataWhenError != null && useErrorDfsInitData)
            {
                dfsInitDataInUse = dfsInitializationDfsInitDataWhenError.ShallowCopy();
                return;
            }

            dfsInitDataInUse = dfsInitData.ShallowCopy();
        }

        // Handles three cases. With no AFX curve, the telecoil curve is used only when
        // EnableMaximumStableGainFromTelecoilDfs is set, and otherwise the result is null. With no
        // telecoil curve, the AFX curve passes through. With both, CalculateMin keeps the lower
        // gain on the AFX curve's frequencies. The enable flag is read only in the first case, so
        // a present telecoil curve always limits a present AFX curve.
        [PropertyTransformation]
        static public void SetupMaximumStableGainMeasured(bool enableMaximumStableGainFromTelecoilDfs, Curve maximumStableGainAfxMeasured, Curve maximumStableGainTelecoilMeasured, out Curve maximumStableGainMeasured)
        {
            if (maximumStableGainAfxMeasured == null)
            {
                maximumStableGainMeasured = enableMaximumStableGainFromTelecoilDfs
                    ? maximumStableGainTelecoilMeasured 
                    : null;
                return;
            }

            if (maximumStableGainTelecoilMeasured == null)
            {
                maximumStableGainMeasured = maximumStableGainAfxMeasured;
                return;
            }

            maximumStableGainMeasured = CalculateMin(maximumStableGainAfxMeasured, maximumStableGainTelecoilMeasured);
        }

        // The desired choice passes through only when the input mode maps to Triple; every other
        // mode forces "Default", so a leftover "Mie" or "Dual" choice cannot reach
        // SetupMaximumStableGainAfxMeasured outside triple input.
        [PropertyTransformation]
        static public void ChooseMaximumStableGainCurve(string desiredChooseMaximumStableGainCurve, string inputMode, out string actualChooseMaximumStableGainCurve)
        {
            actualChooseMaximumStableGainCurve = DfsEnableMode.CheckInputMode(inputMode) == DfsInputType.Triple 
                ? desiredChooseMaximumStableGainCurve 
                : "Default";
        }

        // Supplies the choices offered for the curve property. It agrees with
        // ChooseMaximumStableGainCurve, which turns any non-triple mode into "Default", the only
        // value listed here for those modes.
        [ValueDomainCoordinator(nameof(ChooseMaximumStableGainCurve), "InputMode")]
        static public IEnumerable<string> SetChooseMaximumStableGainCurve(string inputMode)
        {
            return DfsEnableMode.CheckInputMode(inputMode) != DfsInputType.Triple ? new []{"Default"} : new[] { "Default", "Dual", "Mie" };
        }

        // Each branch requires the calibration's Mode to include the input type from
        // DfsEnableMode.CheckInputMode; if it does not, the result stays null. Only the dual
        // branch uses inputModeType and the three boost flags. Only the triple branch uses the
        // curve choice, the Mie offset and the blended curve.
        [PropertyTransformation]
        public static void SetupMaximumStableGainAfxMeasured(string actualChooseMaximumStableGainCurve, bool directionalityBmnsMicrophoneNoiseLevelBoostEnable,
            bool fixedDirectionalityBmnsMicrophoneNoiseLevelBoostEnable, bool fixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoostEnable, string inputMode, DfsCalibration dfsInitDataInUse, int bandwidth,
            double mieInputProductionOffset, Curve maximumStableGainMieBlended, out Curve maximumStableGainAfxMeasured)
        {
            // Null is the default answer, kept by every early return and by every input type or
            // calibration mode no branch accepts.
            maximumStableGainAfxMeasured = null;
            var inputModeType = InputModeTypeConverter.ConvertToInputMode(inputMode);

            // A calibration made for another bandwidth is not used at all; for example, a
            // calibration Bandwidth of 8000 with bandwidth 10000 returns null.
            if (dfsInitDataInUse == null || dfsInitDataInUse.Bandwidth != bandwidth)
            {
                return;
            }

            switch (DfsEnableMode.CheckInputMode(inputMode))
            {
                case DfsInputType.Omni:
                    // Omni input accepts three calibration modes: TypeOmni, TypeOmniAndDual and
                    // TypeOmniAndDualAndTriple.
                    if (dfsInitDataInUse.Mode == DfsType.TypeOmni || dfsInitDataInUse.Mode == DfsType.TypeOmniAndDual ||
                        dfsInitDataInUse.Mode == DfsType.TypeOmniAndDualAndTriple)
                    {
                        if (dfsInitDataInUse.MaximumStableGainOmni == null)
                        {
                            return;
                        }
                        maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainOmni.Clone();
                    }
                    break;

                case DfsInputType.Dual:
                    // Dual input needs a mode that includes dual, so a TypeOmni calibration leaves
                    // the result null.
                    if (dfsInitDataInUse.Mode == DfsType.TypeOmniAndDual || dfsInitDataInUse.Mode == DfsType.TypeOmniAndDualAndTriple)
                    {
                        if (dfsInitDataInUse.MaximumStableGainDual == null)
                        {
                            return;
                        }

                        // Only the modes whose setup names a BMNS curve can turn the noise-level
                        // boost on; any other mode keeps the plain dual curve.
                        bool useOmni = true;
                        switch (InputModeSetups.GetMaximumStableGainCurve(inputModeType))
                        {
                            // Each boost flag is inverted here: an enabled boost sets useOmni
                            // false, which selects the min branch below.
                            case MaximumStableGainCurve.IadBmns:
                                useOmni = !directionalityBmnsMicrophoneNoiseLevelBoostEnable;
                                break;

                            case MaximumStableGainCurve.FixedDirBmns:
                                useOmni = !fixedDirectionalityBmnsMicrophoneNoiseLevelBoostEnable;
                                break;
                            case MaximumStableGainCurve.FixedDirBmnsPinna:
                                useOmni = !fixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoostEnable;
                                break;
                        }
                        
                        if (useOmni)
                        {
                            maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainDual.Clone();
                        }
                        else
                        {
                            // With the boost active the omni path also matters, so the lower of
                            // the dual and omni gains is used above the omni curve's first
                            // frequency. A missing omni curve leaves the plain dual curve.
                            maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainOmni == null
                                ? dfsInitDataInUse.MaximumStableGainDual.Clone()
                                : CalculateMin(dfsInitDataInUse.MaximumStableGainDual, dfsInitDataInUse.MaximumStableGainOmni);
                        }
                    }
                    break;

                case DfsInputType.Triple:
                    // Triple input needs TypeOmniAndDualAndTriple. The choice string then picks
                    // one of three sources.
                    if (dfsInitDataInUse.Mode == DfsType.TypeOmniAndDualAndTriple)
                    {
                        switch (actualChooseMaximumStableGainCurve)
                        {
                            case "Mie":
                                // The Mie curve is shifted by the same offset in every band on its
                                // own frequencies; for example, 30 dB with
                                // mieInputProductionOffset -2 becomes 28 dB.
                                Vector resultMie = dfsInitDataInUse.MaximumStableGainMie.Decibels.ToVector() + mieInputProductionOffset;
                                maximumStableGainAfxMeasured = CurveHelper.CreateCurve(dfsInitDataInUse.MaximumStableGainMie.Frequencies, resultMie);
                                break;

                            case "Dual":
                                maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainDual.Clone();
                                break;

                            // "Default" and any unrecognised choice take the blended curve
                            // produced by MieBlending rather than a calibration curve.
                            default:
                                maximumStableGainAfxMeasured = maximumStableGainMieBlended.Clone();
                                break;
                        }
                    }
                    break;
            }
        }

        // Returns a curve on the first curve's frequencies. A point strictly above the second
        // curve's first frequency takes the lower of the first curve's value and the value the
        // second curve's indexer gives at that frequency; other points keep the first curve's
        // value. Example: frequencies 250, 500, 1000 at 20, 15, 10 dB, with a second curve
        // starting at 500 and reading 8 at 1000, give 20, 15, 8, because 500 is not above 500.
        private static Curve CalculateMin(Curve maximumStableGainOmni, Curve maximumStableGainTc)
        {
            double[] decibels = new double[maximumStableGainOmni.Frequencies.Count];
            for (int i = 0; i < maximumStableGainOmni.Frequencies.Count; i++)
            {
                if (maximumStableGainOmni.Frequencies[i] > maximumStableGainTc.Frequencies.First())
                    decibels[i] = Math.Min(maximumStableGainOmni.Decibels[i],
                        maximumStableGainTc[maximumStableGainOmni.Frequencies[i]]);
                else
                    decibels[i] = maximumStableGainOmni.Decibels[i];
            }

            return CurveHelper.CreateCurve(maximumStableGainOmni.Frequencies, decibels);
        }
    }
}
