namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// The 32-bit or 64-bit DWARF format of a unit, told by its initial length.
    /// </summary>
    internal enum DwarfFormat
    {
        DWARF_32_BIT,
        DWARF_64_BIT,
    }
}
