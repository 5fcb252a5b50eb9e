/*
 * Maps OpenTok error codes to numeric string-resource IDs that callers can look up as display
 * text. There is one extension method for each failing operation: publisher init, connect,
 * publish, subscribe and signal. Each one matches its listed codes and returns null for any other
 * value, so callers must handle a missing ID. A final overload matches a raw error name and always
 * returns an ID. Several codes share one ID, so the same text appears for different failures.
 */
using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.TeleAudiology.Common;

public static class OpenTokErrorStringIdMapExtension
{
    /// <summary>
    /// The IDs are private string constants. Changing one value changes the text for every code
    /// mapped to it, for example all three connect codes that yield SessionError.
    /// </summary>
    private static class RunTimeStringIDs
    {
        public const string CameraMicError = "10630";

        public const string SessionError = "10631";

        public const string VideoError = "10632";

        public const string InternetConnection = "10633";

        public const string CameraMicDisabledError = "10634";

        public const string GenericError = "10635";

        public const string GenericError2 = "10636";
    }

    /// <summary>
    /// Only three publisher-init codes have an ID. Any other enum value, including an undefined
    /// cast integer, falls to the discard and returns null.
    /// </summary>
    public static string? GetOpenTokInitPublisherExceptionNameStringId(this OpenTokInitPublisherExceptionName exceptionName) =>
        exceptionName switch
        {
            OpenTokInitPublisherExceptionName.OT_INVALID_PARAMETER
                => RunTimeStringIDs.VideoError,
            OpenTokInitPublisherExceptionName.OT_NO_DEVICES_FOUND => RunTimeStringIDs.InternetConnection,
            OpenTokInitPublisherExceptionName.OT_HARDWARE_UNAVAILABLE => RunTimeStringIDs.CameraMicDisabledError,
            _ => null,
        };

    /// <summary>
    /// Three codes collapse into one ID. For example, OT_NOT_CONNECTED gives "10631" and
    /// OT_CONNECT_FAILED gives "10633", while any unlisted code gives null.
    /// </summary>
    public static string? GetOpenTokConnectExceptionNameStringId(this OpenTokConnectExceptionName exceptionName) =>
        exceptionName switch
        {
            OpenTokConnectExceptionName.OT_INVALID_SESSION_ID or
            OpenTokConnectExceptionName.OT_NOT_CONNECTED or
            OpenTokConnectExceptionName.OT_INVALID_PARAMETER => RunTimeStringIDs.SessionError,
            OpenTokConnectExceptionName.OT_AUTHENTICATION_ERROR => RunTimeStringIDs.GenericError,
            OpenTokConnectExceptionName.OT_CONNECT_FAILED => RunTimeStringIDs.InternetConnection,
            _ => null,
        };

    public static string? GetOpenTokPublishExceptionNameStringId(this OpenTokPublishExceptionName exceptionName)
    {
        // A publish timeout is the only case that yields CameraMicError. OT_NOT_CONNECTED maps to
        // SessionError here too, the same ID the connect mapping gives it.
        return exceptionName switch
        {
            OpenTokPublishExceptionName.OT_NOT_CONNECTED or
            OpenTokPublishExceptionName.OT_PERMISSION_DENIED
                => RunTimeStringIDs.SessionError,
            OpenTokPublishExceptionName.OT_NO_DEVICES_FOUND
                => RunTimeStringIDs.VideoError,
            OpenTokPublishExceptionName.OT_TIMEOUT
                => RunTimeStringIDs.CameraMicError,
            _ => null,
        };
    }

    public static string? GetOpenTokSubscribeExceptionNameStringId(this OpenTokSubscribeExceptionName exceptionName)
    {
        // Disconnection and a missing stream share InternetConnection, while not-connected and a
        // media network error share VideoError. Anything else gives null.
        return exceptionName switch
        {
            OpenTokSubscribeExceptionName.OT_DISCONNECTED or
            OpenTokSubscribeExceptionName.OT_STREAM_NOT_FOUND
                => RunTimeStringIDs.InternetConnection,
            OpenTokSubscribeExceptionName.OT_NOT_CONNECTED or
            OpenTokSubscribeExceptionName.OT_MEDIA_ERR_NETWORK
                => RunTimeStringIDs.VideoError,
            _ => null,
        };
    }

    /// <summary>
    /// Only an invalid signal parameter has an ID, and every other signal code returns null.
    /// </summary>
    public static string? GetOpenTokSignalExceptionNameStringId(
        this OpenTokSignalExceptionName exceptionName) =>
        exceptionName switch
        {
            OpenTokSignalExceptionName.OT_INVALID_PARAMETER => RunTimeStringIDs.InternetConnection,
            _ => null,
        };

    /// <summary>
    /// Unlike the enum overloads, this one never returns null. The exact, case-sensitive name
    /// "GetUserMedia" gives VideoError. Any other string, and also a null receiver because the
    /// discard pattern matches null, gives GenericError2.
    /// </summary>
    public static string? GetOpenTokExceptionNameStringId(
        this string exceptionName) =>
        exceptionName switch
        {
            "GetUserMedia" => RunTimeStringIDs.VideoError,
            _ => RunTimeStringIDs.GenericError2,
        };
}
