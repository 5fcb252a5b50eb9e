/*
 * Models the fixed set of fitting communication interfaces as five shared instances, each keyed by
 * a device id string. The constructor is private, so the static properties are the only instances.
 * FromDeviceId maps an id string back to one of them, and it accepts the bare "Hipro" as an alias
 * of "Hipro:0". Version, IsConnected and the other settable flags live on these shared instances,
 * so a change made through one holder is seen by every other holder.
 */
using System.Diagnostics;

namespace DRANOZA.Fitting.Core.Interfaces.Models;

[DebuggerDisplay("{DebuggerDisplay()}")]
public class CommunicationInterface
{
    public static CommunicationInterface HiproUSB { get; } = new CommunicationInterface("Hipro:0");
    public static CommunicationInterface NoahLink { get; } = new CommunicationInterface("NoahLink");
    public static CommunicationInterface SpeedLink { get; } = new CommunicationInterface("SpeedLink:0");
    public static CommunicationInterface NoahLinkWireless { get; } = new CommunicationInterface("FittingDongle:0");
    public static CommunicationInterface WebLink { get; } = new CommunicationInterface("WebLink:0");

    public Version Version { get; set; } = default!;
    public string DeviceId { get; private set; } = string.Empty;
    public bool IsConnected { get; set; }
    public bool IsVersionSupported { get; set; }

    /// <summary>
    /// Defaults to true, so every interface counts as registered until something clears the flag.
    /// </summary>
    public bool IsRegistered { get; set; } = true;

    private CommunicationInterface(string deviceId)
    {
        DeviceId = deviceId;
    }

    /// <summary>
    /// A new list is built on each call, but its items are the shared instances. The order is
    /// fixed, with NoahLinkWireless first and WebLink last.
    /// </summary>
    public static List<CommunicationInterface> List()
    {
        return new List<CommunicationInterface>
        {
            NoahLinkWireless,
            SpeedLink,
            NoahLink,
            HiproUSB,
            WebLink
        };
    }

    /// <summary>
    /// Any id not listed here, including null or an empty string, throws an ArgumentException.
    /// </summary>
    public static CommunicationInterface FromDeviceId(string deviceId)
    {
        return deviceId switch
        {
            "Hipro" => HiproUSB,
            "Hipro:0" => HiproUSB,
            "NoahLink" => NoahLink,
            "SpeedLink:0" => SpeedLink,
            "FittingDongle:0" => NoahLinkWireless,
            "WebLink:0" => WebLink,
            _ => throw new ArgumentException("Invalid device id", nameof(deviceId))
        };
    }

    private string DebuggerDisplay()
    {
        var name = DeviceId switch
        {
            "Hipro" => "Hi-Pro USB",
            "Hipro:0" => "Hi-Pro USB",
            "NoahLink" => "NoahLink",
            "SpeedLink:0" => "SpeedLink",
            "FittingDongle:0" => "NoahLink Wireless",
            "WebLink:0" => "WebLink",
            _ => DeviceId
        };

        return $"{name}{(Version != null ? $"{this.Version} " : string.Empty)} {(IsConnected ? "plugged in" : "unplugged")}";
    }

    /// <summary>
    /// Only the FittingDongle and WebLink ids count as wireless. Every other id is reported as
    /// wired, including an id not in the known set.
    /// </summary>
    public bool IsWired() =>
        DeviceId switch
        {
            "FittingDongle:0" => false,
            "WebLink:0" => false,
            _ => true
        };
}
