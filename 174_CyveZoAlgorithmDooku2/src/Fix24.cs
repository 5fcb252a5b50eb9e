namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Describes a fixed point datatype that can represent numbers in the range -1 to 1 with a resolution of 1/8388608
    /// </summary>
    public static class Fix24
    {
        /// <summary>
        /// The maximum value that can be represented by the Fix24 data-type. (0.99999988079071)
        /// </summary>
        public const double MaxValue = 0.99999988079071;

        /// <summary>
        /// The minimum value that can be represented by the Fix24 data-type. (-1)
        /// </summary>
        public const double MinValue = -1.0;
    }
}
