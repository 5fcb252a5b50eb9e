using System;
using System.Linq;
using System.Threading;

using NLog;

using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Monitors a platforms state
    /// </summary>
    /// <remarks> 
    /// <para> The platform state monitor essentially polls the platform: <see cref="Platform.DoMonitor"/>. It does this every so often (users setting) on a separate thread.</para>
    /// </remarks>
    public class PlatformStateMonitor : IDisposable
    {
        private readonly Channel channel;
        private readonly Platform platform;
        private bool isStopped = true;
        /// <summary>
        /// Default polling period in milliseconds.
        /// </summary>
        private int monitorInterval = 500;

        #region Events
        /// <summary>
        /// Occurs when the platform state changed
        /// </summary>
        public event EventHandler<EventArgs> StateChanged;

        /// <summary>
        /// Called just before LostConnection
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionLost;

        /// <summary>
        /// Called just before RegainedConnection
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionRegained;
        #endregion Events

        #region Public Properties
        /// <summary>
        /// Gets the monitored platform
        /// </summary>
        public Platform Platform
        {
            get
            {
                return this.platform;
            }
        }

        /// <summary>
        /// Checks if we booted the device
        /// </summary>
        /// <remarks> 
        /// <para>If the device hasn't been booted we have no need monitoring and the monitors stop.</para>
        /// </remarks>
        public BootState BootState { get; set; } 

        /// <summary>
        /// Gets or sets the monitor interval in Milliseconds.
        /// </summary>
        public int MonitorInterval
        {
            get
            {
                return this.monitorInterval;
            }

            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                this.monitorInterval = value;

                if (this.timer != null && !this.isStopped)
                {
                    // A due time of 0 makes the next poll happen at once and then repeat at the
                    // new interval. This happens only while monitoring is running.
                    this.timer.Change(0, this.monitorInterval);
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <remarks>
        /// <para>Set BootState to false initially.</para>
        /// </remarks>
        /// <param name="channel">The channel that this monitor should monitor.</param>
        /// <param name="platform">The platform to monitor.</param>
        public PlatformStateMonitor(Channel channel, Platform platform)
        {
            this.channel = channel;

            this.platform = platform;
            // Subscribes to the platform's events without ever unsubscribing, so the platform
            // keeps this monitor reachable even after Dispose.
            this.platform.AfterBoot += this.platform_AfterBoot;
            this.platform.ConnectionLost += this.platform_PlatformConnectionLost;
            this.platform.ConnectionRegained += this.platform_PlatformConnectionRegained;

            this.BootState = BootState.NotBooted;
            // Matches the Platform's initial connected state, so both sides agree before the first
            // poll.
            this.IsConnected = true;
        }

        private void platform_AfterBoot(object platform, BootEventArgs e)
        {
            if(e.BootFailed)
            {
                this.BootState = BootState.NotBooted;
            }
            else
            {
                this.BootState = e.BootType == BootType.DspStopped ? BootState.BootedStopped : BootState.BootedRunning;
            }
            this.OnStateChanged(EventArgs.Empty);
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            this.StateChanged?.Invoke(this, e);
        }


        private void platform_PlatformConnectionRegained(object sender, ConnectionEventArgs e)
        {
            this.IsConnected = true;
            this.ConnectionRegained?.Invoke(this, e);
        }

        private void platform_PlatformConnectionLost(object sender, ConnectionEventArgs e)
        {
            this.IsConnected = false;
            this.ConnectionLost?.Invoke(this, e);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Checks if the monitor is currently monitoring
        /// </summary>
        public bool IsMonitoring()
        {
            return timer != null && !isStopped;
        }

        /// <summary>
        /// Checks if the monitor is monitoring the given monitoring types
        /// </summary>
        public bool IsMonitoring(PlatformMonitorTypes types)
        {
            if (!IsMonitoring())
            {
                return false;
            }
            // Every flag contained in types must already be monitored. Passing None returns true
            // while monitoring is running.
            return Enum.GetValues(typeof(PlatformMonitorTypes))
                .Cast<PlatformMonitorTypes>()
                .Where(type => (type & types) == type).All(type => (type & this.monitoredTypes) == type);
        }

        /// <summary>
        /// Gets or sets connection state
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Starts monitoring if not already started
        /// </summary>
        /// <remarks>
        /// <para>If the platform does not support a monitor an exception is thrown.</para>
        /// </remarks>
        /// <param name="types">What monitoring types to monitor</param>
        public void StartMonitoring(PlatformMonitorTypes types)
        {
            if (!this.platform.CanDoMonitor(types))
            {
                throw new CommunicationException(this.platform.Name + " does not support monitoring " + types.ToString());
            }

            this.isStopped = false;

            // OR-ing into None gives the same result as assigning, so both branches merge the new
            // flags into the set already monitored.
            if (this.monitoredTypes == PlatformMonitorTypes.None)
            {
                this.monitoredTypes = types;
            }
            else
            {
                this.monitoredTypes |= types;
            }

            if (timer != null)
            {
                // Restarting waits a full interval before the first poll, unlike the
                // MonitorInterval setter.
                this.timer.Change(this.monitorInterval, this.monitorInterval);
            }
            else
            {
                this.timer = new Timer(this.Callback, null, this.monitorInterval, this.monitorInterval);
            }
        }

        [NonSerialized]
        private Timer timer;
        private PlatformMonitorTypes monitoredTypes = PlatformMonitorTypes.None;

        private void Callback(object state)
        {
            try
            {
                // Pauses the timer while DoMonitor runs, so a slow check cannot overlap with the
                // next tick. Dispose can race with the callback, which is why
                // ObjectDisposedException is swallowed.
                this.timer.Change(-1, -1);
            }
            catch (ObjectDisposedException)
            {
            }

            try
            {
                // Any exception from the check is dropped, so a failing poll never ends the timer
                // thread.
                this.platform.DoMonitor(this.channel, this.monitoredTypes);
            }
            catch (Exception)
            {
            }

            try
            {
                // Re-arms the timer unless StopAllMonitors ran during the check.
                if (!this.isStopped)
                {
                    this.timer.Change(this.monitorInterval, this.monitorInterval);
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Stops monitoring if the given type is the last monitoring type stop the timer.
        /// </summary>
        /// <param name="types">What monitoring types to stop</param>
        public void StopMonitoring(PlatformMonitorTypes types)
        {
            // Clears only the given flags. The timer stops only when none are left.
            this.monitoredTypes &= ~types;

            if (this.monitoredTypes == PlatformMonitorTypes.None)
            {
                this.StopAllMonitors();
            }
        }

        /// <summary>
        /// Stop all monitors
        /// </summary>
        public void StopAllMonitors()
        {
            this.isStopped = true;
            // Stops the timer without disposing it, so StartMonitoring can reuse it.
            this.timer?.Change(-1, -1);
        }
        #endregion Public Methods

        #region IDisposable Members

        /// <summary>
        /// Required for IDisposable, see MSDN
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Free resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.timer?.Dispose(); 

                // Clears the subscribers so that handlers are not called after disposal.
                this.StateChanged = null;
                this.ConnectionLost = null;
                this.ConnectionRegained = null;
            }
        }
        #endregion
    }
}
