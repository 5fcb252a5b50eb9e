using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    /// <summary>
    /// Raises a user event off the dispatching thread, subscriber by subscriber, so a throwing
    /// handler is logged and does not stop the handlers after it.
    /// </summary>
    internal static class EventHelpers
    {
        public static Task InvokeAsyncEvent<T>(ILogger logger, object sender, string eventName, EventHandler<T> eventHandler, Func<T> createArgs)
        {
            if (eventHandler == null)
            {
                return Task.CompletedTask;
            }

            var clients = eventHandler.GetInvocationList().Cast<EventHandler<T>>().ToList();

            return Task.Run(() =>
            {
                var args = createArgs();
                foreach (var client in clients)
                {
                    try
                    {
                        client(sender, args);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, $"Invoking user event '{eventName}' threw exception: {e.Message}");
                    }
                }
            });
        }
    }
}
