using System.ComponentModel;

namespace DRANOZA.Fitting.DeviceAccess.Common;

/// <summary>
/// Values are powers of two from Hipro upward, apart from NotSet; Description holds a numeric code,
/// not display text.
/// </summary>
public enum CommunicationDeviceTypes
{
    /// <summary>
    /// Negative so it never collides with a real device value.
    /// </summary>
    NotSet = -1,

    /// <summary>
    /// Hipro
    /// </summary>
    [Description("828")]
    Hipro = 0,

    /// <summary>
    /// NoahLink
    /// </summary>
    [Description("829")]
    NoahLink = 1,

    /// <summary>
    /// Speed Link
    /// </summary>
    [Description("830")]
    SpeedLink = 2,

    /// <summary>
    /// Fitting Dongle
    /// </summary>
    [Description("9022")]
    FittingDongle = 4,

    /// <summary>
    /// WebLink
    /// </summary>
    [Description("10337")]
    WebLink = 8,
}
