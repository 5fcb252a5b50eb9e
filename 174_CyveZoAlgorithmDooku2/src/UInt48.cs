namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Describes a fixed point datatype that can represent numbers in the range 0 to 281474976710655
    /// </summary>
    public static class UInt48
    {
        /// <summary>
        /// The maximum value that can be represented by the UInt48 data-type. (281474976710655)
        /// </summary>
        public const ulong MaxValue = 0xFFFFFFFFFFFF;

        /// <summary>
        /// The minimum value that can be represented by the UInt48 data-type. (0)
        /// </summary>
        public const ulong MinValue = 0;
    }
}
