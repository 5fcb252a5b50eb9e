namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// None is the zero value, so an unset field means directionality is off.
    /// </summary>
    public enum DirectionalityAlgorithmType
    {
        // Spatial Directionality off
        None = 0,

        // Intelligent Adaptivity Directionality
        Iad = 1,

        // Fixed Pattern Directionality
        Fdpr = 2
    }
}
