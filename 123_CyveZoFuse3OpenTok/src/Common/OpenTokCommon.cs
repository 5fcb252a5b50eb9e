namespace CyveZo.Fuse3.OpenTok.Common;

/// <summary>
/// Shared constants and helpers for the OpenTok bindings: the Unix epoch used to turn stat
/// timestamps into DateTime values, and cleanup of device labels.
/// </summary>
public static class OpenTokCommon
{
    /// <summary>
    /// The epoch DateTime where timestamps are based on.
    /// </summary>
    public static readonly DateTime EpochDateTime = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Matches a parenthesised pair of two four-character alphanumeric groups joined by a colon,
    /// for example "(046d:0825)". The parentheses sit in character classes so they are matched
    /// literally.
    /// </summary>
    public static readonly string OpenTokDeviceIdVidAndPidRegex = "[(][a-zA-Z0-9]{4}:[a-zA-Z0-9]{4}[)]";

    /// <summary>
    /// Removes Vid and Pid with regex from device label.
    /// </summary>
    /// <param name="label"></param>
    /// <returns></returns>
    public static string GetLabelWithRemovedVidAndPid(string label)
    {
        // Every match is removed, not only the last one. Trim then drops the space that was left
        // in front of the removed group, so "Camera (046d:0825)" becomes "Camera". A null label
        // throws ArgumentNullException from Regex.Replace.
        return System.Text.RegularExpressions.Regex.Replace(label, OpenTokDeviceIdVidAndPidRegex, string.Empty).Trim();
    }
}
