namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Sizes shared by the layout items.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The number of bytes of a Guid.
        /// </summary>
        public const int SizeOfGuid = 16;
    }
}
