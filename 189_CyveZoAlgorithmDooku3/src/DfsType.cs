namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// These are plain codes, not bit flags. TypeOmni | TypeOmniAndDual gives 3, which is
    /// TypeOmniAndTriple.
    /// </summary>
    public enum DfsType
    {
        TypeEmpty = 0,
        TypeOmni = 1,
        TypeOmniAndDual = 2,
        TypeOmniAndTriple = 3,
        TypeOmniAndDualAndTriple = 4,
        TypeTeleCoil = 5,
        TypeAocc = 6,
        TypeOmniAndAocc = 7,
        TypeDualAndAocc = 8,
        OneStaticBeam = 9,
        BdAndFdModel = 10,
        /// <summary>
        /// The front filter of the microphone modes, asked for where no telecoil filter is meant.
        /// </summary>
        Recommended = 11,
        /// <summary>
        /// The coil DFS, whose calibration the AFGC's MIE loop gain and MIE steering are for.
        /// </summary>
        CoilDfs = 12,

        // The mode numbers the calibration record stores, in the firmware's order: the same
        // values as the types above.
    }
}
