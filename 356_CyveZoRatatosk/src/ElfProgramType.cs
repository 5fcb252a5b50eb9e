/*
 * Lists ELF program header segment types as unsigned 32-bit values.
 */
namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Program header segment types of an ELF file.
    /// </summary>
    internal enum ElfProgramType : uint
    {
        PT_NULL = 0,
        PT_LOAD = 1,
        PT_DYNAMIC = 2,
        PT_INTERP = 3,
        PT_NOTE = 4,
        PT_SHLIB = 5,
        PT_PHDR = 6,
        PT_TLS = 7,
        /// <summary>
        /// LOOS/HIOS and LOPROC/HIPROC bound ranges; the three TCT values below fall inside the
        /// LOPROC–HIPROC range.
        /// </summary>
        PT_LOOS = 0x60000000,
        PT_HIOS = 0x6FFFFFFF,
        PT_LOPROC = 0x70000000,
        PT_HIPROC = 0x7FFFFFFF,
        PT_TCTMEM = 0x70123456,
        PT_TCTMEMSTRTAB = 0x70123457,
        PT_TCTUNKNOWN = 0x70123461
    }
}
