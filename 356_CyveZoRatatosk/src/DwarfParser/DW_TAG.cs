namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// Entry tags of the DWARF standard (DWARF 5, section 7.5.3) that the parser reads.
    /// </summary>
    internal enum DW_TAG
    {
        Array_Type = 0x01,
        Enumeration_Type = 0x04,
        Member = 0x0d,
        Pointer_Type = 0x0f,
        Compile_Unit = 0x11,
        Structure_Type = 0x13,
        Typedef = 0x16,
        Union_Type = 0x17,
        Subrange_Type = 0x21,
        Base_Type = 0x24,
        Const_Type = 0x26,
        Enumerator = 0x28,
        Subprogram = 0x2e,
        Variable = 0x34,
        Volatile_Type = 0x35,
    }
}
