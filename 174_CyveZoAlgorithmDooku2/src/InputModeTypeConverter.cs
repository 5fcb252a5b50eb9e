using System;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Converts input mode into proper type input mode (<see cref="InputModeType"/>).
    /// </summary>
    public static class InputModeTypeConverter
    {
        /// <summary>
        /// Converts a string into the corresponding <see cref="InputModeType"/> type.
        /// </summary>
        /// <param name="inputMode">The string to convert.</param>
        /// <returns>An instance of the specified <see cref="InputModeType"/> type.</returns>
        /// <exception cref="ArgumentException">The specified string cannot be converted into a proper <see cref="InputModeType"/> type.</exception>
        public static InputModeType ConvertToInputMode(string inputMode)
        {
            // Enum.Parse also accepts numeric strings such as "8" and comma-separated lists.
            // Comparing the result's name with the input rejects those forms and keeps only exact
            // member names, ignoring case.
            InputModeType inputModeType = ConvertFromString(inputMode);

            // For a numeric string, Enum.Parse succeeds but the names differ, so that case throws
            // AlgorithmException instead of ArgumentException.
            if (inputModeType.ToString().ToUpper() != inputMode.ToUpper())
            {
                throw new AlgorithmException("Failed converting the input mode string value to proper type value.");
            }

            return inputModeType;
        }

        /// <summary>
        /// Converts a string to the corresponding <see cref="InputModeType"/> type.
        /// </summary>
        /// <param name="inputMode">The string to convert.</param>
        /// <returns>An instance of the specified <see cref="InputModeType"/> type.</returns>
        /// <exception cref="ArgumentException">The specified string cannot be converted into a proper <see cref="InputModeType"/> type.</exception>
        private static InputModeType ConvertFromString(string inputMode)
        {
            try
            {
                // Ignores case. A null input makes Enum.Parse throw ArgumentNullException, which
                // is a subclass of ArgumentException, so it is wrapped here as well.
                return (InputModeType) Enum.Parse(typeof(InputModeType), inputMode, true);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException(
                    "The value '" + inputMode + "' was not recocgnized as a valid input mode.",
                    nameof(inputMode), e);
            }
        }
    }
}
