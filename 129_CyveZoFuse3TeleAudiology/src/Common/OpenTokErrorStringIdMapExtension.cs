using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.TeleAudiology.Common;

/// <summary>
/// Maps video-service exception names to localized runtime string ids; a null result means the name
/// has no dedicated message.
/// </summary>
public static class OpenTokErrorStringIdMapExtension
{
    /// <summary>
    /// Ids are looked up as localized strings, so changing a value changes which text the user
    /// sees.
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
    /// Several publisher-init failures share one id, so the user sees the same message for each;
    /// unlisted names return null.
    /// </summary>
    public static string? GetOpenTokInitPublisherExceptionNameStringId(this OpenTokInitPublisherExceptionName exceptionName) =>
        exceptionName switch
        {
            OpenTokInitPublisherExceptionName.CannotInitiatePublisherWithoutSession or
            OpenTokInitPublisherExceptionName.UnknownErrorWhenInitializingWithVideo
                => RunTimeStringIDs.CameraMicError,
            OpenTokInitPublisherExceptionName.CameraNotAllowed => RunTimeStringIDs.SessionError,
            OpenTokInitPublisherExceptionName.InvalidJson or
            OpenTokInitPublisherExceptionName.InvalidDeviceName or
            OpenTokInitPublisherExceptionName.InvalidString or
            OpenTokInitPublisherExceptionName.AlreadyInSession
                => RunTimeStringIDs.VideoError,
            OpenTokInitPublisherExceptionName.CameraNotFound => RunTimeStringIDs.InternetConnection,
            OpenTokInitPublisherExceptionName.HardwareUnavailable => RunTimeStringIDs.CameraMicDisabledError,
            _ => null,
        };

    /// <summary>
    /// Most connect failures collapse to the session message; timeouts and runtime errors show the
    /// connection message instead.
    /// </summary>
    public static string? GetOpenTokConnectExceptionNameStringId(this OpenTokConnectExceptionName exceptionName) =>
        exceptionName switch
        {
            OpenTokConnectExceptionName.NoSessionId or
            OpenTokConnectExceptionName.NoToken or
            OpenTokConnectExceptionName.InvalidSession or
            OpenTokConnectExceptionName.NotConnected or
            OpenTokConnectExceptionName.ConnectionBlocked or
            OpenTokConnectExceptionName.InvalidJson or
            OpenTokConnectExceptionName.RtcStatsReportCallbackAlreadyExist or
            OpenTokConnectExceptionName.AlreadyInSession => RunTimeStringIDs.SessionError,
            OpenTokConnectExceptionName.AuthenticationError => RunTimeStringIDs.GenericError,
            OpenTokConnectExceptionName.RuntimeError or
            OpenTokConnectExceptionName.ConnectionTimedOut => RunTimeStringIDs.InternetConnection,
            _ => null,
        };

    /// <summary>
    /// Publish failures group into five messages; any name not listed returns null, so callers must
    /// handle a missing id.
    /// </summary>
    public static string? GetOpenTokPublishExceptionNameStringId(this OpenTokPublishExceptionName exceptionName)
    {
        return exceptionName switch
        {
            OpenTokPublishExceptionName.CannotPublishWhileNotInSession or
            OpenTokPublishExceptionName.UnableToAttachMediaBecausePermissionsDenied
                => RunTimeStringIDs.SessionError,
            OpenTokPublishExceptionName.StreamIdNotSetGetStreamFirst or
            OpenTokPublishExceptionName.InvalidJson or
            OpenTokPublishExceptionName.SessionHasNoMediaStreams
                => RunTimeStringIDs.InternetConnection,
            OpenTokPublishExceptionName.InvalidDevice or
            OpenTokPublishExceptionName.StreamLimitExceeded or
            OpenTokPublishExceptionName.InvalidString or
            OpenTokPublishExceptionName.AlreadyInSession or
            OpenTokPublishExceptionName.RegisterScreenShareNeeded or
            OpenTokPublishExceptionName.InitializeMediaBeforePublish
                => RunTimeStringIDs.VideoError,
            OpenTokPublishExceptionName.TimeoutWhenConnecting or
            OpenTokPublishExceptionName.AlreadyPublishing
                => RunTimeStringIDs.CameraMicError,
            OpenTokPublishExceptionName.TokBoxServerTimeOutWhenConnecting or
            OpenTokPublishExceptionName.NotConnectedToTheInternet
                => RunTimeStringIDs.GenericError2,
            OpenTokPublishExceptionName.OperationNotSupportedWithScreenTokenRole => RunTimeStringIDs.CameraMicDisabledError,
            _ => null,
        };
    }

    /// <summary>
    /// Subscribe failures split between connection, session and video messages; unlisted names
    /// return null.
    /// </summary>
    public static string? GetOpenTokSubscribeExceptionNameStringId(this OpenTokSubscribeExceptionName exceptionName)
    {
        return exceptionName switch
        {
            OpenTokSubscribeExceptionName.StreamNotSet or
            OpenTokSubscribeExceptionName.StreamDisconnected or
            OpenTokSubscribeExceptionName.InvalidString or
            OpenTokSubscribeExceptionName.StreamWithThisIdDoesNotExistInTheSessionAnymore
                => RunTimeStringIDs.InternetConnection,
            OpenTokSubscribeExceptionName.InvalidJson or
            OpenTokSubscribeExceptionName.OnlySubscribeToOneStreamAtAtime or
            OpenTokSubscribeExceptionName.AlreadySubscribing
                => RunTimeStringIDs.SessionError,
            OpenTokSubscribeExceptionName.NotConnectedToTheInternet or
            OpenTokSubscribeExceptionName.WebrtcNetworkError or
            OpenTokSubscribeExceptionName.UnableToAttachMediaBecausePermissionsDenied or
            OpenTokSubscribeExceptionName.RtcStatsReportCallbackAlreadyExist
                => RunTimeStringIDs.VideoError,
            _ => null,
        };
    }

    /// <summary>
    /// Only an invalid JSON signal has a message; every other signal failure returns null.
    /// </summary>
    public static string? GetOpenTokSignalExceptionNameStringId(
        this OpenTokSignalExceptionName exceptionName) =>
        exceptionName switch
        {
            OpenTokSignalExceptionName.InvalidJson => RunTimeStringIDs.InternetConnection,
            _ => null,
        };

    /// <summary>
    /// Unlike the enum overloads, this never returns null: any name other than "GetUserMedia" falls
    /// back to GenericError2.
    /// </summary>
    public static string? GetOpenTokExceptionNameStringId(
        this string exceptionName) =>
        exceptionName switch
        {
            "GetUserMedia" => RunTimeStringIDs.VideoError,
            _ => RunTimeStringIDs.GenericError2,
        };
}
