/*
 * Lets .NET code drive an OpenTok video session running as JavaScript in an embedded CefSharp
 * browser, and receive the session's results and events back from that browser. The async methods
 * call JavaScript functions reached through a fixed global object path. The JavaScript side calls
 * the public callback methods on this instance with JSON strings. Those strings are deserialized
 * into event-args types and raised as .NET events, and every callback also writes a log line. Each
 * callback deserializes only when a matching event has a handler.
 */
using System.Diagnostics.CodeAnalysis;
using CefSharp;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;

namespace CyveZo.Fuse3.OpenTok;

[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "Cefsharp, does not like function to be static.")]
public class OpenTokSession: WebBrowserBase, IOpenTokSession
{
    #region Constants ------------------

    /// <summary>
    /// Prefix for every JavaScript function name below. For example, "connect" becomes
    /// "window.teleAudiology.openTokSession.connect", so all calls go to one object that the page
    /// must define.
    /// </summary>
    private const string OBJECT_LOCATION = "window.teleAudiology.openTokSession.";

    #endregion Constants ---------------

    #region JavaScript function-call patterns ------------------

    private static readonly string ConnectFunction = OBJECT_LOCATION + "connect";
    private static readonly string DisconnectFunction = OBJECT_LOCATION + "disconnect";
    private static readonly string PublishFunction = OBJECT_LOCATION + "publish";
    private static readonly string SignalFunction = OBJECT_LOCATION + "signal";
    private static readonly string UnpublishFunction = OBJECT_LOCATION + "unpublish";
    private static readonly string UnsubscribeFunction = OBJECT_LOCATION + "unsubscribe";

    #endregion JavaScript function-call patterns ---------------

    #region Events triggered by local methods ------------------

    /// <summary>
    /// Raised from the result callbacks once JavaScript reports that the matching request
    /// succeeded. The *Exception events below are raised instead when it reports an error.
    /// </summary>
    public event OpenTokEventHandler Connecting;
    public event EventHandler Publishing;
    public event EventHandler Subscribing;
    public event EventHandler Signaling;
    public event EventHandler Unpublishing;
    public event EventHandler Unsubscribing;

    #endregion Events triggered by local methods ---------------

    #region Events triggered by OpenTok callback methods ------------------
    /// <summary>
    /// Raised when JavaScript forwards an OpenTok session event to a callback method below. The
    /// args come from the event's JSON.
    /// </summary>
    public event OpenTokEventHandler ArchiveStarted;
    public event OpenTokEventHandler ArchiveStopped;
    public event OpenTokConnectionEventHandler ConnectionCreated;
    public event OpenTokConnectionEventHandler ConnectionDetroyed;
    public event OpenTokEventHandler SessionConnected;
    public event OpenTokEventHandler SessionReconnected;
    public event OpenTokEventHandler SessionReconnecting;
    public event OpenTokEventHandler SessionDisconnected;
    public event OpenTokSignalEventHandler SignalReceived;
    public event OpenTokStreamEventHandler StreamCreated;
    public event OpenTokStreamEventHandler StreamDestroyed;
    public event OpenTokStreamPropertyChangedEventHandler StreamPropertyChanged;
    #endregion Events triggered by OpenTok callback methods ---------------

    #region Events triggered by JavaScript ------------------

    public event OpenTokConnectExceptionEventHandler ConnectException;
    public event OpenTokPublishExceptionEventHandler PublishException;
    public event OpenTokSignalExceptionEventHandler SignalException;
    public event OpenTokSubscribeExceptionEventHandler SubscribeException;
    #endregion Events triggered by JavaScript ---------------

    public OpenTokSession(ICyveZoLogger logger):base(logger)
    {
    }

    #region Methods

    #region Settings ------------------

    /// <summary>
    /// The token is passed as the only argument to the JavaScript connect function. The returned
    /// task completes with the JavaScript call's response, not with the later ConnectCallback
    /// result.
    /// </summary>
    public Task<JavascriptResponse> ConnectAsync(string token)
    {
        return CallJavaScript(ConnectFunction, args: token);
    }

