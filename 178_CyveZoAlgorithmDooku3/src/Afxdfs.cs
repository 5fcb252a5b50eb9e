/*
 * Turns a configured list of DFS modes into the actual AFX-DFS mode and its firmware recipe names,
 * using a chain of static blackboard transformations. The desired mode falls back to the first
 * list entry unless one of two things holds: init-free operation is on, or initialization data
 * exists, matches the current bandwidth and has a nonzero first A coefficient. The same test
 * limits which modes can be selected. With init-free on, the actual mode is redirected to its
 * "*"-prefixed shadow entry when one exists, and that shadow mode drives the enable, mode and
 * coefficients recipes. The desired mode is persisted as its index in the mode list, and
 * validators require an "Off" first entry, AFGC off in the second entry and no duplicates.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using static CyveZo.Algorithm.Dooku3.DfsInitialization;
using CyveZo.Ratatosk.Product;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Does AFX DFS
    /// </summary>
    [CalibrationItem("MaxAllowableCalibration", typeof(int[]), "{{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85},{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85},{101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}, {101,83,101,100,100,103,104,106,111,110,106,104,107,110,107,108,103,96,85}}", FromConfiguration = true, MinValue = 0, MaxValue = 150)]
    [CalibrationItem("DBSPLCalibration", typeof(int), "{89, 89, 89, 89, 89, 89, 89, 89, 89, 89, 89, 89, 89, 89, 89}", FromConfiguration = true, MinValue = 0, MaxValue = 300)]
    [Property("DesiredAfxdfs.Mode", typeof(string), IsVisibleOn = "SoundProcessing", DefaultValue = "Off")]
    [Property("ActualAfxdfs.Mode", typeof(string), IsVisibleOn = "SoundProcessing", DefaultValue = "Off")]
    [Property("DfsModes", typeof(DfsMode[]),
        CustomSerializerType = typeof(DfsModeSerializer),
        FromConfiguration = true,
        DefaultValue = "{Off;False;False;Mild;False;Mode0,AFX-DFS;True;False;Mild;False;Mode1,AFX-DFS and AFGC mild;           True;True;Mild;False;Mode1,AFX-DFS and AFGC moderate;       True;True;Moderate;False;Mode2,AFX-DFS and AFGC strong;         True;True;Strong;False;Mode3,AFX-DFS music mode and AFGC mild;True;True;Very Mild;False;Mode-1,*Off;False;False;Mild;False;Mode0,*AFX-DFS;False;False;Mild;True;Mode1,*AFX-DFS and AFGC mild;False;True;Mild;True;Mode1,*AFX-DFS and AFGC moderate;False;True;Moderate;True;Mode2,*AFX-DFS and AFGC strong;False;True;Strong;True;Mode3,*AFX-DFS music mode and AFGC mild;False;True;Very Mild;True;Mode-1,}")]
    [Property("AfxdfsUpscale", typeof(int), IsShared = true, FromConfiguration = true, MinValue = 0, MaxValue = 16, DefaultValue = 8)]
    [Property("AfxdfsClampSumScale", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 16)]
    [Property("AfxdfsShadowMode", typeof(string), IsVisibleOn = "", DefaultValue = "Off")]
    [Property("AfxdfsSignalModelOrder", typeof(int), FromConfiguration = true, MinValue = 2, MaxValue = 24, DefaultValue = 14, Description = "Used to define the order of signal model")]
    [Property("ActualAfxdfsInitFree", typeof(bool), IsVisibleOn = "SoundProcessing", DefaultValue = false, Description = "Actual of Enable and disable the DFS init free")]
    [Property("DesiredAfxdfsInitFree", typeof(bool), IsVisibleOn = "SoundProcessing", DefaultValue = false, Description = "Desired of Enable and disable the DFS init free")]
    [Property("DisableDfsModelerAfxdfs", typeof(bool), IsVisibleOn = "*", DefaultValue = false, Description = "When true it disable the modeling part of a DFS initialization", IsShared = true)]
    [ModelDataProperties("InputMode", "AfxdfsEnableRecipe", "AfxdfsModeRecipe", "AfxdfsCoefficientsRecipe")]
    public class Afxdfs : BlackboardComponent
    {
        /// <summary>
        /// DFS mode
        /// </summary>
        [PropertyTransformation]
        public static void SetDfsModeOff(DfsMode[] dfsModes, DfsCalibration dfsInitDataInUse, int bandwidth, bool actualAfxdfsInitFree, string desiredAfxdfs_Mode,
            out string actualAfxdfs_Mode)
        {
            // The first mode is the fallback, and ValidateDfsModes requires it to be named "Off"
            // with AFX-DFS and AFGC disabled.
            var offMode = dfsModes.First().Name;
            var val = desiredAfxdfs_Mode;
            // Initialization data counts as unusable in four cases: it is missing, it is not
            // initialized, it was made for another bandwidth, or its first A coefficient converts
            // to zero in 24-bit fixed point.
            if ((dfsInitDataInUse == null
                || dfsInitDataInUse.Mode == DfsType.NotInitialized
                || dfsInitDataInUse.Bandwidth != bandwidth
                || dfsInitDataInUse.CoefficientsA[0].ToFix24() == 0))
            {
                // In init-free operation the desired mode is kept even without usable
                // initialization data.
                if (actualAfxdfsInitFree == false)
                {
                    val = offMode;
                }
            }
            actualAfxdfs_Mode = val;
        }

        [PropertyTransformation]
        public static void CalculateAfxdfsAdaptiveReferenceEnable(bool actualAfxdfsInitFree, out bool afxdfsAdaptiveReferenceEnable)
        {
            // Adaptive reference is on by default and is switched off only in init-free operation.
            afxdfsAdaptiveReferenceEnable = true;
            if (actualAfxdfsInitFree.Equals(true))
            {
                afxdfsAdaptiveReferenceEnable = false;
            }
        }

        /// <summary>
        /// Domain of the desired AFX DFS mode
        /// </summary>
        [ValueDomainCoordinator(@"Afxdfs.Mode", @"InputMode", @"DfsInitDataInUse", @"Bandwidth", @"DfsModes", @"ActualAfxdfsInitFree")]
        public static IEnumerable<string> SetDesiredAfxdfsModeDomain(string inputMode, DfsCalibration dfsInitDataInUse, int bandwidth, DfsMode[] dfsModes, bool actualAfxdfsInitFree)
        {
            // Names beginning with "*" are shadow entries that SetShadowDfsMode picks internally,
            // so they are left out of the selectable domain.
            var domain = dfsModes.Select(s => s.Name).Where(s => !s.StartsWith("*")).ToArray();
            // Take(1) gives a one-element sequence holding only the first visible name, which is
            // the off mode when the list is valid.
            var firstElement = domain.Take(1);
            if (!actualAfxdfsInitFree)
            {
                // This is the same usability test as in SetDfsModeOff, so without usable data only
                // the off mode can be chosen.
                if (dfsInitDataInUse == null || dfsInitDataInUse.Mode == DfsType.NotInitialized || dfsInitDataInUse.Bandwidth != bandwidth ||
                    dfsInitDataInUse.CoefficientsA[0].ToFix24() == 0)
                {
                    return firstElement;
                }
            }
            
            var checkedInputMode = DfsEnableMode.CheckInputMode(inputMode);

            // Line-in and init-free allow every visible mode, embedded input needs single or all
            // initialization, and wireless audio needs all. When init-free is off,
            // dfsInitDataInUse is known to be non-null here because of the early return above.
            if (checkedInputMode == DfsInputType.LineIn || actualAfxdfsInitFree || 
                (checkedInputMode == DfsInputType.EmbeddedInput && (dfsInitDataInUse.Mode == DfsType.DfsSingle || dfsInitDataInUse.Mode == DfsType.DfsAll) ||
                 (checkedInputMode == DfsInputType.WirelessAudio && dfsInitDataInUse.Mode == DfsType.DfsAll)))
            {
                return domain;
            }
            return firstElement;
        }

        [PropertyTransformation]
        public static void SetShadowDfsMode(DfsMode[] dfsModes, string actualAfxdfs_Mode, bool actualAfxdfsInitFree, out string afxdfsShadowMode)
        {
            // For example, actual mode "AFX-DFS" gives "*AFX-DFS", which is an entry in the
            // default mode list.
            var shadowMode = "*" + actualAfxdfs_Mode;
            // Outside init-free operation, or when no matching shadow entry exists, the actual
            // mode is used unchanged.
            if (actualAfxdfsInitFree && dfsModes.Any(s => s.Name == shadowMode))
            {
                afxdfsShadowMode = shadowMode;
            }
            else
            {
                afxdfsShadowMode = actualAfxdfs_Mode;
            }
        }

        /// <summary>
        /// AFX-DFS enable recipe
        /// </summary>
        [PropertyTransformation]
        public static void SetActualAfxdfsEnableRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, string inputMode, out string afxdfsEnableRecipe)
        {
            var mode = DfsEnableMode.CheckInputMode(inputMode);
            
            // A default input is treated as line-in, so an enabled recipe always names a concrete
            // input type.
            if (mode == DfsInputType.Default)
            {
                mode = DfsInputType.LineIn;
            }
            // Single throws when the shadow mode name is absent or appears more than once.
            if (dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfxdfsEnable)
            {
                // The enum name is appended, so line-in gives "On.LineIn".
                afxdfsEnableRecipe = @"On." + mode;
            }
            else
            {
                afxdfsEnableRecipe = @"Off";
            } 
        }

     /// <summary>
     /// Afxdfs coefficients recipe
     /// </summary>
        [PropertyTransformation]
        public static void SetAfxdfsCoefficientsRecipe(string afxdfsEnableRecipe, out string afxdfsCoefficientsRecipe)
        {
            // Every "On.<input>" enable recipe enables the coefficients. "Off" gives "Disable",
            // which makes AfxdfsCoefficientsEncoder return null.
            afxdfsCoefficientsRecipe = afxdfsEnableRecipe.Contains("On") ? @"Enable" : @"Disable";
        }


        /// <summary>
        /// Update AFX-DFS modes
        /// </summary>
        [PropertyTransformation]
        public static void SetActualAfxdfsModeRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out string afxdfsModeRecipe)
        {
            // The mode recipe is the AfxdfsMode text of the entry named by the shadow mode, looked
            // up with the same Single rule as the enable recipe.
            afxdfsModeRecipe = dfsModes.Single(s => s.Name.Equals(afxdfsShadowMode)).AfxdfsMode;
        }

        /// <summary>
        /// Decodes the desired AFX-DFS mode
        /// </summary>
        [PropertyDecoder("DesiredAfxdfs.Mode")]
        [PropertyDecoderDependencies(new string[] { "DfsModes" })]
        public static string DesiredAfxdfsModeDecoder(Stream streamPersistentVariable, DfsMode[] dfsModes)
        {
            // The list includes shadow entries, so the stored index counts positions in the full
            // configured order.
            var modeNameList = dfsModes.Select(s => s.Name).ToArray();

            // The variable name is derived from this method, and its value is a short index into
            // the mode list.
            var pv = PersistentVariable.Create(
                CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()), typeof(short));
            pv.Read(streamPersistentVariable);
            // ElementAt throws when the stored index is past the end of the current list.
            // Reordering DfsModes changes which name an existing index decodes to.
            return modeNameList.ElementAt((short)pv.Value);
        }


        /// <summary>
        /// Encodes the desired AFX-DFS mode
        /// </summary>
        [PropertyEncoder(new string[] { "DfsModes", "DesiredAfxdfs.Mode" })]
        public static PersistentVariable DesiredAfxdfsModeEncoder(DfsMode[] dfsModes, string desiredAfxdfs_Mode)
        {
            var modeNameList = dfsModes.Select(s => s.Name).ToArray();
            // This is a linear search for the desired name's position, matching the order the
            // decoder reads back. If the name is not present, ElementAt throws once i passes the
            // end.
            short i = 0;
            while (!modeNameList.ElementAt(i).Equals(desiredAfxdfs_Mode))
            {
                i++;
            }
            return PersistentVariable.Create(
                CommonHelpers.PersistentVariableName(MethodInfo.GetCurrentMethod()), typeof(short), i);
        }


        /// <summary>
        /// Afxdfs upscale
        /// </summary>
        [PropertyValidator(new string[] { "AfxdfsUpscale" })]
        public static void ValidateAfxdfsUpscale(int afxdfsUpscale)
        {
            // Only zero and powers of two up to 16 pass, so 8 is accepted while 3 or 12 throw.
            var allowedValues = new int[] { 0, 1, 2, 4, 8, 16 };
            if (!allowedValues.Contains(afxdfsUpscale))
            {
                throw new PropertyValidationException("AfxdfsUpscale must be power of two.");
            }
        }
        
        /// <summary>
        /// Validates the dfs 
        /// </summary>
        [PropertyValidator(new string[] { "DfsModes" })]
        public static void ValidateDfsModes(DfsMode[] dfsModes)
        {
            if (dfsModes == null || dfsModes.Length == 0)
            {
                throw new PropertyValidationException("There should be at least one dfs mode");
            };
            // SetDfsModeOff and SetDesiredAfxdfsModeDomain take the first entry as the off mode.
            if (dfsModes[0].Name != "Off")
            {
                throw new PropertyValidationException("The first element shall be 'Off'");
            };
            if (dfsModes[0].AfxdfsEnable || dfsModes[0].AfgcEnable)
            {
                throw new PropertyValidationException("AFX-DFS and AFGC shall be disabled in the first element.");
            }
            // The second entry may enable AFX-DFS but not AFGC.
            if (dfsModes.Length >= 2 && dfsModes[1].AfgcEnable)
            {
                throw new PropertyValidationException("AFGC shall be disabled in the second element.");
            }

            // Duplicates are judged by DfsModeComparer, and the name lookups with Single rely on
            // names being unique.
            if (dfsModes.HasDuplicates<DfsMode>(new DfsModeComparer()))
            {
                throw new PropertyValidationException("There are two elements with the same name");
            }
        }
    }
}
