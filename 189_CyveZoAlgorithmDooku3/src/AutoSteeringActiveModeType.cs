namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// In the shown setups, Fixed always pairs with a static pattern, and Adaptive pairs with
    /// FixedPatternType.Adaptive.
    /// </summary>
    public enum AutoSteeringActiveModeType
    {
        // Do not use Automatic steering from fitting mode or manual control that uses the experimental DLL.
        Off = 0,

        // Select the autosteering enum value (do not use this for FittingModeType since it does not have a value for autosteering)
        Fixed = 1,

        // Allow omni/multi to control the state.
        Adaptive = 2
    }
}
