/*
 * Write-operation codes held in a 16-bit value. Values 0x00 to 0x09 select items, while the
 * final-programming and commit members occupy bits 15, 14 and 13.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1.BleFitting
{
    using System;

    [Flags]
	public enum Write : short
	{
		FittingBlock					= 0x00,
		AdlRam							= (0x00 << 15) | (0x01 << 0),
		Reconfigure						= (0x00 << 15) | (0x01 << 1),
		DfsFeatureDataLayoutItem		= 0x03,
		DfsInitLayoutItem				= 0x04,
		TelecoilDfsFeatureDataLayoutItem = 0x05,
		TelecoilDfsInitLayoutItem		= 0x06,
		UpdateOsWicoNetworkTable		= 0x07,
		DfuFlagLayoutItem				= 0x08,
        HIConfigureSecureLayoutItem		= 0x09,

        /// <summary>
        /// -0x8000 is bit 15 set in a signed short, which is 0x8000 read as unsigned.
        /// </summary>
        FinalProgramming				= -0x8000,
		AdlDataCommit					= (0x01 << 14),
        HIConfigureSecureCommit			= (0x01 << 13),
    }
}
