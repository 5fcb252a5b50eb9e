/*
 * Enumerations for option and event values exchanged as JSON, each using
 * StringNullableEnumConverter. Each EnumMember value is the text written out. Reading matches
 * member names while ignoring case, which works because the names differ from those values only in
 * case, except Undefinded. Every enum ends with Undefinded, the fallback the converter picks for
 * unmatched input on a non-nullable target. OpenTokFrameRate is plain int constants with no
 * converter.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Fuse3.OpenTok.Common
{
    /// <summary>
    /// Member order sets the implicit integer values (Auto 0, Off 1, Undefinded 2), which the
    /// converter also accepts as JSON numbers, so inserting a member changes what each number
    /// means.
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokArchiveStatusDisplayMode
    {
        [EnumMember(Value = "auto")]
        Auto,

        [EnumMember(Value = "off")]
        Off,

        /// <summary>
        /// Written as "Undefined", which matches no member name on reading; a non-nullable target
        /// still lands here through the converter's fallback, while a nullable one gets null.
        /// </summary>
        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokAudioBlockedDisplayMode
    {
        [EnumMember(Value = "auto")]
        Auto,

        [EnumMember(Value = "off")]
        Off,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokAudioLevelDisplayMode
    {
        [EnumMember(Value = "auto")]
        Auto,

        [EnumMember(Value = "off")]
        Off,

        [EnumMember(Value = "on")]
        On,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokButtonDisplayMode
    {
        [EnumMember(Value = "auto")]
        Auto,

        [EnumMember(Value = "off")]
        Off,

        [EnumMember(Value = "on")]
        On,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    /// <summary>
    /// Values are upper case in JSON; reading "h264" still yields H264 because the comparison
    /// ignores case.
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokCodecValue
    {
        [EnumMember(Value = "H264")]
        H264,

        [EnumMember(Value = "VP8")]
        VP8,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    /// <summary>
    /// Names equal the codes exactly, so these read and write unchanged; any other code becomes
    /// Undefinded on a non-nullable property.
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokConnectExceptionName
    {
        [EnumMember(Value = "OT_AUTHENTICATION_ERROR")]
        OT_AUTHENTICATION_ERROR,

        [EnumMember(Value = "OT_BADLY_FORMED_RESPONSE")]
        OT_BADLY_FORMED_RESPONSE,

        [EnumMember(Value = "OT_CONNECT_FAILED")]
        OT_CONNECT_FAILED,

        [EnumMember(Value = "OT_CONNECTION_LIMIT_EXCEEDED")]
        OT_CONNECTION_LIMIT_EXCEEDED,

        [EnumMember(Value = "OT_EMPTY_RESPONSE_BODY")]
        OT_EMPTY_RESPONSE_BODY,

        [EnumMember(Value = "OT_INVALID_SESSION_ID")]
        OT_INVALID_SESSION_ID,

        [EnumMember(Value = "OT_INVALID_PARAMETER")]
        OT_INVALID_PARAMETER,

        [EnumMember(Value = "OT_NOT_CONNECTED")]
        OT_NOT_CONNECTED,

        [EnumMember(Value = "OT_TERMS_OF_SERVICE_FAILURE")]
        OT_TERMS_OF_SERVICE_FAILURE,

        [EnumMember(Value = "OT_INVALID_HTTP_STATUS")]
        OT_INVALID_HTTP_STATUS,

        [EnumMember(Value = "OT_XDOMAIN_OR_PARSING_ERROR")]
        OT_XDOMAIN_OR_PARSING_ERROR,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    /// <summary>
    /// Reading "videoinput" or "VIDEOINPUT" gives VideoInput; "video_input" matches nothing and
    /// falls back.
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokDeviceKind
    {
        [EnumMember(Value = "audioInput")]
        AudioInput,

        [EnumMember(Value = "videoInput")]
        VideoInput,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokEventReason
    {
        [EnumMember(Value = "unpublished")]
        Unpublished,

        [EnumMember(Value = "reset")]
        Reset,

        [EnumMember(Value = "clientDisconnected")]
        ClientDisconnected,

        [EnumMember(Value = "forceDisconnected")]
        ForceDisconnected,

        [EnumMember(Value = "forceUnpublished")]
        ForceUnpublished,

        [EnumMember(Value = "mediaStopped")]
        MediaStopped,

        [EnumMember(Value = "networkDisconnected")]
        NetworkDisconnected,

        [EnumMember(Value = "publishVideo")]
        PublishVideo,

        [EnumMember(Value = "quality")]
        Quality,

        [EnumMember(Value = "subscribeToVideo")]
        SubscribeToVideo,

        [EnumMember(Value = "codecNotSupported")]
        CodecNotSupported,

        [EnumMember(Value = "codecChanged")]
        CodecChanged,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    /// <summary>
    /// With integer input, 0 to 4 map to User through Undefinded in declaration order; 5 or more is
    /// not defined and falls back.
    /// </summary>
    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokFacingMode
    {
        [EnumMember(Value = "user")]
        User,

        [EnumMember(Value = "environment")]
        Environment,

        [EnumMember(Value = "left")]
        Left,

        [EnumMember(Value = "right")]
        Right,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    [JsonConverter(typeof(StringNullableEnumConverter))]
    public enum OpenTokFitMode
    {
        [EnumMember(Value = "cover")]
        Cover,

        [EnumMember(Value = "contain")]
        Contain,

        [EnumMember(Value = "Undefined")]
        Undefinded
    }

    /// <summary>
    /// Plain int constants rather than an enum, so no converter applies; their type fits the int
    /// taken by SetPreferredFrameRateAsync on IOpenTokSubscriber.
    /// </summary>
    public static class OpenTokFrameRate
    {
        public const int Thirty_30 = 30;
        public const int Fifteen_15 = 15;
        public const int Seven_7 = 7;
        public const int One_1 = 1;
    }


}
