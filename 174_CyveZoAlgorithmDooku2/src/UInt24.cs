namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Describes a datatype that can represent numbers in the range 0 to 16777215
    /// </summary>
    public static class UInt24
    {
        /// <summary>
        /// The maximum value that can be represented by the UInt24 data-type. (16777215)
        /// </summary>
        public const uint MaxValue = 0xFFFFFF;

        /// <summary>
        /// The minimum value that can be represented by the UInt24 data-type. (0)
        /// </summary>
        public const uint MinValue = 0;
    }
}
