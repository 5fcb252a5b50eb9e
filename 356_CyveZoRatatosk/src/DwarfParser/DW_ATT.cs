namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// Attribute names of the DWARF standard (DWARF 5, section 7.5.4) that the parser reads.
    /// </summary>
    internal enum DW_ATT
    {
        Sibling = 0x01,
        Location = 0x02,
        Name = 0x03,
        Byte_Size = 0x0b,
        Upper_Bound = 0x2f,
        Count = 0x37,
        Data_Member_Location = 0x38,
        Declaration = 0x3c,
        External = 0x3f,
        Type = 0x49,
    }
}
