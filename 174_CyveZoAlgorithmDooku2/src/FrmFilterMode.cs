using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Defines the different ways to pre-process the signal processed by the <see cref="FrmCompressor"/>.
    /// </summary>
    public enum FrmFilterMode
    {
        /// <summary>
        /// No filter.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Use the FRM filter to filter the signal.
        /// </summary>
        FrmFilter = 0x01,
        /// <summary>
        /// Use the signal directly.
        /// </summary>
        Direct = 0x02
    }
}
