/*
 * Codes for write operations as a 16-bit flags enum. The low values from 0x0000 to 0x0009 count up
 * as plain codes. The three values at 0x8000, 0x4000 and 0x2000 each hold a single high bit and
 * can be ORed onto a low code; for example, AdlRam | AdlDataCommit is 0x4001.
 */
using System;
using CyveZo.Ratatosk.Communication.GenericDevice;
using CyveZo.OperatingSystem.Dooku3.Controls.BleFitting.DfuPackaging;
using CyveZo.Ratatosk.Framework.Logging;
using CyveZo.Ratatosk.Communication.Events;
using CyveZo.OperatingSystem.Dooku3.Controls;
using static CyveZo.OperatingSystem.Dooku3.Controls.BleFitting.FwImageType;
using CyveZo.OperatingSystem.Dooku3.Controls.BleFitting;
using static CyveZo.OperatingSystem.Dooku3.Controls.Description;

namespace CyveZo.OperatingSystem.Dooku3.Controls.BleFitting
{
    [Flags]
    public enum Write : short
    {
        FittingBlock                    = 0x0000,
        AdlRam                          = 0x0001,
        Reconfigure                     = 0x0002,
        DfsFeatureDataLayoutItem        = 0x0003,
        DfsInitLayoutItem               = 0x0004,
        TelecoilDfsFeatureDataLayoutItem= 0x0005,
        TelecoilDfsInitLayoutItem       = 0x0006,
        UpdateOsWicoNetworkTable        = 0x0007,
        DfuFlagLayoutItem               = 0x0008,
        AddBleBonding                   = 0x0009,
        /// <summary>
        /// Written as -32768 because short cannot hold 0x8000 as a positive value, and -32768 has
        /// the bit pattern 0x8000.
        /// </summary>
        FinalProgramming                = -32768,   // 0x8000
        AdlDataCommit                   = 0x4000,
        HIConfigureSecureCommit         = 0x2000
    }
}
