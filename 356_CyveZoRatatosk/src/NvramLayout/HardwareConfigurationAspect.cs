namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Which part of the internal hardware data an item holds: the hardware initialisation
    /// configuration or the hybrid test (calibration) values.
    /// </summary>
    public enum HardwareConfigurationAspect
    {
        Configuration,
        Calibration
    }
}
