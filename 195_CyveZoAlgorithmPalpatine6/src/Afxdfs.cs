/*
 * Declares the DFS-related blackboard properties, and the static validators, transformations and
 * encoders that derive them. The configured Dfs.Modes list drives the whole chain.
 * SetDesiredAfxdfsModeDomain picks which mode names may be chosen, based on the input mode, the
 * DFS init data type and whether its bandwidth matches the current one. SetActualAfxdfsMode reuses
 * that domain to fall back to the first mode when DFS does not apply. The actual mode feeds
 * SetActualDfsMode, which may replace the first mode with the hidden init-free mode, and that
 * shadow mode then selects the firmware enable recipe, the interleave flag and the reported actual
 * mode. Separately, the measured maximum stable gain is chosen from the AFX and telecoil curves,
 * using their pointwise minimum when both exist.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace CyveZo.Algorithm.Palpatine6
{
    // Seven default modes, with Off first so the validator below accepts them; the '*' prefix on
    // the last name keeps it out of the selectable domain and makes MapShadowModeToActualMode
    // report it as Off.
    [PropertyAttribute(
        "Dfs.Modes", typeof(DfsMode[]),
        FromConfiguration = true, CustomSerializerType = typeof(DfsModeSerializer),
        #region Instance_var_DfsMode
        /*
         * This tree represents the possibilities of adding a mode to the list. 
         * The mode is added when it has a different Dfs enable behavior.
         * 
         *               HASN'T ...|______ ...CHANGE DFS ENABLE BEHAVIOR
         *               SOMETHING-|
         *               CHANGED...|             | ... ADD: AFX-DFS LEVELS:
         *                         |             | (Slow,false,Mild) - The level in this case is default and wll not be added
         *                         |_____________| (Slow,false,Moderate) 
         *                                       | (Medium,false,Strong)
         *                              
         *               HAS SOMETHING ...|______ ...ADD: AFGC = true / AFXDFS MODE DISABLE = true (Slow, true, Mild)
         *               CHANGED...|
         *                         |
         *                         |_____________ ... ADD: AFGC LEVELS:
         *                                        (Slow,true, Moderate) - All possibilities
         *                                        (Medium,true, Strong)
         *                                        (Fast,true, Mild)
         *                                        . 
         *                                        . 
         *                                        .
         *                                        (Fast,true, Strong)
         */
        #endregion
        DefaultValue = "{Off;False;False;Mild;False;False;Slow," + // Off
                            "AFX-DFS;True;False;Mild;False;False;Slow," +
                            "AFX-DFS and AFGC mild;True;True;Mild;False;False;Slow," +
                            "AFX-DFS and AFGC moderate;True;True;Moderate;False;False;Medium," +
                            "AFX-DFS and AFGC strong;True;True;Strong;False;False;Fast," +
                            "AFX-DFS music mode and AFGC mild;True;True;Mild;True;False;Slow," +
                            "*InitFree;True;False;Mild;False;True;Slow}")]

    //this value is used for AFXDFS and AFGC upscale
    [PropertyAttribute("Afxdfs.Upscale", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 8)]
    [PropertyAttribute("Afxdfs.ClampSumScale", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 16)]
    [PropertyAttribute("Afxdfs.Feedback.FilterOrder", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 16)]
    [PropertyAttribute("DfsInitData.DfsType", typeof(string), IsShared = true, DefaultValue = "Empty")]
    [PropertyAttribute("DfsInitData.Bandwidth", typeof(int), IsShared = true, DefaultValue = 7000)]
    [PropertyAttribute("DfsInitData.MaximumStableGainOmni", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsShared = true, DefaultValue = null)]
    [PropertyAttribute("DfsInitData.MaximumStableGainDual", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsShared = true, DefaultValue = null)]
    [PropertyAttribute("DfsInitData.Telecoil", typeof(bool), IsShared = true, DefaultValue = false)]
    [PropertyAttribute("DfsInitData.MaximumStableGainTC", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsShared = true, DefaultValue = null)]
    [PropertyAttribute("MaximumStableGainMeasured", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), DefaultValue = null)]
    [PropertyAttribute("MaximumStableGainAfxMeasured", typeof(Curve), IsVisibleOn = DataLoggingProduction, DefaultValue = null)]
    [PropertyAttribute("MaximumStableGainTelecoilMeasured", typeof(Curve), IsVisibleOn = DataLoggingProduction, DefaultValue = null)]
    [PropertyAttribute("DesiredAfxdfs.Mode", typeof(string), DefaultValue = "Off", IsVisibleOn = "SoundProcessing")]
    [PropertyAttribute("ActualAfxdfs.Mode", typeof(string), DefaultValue = "Off", IsVisibleOn = "SoundProcessing")]
    [PropertyAttribute("ActualAfxdfsMode", typeof(string), DefaultValue = "Off", IsVisibleOn = DataLoggingProduction)]
    [PropertyAttribute("Afxdfs.ShadowMode", typeof(string), DefaultValue = "Off", IsVisibleOn = DataLoggingProduction)]
    [PropertyAttribute("Afxdfs.SignalModelOrder", typeof(int), FromConfiguration = true, MinValue = 2, MaxValue = 10, DefaultValue = 10, Description = "Used to define the order of signal model")]
    [PropertyAttribute("EnableMaximumStableGainFromTelecoilDfs", typeof(bool), DefaultValue = false, IsVisibleOn = DataLoggingSoundProcessing)]
    [PropertyAttribute("Afxdfs.Interleave.Enable", typeof(bool), DefaultValue = false)]
    [PropertyAttribute("Afxdfs.Interleave.EnableRules", typeof(Dictionary<string, string>), CustomSerializerType = typeof(DictionarySerializer<string>), FromConfiguration = true,
    DefaultValue = "{" +
        "Off:false;" +
        "AFX-DFS:true;" +
        "AFX-DFS and AFGC mild:true;" +
        "AFX-DFS and AFGC moderate:true;" +
        "AFX-DFS music mode and AFGC mild:true;" +
        "AFX-DFS and AFGC strong:true;" +
        "*InitFree:true}")]
    [CalibrationItemAttribute(
        "MaxAllowableCalibration", typeof(int[]),
        "{{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, " +
        "{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, " +
        "{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}," +
        "{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, " +
        "{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, " +
        "{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}," +
        "{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, " +
        "{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}}",
        MaxValue = 150,
        MinValue = 0,
        FromConfiguration = true)]
    [CalibrationItemAttribute(
    "DBSPLCalibration", typeof(int),
    "{89, 89, 89, 89, 89, 89, 89, 89}",
    MaxValue = 300, // Calibration unit is hundreds of a dB. 300 => 3 dB
    MinValue = 0,
    FromConfiguration = true)]
    public class Afxdfs : BlackboardComponent
    {
        // The program types the logging and production properties show on: none, and the sound
        // processing program.
        private const string DataLoggingProduction = "";
        private const string DataLoggingSoundProcessing = "SoundProcessing";

        // Rejects a mode list the other methods here cannot work with: they take the first entry
        // as the default mode, and they look modes up by name with Single, which needs each name
        // to be unique.
        [PropertyValidatorAttribute("Dfs.Modes")]
        public static void DfsModesValidator(DfsMode[] dfs_Modes)
        {
            if (dfs_Modes == null || dfs_Modes.Length == 0)
            {
                throw new PropertyValidationException("There should be atleast one dfs mode");
            }

            // The comparison is exact and case-sensitive, so a first entry named 'off' fails.
            if (dfs_Modes[0].Name != "Off")
            {
                throw new PropertyValidationException("The first element shall be 'Off'");
            }

            // The first mode is also what SetActualAfxdfsMode falls back to when DFS does not
            // apply, so it must leave both features off.
            if (dfs_Modes[0].AfxdfsEnable || dfs_Modes[0].AfgcEnable)
            {
                throw new PropertyValidationException($"AFX-DFS and AFGC shall be disabled in the first element.");
            }

            // A one-element list skips this check and passes.
            if (dfs_Modes.Length >= 2)
            {
                if (dfs_Modes[1].AfgcEnable)
                {
                    throw new PropertyValidationException($"AFGC shall be disabled in the second element.");
                }
            }

            // Check uniques
            foreach (DfsMode dm in dfs_Modes)
            {
                // Single throws when more than one mode has this name, and every exception is
                // turned into the validation message. Each name is checked against the whole list,
                // so the work grows with the square of the count.
                try
                {
                    dfs_Modes.Single(s => s.Name == dm.Name);
                }
                catch
                {
                    throw new PropertyValidationException("There are two elements with the same name");
                }
            }
        }

        // Only names not starting with '*' can be offered. Example with the default list and
        // matching bandwidths: an omni input with any non-empty init type yields the six visible
        // names, while a dual input yields them only with the omni-and-dual type, otherwise just
        // the first name.
        [ValueDomainCoordinatorAttribute("Afxdfs.Mode", "InputMode", "DfsInitData.DfsType",
            "DfsInitData.Bandwidth", "Bandwidth", "Dfs.Modes")]
        public static IEnumerable<string> SetDesiredAfxdfsModeDomain(
            string inputMode,
            string dfsInitData_DfsType,
            int dfsInitData_Bandwidth,
            int bandwidth,
            DfsMode[] dfs_Modes)
        {
            IEnumerable<string> AllModeNames = dfs_Modes.Select(s => s.Name).Where(s => !s.StartsWith("*"));
            IEnumerable<string> res = AllModeNames.Take(1);
            // Non-empty init data measured at another bandwidth allows only the first name.
            if ((dfsInitData_DfsType != DfsInitProp.TypeEmpty) && (dfsInitData_Bandwidth != bandwidth))
                return res; //Not supported - default to Empty results

            // The input mode is classified once; only omni, or dual with the omni-and-dual type,
            // widens the domain.
            DfsEnableMode.InputType inputModeType = DfsEnableMode.CheckInputMode(inputMode);
            InputModeType physicalInputModeType = InputModeTypeConverter.ConvertToInputMode(inputMode);

            // With an empty init type, only the first name is kept whatever the bandwidth.
            if (!dfsInitData_DfsType.Equals(DfsInitProp.TypeEmpty))
            {
                if ((inputModeType == DfsEnableMode.InputType.Omni) || ((inputModeType == DfsEnableMode.InputType.Dual) && (dfsInitData_DfsType == DfsInitProp.TypeOmniAndDual)))
                {
                    res = AllModeNames;
                }
            }

            return res;
        }

        // Chooses the curve used as the measured maximum stable gain. If the AFX curve is null,
        // the result is the telecoil curve when the telecoil flag is set (and that curve may
        // itself be null), otherwise null. If the AFX curve is present, the flag is not consulted:
        // the result is the AFX curve alone when the telecoil curve is null, otherwise the
        // pointwise minimum of the two.
        [PropertyTransformationAttribute]
        public static void SetupMaximumStableGainMeasured(
            bool enableMaximumStableGainFromTelecoilDfs,
            Curve maximumStableGainAfxMeasured,
            Curve maximumStableGainTelecoilMeasured,
            out Curve maximumStableGainMeasured)
        {
            if (maximumStableGainAfxMeasured is null)
            {
                if (enableMaximumStableGainFromTelecoilDfs)
                {
                    maximumStableGainMeasured = maximumStableGainTelecoilMeasured;
                }
                else
                {
                    maximumStableGainMeasured = null;
                }

                return;
            }

            if (maximumStableGainTelecoilMeasured == null)
            {
                maximumStableGainMeasured = maximumStableGainAfxMeasured;

                return;
            }

            // Both are defined - calcminimum of the two
            maximumStableGainMeasured = CalcMin(maximumStableGainAfxMeasured, maximumStableGainTelecoilMeasured);
        }

        // Takes the AFX curve from the init data only when its bandwidth equals the current one
        // and the init type covers the input mode. An omni input needs the omni or omni-and-dual
        // type and uses the omni curve; a dual input needs omni-and-dual and uses the dual curve.
        // Any other input type, or a missing curve, leaves the null set first.
        [PropertyTransformationAttribute]
        public static void SetupMaximumStableGainAfxMeasured(
            string inputMode,
            string dfsInitData_DfsType,
            int dfsInitData_Bandwidth,
            int bandwidth,
            Curve dfsInitData_MaximumStableGainDual,
            Curve dfsInitData_MaximumStableGainOmni,
            out Curve maximumStableGainAfxMeasured)

        {
            maximumStableGainAfxMeasured = null; // The default
            if (dfsInitData_Bandwidth == bandwidth)
            {
                switch (DfsEnableMode.CheckInputMode(inputMode))
                {
                    case DfsEnableMode.InputType.Omni:
                        if (dfsInitData_DfsType.Equals(DfsInitProp.TypeOmni) ||
                            dfsInitData_DfsType.Equals(DfsInitProp.TypeOmniAndDual))
                        {
                            if (dfsInitData_MaximumStableGainOmni == null)
                            {
                                return;
                            }

                            maximumStableGainAfxMeasured =
                                dfsInitData_MaximumStableGainOmni.Clone();
                        }

                        break;
                    case DfsEnableMode.InputType.Dual:
                        if (dfsInitData_DfsType.Equals(DfsInitProp.TypeOmniAndDual))
                        {
                            if (dfsInitData_MaximumStableGainDual == null)
                            {
                                return;
                            }

                            maximumStableGainAfxMeasured =
                                dfsInitData_MaximumStableGainDual.Clone();
                        }

                        break;
                }
            }
        }

        // Derives the shadow mode from the actual mode. Any actual mode other than the list's
        // first is passed through unchanged. When the actual mode is the first one and the
        // init-free flag is set, the shadow mode becomes the mode marked InitFreeMode; Single
        // throws unless exactly one mode carries that mark.
        [PropertyTransformationAttribute]
        public static void SetActualDfsMode(
            DfsMode[] dfs_Modes,
            string actualAfxdfsMode,
            bool afxdfsInitFree,
            out string afxdfs_ShadowMode)
        {
            // Default
            string DefaultAfgcMode = dfs_Modes.First().Name;
            afxdfs_ShadowMode = DefaultAfgcMode;
            if (actualAfxdfsMode != DefaultAfgcMode)
            {
                afxdfs_ShadowMode = actualAfxdfsMode;
            }
            else if (afxdfsInitFree)
            {
                afxdfs_ShadowMode = dfs_Modes.Single(s => s.InitFreeMode).Name;
            }
        }

        // Starts from the first entry of the selectable domain. It replaces that entry with the
        // desired mode only under the same conditions that make the domain full: matching
        // bandwidth, and an init type that covers the input mode. The desired value is passed
        // through as given.
        [PropertyTransformationAttribute]
        public static void SetActualAfxdfsMode(
            string desiredAfxdfs_Mode,
            string inputMode,
            string dfsInitData_DfsType,
            int dfsInitData_Bandwidth,
            int bandwidth,
            DfsMode[] dfs_Modes,
            out string actualAfxdfsMode)
        {
            IEnumerable<string> modeDomain = SetDesiredAfxdfsModeDomain(
                inputMode, dfsInitData_DfsType, dfsInitData_Bandwidth, bandwidth, dfs_Modes);
            // First has an entry to return because the domain always holds at least the first
            // visible name, given the validated list whose first name is 'Off'.
            actualAfxdfsMode = modeDomain.First();

            // On a bandwidth mismatch the domain's first entry is already the required result, so
            // returning here keeps it.
            if (dfsInitData_Bandwidth != bandwidth)
                return; //Not supported

            DfsEnableMode.InputType inputModeType = DfsEnableMode.CheckInputMode(inputMode);

            if ((inputModeType == DfsEnableMode.InputType.Omni && !dfsInitData_DfsType.Equals(DfsInitProp.TypeEmpty)) ||
                (inputModeType == DfsEnableMode.InputType.Dual && (dfsInitData_DfsType == DfsInitProp.TypeOmniAndDual)))
                actualAfxdfsMode = desiredAfxdfs_Mode;
        }

        // Stores the desired mode as a short index into Dfs.Modes rather than as text, and turns
        // it back into the name at that position. Reordering the configured list therefore changes
        // which mode a stored index stands for.
        [PropertyDecoder("DesiredAfxdfs.Mode")]
        [PropertyDecoderDependencies("Dfs.Modes")]
        public static string DecodeData(Stream streamPersistentVariable, DfsMode[] dfs_Modes)
        {
            string[] modeNames = dfs_Modes.Select(s => s.Name).ToArray();

            PersistentVariable periVar =
                PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short));
            periVar.Read(streamPersistentVariable);
            // ElementAt throws if the stored index lies outside the current list.
            return modeNames.ElementAt((short)periVar.Value);
        }

        // Finds the position of the desired mode by a linear scan. Example with the default list:
        // 'AFX-DFS and AFGC moderate' is found at index 3. A name missing from the list makes
        // ElementAt throw once the index passes the end.
        [PropertyEncoderAttribute("Dfs.Modes", "DesiredAfxdfs.Mode")]
        public static PersistentVariable EncodeData(DfsMode[] dfs_Modes, string desiredAfxdfs_Mode)
        {
            IEnumerable<string> modeNames = dfs_Modes.Select(s => s.Name).ToArray();
            short i = 0;
            for (; !modeNames.ElementAt(i).Equals(desiredAfxdfs_Mode); i++) ;

            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(short), i);
        }

        // Hidden modes, whose names start with '*', are reported as 'Off', so the init-free shadow
        // mode never appears as the actual mode; all other names pass through unchanged.
        [PropertyTransformationAttribute]
        public static void MapShadowModeToActualMode(
            string afxdfs_ShadowMode,
            out string actualAfxdfs_Mode)
        {
            if (afxdfs_ShadowMode.StartsWith("*"))
            {
                actualAfxdfs_Mode = "Off";
            }
            else
            {
                actualAfxdfs_Mode = afxdfs_ShadowMode;
            }
        }

        // Builds the recipe string that AfxdfsCoefficientsRecipe checks: 'On.' plus the input type
        // name when the shadow mode enables AFX-DFS, otherwise 'Off'. Example: a dual input with a
        // shadow mode whose AfxdfsEnable is true gives 'On.Dual'.
        [PropertyTransformationAttribute]
        public static void SetActualAfxdfsEnableRecipe(
            string afxdfs_ShadowMode,
            DfsMode[] dfs_Modes,
            string inputMode,
            out string afxdfs_EnableRecipe)
        {
            // An input mode of neither group is treated as omni for the recipe, so the firmware
            // gets the omni coefficient set.
            DfsEnableMode.InputType inputModeType = DfsEnableMode.CheckInputMode(inputMode);
            if (inputModeType == DfsEnableMode.InputType.Unknown)
            {
                inputModeType = DfsEnableMode.InputType.Omni;
            }

            // Single throws if the shadow mode is not in the list or appears in it twice; the
            // validator's uniqueness check rules out the second case.
            bool afxdfsEnable = dfs_Modes.Single(s => s.Name.Equals(afxdfs_ShadowMode)).AfxdfsEnable;

            afxdfs_EnableRecipe = afxdfsEnable ? $"On.{inputModeType.ToString()}" : "Off";
        }

         // Returns the pointwise minimum of two curves in decibels, or null when their frequency
         // lists differ in length or in any value. Example: at a shared frequency holding 12 dB
         // and 9 dB, the result holds 9 dB. Frequencies are compared with exact equality, so
         // values that differ only by rounding count as different.
         private static Curve CalcMin(Curve dfsInitData_MaximumStableGainTC, Curve dfsInitData_MaximumStableGainOmni)
         {
            if (dfsInitData_MaximumStableGainOmni.Frequencies.Count != dfsInitData_MaximumStableGainTC.Frequencies.Count)
            {
                return null;
            }
            for (int i = 0; i < dfsInitData_MaximumStableGainOmni.Frequencies.Count; i++)
            {
                if (dfsInitData_MaximumStableGainOmni.Frequencies[i] != dfsInitData_MaximumStableGainTC.Frequencies[i])
                {
                    return null;
                }
            }

            // The list is keyed by frequency, and Add throws if a frequency repeats within the
            // curve.
            var mstgTC = new SortedList<double, double>(dfsInitData_MaximumStableGainOmni.Frequencies.Count);

            for (int i = 0; i < dfsInitData_MaximumStableGainOmni.Frequencies.Count; i++)
            {
                mstgTC.Add(dfsInitData_MaximumStableGainOmni.Frequencies[i],
                Math.Min(dfsInitData_MaximumStableGainOmni.Decibels[i], dfsInitData_MaximumStableGainTC.Decibels[i]));
            }

            return new Curve(mstgTC);
        }

        // Reads the interleave flag for the shadow mode from the rules table, then lets the input
        // type override it: omni always gives false, while dual and any other type keep the rule's
        // value. A mode absent from the table yields a default pair with a null value, which
        // TryParse reads as false, as it does any non-boolean text. Example with the default
        // rules: 'AFX-DFS' gives true on a dual input and false on omni.
        public static void TransformationAfxdfsInterleaveEnable(
            string inputMode,
            string afxdfs_ShadowMode,
            Dictionary<string, string> afxdfs_Interleave_EnableRules,
            out bool afxdfs_Interleave_Enable)
        {
            bool value = false;
            bool.TryParse(afxdfs_Interleave_EnableRules.SingleOrDefault(s => s.Key == afxdfs_ShadowMode).Value, out value);

            DfsEnableMode.InputType inputModeType = DfsEnableMode.CheckInputMode(inputMode);
            switch (inputModeType)
            {
                case DfsEnableMode.InputType.Omni:
                    value = false;
                    break;
                case DfsEnableMode.InputType.Dual:
                    break;
            }

            afxdfs_Interleave_Enable = value;
        }

        // Accepts only 16, 20 or 24 as the feedback filter order; the configured default of 16
        // passes.
        [PropertyValidatorAttribute(PropertyName = "Afxdfs.Feedback.FilterOrder")]
        public static void ValidateCoef(int afxdfs_Feedback_FilterOrder)
        {
            switch (afxdfs_Feedback_FilterOrder)
            {
                case 16:
                case 20:
                case 24:
                    break;
                default:
                    throw new PropertyValidationException($"FilterOrder can only be 16, 20 or 24 (The value {afxdfs_Feedback_FilterOrder} is not accepted!) ");
            }
        }
    }
}
