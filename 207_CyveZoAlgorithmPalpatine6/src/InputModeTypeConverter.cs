/*
 * Turns text into an InputModeType, ignoring case. ConvertFromString parses the text and wraps any
 * failure in an ArgumentException that names the parameter. ConvertToInputMode then checks that
 * the parsed value's name matches the input text.
 */
using System;

using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Algorithm.Palpatine6
{
    public static class InputModeTypeConverter
    {
        public static InputModeType ConvertToInputMode( string inputMode )
        {
            InputModeType inputModeType_ = ConvertFromString( inputMode );
            // Enum.Parse also accepts numeric text, so "3" parses to Bass2Monitor; that name
            // differs from "3", so the text is rejected here.
            if (inputModeType_.ToString().ToUpper() != inputMode.ToUpper())
            {
                throw new AlgorithmException( "Failed converting the input mode string value to proper type value." );
            }
            return inputModeType_;
        }

        private static InputModeType ConvertFromString( string inputMode )
        {
            try
            {
                return (InputModeType)(Enum.Parse( typeof( InputModeType ), inputMode, true ));
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException( "The value '" + inputMode + "' was not recocgnized as a valid input mode.", "inputMode", e );
            }
        }
    }
}
