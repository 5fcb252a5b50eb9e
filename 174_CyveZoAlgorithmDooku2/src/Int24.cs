namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Describes a datatype that can represent numbers in the range -8388608 to 8388607
    /// </summary>
    public static class Int24
    {

        /// <summary>
        /// The maximum value that can be represented by the Int24 data-type. (8388607)
        /// </summary>
        public const int MaxValue = 0x7FFFFF;

        /// <summary>
        /// The minimum value that can be represented by the Int24 data-type. (-8388608)
        /// </summary>
        public const int MinValue = -0x800000;
    }
}
