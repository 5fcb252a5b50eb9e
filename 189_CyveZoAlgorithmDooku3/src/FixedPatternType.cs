namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// None is -1, so default(FixedPatternType) is Adaptive, not None. Pr through DirEta (1 to 5)
    /// have the same values as the OtherSideStateType members of the same name.
    /// </summary>
    public enum FixedPatternType
    {
        // Not specified input -> pinna rest.
        None = -1,

        // Always the same as ClassicPattern/m_pinnaRestorationPattern
        Adaptive = 0,

        // PinnaRestoration for closed vent, ClosedVent pattern for open vent.
        Pr = 1,

        // Always the same as DirectionalPattern/m_directionalPattern
        Dir = 2,

        // Always the same as OmniPattern/m_monitorPattern
        Mon = 3,

        // Always the closed vent pattern.
        Foc = 4,

        // Always the same as DirectionalPattern/m_directionalPattern with eta smoothing.
        DirEta = 5
    }
}
