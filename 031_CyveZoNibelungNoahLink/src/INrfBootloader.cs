/*
 * Contract for querying, leaving and reading flash of the nRF bootloader.
 */
namespace CyveZo.Nibelung.NoahLink
{
    public interface INrfBootloader
    {
        NrfQueryResponse QueryDevice();

        bool ExitBootloaderMode();

        byte[] ReadFlash(ushort address, int length);
    }
}
