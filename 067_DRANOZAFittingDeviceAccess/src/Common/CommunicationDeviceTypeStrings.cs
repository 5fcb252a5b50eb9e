/*
 * String constants naming each kind of communication device.
 */
namespace DRANOZA.Fitting.DeviceAccess.Common;

public static class CommunicationDeviceTypeStrings
{
    public const string Hipro = "Hipro";

    /// <summary>
    /// This is built from Hipro, so its value is "Hipro:0" and it follows any change to Hipro.
    /// </summary>
    public const string HiproUSB = $"{Hipro}:0";

    public const string NoahLink = "NoahLink";

    public const string SpeedLink = "SpeedLink:0";

    public const string FittingDongle = "FittingDongle:0";

    public const string WebLink = "WebLink:0";
}
