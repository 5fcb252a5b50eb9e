/*
 * Derives the maximum stable gain curve from DFS calibration data through a chain of static
 * property transformations, whose parameter names match the properties declared on the class.
 * ChangeDfsInitDataToError picks which calibration becomes DfsInitDataInUse.
 * SetupMaximumStableGainAfxMeasured reads that calibration together with the input mode and
 * bandwidth to select or combine a curve. SetupMaximumStableGainMeasured then merges that result
 * with the telecoil curve into MaximumStableGainMeasured. ChooseMaximumStableGainCurve and
 * SetChooseMaximumStableGainCurve force the dual-branch curve choice to "Default" outside dual
 * input, and CalculateMin does every pointwise combination of two curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    // The measured curves default to null, and the transformations below read null as "no curve
    // available" rather than as an error.
    [Property("MaximumStableGainMeasured", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), DefaultValue = null)]
    [Property("MaximumStableGainAfxMeasured", typeof(Curve), IsVisibleOn = "", DefaultValue = null)]
    [Property("MaximumStableGainTelecoilMeasured", typeof(Curve), IsVisibleOn = "", DefaultValue = null)]
    [Property("ActualChooseMaximumStableGainCurve",typeof(string), IsVisibleOn="SoundProcessing", Description = "MSG Plot curve in AlgoLabTest")]
    [Property("DesiredChooseMaximumStableGainCurve", typeof(string), DefaultValue = "Default", IsVisibleOn = "SoundProcessing", Description = "MSG Plot curve in AlgoLabTest")]
    [Property("EnableMaximumStableGainFromTelecoilDfs", typeof(bool), DefaultValue = false, IsVisibleOn = "", Description = "Property to disable MSG based on TC-DFS - used in AlgoLabTest only")]
    [Property("UseErrorDfsInitData", typeof(bool), FromConfiguration = true, DefaultValue = false, IsShared = true)]
    [Property(
        "DfsInitData",
        typeof(DfsCalibration),
        CustomSerializerType = typeof(DfsCalibrationSerializer),
        IsShared = true,
        DefaultValue = "0061510000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000")]
    [Property("DfsInitializationDfsInitDataWhenError", typeof(DfsCalibration), IsShared = true)]
    [Property("DfsInitDataInUse", typeof(DfsCalibration), CustomSerializerType = typeof(DfsCalibrationSerializer), IsShared = true)]
    [ModelDataProperties("InputMode")]
    public class AfxdfsMaximumStableGain : BlackboardComponent
    {

        // Chooses the error calibration only when it exists and UseErrorDfsInitData is true; in
        // every other case the normal DfsInitData is used, and that branch calls ShallowCopy on it
        // without a null check.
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

        // With no AFX curve, the telecoil curve is passed through only when the telecoil flag is
        // set, and otherwise the result is null. With no telecoil curve, the AFX curve is passed
        // through unchanged. With both present the flag is not consulted, and CalculateMin keeps
        // the lower value on the AFX curve's frequency grid.
        [PropertyTransformation]
        public static void SetupMaximumStableGainMeasured(bool enableMaximumStableGainFromTelecoilDfs, Curve maximumStableGainAfxMeasured, Curve maximumStableGainTelecoilMeasured, out Curve maximumStableGainMeasured)
        {
            if (maximumStableGainAfxMeasured == null)
            {
                maximumStableGainMeasured = enableMaximumStableGainFromTelecoilDfs ? maximumStableGainTelecoilMeasured : null;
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

        [PropertyTransformation]
        public static void ChooseMaximumStableGainCurve(string desiredChooseMaximumStableGainCurve, string inputMode, out string actualChooseMaximumStableGainCurve)
        {
            // Outside dual input the desired choice is ignored and "Default" is forced; in dual
            // input the desired string is passed through as given, without being checked against
            // the list offered below.
            actualChooseMaximumStableGainCurve = DfsEnableMode.CheckInputMode(inputMode) == DfsInputType.Dual ? desiredChooseMaximumStableGainCurve : "Default";

        }

        // The "Mie" and "Dual" entries must stay spelled exactly as the string cases in
        // SetupMaximumStableGainAfxMeasured, since any other string there falls through to the
        // blended-curve default.
        [ValueDomainCoordinator("ChooseMaximumStableGainCurve", "InputMode")]
        public static IEnumerable<string> SetChooseMaximumStableGainCurve(string inputMode)
        {
            if (DfsEnableMode.CheckInputMode(inputMode) == DfsInputType.Dual)
            {
                return new[] { "Default", "Dual", "Mie" };
            }
            else
            {
                return new[] { "Default" };
            }

        }


        [PropertyTransformation]
        public static void SetupMaximumStableGainAfxMeasured(
            string actualChooseMaximumStableGainCurve,
            double directionalityBmnsMicrophoneNoiseLevelBoost,
            double fixedDirectionalityBmnsMicrophoneNoiseLevelBoost,
            double fixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoost,
            string inputMode, 
            DfsCalibration dfsInitDataInUse, 
            int bandwidth, 
            double mieInputProductionOffset, 
            Curve maximumStableGainMieBlended, 
            out Curve maximumStableGainAfxMeasured)
        {
            // Starting from null means every early return, and every input type or calibration
            // mode not handled below, yields no curve.
            maximumStableGainAfxMeasured = null;

            // The enum form is needed only by the Omni2 branch, to choose which noise level boost
            // decides between the dual curve alone and the combined curve.
            InputModeType inputModeAsEnum = InputModeTypeConverter.ConvertToInputMode(inputMode);

            // Calibration measured at a different bandwidth is discarded entirely: calibration
            // bandwidth 8 against a configured bandwidth of 10 returns null before the input mode
            // is examined.
            if (dfsInitDataInUse == null || dfsInitDataInUse.Bandwidth != bandwidth)
                return;

            switch (DfsEnableMode.CheckInputMode(inputMode))
            {
                case DfsInputType.Omni1:

                    // Single omni input accepts three calibration types and copies the omni curve;
                    // with any other type, or with no omni curve, the output stays null.
                    if (dfsInitDataInUse.Mode == DfsInitProp.DfsType.Dfs ||
                        dfsInitDataInUse.Mode == DfsInitProp.DfsType.RampOmni ||
                        dfsInitDataInUse.Mode == DfsInitProp.DfsType.Enhanced)
                    {

                        if (dfsInitDataInUse.MaximumStableGainOmni == null)
                            return;

                        maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainOmni.Clone();

                    }
                    break;

                case DfsInputType.Omni2:

                    // Second omni input takes only RampOmni and Enhanced calibration, so plain Dfs
                    // calibration leaves the output null here, and a missing dual curve does too.
                    if (dfsInitDataInUse.Mode == DfsInitProp.DfsType.RampOmni ||
                        dfsInitDataInUse.Mode == DfsInitProp.DfsType.Enhanced)
                    {

                        if (dfsInitDataInUse.MaximumStableGainDual == null)
                            return;


                        // Defaults to true, so input modes not listed in the switch below use the
                        // dual curve alone.
                        bool useDualOnly = true;
                        switch (inputModeAsEnum)
                        {
                            case InputModeType.ClassicMusic:
                            case InputModeType.LiveMusic:
                                // The boost decides by a strict comparison: -500 makes the dual
                                // curve stand alone, while -499 or above folds the omni curve in
                                // through CalculateMin.
                                useDualOnly = directionalityBmnsMicrophoneNoiseLevelBoost < -499d;
                                break;

                            case InputModeType.FocusPinnaRestoration:
                            case InputModeType.SpeechFocusPinnaRestoration:
                                useDualOnly =
                                    fixedDirectionalityBmnsPinnaRestorationMicrophoneNoiseLevelBoost <
                                    -499d;
                                break;

                            case InputModeType.Focus:
                            case InputModeType.SpeechFocus:
                                useDualOnly = fixedDirectionalityBmnsMicrophoneNoiseLevelBoost <
                                              -499d;
                                break;
                        }

                        // When combining, the dual curve supplies the frequency grid, and the omni
                        // curve is consulted only above its own first frequency.
                        if (useDualOnly || dfsInitDataInUse.MaximumStableGainOmni == null)
                        {
                            maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainDual.Clone();
                        }
                        else
                        {
                            // The omni curve is known to be present here; a missing one leaves
                            // the dual curve alone above.
                            maximumStableGainAfxMeasured = CalculateMin(dfsInitDataInUse.MaximumStableGainDual, dfsInitDataInUse.MaximumStableGainOmni);
                        }

                    }
                    break;

                case DfsInputType.Dual:
                    // Dual input produces a curve only with Enhanced calibration; for any other
                    // calibration type the output stays null.
                    if (dfsInitDataInUse.Mode == DfsInitProp.DfsType.Enhanced)
                    {
                        switch (actualChooseMaximumStableGainCurve)
                        {
                            case "Mie":
                                // Shifts every decibel value of the Mie curve by the production
                                // offset while keeping its frequencies; an offset of 2 turns a 10
                                // dB point into 12 dB.
                                Vector mieVec = (dfsInitDataInUse.MaximumStableGainMie.Decibels.ToVector() + mieInputProductionOffset);
                                maximumStableGainAfxMeasured = CurveHelper.CreateCurve(dfsInitDataInUse.MaximumStableGainMie.Frequencies, mieVec);
                                break;

                            case "Dual":
                                maximumStableGainAfxMeasured = dfsInitDataInUse.MaximumStableGainDual.Clone();
                                break;

                            default:
                                // Reached for "Default" and for any unrecognised choice string;
                                // the blended curve comes in as a parameter, not from the
                                // calibration data.
                                maximumStableGainAfxMeasured = maximumStableGainMieBlended.Clone();
                                break;
                        }
                    }
                    break;
            }

        }


        // Builds a curve on the first argument's frequency grid. At each frequency strictly above
        // the second curve's first frequency, it keeps the lower of the first curve's value and
        // the second curve read through its frequency indexer; at or below that frequency, it
        // copies the first curve's value. With the second curve starting at 500 Hz and the first
        // at 250, 500 and 1000 Hz, only the 1000 Hz point can be lowered. The second curve needs
        // at least one frequency, since First throws on an empty sequence.
        private static Curve CalculateMin(Curve maximumStableGainOmni, Curve maximumStableGainTc)
        {
            double[] maximumStableGainDecibels = new double[maximumStableGainOmni.Frequencies.Count];
            for (int i = 0; i < maximumStableGainOmni.Frequencies.Count; i++)
            {
                if (maximumStableGainOmni.Frequencies[i] > maximumStableGainTc.Frequencies.First())
                {
                    maximumStableGainDecibels[i] = Math.Min(maximumStableGainOmni.Decibels[i],
                                                                maximumStableGainTc[maximumStableGainOmni.Frequencies[i]]);
                }
                else
                {
                    maximumStableGainDecibels[i] = maximumStableGainOmni.Decibels[i];
                }
            }

            return CurveHelper.CreateCurve(maximumStableGainOmni.Frequencies, maximumStableGainDecibels);
        }
    }
}
