/*
 * Buffers incoming notifications in a thread-safe blocking queue and lets readers pull them with
 * timeouts, sorting them into start packets, continuation packets and error reports. Producers
 * call Add. A reader calls GetStartPacket first and then GetContinuationPacket for each following
 * packet. GetAnyErrorReceived drops queued items up to the first error. Every read goes through
 * SafeTryTake, which turns an expired wait or a failed take into null. Clear and Dispose both
 * dispose the current collection, but only Dispose sets the flag that makes later reads raise
 * ObjectDisposedException.
 */
using CyveZo.XPlatform.Logging;
using System;
using System.Collections.Concurrent;
using CyveZo.Ratatosk.FittingDongleDriver.LolaService;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    internal class NotificationQueue : INotificationQueue, IDisposable
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Not readonly because Clear swaps in a fresh instance.
        /// </summary>
        private BlockingCollection<Notification> _collection;
        private readonly LolaExceptionHelper _lolaExceptionHelper;
        private bool _disposed;

        public NotificationQueue(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _lolaExceptionHelper = new LolaExceptionHelper(_logger);
            _collection = new BlockingCollection<Notification>();
        }

        public virtual void Add(Notification notification)
        {
            _collection.Add(notification);
        }

        public virtual void Clear()
        {
            _collection?.Dispose();
            // Replacing the collection drops every pending notification at once, and later takes
            // read from the new instance through this field.
            _collection = new BlockingCollection<Notification>();
        }

        public virtual Notification GetNotification(TimeSpan timeout)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Notification queue has been disposed");
            }

            // The timeout is truncated to whole milliseconds, so 1.9 ms becomes 1.
            return SafeTryTake((int)timeout.TotalMilliseconds);
        }

        public virtual Notification GetAnyErrorReceived()
        {
            if (_disposed)
                throw new ObjectDisposedException("Notification queue has been disposed");

            // ToList only copies a snapshot, so nothing is removed unless the snapshot holds an
            // error.
            var notifications = _collection.ToList();
            if (notifications.Any(q => q.IsError)  )
            {
                // Takes without waiting and discards each non-error item ahead of the first error.
                // Finding the queue empty here means the live queue no longer matches the
                // snapshot.
                while (true)
                {
                    var item = SafeTryTake(0);
                    if (item == null)
                    {
                        _lolaExceptionHelper.LogThrowLolaException("Notification queue inconsistency");
                    }
                    else if (item.IsError)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        public virtual Notification GetStartPacket(TimeSpan timeout, bool handleAllErrors)
        {
            var starttime = DateTime.Now;
            while (true)
            {
                // Each wait may last the full timeout, so the overall limit is checked only after
                // a packet has been discarded.
                var notification = GetNotification(timeout);
                if (notification == null)
                {
                    _lolaExceptionHelper.LogThrowTimeoutException($"Read operation timed out (GetStartPacket)");
                    return null;
                }
                if (notification.IsError)
                {
                    // When handleAllErrors is false, an error notification gets no special
                    // handling and is returned if its type is Start.
                    if (handleAllErrors)
                    {
                        if (notification.IsProtocolRetry)
                            return null;
                        _lolaExceptionHelper.LogThrowOperationException(notification.StatusCode, $"Error received during Read: {LolaStatusCodeMapper.MapErrorCodeToStringEx(notification.StatusCode)} (GetStartPacket)");
                    }
                }
                if (notification.PacketType == PacketType.Start)
                {
                    return notification;
                }
                _logger.Debug("Read: Received Continuation packet before Start packet. Ignoring and waiting for Start packet again");
                // This measures time across all iterations. With a 2 s timeout and a continuation
                // packet every 0.5 s, the fourth discard lands at exactly 2 s and does not trip
                // it. The fifth, at 2.5 s, does.
                if (DateTime.Now - starttime > timeout)
                    _lolaExceptionHelper.LogThrowTimeoutException("Did not receive Start packet in time because of Continuation packet flood");

            }
        }

        public virtual Notification GetContinuationPacket(TimeSpan timeout)
        {
            var notification = GetNotification(timeout);
            if (notification == null)
            {
                _lolaExceptionHelper.LogThrowTimeoutException($"Read operation timed out (GetContinuationPacket)");
                return null;
            }

            if (notification.IsError)
            {
                // A protocol-retry error yields null instead of going to the helper.
                if (notification.IsProtocolRetry)
                    return null;
                _lolaExceptionHelper.LogThrowOperationException(notification.StatusCode, $"Error received during Read: {LolaStatusCodeMapper.MapErrorCodeToStringEx(notification.StatusCode)} (GetContinuationPacket)");
            }

            // A Start packet arriving here is passed to the helper as an error rather than being
            // treated as a continuation.
            if (notification.PacketType == PacketType.Start)
            {
                _lolaExceptionHelper.LogThrowOperationException("Received Start packet when Continuation packet was expected");
            }

            return notification;
        }

        /// <summary>
        /// Folds expired timeouts and the exceptions TryTake can raise, such as after disposal,
        /// into null, so callers only test for null.
        /// </summary>
        private Notification SafeTryTake(int millisecondsTimeout)
        {
            try
            {
                // TryTake leaves item null when the wait expires. A timeout of 0 returns at once.
                _collection.TryTake(out Notification item, millisecondsTimeout);

                return item;
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // _disposed is set only on the disposing path, so a second Dispose call does nothing.
            if ((disposing) && !_disposed)
            {
                _collection?.Dispose();
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
