/*
 * Declares filter sets with three BigInteger members and one long, plus a product filter that adds
 * a read-only AlgoPackage string.
 */
using System.Numerics;

namespace CyveZo.Fuse.Common
{
    public interface IFilters
    {
        #region Properties

        /// <summary>
        /// BigInteger has no fixed width, so these can hold more than the 64 bits that lEV's long
        /// allows.
        /// </summary>
        BigInteger lPP { get; set; }
        BigInteger lFF { get; set; }
        long lEV { get; set; }
        BigInteger lBR { get; set; }

        #endregion
    }

    public interface IProductFilter : IFilters
    {
        #region Properties

        string AlgoPackage { get; }

        #endregion
    }
}
