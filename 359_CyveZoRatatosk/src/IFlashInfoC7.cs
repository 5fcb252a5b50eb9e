using CyveZo.Ratatosk.Common;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The flash info a C7 reports: besides the geometry, the DRAM buffer the flash functions use
    /// and the numbers of those functions.
    /// </summary>
    public interface IFlashInfoC7 : IFlashInfoCommon
    {
        /// <summary>
        /// DRAM address of the buffer a flash sector is copied to and from.
        /// </summary>
        int C7BufferAddress { get; }

        short NumberOfPagesPerSector { get; }

        int ReadFlash { get; }

        int EraseFlash { get; }

        int GetFlashStatus { get; }
    }
}