    #endregion Settings ------------------

    #region Utility ------------------

    /// <summary>
    /// Disconnect, publish, unpublish and unsubscribe take no arguments. Their outcomes come back
    /// later through the matching callbacks.
    /// </summary>
    public Task<JavascriptResponse> DisconnectAsync()
    {
        return CallJavaScript(DisconnectFunction);
    }

    public Task<JavascriptResponse> PublishAsync()
    {
        return CallJavaScript(PublishFunction);
    }

    public Task<JavascriptResponse> SignalAsync(OpenTokSignal openTokSignal)
    {
        // The signal is turned into a JSON string first, so the JavaScript function receives one
        // string argument rather than a .NET object.
        return CallJavaScript(SignalFunction, args: OpenTokJsonSettings.SafeSerializeOpenTokObject(openTokSignal));
    }

    public Task<JavascriptResponse> UnpublishAsync()
    {
        return CallJavaScript(UnpublishFunction);
    }

    public Task<JavascriptResponse> UnsubscribeAsync()
    {
        return CallJavaScript(UnsubscribeFunction);
    }

    #endregion Utility ------------------

    #region Call backs ------------------

    /// <summary>
    /// The JavaScript connect function calls this with its error value. If the text deserializes
    /// into exception args, ConnectException is raised. Otherwise Connecting is raised.
    /// Deserialization is skipped entirely when neither event has a handler.
    /// </summary>
    public void ConnectCallback(string error)
    {
        //Null or "null" means OK
        if (Connecting != null || ConnectException != null)
        {
            var exceptionArgs = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokConnectExceptionEventArgs>(error);
            if (exceptionArgs != null)
                ConnectException?.Invoke(this, exceptionArgs);
            else
                Connecting?.Invoke(this, exceptionArgs);
        }

        // The log line shows the error text, unless the value is null or the literal string
        // "null", which both count as success.
        Log(error != null && error != "null" ? $"{nameof(error)}: {error}" : "Connecting" );
    }

    /// <summary>
    /// Works the same way as ConnectCallback, but on success Publishing receives empty EventArgs
    /// instead of the deserialized value.
    /// </summary>
    public void PublishCallback(string error)
    {
        //Null or "null" means OK
        if (Publishing != null || PublishException != null)
        {
            var exceptionArgs = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokPublishExceptionEventArgs>(error);
            if (exceptionArgs != null)
                PublishException?.Invoke(this, exceptionArgs);
            else
                Publishing?.Invoke(this, new EventArgs());
        }

        Log(error != null && error != "null" ? $"{nameof(error)}: {error}" : "Publishing");
    }

    /// <summary>
    /// Errors go to SignalException. Otherwise Signaling is raised with empty EventArgs. Only the
    /// outcome of sending is reported here; incoming signals arrive through SignalReceivedCallback.
    /// </summary>
    public void SignalCallback(string error)
    {
        if (Signaling != null || SignalException != null)
        {
            var exceptionArgs = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokSignalExceptionEventArgs>(error);
            if (exceptionArgs != null)
                SignalException?.Invoke(this, exceptionArgs);
            else
                Signaling?.Invoke(this, new EventArgs());
        }
        Log(error != null && error != "null" ? $"{nameof(error)}: {error}" : "Signaling");
    }

    /// <summary>
    /// No subscribe method exists on this class, so this result comes only from subscriptions made
    /// on the JavaScript side.
    /// </summary>
    public void SubscribeCallback(string error)
    {
        if (Subscribing != null || SubscribeException != null)
        {
            var exceptionArgs = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokSubscribeExceptionEventArgs>(error);
            if (exceptionArgs != null)
                SubscribeException?.Invoke(this, exceptionArgs);
            else
                Subscribing?.Invoke(this, new EventArgs());
        }

        Log(error != null && error != "null" ? $"{nameof(error)}: {error}" : "Subscribed");
    }

