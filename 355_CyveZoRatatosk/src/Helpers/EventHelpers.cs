using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using NLog;
using CyveZo.Ratatosk.Extensions;
using ILogger = CyveZo.XPlatform.Logging.ILogger;

namespace CyveZo.Ratatosk.Helpers
{
	/// <summary>
	/// Raises events subscriber by subscriber, so a throwing handler does not stop the handlers
	/// after it.
	/// </summary>
	internal static class EventHelpers
	{
		/// <summary>
		/// Invokes a user event.
		/// </summary>
		/// <returns>Returns the exceptions thrown by the handlers, or null if none threw.</returns>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="eventHandler">Event handler.</param>
		/// <param name="args">Arguments for the event.</param>
		public static AggregateException InvokeUserEvent<T>(object sender, EventHandler<T> eventHandler, T args)
			where T : EventArgs
		{
			// Without a logger, handler exceptions are still collected and returned, but not
			// logged.
			return InvokeUserEvent(null, sender, eventHandler, args);
		}

        public static AggregateException InvokeUserEvent<T>(NLog.ILogger logger, object sender, EventHandler<T> eventHandler, T args)
            where T : EventArgs
        {
            if (eventHandler == null)
            {
                return null;
            }
            var clients = eventHandler.GetInvocationList().Cast<EventHandler<T>>().ToList();
            if (clients.Count == 0)
            {
                return null;
            }
            // The log label is the delegate's method name. With several subscribers, that is the
            // last subscriber's method.
            return InvokeUserEvent(logger, sender, eventHandler.Method.Name, eventHandler, args);
        }

		/// <summary>
		/// Invokes a user event.
		/// </summary>
		/// <returns>Returns the exceptions thrown by the handlers, or null if none threw.</returns>
		/// <param name="logger">Logger.</param>
		/// <param name="sender">The sender of the event.</param>
        /// <param name="eventName">Name of event.</param>
		/// <param name="eventHandler">Event handler.</param>
		/// <param name="args">Arguments for the event.</param>
        public static AggregateException InvokeUserEvent<T>(NLog.ILogger logger, object sender, string eventName, EventHandler<T> eventHandler, T args)
			where T : EventArgs
		{
			if (eventHandler == null)
			{
				return null;
			}
			// The invocation list is a snapshot. Subscribing or unsubscribing during this call
			// does not change who is invoked now.
			var clients = eventHandler.GetInvocationList().Cast<EventHandler<T>>().ToList();
			if (clients.Count == 0)
			{
				return null;
			}
			// ToList runs every handler right here, in subscription order. Each failure is logged
			// and kept before the result is built.
			var exceptions = clients.Select(client => SafeInvokeHandler(logger, sender, eventName, client, args)).Where(e => e != null).ToList();
			if (!exceptions.Any())
			{
				return null;
			}
			// A single AggregateException is returned as is rather than wrapped again. Two
			// failures, such as an InvalidOperationException and a TimeoutException, become one
			// new AggregateException with two inner exceptions.
			if (exceptions.Count == 1)
			{
				var aggregateException = exceptions.First() as AggregateException;
				if (aggregateException != null)
				{
					return aggregateException;
				}
			}
			return new AggregateException(exceptions);
		}

        /// <summary>
        /// Invokes the event handlers on tasks and returns immediately. Useful if there is a possibility that
        /// everything synchronous would cause deadlocks.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventHandler">Event handler.</param>
        /// <param name="args">Arguments for the event.</param>
        public static void AsyncInvokeHandlers<T>(NLog.ILogger logger, object sender, EventHandler<T> eventHandler, T args)
        {
            if (eventHandler == null)
            {
                return;
            }
            var clients = eventHandler.GetInvocationList().Cast<EventHandler<T>>().ToList();
            if (clients.Count == 0)
            {
                return;
            }
            // The log label is the delegate's method name, the last subscriber's when several are
            // attached.
            AsyncInvokeHandlers(logger, sender, eventHandler.Method.Name, eventHandler, args);
        }

