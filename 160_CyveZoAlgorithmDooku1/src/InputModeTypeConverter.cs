/*
 * Parses input mode names case-insensitively into InputModeType, rejecting text that parses
 * without being a member name.
 */
using System;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku1
{
    public static class InputModeTypeConverter
    {
        public static InputModeType ConvertToInputMode(string inputMode)
        {
            var returnValue = ConvertFromString(inputMode);
            // Enum.Parse also accepts numeric text, so "3" parses to Bass2Monitor, whose name
            // differs from "3", and this check throws AlgorithmException.
            if (returnValue.ToString().ToUpper() != inputMode.ToUpper())
            {
                throw new AlgorithmException("Failed converting the input mode string value to proper type value.");
            }

            return returnValue;
        }

        private static InputModeType ConvertFromString(string inputMode)
        {
            try
            {
                return (InputModeType) Enum.Parse(typeof (InputModeType), inputMode, true);
            }
            catch (ArgumentException ex)
            {
                // Unknown names, and a null name whose ArgumentNullException derives from
                // ArgumentException, are rethrown naming the parameter, with the original as inner
                // exception.
                throw new ArgumentException(string.Format("The value '{0}' was not recocgnized as a valid input mode.", inputMode), "inputMode", ex);
            }
        }
    }
}
