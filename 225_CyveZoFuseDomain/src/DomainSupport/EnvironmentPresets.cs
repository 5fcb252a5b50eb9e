namespace CyveZo.Fuse.Domain.DomainSupport
{
    /// <summary>
    /// Preset indices of the programs an age group's defaults fill (slots 0 to 6) that always hold
    /// an environment: the wireless streaming program (TV, radio, PC) and the Bluetooth phone
    /// program used in the car.
    /// </summary>
    public enum EnvironmentPresets : short
    {
        WirelessStreaming = 5,
        InCar = 6
    }
}
