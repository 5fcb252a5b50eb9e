namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// Whether an abbreviation's entries have children (DWARF 5, section 7.5.3).
    /// </summary>
    internal enum DW_CHILDREN
    {
        No = 0,
        Yes = 1,
    }
}
