/*
 * A waiter for one L2CAP command, created with its opcode and an optional attribute handle. Wait
 * and WaitAsync expect two signals on the inherited one-count semaphore: one set through
 * SendCompleteIl2CapEvent, and one from SignalCompleted, which also stores the result. After both
 * arrive, each wait turns the result into a typed value, null or a thrown exception, with a
 * separate timeout per stage. Abort wakes a pending wait so that it throws. Dispose frees the
 * semaphore and deregisters the waiter from the factory that created it. Static counters track
 * live waiters and their peak.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class WaitForL2CapResponse : L2CapEvent
    {
        private object _result;
        private bool _disposed;
        private readonly IWaitForL2CapResponseFactory _waitForL2CapResponseFactory;
        private bool _aborted;
        /// <summary>
        /// Shared by all instances: it goes up in the constructor and down only on Dispose, so a
        /// waiter that is never disposed stays counted.
        /// </summary>
        private static int _activeCounter;
        private static int _activeCounterMax;

        public AttributeHandle? AttributeHandle { get; }
        public Enum Opcode { get; }
        /// <summary>
        /// Returns this object, so the send signal and the completion signal share one semaphore.
        /// The two are told apart only by the order in which Wait consumes them.
        /// </summary>
        public IL2CapEvent SendCompleteIl2CapEvent => this;

        internal WaitForL2CapResponse(Enum opcode, AttributeHandle? attributeHandle, IWaitForL2CapResponseFactory waitForL2CapResponseFactory)
        {
            Opcode = opcode;
            AttributeHandle = attributeHandle;
            _waitForL2CapResponseFactory = waitForL2CapResponseFactory ?? throw new ArgumentNullException(nameof(waitForL2CapResponseFactory));
            var l = Interlocked.Increment(ref _activeCounter);
            if (l >= _activeCounterMax)
                _activeCounterMax = (int)(l + 1);
        }

        public void SignalCompleted(object result)
        {
            // The result is stored before Set, so the waiter that wakes finds it already in place.
            _result = result;
            Set();
        }

        public T GetResult<T>()
            where T : class
        {
            // A result of any other type throws InvalidOperationException naming the opcode and
            // both types.
            if (!(_result is T result))
            {
                throw new InvalidOperationException($"Invalid type of response received for command '{Opcode}' (expected: {typeof(T)}, got: {_result.GetType()})");
            }

            return result;
        }

        /// <summary>
        /// Converts the stored opcode with Convert.ChangeType, so T must be a type that this
        /// conversion supports for the opcode, or the call throws.
        /// </summary>
        public T GetOpcode<T>() where T : struct, IComparable, IConvertible, IFormattable => (T)Convert.ChangeType(Opcode, typeof(T));

        public T Wait<T>(TimeSpan sendTimeout, TimeSpan completeTimeout) where T : class
        {
            // The first wait consumes the send signal. CheckAborted runs before the timeout test,
            // so an abort is reported as L2CapWaitAbortException even if the wait also timed out.
            var waitSuccess = ((IL2CapEvent)this).Wait(sendTimeout);
            CheckAborted();
            if (!waitSuccess)
            {
                throw new L2CapWaitTimeoutException($"Timeout waiting for command '{Opcode}' to Send ({sendTimeout.TotalMilliseconds} ms)");
            }

            // The completion timeout starts only after the send wait ends, so the worst case is
            // their sum; for example, 500 ms plus 2000 ms gives up to 2500 ms.
            waitSuccess = ((IL2CapEvent) this).Wait(completeTimeout);
            CheckAborted();
            if (!waitSuccess)
            {
                throw new L2CapWaitTimeoutException($"Timeout waiting for command '{Opcode}' to Complete ({completeTimeout.TotalMilliseconds} ms)");
            }

            // An IResponseWithException result ends the wait without a typed value: NoMoreData
            // yields null, and otherwise its Exception is thrown to the caller.
            if (_result is IResponseWithException responseWithException)
            {
                if (responseWithException.NoMoreData)
                    return null;
                throw responseWithException.Exception;
            }

            return GetResult<T>();
        }

        public async Task<T> WaitAsync<T>(TimeSpan sendTimeout, TimeSpan completeTimeout) where T : class
        {
            // Same sequence as Wait, but each signal is awaited instead of blocking the thread.
            var waitSuccess = await ((IL2CapEvent) this).WaitAsync(sendTimeout);
            CheckAborted();
            if (!waitSuccess)
            {
                throw new L2CapWaitTimeoutException($"Timeout waiting for command '{Opcode}' to Send ({sendTimeout.TotalMilliseconds} ms)");
            }

            waitSuccess = await ((IL2CapEvent) this).WaitAsync(completeTimeout);
            CheckAborted();
            if (!waitSuccess)
            {
                throw new L2CapWaitTimeoutException($"Timeout waiting for command '{Opcode}' to Complete ({completeTimeout.TotalMilliseconds} ms)");
            }

            if (_result is IResponseWithException responseWithException)
            {
                if (responseWithException.NoMoreData)
                    return null;
                throw responseWithException.Exception;
            }

            return GetResult<T>();
        }

        public void Abort()
        {
            // Does nothing once disposed, because the semaphore is gone by then. Otherwise Set
            // wakes whichever stage is blocked, and the flag makes CheckAborted throw.
            if (!_disposed)
            {
                ((IL2CapEvent) this).Set();
                _aborted = true;
            }
        }

        private void CheckAborted()
        {
            if (_aborted)
            {
                throw new L2CapWaitAbortException($"Waiter for command '{Opcode}' aborted");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The _disposed guard makes repeated Dispose calls harmless: the counter is
            // decremented and RemoveWaiter is called at most once.
            if (disposing && !_disposed)
            {
                _disposed = true;
                base.Dispose(true);
                Interlocked.Decrement(ref _activeCounter);
                _waitForL2CapResponseFactory.RemoveWaiter(this);
            }
        }

        [ExcludeFromCodeCoverage]
        public static string GetStats()
        {
            return $"Active Counter: {_activeCounter}, Max counter: {_activeCounterMax}";
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{nameof(Opcode)}: {Opcode}, {nameof(AttributeHandle)}: {AttributeHandle}, Result: {_result}, Active: {_activeCounter}, Aborted: {_aborted}";
        }
    }
}
