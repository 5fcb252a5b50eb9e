namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Image types that can be WriteImage'ed
    /// </summary>
    [Serializable]
    public enum ImageType
    {
        /// <summary>
        /// Image kinds accepted by WriteImage. Undefined comes last.
        /// </summary>
        Hdi,

        Tdi,

        Cdi,

        Fdi,

        Undefined,
    }
}
