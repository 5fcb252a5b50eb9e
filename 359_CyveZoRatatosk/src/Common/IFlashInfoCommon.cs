namespace CyveZo.Ratatosk.Common
{
    /// <summary>
    /// Flash geometry that every chip platform reads from its device, whatever the chip's own
    /// flash info layout.
    /// </summary>
    public interface IFlashInfoCommon : IFlashInfo
    {
        /// <summary>
        /// Physical size of the flash in bytes.
        /// </summary>
        int FlashSize { get; }

        /// <summary>
        /// Size of a sector, the unit of erasure, in bytes.
        /// </summary>
        int SectorSize { get; }

        /// <summary>
        /// Size of a page, the unit of programming, in bytes.
        /// </summary>
        int PageSize { get; }

        /// <summary>
        /// Start address of the write protected flash.
        /// </summary>
        int WriteProtectedFlashStart { get; }

        /// <summary>
        /// End address (exclusive) of the write protected flash.
        /// </summary>
        int WriteProtectedFlashEnd { get; }

        /// <summary>
        /// Parses the flash info words read from the device into a new flash info of the same kind.
        /// </summary>
        IFlashInfoCommon ParseFlashInfo(short[] flashInfoData);
    }
}
