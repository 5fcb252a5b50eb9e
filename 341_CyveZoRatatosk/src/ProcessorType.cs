namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The processor family of a platform or firmware. Newer families have higher values.
    /// </summary>
    public enum ProcessorType
    {
        Unknown = 0,
        Mm2,
        Mm3,
        Mm4,
        Digital9,
        EnduroX20,
        C3,
        Coyote3,
        C4,
        Coyote4,
        ProcessorC4,
        C5,
        Coyote5,
        Coyote5P,
        C6,
        Coyote6,
        ProcessorC6,
        C7,
        ProcessorC7,
        Arm,
        ArmChunk,
        Nordic_nRF52810,
    }
}