    /// <summary>
    /// Takes no argument, so there is no error path. Unpublishing is always raised, then the log
    /// line is written.
    /// </summary>
    public void UnpublishCallback()
    {
        Unpublishing?.Invoke(this, new EventArgs());
        Log("Unpublishing");
    }

    /// <summary>
    /// Like UnpublishCallback, this has no error path: Unsubscribing is always raised, then logged.
    /// </summary>
    public void UnsubscribeCallback()
    {
        Unsubscribing?.Invoke(this, new EventArgs());
        Log("Unsubscribing");
    }

    #endregion Call backs ------------------

    #endregion Methods


    #region Callback methods (callable from JavaScript) ------------------

    /// <summary>
    /// Same pattern for all event callbacks in this region: deserialize the JSON only when a
    /// handler exists, raise the event with the result, then log the raw string. The log line is
    /// written even when nobody is subscribed.
    /// </summary>
    public void ArchiveStartedCallback(string eventt)
    {
        if (ArchiveStarted != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
            ArchiveStarted?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void ArchiveStoppedCallback(string eventt)
    {
        if (ArchiveStopped != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
            ArchiveStopped?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void ConnectionCreatedCallback(string eventt)
    {
        if (ConnectionCreated != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokConnectionEventArgs>(eventt);
            ConnectionCreated?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    /// <summary>
    /// Raises ConnectionDetroyed, the event name exactly as declared above.
    /// </summary>
    public void ConnectionDestroyedCallback(string eventt)
    {
        if (ConnectionDetroyed != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokConnectionEventArgs>(eventt);
            ConnectionDetroyed?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void SessionConnectedCallback(string eventt)
    {
        if (SessionConnected != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
            SessionConnected?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void SessionReconnectedCallback(string eventt)
    {
        if (SessionReconnected != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
            SessionReconnected?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void SessionReconnectingCallback(string eventt)
    {
        if (SessionReconnecting != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
            SessionReconnecting?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void SessionDisconnectedCallback(string eventt)
    {
        if (SessionDisconnected != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
            SessionDisconnected?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    /// <summary>
    /// Unlike the other event callbacks, this logs before raising the event. So the received text
    /// is recorded even if a handler throws.
    /// </summary>
    public void SignalReceivedCallback(string eventt)
    {
        Log($"SignalReceived {nameof(eventt)}: {eventt}");

        if (SignalReceived != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokSignalEventArgs>(eventt);
            SignalReceived?.Invoke(this, obj);
        }
    }

    /// <summary>
    /// Stream created, destroyed and property-changed callbacks use OpenTokStreamEventArgs or
    /// OpenTokStreamPropertyChangedEventArgs, so handlers get stream details rather than the plain
    /// OpenTokEventArgs.
    /// </summary>
    public void StreamCreatedCallback(string eventt)
    {
        if (StreamCreated != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamEventArgs>(eventt);
            StreamCreated?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void StreamDestroyedCallback(string eventt)
    {
        if (StreamDestroyed != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamEventArgs>(eventt);
            StreamDestroyed?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    public void StreamPropertyChangedCallback(string eventt)
    {
        if (StreamPropertyChanged != null)
        {
            var obj = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamPropertyChangedEventArgs>(eventt);
            StreamPropertyChanged?.Invoke(this, obj);
        }

        Log($"{nameof(eventt)}: {eventt}");
    }

    #endregion Callback methods (callable from JavaScript) ---------------

    /// <summary>
    /// Returns this instance as the object the base class binds. That is why the public callback
    /// methods above must stay instance members.
    /// </summary>
    protected override object ObjectToBind()
    {
        return this;
    }

    /// <summary>
    /// Supplies the single name, "OpenTokSessionBindingObject", that the base class resolves for
    /// this binding.
    /// </summary>
    protected override IList<string> ResolveObjects()
    {
        return new List<string> { "OpenTokSessionBindingObject" };
    }
}
