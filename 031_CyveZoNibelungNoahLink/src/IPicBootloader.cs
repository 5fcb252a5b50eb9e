/*
 * Contract for the PIC bootloader: query, erase, chunked flash read and write, reset, and
 * serial-number read. The progress callback receives each chunk's address, its size and a counter
 * that starts at 1.
 */
namespace CyveZo.Nibelung.NoahLink
{
    public delegate void ReadWriteFlashProgressCallback(int address, int chunkSize, int chunkCounter);

    public interface IPicBootloader
    {
        PicQueryResponse QueryDevice();

        bool EraseDevice();

        byte[] ReadFlash(int address, int length, ReadWriteFlashProgressCallback progressCallback = null);

        bool WriteFlash(int address, byte[] data, int length, ReadWriteFlashProgressCallback progressCallback = null);

        void ResetBootLoader();

        string GetPicSerialNumberFromBootloader();
    }
}
