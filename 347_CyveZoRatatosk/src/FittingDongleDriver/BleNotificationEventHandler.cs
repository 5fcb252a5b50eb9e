/*
 * Receives raw notification bytes for one BLE characteristic and decrypts them through the shared
 * message transformer when that characteristic is marked encrypted. It then forwards the result to
 * every subscriber of OnBleNotification. Null payloads and payloads that fail the MIC check are
 * logged and dropped, so subscribers only see data that arrived and, where needed, was decrypted.
 * Subscriber exceptions are logged and swallowed, so one failing subscriber does not stop delivery
 * to the others or reach the caller of NotificationCallback.
 */
using System;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Security;

namespace CyveZo.Ratatosk.FittingDongleDriver
{
    internal class BleNotificationEventHandler : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Ble");
        private readonly Uuid _characteristicUuid;
        private IMessageTransformer _messageTransformer;
        public EventHandler<BleNotificationEventArgs> OnBleNotification;

        /// <summary>
        /// The transformer instance doubles as the lock object, so decryption here is serialized
        /// with any other code that locks on the same transformer instance.
        /// </summary>
        private object ConnectionLock { get { return _messageTransformer; } }

        public BleNotificationEventHandler(IMessageTransformer messageTransformer, Uuid characteristicUuid)
        {
            _messageTransformer = messageTransformer;
            _characteristicUuid = characteristicUuid;
        }

        public void NotificationCallback(byte[] data)
        {
            if (Logger.IsTraceEnabled) LogTrace("Notification is called");

            if (data == null)
            {
                Logger.Error("NotificationCallback called with null data! ignoring!");
                return;
            }
            // Unencrypted characteristics skip the lock and pass their bytes through unchanged.
            if (BleEncryptionHandler.IsCharacteristicEncrypted(_characteristicUuid))
            {
                lock (ConnectionLock)
                {
                    // Checking IsTraceEnabled first avoids building the formatted string when
                    // tracing is off; LogTrace checks it again for any caller that does not.
                    if (Logger.IsTraceEnabled) LogTrace(string.Format("Transforming notification data for encrypted characteristic:{0}", _characteristicUuid));

                    try
                    {
                        data = _messageTransformer.TransformIncomingMessage(data);
                    }
                    catch (MicException e)
                    {
                        // A failed integrity check drops this notification without raising the
                        // event.
                        Logger.Warn(e, "MIC error occured while reading data! " + e.Message);
                        return;
                    }
                }
            }
            RaiseBleNotificationEvent(new BleNotificationEventArgs(data));
        }

        /// <summary>    Raises an event on public API level. </summary>
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <param name="sender">       The sender. </param>
        /// <param name="eventName">    Name of the event. </param>
        /// <param name="handler">      The handler. </param>
        /// <param name="args">         The arguments. </param>
        private static void FirePublicEvent<T>(object sender, string eventName, EventHandler<T> handler, T args)
        {
            if (handler == null) return;

            // The delegate is split into its subscribers so each one can be called and guarded
            // separately.
            EventHandler<T>[] invocationList = handler.GetInvocationList().Cast<EventHandler<T>>().ToArray();

            if (invocationList.Length == 0) return;

            // One subscriber is called directly on the notifying thread. With several,
            // Parallel.ForEach runs them concurrently in no fixed order and returns only when all
            // have finished.
            if (invocationList.Length == 1)
            {
                try
                {
                    invocationList[0](sender, args);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "E Exception in {0} event: {1}\n{2}", eventName, e.Message, e);
                }
            }
            else
            {
                System.Threading.Tasks.Parallel.ForEach(invocationList, action =>
                {
                    try
                    {
                        action(sender, args);
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "E Exception in {0} event.\r\nCall stack before exception: {1}", eventName, Environment.StackTrace);
                    }
                });
            }
        }

        private void RaiseBleNotificationEvent(BleNotificationEventArgs eventArgs)
        {
            // Copying the field first means a Dispose that nulls it during delivery does not
            // affect this call.
            EventHandler<BleNotificationEventArgs> handler = OnBleNotification;
            FirePublicEvent(this, "OnBleNotification", handler, eventArgs);
        }

        private static void LogTrace(string message)
        {
            if (Logger.IsTraceEnabled) Logger.Trace("I " + message);
        }

        public void Dispose()
        {
            // Once both fields are cleared, later events no longer reach the old subscribers.
            _messageTransformer = null;
            OnBleNotification = null;
        }
    }
}
