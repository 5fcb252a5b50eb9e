namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Method extensions for rounding.
    /// </summary>
    public static class RoundingExtensions
    {
        /// <summary>
        /// Calculates the smalest integer x so that x &times; modulus &ge; length
        /// </summary>
        /// <param name="length">Length.</param>
        /// <param name="modulus">Modulus.</param>
        /// <returns>x &times; modulus &ge; length</returns>
        public static int RoundModulo(this int length, int modulus)
        {
            // Ceiling division, e.g. length 10 and modulus 4 give 3; modulus 0 throws
            // DivideByZeroException.
            int rslt = length / modulus;
            if (length % modulus != 0)
            {
                rslt++;
            }

            return rslt;
        }
    }
}
