/*
 * Works out which DFS mode names can be chosen, which mode is actually applied, and the recipe
 * strings and firmware coefficients that follow from that mode, using the configured mode list and
 * the stored DFS initialization data. Static validators check the mode list and the upscale value,
 * and a domain coordinator limits which names can be chosen for the desired mode. The
 * transformations then run in a chain: desired mode, then actual mode (forced to the first entry
 * when the init data is unusable), then shadow mode (the '*' variant when init-free is on), then
 * the enable, mode and coefficients recipes. The encoder and decoder pair stores the desired mode
 * as its index in the full mode list. AfxdfsCoefficientsRecipe writes the filter coefficients
 * unless the coefficients recipe is "Disable".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    [CalibrationItem("MaxAllowableCalibration", typeof(int[]), "{{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85},{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85},{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}}", FromConfiguration = true, MaxValue = 150, MinValue = 0)]
    [CalibrationItem("DBSPLCalibration", typeof(int), "{89, 89, 89, 89, 89, 89, 89, 89}", FromConfiguration = true, MaxValue = 300, MinValue = 0)]

    [Property("DesiredAfxdfs.Mode", typeof (string), DefaultValue = "Off", IsVisibleOn = "SoundProcessing")]
    [Property("ActualAfxdfs.Mode", typeof(string), DefaultValue = "Off", IsVisibleOn = "SoundProcessing")]
    [Property("DfsModes", typeof (DfsMode[]), FromConfiguration = true, CustomSerializerType = typeof (DfsModeSerializer), DefaultValue = "{Off;False;False;Mild;False;Mode0,AFX-DFS;True;False;Mild;False;Mode1,AFX-DFS and AFGC mild;True;True;Mild;False;Mode1,AFX-DFS and AFGC moderate;True;True;Moderate;False;Mode2,AFX-DFS and AFGC strong;True;True;Strong;False;Mode3,AFX-DFS music mode and AFGC mild;True;True;Very Mild;False;Mode-1,*Off;False;False;Mild;False;Mode0,*AFX-DFS;False;False;Mild;True;Mode1,*AFX-DFS and AFGC mild;False;True;Mild;True;Mode1,*AFX-DFS and AFGC moderate;False;True;Moderate;True;Mode2,*AFX-DFS and AFGC strong;False;True;Strong;True;Mode3,*AFX-DFS music mode and AFGC mild;False;True;Very Mild;True;Mode-1,}")]
    [Property("AfxdfsUpscale", typeof (int), IsShared = true, FromConfiguration = true, MinValue = 0, MaxValue = 16, DefaultValue = 8)]
    [Property("AfxdfsClampSumScale", typeof (int), IsShared = true, FromConfiguration = true, DefaultValue = 16)]
    [Property("AfxdfsShadowMode", typeof (string), DefaultValue = "Off", IsVisibleOn = "")]
    [Property("AfxdfsSignalModelOrder", typeof (int), FromConfiguration = true, MinValue = 2, MaxValue = 24, DefaultValue = 14, Description = "Used to define the order of signal model")]
    [Property("AfxdfsInitFree", typeof(bool), DefaultValue = false, IsVisibleOn = "SoundProcessing", Description = "Desired of Enable and disable the DFS init free")]

    [ModelDataProperties("InputMode", "AfxdfsEnableRecipe", "AfxdfsModeRecipe", "AfxdfsCoefficientsRecipe")]
    public class Afxdfs : BlackboardComponent
    {
        #region Afxdfs Desired Mode
        // Rejects a mode list in any of these cases: it is null or empty; its first entry is not
        // named "Off"; its first entry enables AFX-DFS or AFGC; its second entry enables AFGC; or
        // two entries share a name (compared case-sensitively by DfsModeComparer). Later code
        // depends on these rules. SetDfsModeOff uses the first entry as the off value, and the
        // Single lookups by name need each name to occur once.
        [PropertyValidator("DfsModes")]
        public static void DfsModesValidator(DfsMode[] dfsModes)
        {
            if (dfsModes == null || dfsModes.Length == 0)
            {
                throw new PropertyValidationException("There should be atleast one dfs mode");
            }
            if (dfsModes[0].Name != "Off")
            {
                throw new PropertyValidationException("The first element shall be \'Off\'");
            }
            if (dfsModes[0].AfxdfsEnable || dfsModes[0].AfgcEnable)
            {
                throw new PropertyValidationException("AFX-DFS and AFGC shall be disabled in the first element.");
            }
            if (dfsModes.Length >= 2 && (dfsModes[1].AfgcEnable))
            {
                throw new PropertyValidationException("AFGC shall be disabled in the second element.");
            }
            if (dfsModes.HasDuplicates(new DfsModeComparer()))
            {
                throw new PropertyValidationException("There are two elements with the same name");
            }
        }

        [ValueDomainCoordinator("Afxdfs.Mode", "InputMode", "DfsInitDataInUse", "Bandwidth", "DfsModes", "AfxdfsInitFree")]
        public static IEnumerable<string> SetDesiredAfxdfsModeDomain(string inputMode, DfsCalibration dfsInitDataInUse, int bandwidth, DfsMode[] dfsModes, bool afxdfsInitFree)
        {
           // Shadow entries, whose names start with '*', are left out of the domain. They are
           // reached only through SetShadowDfsMode.
           var dfsModesNames = dfsModes.Select(s => s.Name).Where(s => !s.StartsWith("*"));
            var array = dfsModesNames as string[] ?? dfsModesNames.ToArray();
            // The fallback domain holds just the first name, which the validator requires to be
            // "Off".
            var dfsModeValues = array.Take(1);

            // Init data counts as unusable when it is missing, is of empty type, was taken at
            // another bandwidth, or its first A coefficient becomes zero in 24-bit fixed point.
            // SetDfsModeOff tests the same four conditions, so change both together. With
            // init-free on, this check does not apply and the input mode alone decides.
            if (dfsInitDataInUse == null                                                            // Initialize signal modeler not done or mode is off
                || dfsInitDataInUse.Mode == DfsInitProp.DfsType.TypeEmpty                            // Not in init mode
                || dfsInitDataInUse.Bandwidth != bandwidth                                      // Initialized with other bandwidth
                || dfsInitDataInUse.CoefficientsA[0].ToFix24() == 0)                           // Initialized A filter is wrong
            {
                if (afxdfsInitFree == false)
                    return dfsModeValues;         
            }

            var currentInputMode = DfsEnableMode.CheckInputMode(inputMode);
            // All non-shadow names are offered in three cases: omni input; dual input when the
            // init data covers omni and dual; or dual input with init-free on. Any other case
            // keeps just "Off". With the default list, omni input and valid init data offer six
            // names, while dual input with omni-only init data offers only "Off". The null test is
            // needed because init-free can reach this point with no init data.
            if((currentInputMode == DfsEnableMode.InputType.Omni) || (currentInputMode == DfsEnableMode.InputType.Dual &&
                        dfsInitDataInUse != null && dfsInitDataInUse.Mode == DfsInitProp.DfsType.TypeOmniAndDual) || (currentInputMode == DfsEnableMode.InputType.Dual && afxdfsInitFree))
            {
                dfsModeValues = array;
            }
            return dfsModeValues;
        }
        #endregion
        
        #region Set Dfs Mode Off
        // Passes the desired name through unchanged unless the init data is unusable (the same
        // test as the domain) and init-free is off. In that case it forces the first mode name.
        // First() would throw on an empty list, which the validator excludes.
        [PropertyTransformation]
        public static void SetDfsModeOff(DfsMode[] dfsModes, DfsCalibration dfsInitDataInUse, int bandwidth, bool afxdfsInitFree, string desiredAfxdfs_Mode, out string actualAfxdfs_Mode)
        {
            string offValue = dfsModes.First().Name;
            string outInfo = desiredAfxdfs_Mode;
            if (dfsInitDataInUse == null                                       // Initialize signal modeler not done or mode is off
                || dfsInitDataInUse.Mode == DfsInitProp.DfsType.TypeEmpty            // Not in init mode
                || dfsInitDataInUse.Bandwidth != bandwidth                     // Initialized with other bandwidth
                || dfsInitDataInUse.CoefficientsA[0].ToFix24() == 0)           // Initialized A filter is wrong
            {
                if (afxdfsInitFree == false)
                    outInfo = offValue;
            }
            actualAfxdfs_Mode = outInfo;
        }
        #endregion
        
        #region Set Shadow Dfs Mode
        // Uses the '*'-prefixed shadow entry when init-free is on and such an entry exists, and
        // otherwise keeps the actual name. Example with the default list: actual "AFX-DFS" with
        // init-free on becomes "*AFX-DFS". That entry has AfxdfsEnable False, so the enable recipe
        // becomes "Off", whereas with init-free off the recipe would be "On." plus the input type.
        [PropertyTransformation]
        public static void SetShadowDfsMode(DfsMode[] dfsModes, string actualAfxdfs_Mode, bool afxdfsInitFree, out string afxdfsShadowMode)
        {
            string shadowDfs = "*" + actualAfxdfs_Mode;
            var containsShadowDfs = dfsModes.Any(s => s.Name == shadowDfs); // A shadowDfs exists in dfsModes 
            if (afxdfsInitFree && containsShadowDfs)
            {
                afxdfsShadowMode = shadowDfs;
            }
            else
            {
                afxdfsShadowMode = actualAfxdfs_Mode;
            }
        }
        #endregion
        
        #region Encoder Decoder DesAfxdfs Mode params
        // Reads a short from the stream and uses it as an index into the names of the full list,
        // shadow entries included. The value means the same name only while DfsModes keeps the
        // order EncodeData used. An index past the end makes ElementAt throw.
        [PropertyDecoder("DesiredAfxdfs.Mode")]
        [PropertyDecoderDependencies("DfsModes")]
        public static string DecodeData(Stream streamPersistentVariable, DfsMode[] dfsModes)
        {
            var dfsModeValues = dfsModes.Select(s => s.Name).ToArray();
            PersistentVariable persistentVariableEncoded = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()), typeof(short));
            persistentVariableEncoded.Read(streamPersistentVariable);
            return dfsModeValues.ElementAt((short)persistentVariableEncoded.Value);
        }
        #endregion
        // Stores the desired mode as the position of its name in the full list, found by a linear
        // search. With the default list, "AFX-DFS and AFGC mild" is stored as 2. The name must be
        // in the list, or the search passes the end and ElementAt throws
        // ArgumentOutOfRangeException.
        [PropertyEncoder("DfsModes", "DesiredAfxdfs.Mode")]
        public static PersistentVariable EncodeData(DfsMode[] dfsModes, string desiredAfxdfs_Mode)
        {
            var dfsModeValues = dfsModes.Select(s => s.Name).ToArray();
            short value = 0;
            while (!dfsModeValues.ElementAt(value).Equals(desiredAfxdfs_Mode))
            {
                value++;
            }
            PersistentVariable persistentVariableEncoded = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()),
               typeof(short), value);
            return persistentVariableEncoded;
        }
        #region SetDfsModeRecipes
        // Gives "On." plus the input type name when the shadow mode's entry enables AFX-DFS, for
        // example "On.Dual", and "Off" otherwise. Single throws unless exactly one entry has that
        // name.
        [PropertyTransformation]
        public static void SetActualAfxdfsEnableRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, string inputMode, out string afxdfsEnableRecipe)
        {            
            //Input type setting from InputMode string, if afxdfs is off take Omni-Directional to combine with "Off" string or "On.*" 
            DfsEnableMode.InputType currentInputMode = DfsEnableMode.CheckInputMode(inputMode);
            // An input mode of None is treated as Omni, so an enabled mode still produces
            // "On.Omni".
            if (currentInputMode == DfsEnableMode.InputType.None)
            {
                currentInputMode = DfsEnableMode.InputType.Omni;
            }

            if (dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfxdfsEnable)
            {
                afxdfsEnableRecipe = "On." + currentInputMode.ToString();
            }
            else
            {
                afxdfsEnableRecipe = "Off";
            }
            
        }

        // "On.Omni" and "On.Dual" contain "On" and give "Enable". "Off" does not, because the
        // match is case-sensitive, so it gives "Disable", which makes AfxdfsCoefficientsEncoder
        // return null.
        [PropertyTransformation]
        public static void SetAfxdfsCoefficientsRecipe(string afxdfsEnableRecipe, out string afxdfsCoefficientsRecipe)
        {
            /*afxdfsEnableRecipe can be "Off" or "On.InputType" from Afxdfs Enable recipe*/
            if (afxdfsEnableRecipe.Contains("On"))
            {
                afxdfsCoefficientsRecipe = "Enable";
            }
            else
            {
                afxdfsCoefficientsRecipe = "Disable" ;
            }
        }

        // Copies the AfxdfsMode field of the shadow mode's entry, for example "Mode2" for "AFX-DFS
        // and AFGC moderate" in the default list. Like the enable recipe, it throws unless exactly
        // one entry matches.
        [PropertyTransformation]
        public static void SetActualAfxdfsModeRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out string afxdfsModeRecipe)
        { 
            afxdfsModeRecipe = (dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode))).AfxdfsMode;
        }
        #endregion

        #region AfxdfsUpscale
        [PropertyValidator("AfxdfsUpscale")]
        public static void AfxdfsUpscaleValidator(int afxdfsUpscale)
        {
            // Only the listed values pass: 0, 1, 2, 4, 8 and 16 are accepted, while 3 or 12 throw,
            // within the property's 0 to 16 range.
            var powerOfTwo = new[] { 0,1, 2, 4, 8, 16 };
            if (!powerOfTwo.Contains(afxdfsUpscale))
            {
                throw new PropertyValidationException("AfxdfsUpscale must be power of two.");
            }
        }
        #endregion
    }

    [Property("EmptyModelData.AfxdfsCoefficientsRecipe", typeof (int), DefaultValue = 0)]
    [ModelDataProperties("AfxdfsCoefficientsRecipe")]
    public class AfxdfsCoefficientsRecipe : BlackboardComponent
    {
        
        /// <summary>
        /// Number of feedback delay entries written; a shorter BulkDelays array is resized to this
        /// count first.
        /// </summary>
        private const int MaxChannels = 2;
        /// <summary>
        /// Turns the init data into six firmware variables: the feedback delay and five static
        /// filter values. When the recipe is "Disable" it returns null instead of a list. The pole,
        /// zero and channel-2 zero counts decide how many of the A, B and C coefficients are used.
        /// </summary>
        [PropertyEncoder("AfxdfsCoefficientsRecipe", "DfsInitData", "DfsInitializationNumberOfZerosInModeller", "DfsInitializationNumberOfPolesInModeller", "DfsInitializationNumberOfCh2ZerosInModeller")]
        [NotForPreset]
        public static IEnumerable<FirmwareVariable> AfxdfsCoefficientsEncoder(
            string afxdfsCoefficientsRecipe, DfsCalibration dfsInitData,
            int dfsInitializationNumberOfZerosInModeller, int dfsInitializationNumberOfPolesInModeller,
            int dfsInitializationNumberOfCh2ZerosInModeller)
        {
            // Skal returnere null, hvis AfxdfsCoefficientsRecipe = Disable
            if (afxdfsCoefficientsRecipe == "Disable")
                return null;

            if (dfsInitData.BulkDelays.Length < MaxChannels)
                dfsInitData.BulkDelays.resize(MaxChannels);

            // The leading A coefficients chosen by the pole count are reversed with fliplr and
            // negated, then resized to the maximum IIR A order. The B and C coefficients below get
            // the same reversal and resizing but are not negated.
            var iirACoefficients = -Matlab.fliplr(dfsInitData.CoefficientsA[slice.init(0, dfsInitializationNumberOfPolesInModeller, 1)]);
            iirACoefficients.resize(FilterOrders.MaxOrderIirA);

            var iirBCoefficients = Matlab.fliplr(dfsInitData.CoefficientsB[slice.init(0, dfsInitializationNumberOfZerosInModeller, 1)]);
            iirBCoefficients.resize(FilterOrders.MaxOrderIirB);

            var firCh2Coefficients = Matlab.fliplr(dfsInitData.CoefficientsC[slice.init(0, dfsInitializationNumberOfCh2ZerosInModeller, 1)]);
            firCh2Coefficients.resize(FilterOrders.MaxOrderFirCh2);

            // Scales are sent as base-2 exponents: a ScaleA of 8 gives 3, and a ScaleB of 0.5
            // gives -1.
            var scales = new List<int>
                {
                    Math.Log(dfsInitData.ScaleA, 2.0).ToInt24(),
                    Math.Log(dfsInitData.ScaleB, 2.0).ToInt24(),
                    Math.Log(dfsInitData.ScaleOut, 2.0).ToInt24()
                };

            // The channel-2 scale is a mode register set to 24-bit with normal rounding. It shifts
            // right once when ScaleC is 1.5 or more: ScaleC 2 selects ShiftRightOnce, and ScaleC 1
            // selects NoShift. Its raw value is read through the BitModeRegister cast below.
            var res = new ModeRegister
            {
                Bit24 = true,
                Round = RoundMode.Normal,
                Shift = dfsInitData.ScaleC < 1.5 ? ShiftMode.NoShift : ShiftMode.ShiftRightOnce
            };

            return new List<FirmwareVariable>{
                new FirmwareVariable(AfxdfsFirmwareVariable.FeedbackDelay, dfsInitData.BulkDelays.ToInt16()),
                new FirmwareVariable(AfxdfsFirmwareVariable.Staticfilter.IirACoefficients, iirACoefficients.ToFix24()),
                new FirmwareVariable(AfxdfsFirmwareVariable.Staticfilter.IirBCoefficients, iirBCoefficients.ToFix24()),
                new FirmwareVariable(AfxdfsFirmwareVariable.Staticfilter.FirCh2Coefficients, firCh2Coefficients.ToFix24()),
                new FirmwareVariable(AfxdfsFirmwareVariable.Staticfilter.IirFilterScales,scales.ToArray()),
                new FirmwareVariable(AfxdfsFirmwareVariable.Staticfilter.FirCh2Scale, (res as BitModeRegister).Value)
            };
        }

    }
}
