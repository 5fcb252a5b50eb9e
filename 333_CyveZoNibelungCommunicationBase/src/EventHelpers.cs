using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// Raises user events so that no handler exception reaches the caller. Each failure is logged
    /// and reported as a bool.
    /// </summary>
    static internal class EventHelpers
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Lets callers delay building the arguments. The factory runs only when at least one
        /// handler is subscribed.
        /// </summary>
        public delegate T CreateArgumentsDelegate<out T>();

        /// <summary>
        /// Static method that invokes a delegate action with an action-parameter-type.
        /// This method will:
        /// - Check that the eventHandler != null, and that at least one action were passed by eventHandler.GetInvocationList().
        /// - Will invoke the action on a separate thread or in serial depending on the value of method.
        /// - Will swallow any exceptions thrown by action, and log them.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sender"></param>
        /// <param name="eventName">Name of the event that is being Invoked. Only used to print in logs so that name matches case when EventHandler were created.</param>
        /// <param name="eventHandler"></param>
        /// <param name="args"></param>
        /// <param name="method"></param>
        /// <returns>
        /// - Returns true if any exceptions were called from any event handlers.
        /// - Returns false if no exceptions were thrown or no event handlers exist.
        /// </returns>
        public static bool InvokeUserEvent<T> (this object sender, string eventName, EventHandler<T> eventHandler, T args, InvokeMethod method = default(InvokeMethod)) where T : EventArgs
        {
            // Wraps the ready-made args in a lambda so that all overloads share the factory-based
            // implementation.
            return InvokeUserEvent(sender, eventName, eventHandler, () => args, method, CancellationToken.None);
        }

        public static bool InvokeUserEvent<T> (this object sender, string eventName, EventHandler<T> eventHandler, CreateArgumentsDelegate<T> createArgsFunc, InvokeMethod method = default(InvokeMethod)) where T : EventArgs
        {
            return InvokeUserEvent(sender, eventName, eventHandler, createArgsFunc, method, CancellationToken.None);
        }

        /// <summary>
        /// Static method that invokes a delegate action.
        /// This method will:
        /// - Check that the eventHandler != null, and that at least one action were passed by eventHandler.GetInvocationList().
        /// - Will invoke the action on a separate thread or in serial depending on the value of method.
        /// - Will swallow any exceptions thrown by action, and log them.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventName">Name of the event that is being Invoked. Only used to print in logs so that name matches case when EventHandler were created.</param>
        /// <param name="eventHandler"></param>
        /// <param name="method"></param>
        /// <returns>
        /// - Returns true if any exceptions were called from any event handlers.
        /// - Returns false if no exceptions were thrown or no event handlers exist.
        /// </returns>
        public static bool InvokeUserEvent (object sender, string eventName, EventHandler eventHandler, InvokeMethod method = default(InvokeMethod))
        {
            return InvokeUserEvent(sender, eventName, eventHandler, method, CancellationToken.None);
        }

        public static bool InvokeUserEvent<T>(object sender, string eventName, EventHandler<T> eventHandler, T args, InvokeMethod method, CancellationToken cancellationToken) where T : EventArgs
        {
            return InvokeUserEvent(sender, eventName, eventHandler, () => args, method, cancellationToken);
        }

        public static bool InvokeUserEvent<T>(object sender, string eventName, EventHandler<T> eventHandler, CreateArgumentsDelegate<T> createArgsFunc, InvokeMethod method, CancellationToken cancellationToken) where T : EventArgs
        {
            bool anyExceptions = false;

            if (eventHandler != null)
            {
                // Takes a snapshot of the subscribers. Handlers added or removed during invocation
                // do not affect this call.
                var actions = eventHandler.GetInvocationList().Cast<EventHandler<T>>().ToList();
                if (actions.Count == 0)
                {
                    return false;
                }

                // Created once and shared by all handlers. In the parallel modes, handlers
                // therefore see the same instance at the same time.
                var args = createArgsFunc();
                switch (method)
                {
                    case InvokeMethod.OnCallerThread:
                        foreach (var action in actions)
                        {
                            if (SafeInvokeHandler(sender, eventName, action, args))
                            {
                                anyExceptions = true;
                            }

                            // Cancellation is checked after each handler, so the handler that is
                            // running always completes and the rest are skipped.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }

                        break;
                    case InvokeMethod.InParallelBlocking:
                        if (actions.Count == 1)
                        {
                            // Don't use the parallel-mechanism, just call the one action. This method is called from within the tests when a event handler has been installed, and the event that this method fires is triggered very often (thousands of times), so the overhead of the Parallel class is substancial.
                            if (SafeInvokeHandler(sender, eventName, actions.First(), args))
                            {
                                anyExceptions = true;
                            }
                        }
                        else
                        {
                            // If cancellation is requested, Parallel.ForEach throws
                            // OperationCanceledException to the caller instead of returning a
                            // bool.
                            var options = new ParallelOptions() { CancellationToken = cancellationToken };
                            Parallel.ForEach(actions, options, action =>
                            {
                                // Several threads may set anyExceptions here. They only ever write
                                // true, so losing a race does not matter.
                                if (SafeInvokeHandler(sender, eventName, action, args))
                                {
                                    anyExceptions = true;
                                }
                            });
                        }
                        break;
                    // Fire-and-forget. Handler exceptions are logged inside the task and never
                    // counted, so this mode always returns false.
                    case InvokeMethod.InParallelAsync:
                        foreach (var action in actions)
                        {
                            // A copy for the closure, so that each task keeps its own handler.
                            var actionCopy = action;
                            Task.Run(() => SafeInvokeHandler(sender, eventName, actionCopy, args), cancellationToken);
                        }

                        break;
                    default:
                        // Thrown only after the subscriber check, so an invalid method with no
                        // subscribers returns false quietly.
                        throw new InvalidOperationException(string.Format("Unknown Invocation-Method: {0}", method));
                }
            }

            return anyExceptions;
        }

        /// <summary>
        /// Same as the generic overload, but every handler receives EventArgs.Empty and there is no
        /// argument factory.
        /// </summary>
        public static bool InvokeUserEvent(object sender, string eventName, EventHandler eventHandler, InvokeMethod method, CancellationToken cancellationToken)
        {
            bool anyExceptions = false;

            if (eventHandler != null)
            {
                var actions = eventHandler.GetInvocationList().Cast<EventHandler>().ToList();
                if (actions.Count == 0)
                {
                    return false;
                }

                switch (method)
                {
                    case InvokeMethod.OnCallerThread:
                        foreach (var action in actions)
                        {
                            if (SafeInvokeHandler(sender, eventName, action))
                            {
                                anyExceptions = true;
                            }

                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                        }

                        break;
                    case InvokeMethod.InParallelBlocking:
                        if (actions.Count == 1)
                        {
                            // Don't use the parallel-mechanism, just call the one action. This method is called from within the tests when a event handler has been installed, and the event that this method fires is triggered very often (thousands of times), so the overhead of the Parallel class is substancial.
                            if (SafeInvokeHandler(sender, eventName, actions.First()))
                            {
                                anyExceptions = true;
                            }
                        }
                        else
                        {
                            var options = new ParallelOptions() { CancellationToken = cancellationToken };
                            Parallel.ForEach(actions, options, action =>
                            {
                                if (SafeInvokeHandler(sender, eventName, action))
                                {
                                    anyExceptions = true;
                                }
                            });
                        }
                        break;
                    case InvokeMethod.InParallelAsync:
                        foreach (var action in actions)
                        {
                            var actionCopy = action;
                            Task.Run(() => SafeInvokeHandler(sender, eventName, actionCopy), cancellationToken);
                        }

                        break;
                    default:
                        throw new InvalidOperationException(string.Format("Unknown Invocation-Method: {0}", method));
                }
            }
            return anyExceptions;
        }

        /// <summary>
        /// Returns true when the handler threw. The exception is logged and then swallowed.
        /// </summary>
        private static bool SafeInvokeHandler<T>(object sender, string eventName, EventHandler<T> action, T args) where T : EventArgs
        {
            try
            {
                action(sender, args);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in {0} handler ({1})", eventName, ex.Message);
                return true;
            }
        }

        private static bool SafeInvokeHandler(object sender, string eventName, EventHandler action)
        {
            try
            {
                action(sender, EventArgs.Empty);
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in {0} handler ({1})", eventName, ex.Message);
                return true;
            }
        }
    }
}
