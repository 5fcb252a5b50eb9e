/*
 * Wraps synchronous and asynchronous calls so that any exception is logged with the method name
 * the caller passes in, then rethrown with its original stack trace kept by ExceptionDispatchInfo.
 * All four methods use the same try/catch. They differ only in whether the delegate returns a
 * value and whether it is awaited.
 */
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using NLog;
using System;

namespace Nibelung.CPD.GATT
{
    /// <summary>
    /// Helper class used in GattClient to reduce repeated, busy code for logging and catching exceptions
    /// </summary>
    internal sealed class ActionLogHelper
    {
        /// <summary>
        /// May be null: every log call uses the null-conditional operator, so a null logger skips
        /// logging but the exception is still rethrown.
        /// </summary>
        private readonly Logger _logger;

        public ActionLogHelper(Logger logger)
        {
            _logger = logger;
        }

        public void ActionLogException(Action action, string methodName)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Exception in {0} : {1}", methodName, e.Message);
                // Capture(e).Throw() rethrows the same exception object and keeps its original
                // stack trace, which a plain throw e would reset.
                ExceptionDispatchInfo.Capture(e).Throw();
            }
        }

        public async Task ActionLogExceptionAsync(Func<Task> action, string methodName)
        {
            try
            {
                // ConfigureAwait(false) lets the catch block and rethrow run without going back to
                // the caller's synchronization context.
                await action().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Exception in {0} : {1}", methodName, e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
            }
        }

        public T ActionLogException<T>(Func<T> method, string methodName)
        {
            try
            {
                return method();
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Exception in {0} : {1}", methodName, e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
                throw; // Needs to be here for code paths escaping by throwing an exception. Not sure this could happen.
            }
        }

        public async Task<T> ActionLogExceptionAsync<T>(Func<Task<T>> method, string methodName)
        {
            try
            {
                return await method().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Exception in {0} : {1}", methodName, e.Message);
                ExceptionDispatchInfo.Capture(e).Throw();
                throw; // Needs to be here for code paths escaping by throwing an exception. Not sure this could happen.
            }
        }
    }
}
