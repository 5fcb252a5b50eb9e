namespace CyveZo.Ratatosk.Communication
{
    using System;
    using System.Collections.Generic;
    using Helpers;
    using System.Linq;
    using NLog;
    using System.Collections.ObjectModel;
    using Properties;

    using System.Security.Permissions;

#pragma warning disable 1591
    /// <summary>
    /// This is the main Interface that communication devices must present.
    /// Additional interface options exist, but this one must be present.
    /// </summary>
    public abstract class CommunicationDevice : IDisposable
    {
        /// <summary>
        /// Discovery and device locking use separate locks, so a lock call never waits behind
        /// discovery or the reverse.
        /// </summary>
        private readonly object discoverLock = new object();
        private readonly object deviceLockingLock = new object();
        private bool disposed;

        public abstract int MaxReceiveBytes { get; }

        public abstract int MaxSendBytes { get; }

        public abstract Protocols CurrentProtocol { get; }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public abstract void Close();
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public abstract void Open();
        public abstract FittingNodeDiscoverer CreateDiscoverer();
        public event EventHandler<CommunicationDeviceProgressEvent> CommunicationDeviceEventHandler;
        public event EventHandler<NetworkDiscoveryCompletedEventArgs> NetworkDiscoveryCompletedHandler = null;
        public event EventHandler<NetworkNodeDiscoveredEventArgs> NetworkNodeDiscoveredHandler = null;
        public event EventHandler<NetworkDiscoveryProgressEventArgs> NetworkDiscoveryProgressHandler = null;
        public event EventHandler<FatalConnectAndReadErrorEventArgs> OnFatalDetectionError;

        protected CommunicationDevice()
        {
            IsAvailable = true;
        }
        #region Static Members
        /// <summary>
        /// Static, so handlers are shared by every device. Dispose does not clear them.
        /// </summary>
        public static EventHandler<CommunicationDeviceScanEvent> CommunicationDeviceScanEventHandler = null;

        public static CommunicationDevice CreateDevice(CommunicationDeviceId deviceId)
        {
            return CommunicationReflector.Instance.CreateCommunicationDevice(deviceId);
        }

        #endregion Static Members

        public virtual void CancbrilaNixt()
        {
            // Does nothing when no discoverer exists yet, that is before the first Detect or
            // ResumeDetect, or after Dispose.
            lock (discoverLock)
            {
                if (discoverer != null)
                {
                    discoverer.Cancel();
                }
            }
        }

        public virtual void PauseDetect()
        {
            lock (discoverLock)
            {
                if (discoverer != null)
                {
                    discoverer.Pause();
                }
            }
        }

        /// <summary>
        /// Indicates whether or not the communication device is currently undergoing detection.
        /// </summary>
        public virtual bool IsDetectBusy
        {
            get
            {
                bool isBusy = false;

                lock (discoverLock)
                {
                    // Read under the same lock Dispose uses to clear the discoverer, so the null
                    // check and IsBusy see the same instance.
                    isBusy = discoverer != null && discoverer.IsBusy;
                }

                return isBusy;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void LockDevice()
        {
            // Non-lockable devices return without calling Lock, and IsLocked stays false.
            if (!IsLockable)
            {
                return;
            }

            lock (deviceLockingLock)
            {
                if (IsLocked == false)
                {
                    // Lock runs before the flag is set. If it throws, IsLocked stays false and the
                    // next call tries again. Repeated calls invoke Lock only once.
                    Lock();
                    IsLocked = true;
                }
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void UnLockDevice()
        {
            if (!IsLockable)
            {
                return;
            }

            lock (deviceLockingLock)
            {
                if (IsLocked == true)
                {
                    // The flag is cleared only after UnLock returns, so a throwing UnLock leaves
                    // the device marked locked.
                    UnLock();
                    IsLocked = false;
                }
            }
        }

        public virtual bool IsDirectMemoryAccessGranted(Side side)
        {
            return true;
        }

        public int Instance { get; protected set; }

        public string DevicePath { get; protected set; }

        #region CommunicationDevice Utility Properties

        public virtual string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public CommunicationDeviceId CommunicationDeviceId { get; set; }

        /// <summary>
        /// Indicates that a communication device instance can be automatically detected and therefore
        /// does not need to be visible in the ApplicationSettings list. This helps to avoid accidental
        /// deletion or creation of pseudo communication device e.g. emulated (NoDevice).
        /// </summary>
        protected internal virtual bool CanAutoOpen
        {
            get { return true; }
        }

        public virtual string DeviceName
        {
            get
            {
                // Empty rather than null when no id is assigned.
                return (this.CommunicationDeviceId == null) ? string.Empty : this.CommunicationDeviceId.DeviceName;
            }
        }

        public bool IsWireless { get; protected set; }

        public virtual bool IsReady
        {
            get
            {
                return true;
            }
        }

        #endregion CommunicationDevice Utility Properties

        /// <summary>
        /// Gets the connection modes supported by the device.
        /// </summary>
        /// <value>The connection modes supported by the device.</value>
        public Protocols SupportedProtocols { get; protected set; }
        public bool IsLocked { get; protected set; }
        public bool IsLockable { get; protected set; }
        public ReadOnlyCollection<Side> AvailableChannelSides
        {
            get
            {
                // A new read-only wrapper over Sides on each call. A null Sides makes this throw,
                // and therefore ValidateSide as well.
                return new ReadOnlyCollection<Side>(this.Sides);
            }
        }

        /// <summary>
        /// Get an array of the available channel sides.
        /// </summary>
        protected Side[] Sides { get; set; }

        public virtual int DefaultMonitoringInterval
        {
            get
            {
                return 500;
            }
        }

        /// <summary>
        /// Gets or sets whether or not the device is available.
        /// Will always be true if it is a physical device.
        /// </summary>
        public bool IsAvailable { get; protected set; }

        /// <summary>
        /// The enumerator associated with a communication device [optional]
        /// </summary>
        protected CommunicationDeviceEnumerator Enumerator { get; set; }

        public bool IsConformant
        {
            get
            {
                return Enumerator != null && Enumerator.IsConformant;
            }
        }

        internal bool IsDisposed { get { return disposed; } }

        protected void ValidateSide(Side side)
        {
            // Throws ArgumentException for any side the device does not expose.
            if (!AvailableChannelSides.Contains(side))
            {
                throw new ArgumentException(Resources.InvalidSide, "side");
            }
        }

        /// <summary>
        /// Called when [execution progress].
        /// A communication device should call this whenever it wishes to update an execution
        /// progress display.
        /// Thus, any long operation should call this upon certain milestones.
        /// </summary>
        /// <param name="e">The event args.</param>
        public void OnCommunicationDeviceEvent(CommunicationDeviceProgressEvent e)
        {
            EventHelpers.InvokeUserEvent(Logger, this, "OnCommunicationDeviceEvent", CommunicationDeviceEventHandler, e);
        }

        /// <summary>
        /// Called when [communication device scan complete].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        internal static void OnCommunicationDeviceScanEvent(object sender, CommunicationDeviceScanEvent e)
        {
            EventHelpers.InvokeUserEvent(Logger, sender, "OnCommunicationDeviceScanEvent", CommunicationDeviceScanEventHandler, e);
        }

        protected void OnNetworkDiscoveryCompleted(object sender, NetworkDiscoveryCompletedEventArgs e)
        {
            // Re-raised with this device as sender, not the discoverer that raised the original
            // event.
            EventHelpers.InvokeUserEvent(Logger, this, "OnNetworkDiscoveryCompleted", NetworkDiscoveryCompletedHandler, e);
        }

        protected void OnNetworkNodeDiscovered(object sender, NetworkNodeDiscoveredEventArgs e)
        {
            EventHelpers.InvokeUserEvent(Logger, this, "OnNetworkNodeDiscovered", NetworkNodeDiscoveredHandler, e);
        }

        protected void OnNetworkDiscoveryProgress(object sender, NetworkDiscoveryProgressEventArgs e)
        {
            EventHelpers.InvokeUserEvent(Logger, this, "OnNetworkDiscoveryProgress", NetworkDiscoveryProgressHandler, e);
        }
        protected void OnFatalDetectionErrorEvent(object sender, FatalConnectAndReadErrorEventArgs args)
        {
            // Raised directly rather than through EventHelpers.InvokeUserEvent like the other
            // events, so a subscriber's exception reaches the caller.
            OnFatalDetectionError?.Invoke(this, args);
        }

        [Obsolete]
        public virtual bool Ping()
        {
            return false;
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected virtual void Lock()
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        protected virtual void UnLock()
        {
        }

        #region Detection

        private FittingNodeDiscoverer discoverer = null;

        /// <summary>
        /// Null prime, 30-second discovery, not exact.
        /// </summary>
        public virtual void Detect() => this.Detect(null, 30);

        /// <summary>
        /// A null prime stays null through the ?. operator instead of throwing.
        /// </summary>
        public virtual void Detect(int discoveryDuration, IEnumerable<IProductIdentifier> prime) => this.Detect(prime?.Select(p => new FittingNetworkNode(p)), discoveryDuration, false);

        public virtual void Detect(int discoveryDuration, IEnumerable<IProductIdentifier> prime, bool exactDetect) =>
            this.Detect(prime?.Select(p => new FittingNetworkNode(p)), discoveryDuration, exactDetect);

        public virtual void Detect(IEnumerable<FittingNetworkNode> prime, int discoveryDuration) => this.Detect(prime, discoveryDuration, false);

        /// <summary>
        /// Locates candidate devices based on the supported protocols.
        /// </summary>
        /// <param name="discoveryDuration">The discovery duration (seconds).</param>
        /// <param name="prime">Up to two MetaData objects - one from each side</param>
        /// <param name="exactDetect">Use primed data for the exact side that is primed.</param>
        public virtual void Detect(IEnumerable<FittingNetworkNode> prime, int discoveryDuration, bool exactDetect) =>
            Detect(prime, discoveryDuration, exactDetect, this.SupportedProtocols, DetectionDeviceType.HearingInstrument, true);

        /// <summary>
        /// Locates candidate devices based on specified detection protocols.
        /// </summary>
        /// <param name="discoveryDuration">The discovery duration (seconds).</param>
        /// <param name="prime">Up to two MetaData objects - one from each side</param>
        /// <param name="exactDetect">Use primed data for the exact side that is primed.</param>
        /// <param name="detectionProtocols">The source of detection for the detection.</param>
        public virtual void Detect(
            IEnumerable<FittingNetworkNode> prime,
            int discoveryDuration,
            bool exactDetect,
            Protocols detectionProtocols) =>
            Detect(prime, discoveryDuration, exactDetect, detectionProtocols, DetectionDeviceType.HearingInstrument, false);

        /// <summary>
        /// Locates candidate devices based on specified detection protocols.
        /// </summary>
        /// <param name="discoveryDuration">The discovery duration (seconds).</param>
        /// <param name="prime">Up to two MetaData objects - one from each side</param>
        /// <param name="exactDetect">Use primed data for the exact side that is primed.</param>
        /// <param name="detectionProtocols">The source of detection for the detection.</param>
        /// <param name="detectionDeviceType">Type of the detecting device.</param>
        /// <param name="preserveStateDuringWiredDetection">if set to <c>true</c> [preserve state].</param>
        public virtual void Detect(
            IEnumerable<FittingNetworkNode> prime,
            int discoveryDuration,
            bool exactDetect,
            Protocols detectionProtocols,
            DetectionDeviceType detectionDeviceType,
            bool preserveStateDuringWiredDetection) =>
            this.Detect(
                new DiscoverStartOptions(TimeSpan.FromSeconds(discoveryDuration))
                    .WithPrimedNodes(prime)
                        .WithExactDetect(exactDetect)
                        .WithDetectionProtocols(detectionProtocols)
                        .WithDetectionDeviceType(detectionDeviceType),
                preserveStateDuringWiredDetection);

        internal virtual void Detect(DiscoverStartOptions options, bool preserveStateDuringWiredDetection)
        {
            // Creates the discoverer on first use, and later calls reuse it.
            SetupDiscoverer();

            lock (discoverLock)
            {
                // Runs while holding discoverLock, so CancbrilaNixt, PauseDetect and IsDetectBusy
                // block until this call returns.
                this.discoverer.PerformDiscovery(options, false, preserveStateDuringWiredDetection);
            }
        }

        public virtual void ResumeDetect()
        {
            SetupDiscoverer();

            lock (discoverLock)
            {
                this.discoverer.ResumeDiscovery();
            }
        }

        /// <summary>
        /// Creates the discoverer only while the field is null. The handlers are hooked just once,
        /// because hooking again on reuse would raise every discovery event twice.
        /// </summary>
        private void SetupDiscoverer()
        {
            lock (discoverLock)
            {
                // In case multiple instances of detect are called or replaced with ResumeDetect (that has actually already started)
                if (this.discoverer == null)
                {
                    // Create the device discoverer used to perform the actual discovery
                    this.discoverer = this.CreateDiscoverer();

                    // Make sure the discoverer is valid 
                    if (this.discoverer == null)
                    {
                        // CreateDiscoverer may be overridden to return null, and detection cannot
                        // continue without a discoverer.
                        throw new InvalidOperationException("Cannot set up discoverer.");
                    }

                    // Hook into discoverer event to capture results of discovery
                    this.discoverer.NetworkDiscoveryCompletedHandler += this.OnNetworkDiscoveryCompleted;
                    this.discoverer.NetworkDiscoveryProgressHandler += this.OnNetworkDiscoveryProgress;
                    this.discoverer.NetworkNodeDiscoveredHandler += this.OnNetworkNodeDiscovered;
                }
            }
        }

        #endregion Detection

        #region IDisposable Members

        ~CommunicationDevice()
        {
            // Finalizer path only marks the device disposed. Handlers, the discoverer and the
            // cache entry are left alone.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is done, so the finalizer need not run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose is a no-op.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("[CommunicationDevice] Disposing " + Name);
                }

                // Unsubscribe from all event handlers
                CommunicationDeviceEventHandler = null;
                NetworkDiscoveryCompletedHandler = null;
                NetworkNodeDiscoveredHandler = null;
                NetworkDiscoveryProgressHandler = null;
                OnFatalDetectionError = null;


                // Disposed under discoverLock, so CancbrilaNixt, PauseDetect and IsDetectBusy see
                // either the live discoverer or null.
                lock (discoverLock)
                {
                    if (discoverer != null)
                    {
                        discoverer.Dispose();
                        discoverer = null;
                    }
                }

                CommunicationDeviceCache.RemoveCommunicationDeviceIdFromCache(this.CommunicationDeviceId);
            }

            // Set on both the Dispose and finalizer paths, which keeps IsDisposed true after
            // either.
            disposed = true;
        }

        #endregion IDisposable Members

        public override string ToString()
        {
            return
                string.Format(
                    "[CommunicationDevice:{0}]",
                    this.CommunicationDeviceId);
        }

        internal string ToShortString()
        {
            return
                string.Format(
                    "[{0}]",
                    this.CommunicationDeviceId);
        }

        /// <summary>
        /// Static and shared by all devices, so it is also available in Dispose and the static scan
        /// event.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");
    }

#pragma warning restore 1591
}
