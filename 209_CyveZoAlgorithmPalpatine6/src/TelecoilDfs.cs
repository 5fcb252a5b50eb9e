/*
 * Decides from the current input mode whether telecoil feedback-suppression data applies. A mode
 * qualifies when the converted inputMode string appears in TelecoilModes. One transformation
 * passes on the measured telecoil maximum stable gain curve only when the init data reports
 * telecoil and the mode qualifies. The other gives a recipe flag that also requires the
 * EnableTelecoilDfs property.
 */
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Blackboard.Contracts;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using System.Linq;

namespace CyveZo.Algorithm.Palpatine6
{
    [CyveZo.Ratatosk.Product.Property("EnableTelecoilDfs", typeof(bool), DefaultValue = true, IsVisibleOn = "", Description = "Property to disable TC-DFS from AlgoLabTest")]
    public class TelecoilDfs : CyveZo.Ratatosk.Product.BlackboardComponent
    {
        #region TelecoilModes
        /// <summary>
        /// Both methods test membership in this array, so adding or removing a mode here changes
        /// both results for that mode.
        /// </summary>
        public static Ratatosk.Product.InputModeType[] TelecoilModes = new InputModeType[] { InputModeType.Att, InputModeType.Mic, InputModeType.Beam, InputModeType.AttLin, InputModeType.MicLin, InputModeType.BeamLin, InputModeType.AttSpeech, InputModeType.BeamSpeech, InputModeType.MicSpeech, InputModeType.AttSpeechLin, InputModeType.MicSpeechLin, InputModeType.BeamSpeechLin, InputModeType.TelecoilDfsAlgo };
        #endregion TelecoilModes

        #region Algorithm interface
        [CyveZo.Algorithm.Core.PropertyTransformation]
        public static void SetupMaximumStableGainAfxMeasured(string inputMode, bool dfsInitData_Telecoil, Curve dfsInitData_MaximumStableGainTC, out Curve maximumStableGainTelecoilMeasured)
        {
            // Null is set first so that every exit path leaves the out value defined. A missing
            // input curve therefore yields null even when telecoil is active.
            maximumStableGainTelecoilMeasured = null;
            if (dfsInitData_MaximumStableGainTC == null)
            {
                return;
            }


            // When either the telecoil flag or the mode check fails, the output keeps the null set
            // above.
            if (dfsInitData_Telecoil && TelecoilModes.Any(s => s == InputModeTypeConverter.ConvertToInputMode(inputMode)))
            {
                maximumStableGainTelecoilMeasured = dfsInitData_MaximumStableGainTC.Clone();
            }
        }
        #endregion Algorithm interface

        #region Recipes for behaviour A1 and A2 kind of tuning
        [CyveZo.Algorithm.Core.PropertyTransformation]
        public static void CalculateTcdfs_EnableRecipe(bool enableTelecoilDfs, string inputMode, bool dfsInitData_Telecoil, out bool tcdfs_EnableRecipe)
        {
            // The non-short-circuit & evaluates all three operands, so the mode conversion runs
            // even when a flag is false. The result is true only when all three hold. For example,
            // telecoil init data true, mode Mic and property false gives false.
            if (TelecoilModes.Any(s => s == InputModeTypeConverter.ConvertToInputMode(inputMode)) & dfsInitData_Telecoil & enableTelecoilDfs)
            {
                tcdfs_EnableRecipe = true;
            }
            else
            {
                tcdfs_EnableRecipe = false;
            }
        }
        #endregion Recipes for behaviour A1 and A2 kind of tuning
    }
}
