/*
 * Short-backed codes for write targets: the low 13 bits name a layout item, and bits 13 and 14
 * mark the commit type, so a commit flag is ORed with an item; for example, AdlDataCommit | AdlRam
 * gives 0x4001.
 */
using System;

namespace CyveZo.OperatingSystem.Dooku2.Controls.BleFitting
{
    // b14 = commit type
    // b13 = commit type
    // b12-b0 = layout item type
    [Flags]
    public enum Write : short
    {
        #region Generic commit
        FittingBlock                                        = 0x0000,
        AdlRam                                              = 0x0001,
        Reconfigure                                         = 0x0002,
        DfsFeatureDataLayoutItem                            = 0x0003,                
        DfsInitLayoutItem                                   = 0x0004,
        TelecoilDfsFeatureDataLayoutItem                    = 0x0005,

        TelecoilDfsInitLayoutItem                           = 0x0006,
        UpdateOsWicoNetworkTable                            = 0x0007,
        DfuFlagLayoutItem                                   = 0x0008,
        HIConfigureSecureLayoutItem                         = 0x0009,
        /// <summary>
        /// As a short, -32768 sets only bit 15, outside both the item bits and the commit bits.
        /// </summary>
        FinalProgramming                                    = -32768,
        #endregion

        #region Commit type
        AdlDataCommit                                       = 0x4000,
        HIConfigureSecureCommit                             = 0x2000,
        #endregion
    }
}
