namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// The DWARF version a section's version number stands for; V0 where the section has no version of its own.
    /// </summary>
    internal enum DwarfSpecificationVersion
    {
        V0 = 0,
        V2 = 2,
        V3 = 3,
        V4 = 4,
        V5 = 5,
    }
}
