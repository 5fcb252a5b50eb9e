namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Error code values for exception
    /// </summary>
    [Serializable]
    public enum AccessoryErrorCode
    {
        /// <summary>
        /// An unknown error occurred
        /// </summary>
        Unknown,

        /// <summary>
        /// Associating products failed
        /// </summary>
        AssociateException,

        /// <summary>
        /// Reading the pairing table failed
        /// </summary>
        ReadPairingTableException,
        
        /// <summary>
        /// Writing the pairing table failed
        /// </summary>
        WritePairingTableException,

        /// <summary>
        /// Failed to get the consolidated pairing table
        /// </summary>
        GetConsolidatedPairingTableException,
        
        /// <summary>
        /// An exception occurred when pairing hearing instruments
        /// </summary>
        PairingException,

        /// <summary>
        /// Pairing table is full
        /// </summary>
        PairingTableFull,
    }
}
