using System;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6.BleFitting
{
    /// <summary>
    /// Write message type 
    /// </summary>
    public enum Write : short
    {
        /// <summary>
        /// Fitting data ID
        /// </summary>
        FittingBlock,

        /// <summary>
        /// ADL in RAM
        /// </summary>
        AdlRam,

        /// <summary>
        /// Reconfigure
        /// </summary>
        Reconfigure,

        /// <summary>
        /// DFS in NVM
        /// </summary>
        DfsFeatureDataLayoutItem,

        /// <summary>
        /// Members without explicit values keep counting on from 0, so inserting or reordering one
        /// shifts the numeric codes of all later ones.
        /// </summary>
        DfsInitLayoutItem,

        /// <summary>
        /// Telecoil layout items follow the general DFS items, as codes 5 and 6.
        /// </summary>
        TelecoilDfsFeatureDataLayoutItem,

        TelecoilDfsInitLayoutItem,

        /// <summary>
        /// Do Not Boot Flag
        /// </summary>
        DoNotBootFlagLayoutItem,

        /// <summary>
        /// DFU Flag
        /// </summary>
        DfuFlagLayoutItem,

        /// <summary>
        /// HI Configure Secure
        /// </summary>
        HIConfigureSecureLayoutItem,

        /// <summary>
        /// Final Programming
        /// </summary>
        FinalProgramming = -0x8000,

        /// <summary>
        /// ADL data commit
        /// </summary>
        AdlDataCommit = 0x4000,

        /// <summary>
        /// No ACK. Does not override LCD ledger.
        /// </summary>
        HIConfigureSecureCommit = 0x2000,
    }
}
