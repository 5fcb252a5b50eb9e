namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Describes a fixed point datatype that can represent numbers in the range -140737488355328 to 140737488355327
    /// </summary>
    public static class Int48
    {
        /// <summary>
        /// The maximum value that can be represented by the Int48 data-type. (140737488355327)
        /// </summary>
        public const long MaxValue = 140737488355327L;

        /// <summary>
        /// The minimum value that can be represented by the Int48 data-type. (-140737488355328)
        /// </summary>
        public const long MinValue = unchecked((long)0xFFFF800000000000);
    }
}
