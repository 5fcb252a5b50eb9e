namespace Nibelung.Domain
{
    /// <summary>
    /// The 48-bit address without its type.
    /// </summary>
    public static class MacAddress
    {
        /// <summary>
        /// The number of address bytes.
        /// </summary>
        public const int SIZE = 6;
    }
}
