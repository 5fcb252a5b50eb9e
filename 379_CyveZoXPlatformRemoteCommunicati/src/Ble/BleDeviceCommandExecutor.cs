using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Ble
{
    static class BleDeviceCommandExecutor
    {
        public static Task<T> ExecuteWithDisconnectHandling<T>(IBleDevice bleDevice, ILogger logger, string operation, Func<Task<T>> task) where T : ResponseBase
        {
            // For BLE certain operations are usually performed during specific connection stages where discoveries are performed.
            // e.g. LifestyleAlgorithmManager is usually created during a discovery, meaning that the remote client is expected to disconnect during that operation.
            // In a case where the device is not able to respond before disconnect, e.g. if the AudioProfile is incompatible, the connection will be terminated and these tasks may end up in a waiting state.
            // This method will speed up that termination by handling disconnect and terminating the task in case the disconnect handler is called first.

            var taskCompletion = new TaskCompletionSource<T>();

            EventHandler<DisconnectedEventArgs> disconnectHandler = (sender, e) =>
            {
                if (!taskCompletion.TrySetException(new NotConnectedException($"Device: {bleDevice} - was disconnected during {operation}")))
                {
                    logger.Warn($"Exception could not be set on taskCompletion during {operation}.");
                }
            };

            // Subscribing before the command starts means a disconnect that arrives while the
            // command is still running is seen; whichever of the handler or the command finishes
            // first completes the task, and the other's Try call returns false and is only logged.
            bleDevice.Disconnected += disconnectHandler;
            // The returned task follows taskCompletion, not the command, so it can fault on
            // disconnect while the command keeps running and only logs its late outcome.
            _ = Task.Run(async () =>
            {
                try
                {
                    var result = await task().ConfigureAwait(false);
                    if (!taskCompletion.TrySetResult(result))
                    {
                        logger.Warn($"Result could not be set on taskCompletion during {operation} - response was likely received after disconnect.");
                    }
                }
                catch (Exception e)
                {
                    if (!taskCompletion.TrySetException(e))
                    {
                        logger.Warn($"Exception could not be set on taskCompletion during {operation}.");
                    }
                }
                finally
                {
                    // Unsubscribing in finally drops the handler whether the command succeeded or
                    // threw, so it never outlives this call or holds the completion source; a
                    // command that never finishes keeps it subscribed.
                    bleDevice.Disconnected -= disconnectHandler;
                }
            });
            return taskCompletion.Task;
        }
    }
}
