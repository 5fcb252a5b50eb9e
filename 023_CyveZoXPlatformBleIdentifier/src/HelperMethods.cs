using System;

namespace CyveZo.XPlatform.BleIdentifier
{
    internal static class HelperMethods
    {
        /// <summary>
        /// Method:      GetBitsValue
        ///  Purpose:        Get n number of bits from a Byte and shift them to return an unsigned integer value
        ///  Inputs:         value:  A Byte containing a sequence of bits to be parsed 
        ///                  numberOfBits: number of bits to be included from the Byte 
        ///                  positon: The bit number indicating how far the bit sequence must be shifted to the left before 
        ///                           returning the return value
        ///  Returns:        The value of the bits, after shifting left positions
        /// </summary>
        /// <param name="value"></param>
        /// <param name="numberOfBits"></param>
        /// <param name="position"></param>
        /// <returns></returns>

        public static uint GetBitsValue(byte value, int numberOfBits, int position)
        {
            // The number of high bits to drop. numberOfBits should be from 1 to 8; a value of 0
            // gives a shift of 8, which clears the byte.
            int shiftLeft = 8 - numberOfBits;
            byte maskedValue;


            // Mask off the extraneous (unwanted) left-most bits by shifting left then back right 
            maskedValue = (byte)((byte)(value << shiftLeft) >> shiftLeft);

            // Example: value 0b1011_0110, 3 bits, position 4: the low 3 bits are 110 (6), and 6 <<
            // 4 = 96.
            return (uint)(maskedValue << position);
        }

        //*************************************
        //  Method:      GetBitsValue
        //  Purpose:        Get 1 bit from a bool and shift them to return an unsigned integer value
        //  Inputs:         value:  A bool containing a 1 bit to be parsed 
        //                  positon: The bit number indicating how far the bit must be shifted to the left before 
        //                           returning the return value
        //  Returns:        A value representing a bool at the desired bit postion
        //*************************************
        public static uint GetBitsValue(Boolean flag, int position)
        {
            // Gives 1 << position when the flag is set and 0 when it is not. Example: true at
            // position 3 gives 8.
            return (uint)((flag == true ? 1 : 0) << position);
        }


        //********************************
        // Method:      GetMaskedUintValue
        // Purpose:     Get n number of bits from a Integer value and shift them to return an unsigned integer value
        // Inputs:      
        //         value: 
        //         numberOfBits:
        //         position:
        // Returns:     The value of the bits, after shifting right positions
        //******************************************
        public static uint GetMaskedUintValue(int value, int numberOfBits, int position)
        {
            // Example: with 4 bits the mask is 0xF. With 32 bits, the 64-bit shift gives a mask of
            // 0xFFFFFFFF.
            uint mask = (uint)((1UL << numberOfBits) - 1);
            // The shift is arithmetic, so for a negative value sign bits fill the top. Example:
            // 0xAB with 4 bits at position 4 gives 0xA.
            return ((uint)(value >> position)) & mask;
        }


        //*************************************
        //Method:     GetBoolValue
        //Purpose:    Get n number of bits from a Integer value and shift them to convert to a bool value at the position specified
        //Inputs:     
        //               value: 
        //               position:
        //Returns:    Boolean as indicated by the bit at the value position indicated
        //*************************************
        public static bool GetBoolValue(int value, int position)
        {
            // Tests a single bit. Example: value 5 at position 2 gives true, and at position 1
            // gives false.
            return (value & (1 << position)) != 0;
        }
    }
}
