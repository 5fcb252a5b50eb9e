namespace CyveZo.Ratatosk.Product
{
    using System;

    /// <summary>
    /// Options to use with AddFittingBlockToPackage
    /// </summary>
    [Flags]
    public enum FittingBlockOptions
    {
        /// <summary>
        /// Use default options
        /// </summary>
        Default = 0,

        /// <summary>
        /// Performs the final programming of the instrument meaning that additional meta data is required in the fitting 
        /// block, including: time of fitting, product identification, client stamp, final program identification 
        /// </summary>
        DoFinalProgramming = 1 << 0, // 1,

        /// <summary>
        /// Updates mini product identification according to the most recent settings the instrument
        /// </summary>
        UpdateMiniProductIdentification = 1 << 1, // 2

        /// <summary>
        /// Perform byteSwap of fitting block
        /// </summary>
        DoByteSwap = 1 << 2, // 4

        /// <summary>
        /// If specified, all fitting block pages are updated otherwise only pages with version stamps different from the 
        /// ones already in the fitting block are updated
        /// </summary>
        AllPages = 1 << 3, // 8

        /// <summary>
        /// Updates the gatt page version with the latest version of gatt config engine
        /// </summary>
        UpdateGattPageVersion = 1 << 4, // 16

        /// <summary>
        /// Keeps the read-only pages of the fitting block apart, so they are handed back unchanged
        /// </summary>
        ReadOnlyPageHandling = 1 << 5, // 32

        PackFittingSymbols = 1 << 6,

        AddDeviceInfoToMiniID = 1 << 7,

        UseCache = 1 << 8,
    }
}