        /// <summary>
        /// Invokes the event handlers on tasks and returns immediately. Useful if there is a possibility that
        /// everything synchronous would cause deadlocks.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventName">Name of event.</param>
        /// <param name="eventHandler">Event handler.</param>
        /// <param name="args">Arguments for the event.</param>
        public static void AsyncInvokeHandlers<T>(NLog.ILogger logger, object sender, string eventName, EventHandler<T> eventHandler, T args)
        {
            // Fire and forget. There is one pool task per subscriber, the method returns before
            // any handler runs, and the order between handlers is not guaranteed.
            var clients = eventHandler?.GetInvocationList().Cast<EventHandler<T>>();
            if (clients == null)
            {
                return;
            }

            foreach (var client in clients)
            {
                var receiver = client;
                Task.Run(() =>
                {
                    try
                    {
                        receiver.Invoke(sender, args);
                    }
                    catch (Exception ex)
                    {
                        // Handler exceptions never reach the caller. They are only logged, and
                        // with a null logger they disappear.
                        logger?.Error(ex, "Consumer " + eventName + " event threw exception: " + ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Invokes the event handlers on tasks and returns immediately. Useful if there is a possibility that
        /// everything synchronous would cause deadlocks.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventName">Name of event.</param>
        /// <param name="eventHandler">Event handler.</param>
        /// <param name="args">Arguments for the event.</param>
        public static void AsyncInvokeHandlers<T>(ILogger logger, object sender, string eventName, EventHandler<T> eventHandler, T args)
        {
            // Same behaviour as the NLog overload, for the platform logger interface.
            var clients = eventHandler?.GetInvocationList().Cast<EventHandler<T>>();
            if (clients == null)
            {
                return;
            }

            foreach (var client in clients)
            {
                Task.Run(() =>
                {
                    try
                    {
                        client.Invoke(sender, args);
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex, "Consumer " + eventName + " event threw exception: " + ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the exception instead of throwing, so the caller can go on to the remaining
        /// subscribers.
        /// </summary>
        private static Exception SafeInvokeHandler<T>(NLog.ILogger logger, object sender, string eventName, EventHandler<T> action, T args) where T : EventArgs
		{
			try
			{
				action(sender, args);
				return null;
			}
			catch (Exception exception)
			{
				logger?.Error(exception, "Exception in {0} handler ({1})", eventName, exception.Message);
				return exception;
			}
		}

        /// <summary>
        /// Returns whether any subscriber existed, not whether the handlers succeeded. createArgs
        /// is only called when there is a subscriber. logger must not be null if a handler may
        /// throw.
        /// </summary>
        public static bool InvokeUserEvent<T>(ILogger logger, object sender, string eventType, EventHandler<T> eventHandler, Func<T> createArgs)
        {
            var clients = eventHandler?.GetInvocationList().Cast<EventHandler<T>>().ToList();
            if (clients == null || clients.Count == 0)
            {
                return false;
            }
            // All subscribers share one args instance, so changes made by one handler are seen by
            // later ones.
            var args = createArgs();
            foreach (var client in clients)
            {
                try
                {
                    client(sender, args);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Invoking user event '" + eventType +"' threw exception: " + e.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the subscribers one after another on a single pool thread. createArgs also runs on
        /// that thread.
        /// </summary>
        public static async Task AsyncInvokeUserEvent<T>(ILogger logger, object sender, string eventType, EventHandler<T> eventHandler, Func<T> createArgs)
        {
            if (eventHandler == null)
            {
                return;
            }

            var clients = eventHandler.GetInvocationList()
                .Cast<EventHandler<T>>().ToList();

            if (clients.Count == 0)
            {
                return;
            }

            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, so a caller blocking on this task does not deadlock on it.
            await Task.Run(() =>
            {
                var args = createArgs();
                Exception firstError = null;
                foreach (var client in clients)
                {
                    try
                    {
                        client(sender, args);
                    }
                    catch(Exception e)
                    {
                        logger.Error(e, "Invoking user event '" + eventType + "' threw exception: " + e.Message);
                        // The first failure is rethrown after all subscribers have run, so the
                        // awaited task faults with that exception.
                        if (firstError == null)
                        {
                            firstError = e;
                        }
                    }
                }
                if (firstError != null)
                {
                    ExceptionDispatchInfo.Capture(firstError).Throw();
                }
            }).ConfigureAwait(false);
        }

	}
}
