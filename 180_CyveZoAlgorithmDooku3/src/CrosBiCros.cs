using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// This block regulates the cros bi cros behaviours
    /// </summary>
    public class CrosBiCros : BlackboardComponent
    {
        /// <summary>
        /// Select the mode based on input mode.
        /// </summary>
        [PropertyTransformation]
        public static void CrosBiCrosSelectedTransformation(
                string crosBiCrosMode,
                string inputMode,
                out String crosBiCrosSelected)
        {
            // When the input mode cannot support cros bi cros, a transmitter falls back to
            // TransmitterNoMI and a receiver is turned off. Any other requested mode, including
            // Off and TransmitterNoMI, passes through unchanged. Matching is an exact,
            // case-sensitive string compare against the enum names, and a null crosBiCrosMode
            // throws.
            if ((!InputModeSetups.GetCrosBiCrosSupported(inputMode)) && (crosBiCrosMode.Equals(CrosBiCrosType.Transmitter.ToString())))
                crosBiCrosSelected = CrosBiCrosType.TransmitterNoMI.ToString();
            else if ((!InputModeSetups.GetCrosBiCrosSupported(inputMode)) && (crosBiCrosMode.Equals(CrosBiCrosType.Receiver.ToString())))
                crosBiCrosSelected = CrosBiCrosType.Off.ToString();
            else
                crosBiCrosSelected = crosBiCrosMode;
        }
    }

    /// <summary>
    /// This block handles the commands sent to the cros bi cros module.
    /// </summary>
    public class CrosBiCrosCommands : BlackboardComponent
    {
        /// <summary>
        /// Returns the supported input modes
        /// </summary>
        /// <returns>List of input mode types</returns>
        public List<InputModeType> GetSupportedInputModes()
        {
            // Passing true asks InputModeSetups for the cros bi cros input mode list.
            return InputModeSetups.GetCrosBiCrosInputModes(true);
        }
    }
}
