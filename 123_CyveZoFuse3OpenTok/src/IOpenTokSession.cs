/*
 * Contract for the OpenTok session in an embedded browser. Its six methods return a
 * JavascriptResponse, and none has a *Completed event. Outcomes are named as session, connection,
 * archive, signal and stream events, with four *Exception events for connect, publish, signal and
 * subscribe.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.OpenTok
{
    public interface IOpenTokSession : IWebBrowserBase
    {
        event OpenTokEventHandler Connecting;
        /// <summary>
        /// Publishing through Unsubscribing are plain EventHandler events with no OpenTok payload,
        /// unlike the rest.
        /// </summary>
        event EventHandler Publishing;
        event EventHandler Subscribing;
        event EventHandler Signaling;
        event EventHandler Unpublishing;
        event EventHandler Unsubscribing;
        event OpenTokEventHandler ArchiveStarted;
        event OpenTokEventHandler ArchiveStopped;
        event OpenTokConnectionEventHandler ConnectionCreated;
        event OpenTokConnectionEventHandler ConnectionDetroyed;
        event OpenTokEventHandler SessionConnected;
        event OpenTokEventHandler SessionDisconnected;
        event OpenTokEventHandler SessionReconnected;
        event OpenTokEventHandler SessionReconnecting;
        event OpenTokSignalEventHandler SignalReceived;
        event OpenTokStreamEventHandler StreamCreated;
        event OpenTokStreamEventHandler StreamDestroyed;
        event OpenTokStreamPropertyChangedEventHandler StreamPropertyChanged;

        event OpenTokConnectExceptionEventHandler ConnectException;
        event OpenTokPublishExceptionEventHandler PublishException;
        event OpenTokSignalExceptionEventHandler SignalException;
        event OpenTokSubscribeExceptionEventHandler SubscribeException;

        /// <summary>
        /// Only the token is passed here; the key and session id are parameters of
        /// IOpenTok.InitSessionAsync.
        /// </summary>
        Task<JavascriptResponse> ConnectAsync(string token);
        Task<JavascriptResponse> DisconnectAsync();
        Task<JavascriptResponse> PublishAsync();
        Task<JavascriptResponse> SignalAsync(OpenTokSignal openTokSignal);
        Task<JavascriptResponse> UnpublishAsync();
        Task<JavascriptResponse> UnsubscribeAsync();

    }
}
