/*
 * Lists session, publisher, subscriber and device error kinds, each tagged through a
 * DescriptionAttribute with a numeric code string. Several kinds share one code, so a code alone
 * does not identify the kind. The enum is marked Obsolete, so every use of it is flagged.
 */
using System;
using System.ComponentModel;

namespace CyveZo.XPlatform.OpenTok.Signals;

/// <summary>
/// To get full Documenation see: https://tokbox.com/developer/guides/handling-errors/
/// </summary>
[Obsolete("Removing .net version and using native javascript version")]
public enum GNErrorCode
{
    /// <summary>
    /// Description strings are separate from the enum's own values, which run implicitly from 0
    /// here to 33 for NoMessagingServer; inserting a member shifts every later value.
    /// </summary>
    [Description("10401")]
    AuthorizationFailure,
    [Description("10402")]
    CameraFailed,
    [Description("10402")]
    ConnectionDropped,
    [Description("10402")]
    ConnectionFailed,
    [Description("10402")]
    ConnectionRefused,
    [Description("10402")]
    ConnectionTimedOut,
    [Description("10403")]
    InvalidSessionId,
    [Description("10403")]
    PublisherTimeout,
    [Description("10403")]
    PublisherUnableToPublish,
    [Description("10403")]
    PublisherUnexpectedPeerConnectionDisconnection,
    [Description("10403")]
    PublisherWebRTCError,
    [Description("10403")]
    SessionConnectionTimeout,
    [Description("10403")]
    SessionDisconnected,
    [Description("10403")]
    SessionInternalError,
    [Description("10403")]
    SessionIllegalState,
    [Description("10403")]
    SessionInvalidSignalType,
    [Description("10403")]
    SessionNullOrInvalidParameter,
    [Description("10403")]
    SessionPublisherNotFound,
    [Description("10403")]
    SessionSignalDataTooLong,
    [Description("10403")]
    SessionSignalTypeTooLong,
    [Description("10403")]
    SessionStateFailed,
    [Description("10403")]
    SessionSubscriberNotFound,
    [Description("10403")]
    SessionUnexpectedGetSessionInfoResponse,
    /// <summary>
    /// Code strings are not declared in ascending order: 10406 comes before 10405, and 10404
    /// appears only on the last member.
    /// </summary>
    [Description("10406")]
    SubscriberServerCannotFindStream,
    [Description("10406")]
    SubscriberStreamLimitExceeded,
    [Description("10406")]
    SubscriberWebRTCError,
    [Description("10405")]
    PublisherCameraAccessDenied,
    [Description("10405")]
    PublisherCannotAccessCamera,
    /// <summary>
    /// UnknownError and the two unknown instance kinds share one code, so they can't be told apart
    /// by it.
    /// </summary>
    [Description("10407")]
    UnknownError,
    [Description("10407")]
    UnknownPublisherInstance,
    [Description("10407")]
    UnknownSubscriberInstance,
    [Description("10408")]
    VideoCaptureFailed,
    [Description("10408")]
    VideoRenderFailed,
    [Description("10404")]
    NoMessagingServer,
}
