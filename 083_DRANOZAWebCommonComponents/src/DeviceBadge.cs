namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// A badge shown beside a device: its icon class and the localisation id of its title. Equal only
/// when both Icon and Title match.
/// </summary>
public record struct DeviceBadge(string Icon, string Title)
{
    /// <summary>
    /// The badge names ProductExtensions.GenerateBadges passes to its extra condition.
    /// </summary>
    public enum Display
    {
        CrosTransmitter,
        OTC,
        Flex,
        Callano,
        DedicatedBimodal,
        BAHA,
    }
}
