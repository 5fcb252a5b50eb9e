using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// AfxdfsInitFreeFrontScale is shared and read from configuration, limited to 0 or 1 with a
    /// default of 1.
    /// </summary>
    [ModelDataProperties(new[] { "InputMode", "AfxdfsInitFreeEnableRecipe" })]
    [Property("DisableAfxdfsName", typeof(string))]
    [Property("AfxdfsInitFreeFrontScale", typeof(int), IsShared = true, FromConfiguration = true, DefaultValue = 1, MinValue = 0, MaxValue = 1,
    Description = "Number of bit shifts to extend the range of the front-to-rear correction filter coefficients")]
    public class AfxdfsInitFree : BlackboardComponent
    {
        #region TRANSFORMATIONS

        /// <summary>
        /// Used to set name of dfsMode for disabling afxdfsInitFree based on choice of input mode.
        /// </summary>
        /// <param name="dfsModes">DfsModes list, based on input mode.</param>
        /// <param name="disableAfxdfsName">Name of dfsMode for disabling afxdfsInitFree - set by transformation </param>
        [PropertyTransformation]
        public static void SetupNameForDisableAfxdfs(DfsMode[] dfsModes, out string disableAfxdfsName)
        {
            // Only the first entry is used, so the list must hold at least one mode; an empty
            // array throws.
            disableAfxdfsName = dfsModes[0].Name;
        }

        /// <summary>
        /// Sets AfxdfsInitFreeEnableRecipe. Calculations are based on actual value of AfxdfsInitFree parameter taking into account
        /// DFS Mode, not only 'desired' value of user input.
        /// </summary>
        /// <param name="actualAfxdfsInitFree">Actual value of afxdfsInitFree parameter</param>
        /// <param name="inputMode">Input Mode</param>
        /// <param name="afxdfsShadowMode">Gui Mode</param>
        /// <param name="disableAfxdfsName">Property that hold Name of dfsMode for disabling afxdfs</param>
        /// <param name="afxdfsInitFreeEnableRecipe">AfxdfsInitFreeEnableRecipe property - GetDfsEnableRecipe is based on it.</param>
        [PropertyTransformation]
        public static void SetAfxdfsInitFreeEnableRecipe(bool actualAfxdfsInitFree,
                                                         string inputMode,
                                                         string afxdfsShadowMode,
                                                         string disableAfxdfsName,
                                                         out string afxdfsInitFreeEnableRecipe)
        {
            DfsInputType convertedInputMode = DfsEnableMode.CheckInputMode(inputMode);

            // form Recipe only for DirectMicWired or DirectMicWireless input modes
            bool isIonLocal = false;
            // An input mode without DFS microphones maps to None; it is treated as
            // Omni only so the conversion has a value, and isIonLocal then forces the
            // recipe to "Off".
            if (convertedInputMode == DfsInputType.None)
            {
                convertedInputMode = DfsInputType.Omni;
                isIonLocal = true;
            }

            // The recipe is "On.<input type>" only when the actual flag is set, the shadow mode is
            // neither the disabling mode name nor that name prefixed with "*", and the input mode
            // was recognised; every other case yields "Off".
            if (actualAfxdfsInitFree && (afxdfsShadowMode != disableAfxdfsName) &&
                (afxdfsShadowMode != ("*" + disableAfxdfsName)) &&
                !isIonLocal)
            {
                // For example, an enabled flag with input type DirectMicWired gives
                // "On.DirectMicWired".
                afxdfsInitFreeEnableRecipe = "On." + convertedInputMode.ToString();
            }
            else
            {
                afxdfsInitFreeEnableRecipe = "Off";
            }
        }

        /// <summary>
        /// Sets actual AfxdfsInitFree parameter value (taking into account InputMode, not only 'desired' value of user input)
        /// </summary>
        /// <param name="inputMode">Input Mode</param>
        /// <param name="desiredAfxdfsInitFree">'Desired' value of user input</param>
        /// <param name="actualAfxdfsInitFree">Actual value of afxdfsInitFree parameter</param>
        [PropertyTransformation]
        public static void TransformAfxdfsInitFree(string inputMode,
                                                   bool desiredAfxdfsInitFree,
                                                   out bool actualAfxdfsInitFree)
        {
            InputModeType inputModeType = InputModeTypeConverter.ConvertToInputMode(inputMode);
            // The user's wish counts only when the input mode allows init-free DFS, so a mode that
            // forbids it keeps the actual value false whatever is stored.
            actualAfxdfsInitFree = InputModeSetups.GetDfsInitFreeEnable(inputModeType) && desiredAfxdfsInitFree;
        }
        #endregion

        #region DECODER/ENCODER

        /// <summary>
        /// Decode persistent variable for AfxdfsInitFree. Type of desiredAfxdfsInitFree property is 'bool'
        /// but type of initFreeEnable in persist is 'short' type.
        /// </summary>
        /// <param name="streamPersistentVariable">Persistent variable input stream</param>
        /// <returns>Decoded 'desiredAfxdfsInitFree' value</returns>
        [PropertyDecoder("DesiredAfxdfsInitFree")]
        public static bool AfxdfsInitFreeDecoder(Stream streamPersistentVariable)
        {
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            // The variable name comes from the current method's metadata, so renaming or moving
            // this method can change which persisted variable is read.
            PersistentVariable persistentVariable = PersistentVariable.Create(currentMethod.PersistentVariableName(), typeof(short));
            persistentVariable.Read(streamPersistentVariable);
            // The setting is stored as a short, not a bool; FromBool turns it back into the
            // property's bool value.
            return ((short)persistentVariable.Value).FromBool();
        }

        /// <summary>
        /// Encoding persistent variable. Type of desiredAfxdfsInitFree property is 'bool' but type of initFreeEnable in persist is 'short' type.
        /// </summary>
        /// <param name="desiredAfxdfsInitFree">Value of 'desiredAfxdfsInitFree' property to encode into persistent var</param>
        /// <returns>Encoded persistent variable</returns>
        [PropertyEncoder(new[] { "DesiredAfxdfsInitFree" })]
        public static PersistentVariable AfxdfsInitFreeEncoder(bool desiredAfxdfsInitFree)
        {
            // As in the decoder, the persisted name is taken from this method.
            MethodBase currentMethod = MethodBase.GetCurrentMethod();
            // The bool is written as a short so the stored layout matches what the decoder reads
            // back.
            PersistentVariable persistentVariable = PersistentVariable.Create(currentMethod.PersistentVariableName(), typeof(short), desiredAfxdfsInitFree.ToBool());
            return persistentVariable;
        }

        #endregion
    }
}
