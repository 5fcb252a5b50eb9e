namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The memory spaces the platforms ask the LOLA info about.
    /// </summary>
    internal static class LolaConstants
    {
        /// <summary>
        /// The flash, whose page and total size the LOLA info reports.
        /// </summary>
        public const SpaceMarker Flash = SpaceMarker.Nvram;
    }
}
