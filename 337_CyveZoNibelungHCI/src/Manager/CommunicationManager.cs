namespace CyveZo.Nibelung.HCI.Manager
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using global::CyveZo.Nibelung.Communication.Base.HCI;
    using global::CyveZo.Nibelung.Communication.Base.HCI.LoadBalancer;
    using global::CyveZo.Nibelung.Core;
    using global::CyveZo.Nibelung.Core.Domain;
    using NLog;

    /// <summary>
    /// Wakes one sender thread per queued item or freed buffer, and lets it be cancelled. Call
    /// SetCancellationToken before WaitSendEvent.
    /// </summary>
    internal sealed class CommunicationManager : ICommunicationManager, IDisposable
    {
        public static int WaitSendEventCount => CommunicationManager._waitSendEventCount;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const int DefaultDataPacketLength = 252;
        private const int DefaultTotalNumDataPackets = 9;

        private int _signalCounter;

        private IntPtr[] _awaiters;
        private WaitHandle[] _awaiterHandles;
        private bool _disposed;

        private static int _waitSendEventCount;
        private readonly Semaphore _waitForAvailableBuffers;

        private readonly IDataLoadBalancer _loadBalancer;

        public int MaxDataPacketLength { get; private set; }

        public CommunicationManager(IDataLoadBalancer dataLoadBalancer)
            : this(dataLoadBalancer, DefaultDataPacketLength, DefaultTotalNumDataPackets)
        {
        }

        public CommunicationManager(IDataLoadBalancer dataLoadBalancer, int dataPacketLength, int totalNumDataPackets)
        {
            this._loadBalancer = dataLoadBalancer ?? throw new ArgumentNullException("dataLoadBalancer");

            // The count starts at zero so the sender blocks until something is signalled. Each
            // signal adds one, up to 1000 outstanding.
            this._waitForAvailableBuffers = new Semaphore(0, 1000);

            // The echo connection is registered at construction, so echo data can be queued before
            // any connection is created.
            this._loadBalancer.AddConnection(Core.Domain.ConnectionHandle.DataEchoConnectionHandle, false);

            this.SetDataBufferSize(dataPacketLength, totalNumDataPackets);
        }

        /// <summary>
        /// The data is queued before signalling, so a sender that wakes finds it already there.
        /// </summary>
        public void PutInSendQueue(DataToSend dataToSend)
        {
            if (dataToSend == null)
            {
                throw new ArgumentNullException("dataToSend");
            }

            this._loadBalancer.AddDataToSend(dataToSend);

            this.SignalHciPacketToSend();
        }

        /// <summary>
        /// Gets the data to send in ascending order on connection and packet-type.
        /// </summary>
        /// <returns>List of data send buffers.</returns>
        public FetchedDataToSend GetDataToSend()
        {
            FetchedDataToSend dataPacketDataToSendList = this._loadBalancer.GetDataToSend();

            return dataPacketDataToSendList;
        }

        #region Methods related to maintaining connection handles

        /// <summary>
        /// Registers that the system has received create connection for a given connection handle.
        /// </summary>
        /// <param name="connectionHandle">Connection handle to register.</param>
        /// <param name="highPriority">True if priority is high for folding it to lowest connection handle</param>
        public void AddConnection(ConnectionHandle connectionHandle, bool highPriority)
        {
            this._loadBalancer.AddConnection(connectionHandle, highPriority);
        }

        /// <summary>
        /// Removes a connection handle from Communication Manager and no longer handles these
        /// connection handles.
        /// </summary>
        /// <param name="connectionHandle">The connection handle to remove.</param>
        public void RemoveConnection(ConnectionHandle connectionHandle)
        {
            this._loadBalancer.RemoveConnection(connectionHandle);
        }

        #endregion

        /// <summary>
        /// Sets the size of one acl-data-packet and the maximum number of those packets we are allowed to
        /// send simultaneously to a given connection handle.
        /// </summary>
        public void SetDataBufferSize(int dataPacketLength, int totalNumDataPackets)
        {
            // Zero is accepted for both values; only negatives are rejected.
            if (dataPacketLength < 0)
            {
                throw new ArgumentOutOfRangeException("dataPacketLength");
            }

            if (totalNumDataPackets < 0)
            {
                throw new ArgumentOutOfRangeException("totalNumDataPackets");
            }

            Logger.Debug("SetDataBufferSize: dataPacketLength: {0}, totalNumDataPackets: {1}", dataPacketLength, totalNumDataPackets);

            // Only the packet length is stored here. totalNumDataPackets is validated and logged
            // but not kept by this class.
            this.MaxDataPacketLength = dataPacketLength;
        }

        /// <summary>
        /// Frees up one or more data buffers for a specific connection handle.
        /// Calling this method causes a HCI-signal to be send which means that new data is available.
        /// </summary>
        public void AddDataBuffers(ConnectionHandle connectionHandle, int dataBuffersToAdd)
        {
            // Buffers are freed before the signal, so a woken sender can use them at once.
            this._loadBalancer.FreeUpDataBuffer(connectionHandle, dataBuffersToAdd);

            this.SignalHciPacketToSend();
        }

        public void SignalHciPacketToSend()
        {
            // The counter lets WaitSendEvent return without blocking while signals are pending. It
            // is incremented before the release, so a woken waiter never sees fewer signals than
            // releases.
            Interlocked.Increment(ref this._signalCounter);

            this._waitForAvailableBuffers.SafeRelease();
        }

        public void SetCancellationToken(CancellationToken cancellationToken)
        {
            // Order matters: WaitSendEvent treats index 0 as cancellation and any other success
            // index as the semaphore. Swapping the handles would invert that meaning.
            this._awaiters = new IntPtr[] { cancellationToken.WaitHandle.SafeWaitHandle.DangerousGetHandle(), this._waitForAvailableBuffers.SafeWaitHandle.DangerousGetHandle() };
            this._awaiterHandles = new WaitHandle[] { cancellationToken.WaitHandle, this._waitForAvailableBuffers };
        }

        public bool WaitSendEvent()
        {
            if (this._awaiters == null)
            {
                throw new InvalidOperationException("Must call SetCancellationToken first");
            }

            try
            {
                long count = 0;

                Interlocked.Increment(ref _waitSendEventCount);

                // A pending signal is consumed from the counter without taking the semaphore, so
                // the semaphore count can stay above the counter.
                if (this._signalCounter > 0)
                {
                    // Just for ensuring that the signal counter is always exactly the number of events in the
                    // later waiting queue. That could be off by one in a few cases at the time of dispose
                    Interlocked.Decrement(ref this._signalCounter);

                    return true;
                }

                while (true)
                {
                    // Waits up to 50 ms for either handle, so the loop runs again about 20 times a
                    // second while idle. A failed wait raises Win32Exception, which none of the
                    // catch blocks below handle.
                    // Where kernel32 is not at hand, the same wait on the managed handles gives the
                    // same indexes (258 is the timeout).
                    int index = OperatingSystem.IsWindows()
                        ? WaitForMultipleObjectsWrapper(2, this._awaiters, false, 50)
                        : WaitHandle.WaitAny(this._awaiterHandles, 50);

                    switch (index)
                    {
                        // Cancelled
                        case 0:
                            return false;

                        // Timed out waiting for buffers to send
                        case 258:
                            if (this._signalCounter > 0)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("Signal-counter out of synch with send-semaphore. Synching up!");
                                }
                            }

                            count += 1;

                            if (Logger.IsTraceEnabled)
                            {
                                // Every 20 times we wait and have not received anything to print
                                // a trace message
                                if (count > 0)
                                {
                                    if (count % 20 == 0)
                                    {
                                        // This is the elapsed time estimated from the timeouts,
                                        // for example 40 timeouts × 50 ms = 2000 ms. Actual time
                                        // is longer if the thread was descheduled.
                                        long milliSecondsSinceStartWait = 50L * count;

                                        Logger.Trace($"WaitSendEvent: Waiting to send... {milliSecondsSinceStartWait}");
                                    }
                                }
                            }
                            break;

                        // WaitHandle for buffers to send
                        default:
                            return true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (AbandonedMutexException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        private static int WaitForMultipleObjectsWrapper(int nCount, IntPtr[] pHandles, bool bWaitAll, uint dwMilliseconds)
        {
            int result = Win32Helpers.WaitForMultipleObjects(nCount, pHandles, bWaitAll, dwMilliseconds);

            // A result of -1 means the wait failed, and the Win32Exception then reads the last
            // platform error.
            if (result == -1)
            {
                throw new Win32Exception();
            }

            return result;
        }

        public void Dispose()
        {
            try
            {
                if (!this._disposed)
                {
                    this._disposed = true;

                    this._waitForAvailableBuffers.Dispose();

                    // Clearing the handles makes any later WaitSendEvent throw
                    // InvalidOperationException instead of waiting on a disposed handle.
                    this._awaiters = null;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
