/*
 * Sends curve data, or a request-to-send notification, as JSON over UDP to a fixed port on the
 * local machine. Each public call first makes sure the shared static UdpClient exists, waits
 * briefly, and then serializes and sends. If client setup fails, the field stays null and sends
 * silently do nothing. No reply is ever read.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TargetAndResponseViewer
{
    [ExcludeFromCodeCoverage]
    public static class CurvesEmitter
    {
        public static async Task Emit(CurveData curveData)
        {
            // Awaiting setup ensures the field is set, or left null on failure, before SendData
            // checks it.
            await InitializeUdpClient().ConfigureAwait(false);
            await Task.Delay(1).ConfigureAwait(false);
            await SendData(JsonConvert.SerializeObject(curveData)).ConfigureAwait(false);
        }

        public static async Task RequestToSendData()
        {
            await InitializeUdpClient().ConfigureAwait(false);
            await Task.Delay(1).ConfigureAwait(false);
            var notificationData = new NotificationData { NotificationId = NotificationId.RequestToSendData };
            
            await SendData(JsonConvert.SerializeObject(notificationData)).ConfigureAwait(false);
        }

        private static Task InitializeUdpClient()
        {
            var initClientTask = Task.CompletedTask;
            // Only the first call, or a call after a failed setup, builds a client; otherwise a
            // completed task is returned.
            if (_UdpClient is null)
            {
                initClientTask = Task.Run(() =>
                {
                    var endPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 4931);
                    try
                    {
                        _UdpClient = new UdpClient();
                        // Connect fixes the default remote endpoint, so SendAsync below needs no
                        // address.
                        _UdpClient.Connect(endPoint);
                        _UdpClient.EnableBroadcast = true;
                    }
                    catch
                    {
                        _UdpClient = null;
                    }
                });
            }
            return initClientTask;
        }

        private static Task SendData(string data)
        {
            Task taskToReturn = Task.CompletedTask;
            if (_UdpClient != null)
            {
                // ASCII encoding turns any non-ASCII character in the JSON into '?'.
                var sendBytes = Encoding.ASCII.GetBytes(data);
                try
                {
                    // The send task is returned so callers await its completion; only exceptions
                    // thrown synchronously while starting the send are caught here.
                    taskToReturn = _UdpClient.SendAsync(sendBytes, sendBytes.Length);
                }
                catch
                {
                }
            }
            return taskToReturn;
        }

        private static UdpClient _UdpClient;
    }
}
