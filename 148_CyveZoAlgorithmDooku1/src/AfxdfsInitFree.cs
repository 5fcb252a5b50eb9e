using System;
using System.IO;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Contains properties of type AFX adaptive anti-feedback algorithm.
    /// </summary>
    [ModelDataProperties("InputMode", "AfxdfsInitFreeEnableRecipe")]
    [Property("DisableAfxdfsName", typeof(String))]
    [Property("AfxdfsInitFreeFrontScale", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 1, MinValue = 0, MaxValue = 1, Description = "Number of bit shifts to extend the range of the front-to-rear correction filter coefficients")]
    public class AfxdfsInitFree : BlackboardComponent
    {
        [PropertyTransformation]
        public static void SetupNameForDisableAfxdfs(DfsMode[] dfsModes, out String disableAfxdfsName)
        {
            // The first DFS mode is taken as the disabled one; an empty array throws
            // IndexOutOfRangeException.
            disableAfxdfsName = dfsModes[0].Name;
        }

        [PropertyTransformation]
        public static void SetAfxdfsInitFreeEnableRecipe(bool afxdfsInitFree, String inputMode, String afxdfsShadowMode, String disableAfxdfsName, out String afxdfsInitFreeEnableRecipe)
        {
            DfsEnableMode.InputType input_type = DfsEnableMode.CheckInputMode(inputMode);
            bool bModelLimitsToProduction = false;
            // An input of neither group always forces the recipe to "Off".
            if (input_type == DfsEnableMode.InputType.None)
            {
                bModelLimitsToProduction = true;
            }
            // The shadow mode counts as disabled both under its plain name and with a leading "*".
            if (afxdfsInitFree && (afxdfsShadowMode != disableAfxdfsName) && (afxdfsShadowMode != "*" + disableAfxdfsName) && (!bModelLimitsToProduction))
                afxdfsInitFreeEnableRecipe = "On." + input_type.ToString();
            else
                afxdfsInitFreeEnableRecipe = "Off";
        }

        /// <summary>
        /// Decodes <b>AfxdfsInitFree</b> from its persitent state.
        /// </summary>
        /// <param name="streamPersistentVariable">Persitent state.</param>
        /// <returns>Value of type <b>bool</b> corresponding to given persistent state of <b>AfxdfsInitFree</b>.</returns>
        [PropertyDecoder("AfxdfsInitFree")]
        public static bool DecodeData(Stream streamPersistentVariable)
        {
            // The persistent variable's name is derived from this method via reflection, so
            // renaming or moving the method changes which stored entry is read.
            var persVar = PersistentVariable.Create(CommonHelpers.PersistentVariableName(System.Reflection.MethodBase.GetCurrentMethod()), typeof(Int16));
            persVar.Read(streamPersistentVariable);
            // The flag is stored as a 16-bit integer, not a single byte.
            return ((Int16)persVar.Value).FromBool();
        }

        /// <summary>
        /// Encodes <b>AfxdfsInitFree</b> from its value type into its persitent state.
        /// </summary>
        /// <param name="afxdfsInitFree"/>
        /// <returns>Persitent state of <b>AfxdfsInitFree</b> corresponding to value of type <b>bool</b>.</returns>
        [PropertyEncoder("AfxdfsInitFree")]
        public static PersistentVariable EncodeData(bool afxdfsInitFree)
        {
            // Same naming rule as in DecodeData: the stored entry name comes from this method, so
            // encoder and decoder must stay consistent when renamed.
            return PersistentVariable.Create(CommonHelpers.PersistentVariableName(System.Reflection.MethodBase.GetCurrentMethod()), typeof(Int16), afxdfsInitFree.ToBool());
        }
    }
}
