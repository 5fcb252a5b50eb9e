/*
 * Plain value type pairing an XLF file path with a culture ID and a priority.
 */
namespace WebUpdater
{
    internal struct StringStorageUnit
    {
        public string PathToXLF;
        public string CultureID;
        public int Priority;
    }
}
