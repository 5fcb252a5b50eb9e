/*
 * Listens on loopback UDP port 4934 for JSON notifications and republishes each one as a
 * NotificationDataReceived event. Calls must go through ListenForNotifications: it first awaits
 * Initialize, which creates the shared UdpClient once, and then starts the receive loop in the
 * background. Each datagram is decoded as ASCII, deserialized to NotificationData and passed to
 * subscribers on a background thread, not the UI thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using TargetAndResponseViewer.Support;

namespace TargetAndResponseViewer;

public class NotificationData
{
    public NotificationId NotificationId { get; set; }

    public object[] Arguments { get; set; }
}

public static class NotificationListener
{
    /// <summary>
    /// Shared by every call. It stays null if the bind in Initialize fails, and then no receive
    /// loop ever starts.
    /// </summary>
    private static UdpClient _UdpClient;

    /// <summary>
    /// Set to true when the receive loop starts. It makes a second ListenForNotifications call skip
    /// starting another loop.
    /// </summary>
    private static bool _IsListenForNotifications;

    public static event Action<NotificationData> NotificationDataReceived;

    private static Task Initialize()
    {
        Task processTask = Task.CompletedTask;

        // The socket is created only on the first call. Later calls return an already completed
        // task and leave the flag as it is.
        if (_UdpClient == null)
        {
            processTask = Task.Run(() =>
            {
                var localEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 4934);
                try
                {
                    _UdpClient = new UdpClient(localEndPoint);
                    _UdpClient.EnableBroadcast = true;
                }
                catch
                {
                    // A bind failure, such as the port already being in use, is swallowed here.
                    // The only trace it leaves is the null client.
                    _UdpClient = null;
                }

                _IsListenForNotifications = false;
            });
        }
        return processTask;
    }

    public static async Task ListenForNotifications()
    {
        await Initialize();

        // The receive loop runs until the program ends, so it is started, not awaited: the
        // caller goes on (CurvesListener then asks the viewer for a request).
        _ = Task.Run(() => { return StartListeningForNotifications(); });
    }

    private static async Task StartListeningForNotifications()
    {
        // Both conditions are needed: a missing client means nothing to receive on, and a set flag
        // means a loop is already running.
        if (_IsListenForNotifications == false && _UdpClient != null)
        {
            _IsListenForNotifications = true;

            while (_IsListenForNotifications == true)
            {
                try
                {
                    var result = await _UdpClient.ReceiveAsync().ConfigureAwait(false);
                    // The whole datagram is decoded, so a sender must not pad the buffer beyond
                    // the JSON text.
                    var json = System.Text.Encoding.ASCII.GetString(result.Buffer, 0, result.Buffer.Length);
                    var notification = json.DeserializeJsonAs<NotificationData>();

                    // Any exception from receiving, decoding, deserializing or a subscriber's
                    // handler is discarded, and the loop waits for the next datagram.
                    NotificationDataReceived?.Invoke(notification);

                }
                catch {  }
            }
        }    
    }
}
