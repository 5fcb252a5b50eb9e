using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>Defines a platform</summary>
    /// <remarks>
    /// <para>Each instance of FittingDevice has an instance of Platform. The platform tells the fitting device which tape out it is, which platform it is, along with all the memory spaces and the different special handling different platforms might need. Like handshake or watchdogs.</para>
    /// </remarks>
    public abstract class Platform : IPlatform
    {
        #region Private Fields

        private readonly Dictionary<string, RegisterSpace> _registerSpace;

        #endregion

        #region Private Fields

        private Dictionary<string, MemorySpace> _memorySpace;

        #endregion

        #region Abstract Properties

        /// <summary>Indicates which monitors are available for this platform</summary>
        public abstract ReadOnlyCollection<PlatformMonitorTypes> AvailableMonitorTypes { get; }

        #endregion

        #region Public Events
        /// <summary>
        /// Occurs just before the bootloader is handle boot. Internal for now.
        /// </summary>
        internal event EventHandler<BootEventArgs> BeforeBoot;

        /// <summary>
        /// Occurs after the bootloader is handle boot. Internal for now.
        /// </summary>
        internal event EventHandler<BootEventArgs> AfterBoot;

        /// <summary>Occurs if the connection is lost with the device</summary>
        public event EventHandler<ConnectionEventArgs> ConnectionLost;

        /// <summary>Occurs if the connection is regained with the device</summary>
        public event EventHandler<ConnectionEventArgs> ConnectionRegained;

        /// <summary>
        /// Starts out true, so the first failed check raises ConnectionLost while a first
        /// successful check raises nothing.
        /// </summary>
        private bool isConnected = true;

        #endregion Public Events

        #region Constructors

        /// <summary>
        /// Constructor for a platform
        /// </summary>
        /// <param name="name">Platform name</param>
        /// <param name="memorySpaces">Memory spaces for the platform</param>
        /// <param name="registerSpaces">Register spaces for the platform</param>
        protected Platform(string name, byte tapeOutVersion, ProcessorType processorType, ICollection<MemorySpace> memorySpaces, ICollection<RegisterSpace> registerSpaces)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, nameof(name));
            }
            if (memorySpaces == null)
            {
                throw new ArgumentNullException(nameof(memorySpaces));
            }
            if (registerSpaces == null)
            {
                throw new ArgumentNullException(nameof(registerSpaces));
            }

            Name = name;
            ProcessorType = processorType;
            TapeOutVersion = tapeOutVersion;
            MinorVersion = 0;
            FlashWriteProtectedStart = FlashWriteProtectedEnd = -1;

            // Digits after the first dot become MinorVersion. For example, "Coyote.16" gives 16. A
            // name ending in a dot leaves it at 0. Text that is not numeric or is above 255 makes
            // byte.Parse throw.
            var dot = name.IndexOf(".", StringComparison.Ordinal);
            if (dot != -1 && dot != (name.Length - 1))
            {
                MinorVersion = byte.Parse(name.Substring(dot + 1));
            }

            // ToDictionary throws on duplicate names, so every memory space and every register
            // space name must be unique.
            _memorySpace = memorySpaces.ToDictionary(x => x.Name);
            _registerSpace = registerSpaces.ToDictionary(x => x.Name);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// List of all available monitor types
        /// </summary>
        public IReadOnlyCollection<PlatformMonitorTypes> AvailableMonitorTypesCollection => this.AvailableMonitorTypes;

        /// <summary>
        /// Is I2CFast mode supported?
        /// </summary>
        public virtual bool IsI2CFastModeSupported => false;
        public ReadOnlyDictionary<string, MemorySpace> MemorySpaces
        {
            get
            {
                // Each get wraps the current dictionary again. A later internal set replaces the
                // dictionary, and wrappers taken earlier keep pointing at the old one.
                return new ReadOnlyDictionary<string, MemorySpace>(_memorySpace);
            }
            internal set
            {
                // Copies the incoming entries, so later changes to the caller's dictionary are not
                // seen here.
                _memorySpace = new Dictionary<string, MemorySpace>(value);
            }
        }
        /// <summary>
        /// List of memory spaces
        /// </summary>
        /// <remarks>
        /// This list should not be modified, unfortunally it isn't readonly for backwards compatibility
        /// </remarks>
        public IReadOnlyDictionary<string, MemorySpace> MemorySpacesDictionary => _memorySpace;

        /// <summary>
        /// Gets or sets the platform name
        /// </summary>
        [ConfigurationProperty]
        public string Name { get; protected set; }

        /// <summary>
        /// Gets or sets the type of processor
        /// </summary>
        public ProcessorType ProcessorType { get; protected set; }

        /// <summary>
        /// Gets the tape out version
        /// </summary>
        public byte TapeOutVersion { get; protected set; }

        /// <summary>
        /// Gets the minor version
        /// </summary>
        public byte MinorVersion { get; protected set; }

        /// <summary>
        /// Sets the tape out version without knowledge about the Mir fw
        /// </summary>
        public void SetTapeOutVersion(byte value)
        {
            this.TapeOutVersion = value;
        }

        /// <summary>
        /// Gets the position of the IsBooted flag
        /// </summary>
        public virtual int BootIndicatorAddress
        {
            get
            {
                return 64;
            }
        }

        /// <summary>
        /// Gets register spaces for the Platform
        /// </summary>
        public ReadOnlyDictionary<string, RegisterSpace> RegisterSpaces
        {
            get
            {
                return new ReadOnlyDictionary<string, RegisterSpace>(_registerSpace);
            }
        }
        
        /// <summary>
        /// Gets read-only register space collection for the platform
        /// </summary>
        public IReadOnlyDictionary<string, RegisterSpace> RegisterSpacesDictionary => _registerSpace;
        
        /// <summary>
        /// Gets a list of supported flash sizes
        /// </summary>
        public virtual ReadOnlyCollection<int> SupportedFlashSizes
        {
            get
            {
                return new[] { FlashSize }.AsReadOnly();
            }
        }
        
        /// <summary>
        /// Gets the read-only collection of supported flash sizes
        /// </summary>
        public IReadOnlyCollection<int> SupportedFlashSizesCollection => SupportedFlashSizes;

        /// <summary>
        /// Gets and sets the supported protocol
        /// </summary>
        public Protocols Protocol { get; set; }

        /// <summary>
        /// Gets a value indicating whether the fitting device is upt and performing its normal task
        /// </summary>
        [Obsolete]
        public bool IsBooted
        {
            get
            {
                throw new NotSupportedException("Deprecated function");
            }
        }

        /// <summary>
        /// Gets or sets the flash info
        /// </summary>
        public IFlashInfo FlashInfo { get; protected set; }

        /// <summary>
        /// Gets the flash size
        /// </summary>
        public int FlashSize { get; protected set; }
        
        /// <summary>
        /// Gets or sets the size of each flash page
        /// </summary>
        /// <value>The size of each flash page.</value>
        public int FlashPageSize { get; protected set; }
        
        /// <summary>
        /// Gets the start address of flash write protection.
        /// </summary>
        /// <value>The start address of flash write protection.</value>
        public int FlashWriteProtectedStart { get; protected set; }

        /// <summary>
        /// Gets the end address of flash write protection.
        /// </summary>
        /// <value>The end address of flash write protection.</value>
        public int FlashWriteProtectedEnd { get; protected set; }

        /// <summary>
        /// Gets the Address in Host_I2C where the buffered data should be read or written.
        /// </summary>
        public virtual byte HostI2CBufferedAddress
        {
            get
            {
                return 0x25;
            }
        }

        /// <summary>
        /// Gets the pattern for acknowledging a command
        /// </summary>
        public virtual byte CommandAcknowledge
        {
            get { return 0x02; }
        }

        /// <summary>
        /// Gets the header size from the command read
        /// </summary>
        public virtual byte HostI2CCommandReadHeaderSize
        {
            get { return 0x02; }
        }

        /// <summary>
        /// True, if using flash write protection
        /// </summary>
        public bool UsingFlashWriteProtection
        {
            get
            {
                // Protection counts as on only when a start has been set (not -1) and start and
                // end differ. The constructor sets both to -1.
                return FlashWriteProtectedStart != -1 && (FlashWriteProtectedStart != (Int64)FlashWriteProtectedEnd);
            }
        }

        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Determines if this platform is capable of monitoring the given types
        /// </summary>
        public virtual bool CanDoMonitor(PlatformMonitorTypes types)
        {
            // None on its own is never supported.
            if (types == PlatformMonitorTypes.None)
            {
                return false;
            }
            var result = true;
            // Every single flag inside types must appear in AvailableMonitorTypes. One missing
            // flag makes the whole result false.
            foreach (PlatformMonitorTypes monitor in Enum.GetValues(typeof(PlatformMonitorTypes)))
            {
                if ((types & monitor) == monitor && monitor != PlatformMonitorTypes.None)
                {
                    result &= this.AvailableMonitorTypes.Contains(monitor);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks the state of the given monitor
        /// </summary>
        public void DoMonitor(Channel channel, PlatformMonitorTypes types)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Events fire only when the state changes, so repeated failures raise ConnectionLost
            // once, until a later success raises ConnectionRegained.
            if ((types & PlatformMonitorTypes.Connection) == PlatformMonitorTypes.Connection)
            {
                if (channel.CheckConnection())
                {
                    if (!this.isConnected)
                    {
                        this.isConnected = true;
                        this.RaisePlatformConnectionRegained(channel.Side);
                    }

                    this.isConnected = true;
                }
                else
                {
                    if (this.isConnected)
                    {
                        this.isConnected = false;
                        this.RaisePlatformConnectionLost(channel.Side);
                    }

                    this.isConnected = false;
                }
            }
        }

        /// <summary>
        /// Creates a new platform state monitor
        /// </summary>
        public virtual PlatformStateMonitor CreateMonitor(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            return new PlatformStateMonitor(channel, this);
        }

        /// <summary>
        /// Call this function whenever the host has regained connect with the platform after which the Connection Regained event is raised.
        /// </summary>
        protected internal void RaisePlatformConnectionRegained(Side side)
        {
            // Copies the handler into a local first, so a subscriber removed between the null
            // check and the call cannot cause a null dereference.
            EventHandler<ConnectionEventArgs> handler = this.ConnectionRegained;
            if (handler != null)
            {
                handler(this, new ConnectionEventArgs(side, true));
            }
        }

        /// <summary>
        /// Call this function whenever the host is not able to connect with the platform anymore. Then the Connection Lost event is raised.
        /// </summary>
        protected internal void RaisePlatformConnectionLost(Side side)
        {
            EventHandler<ConnectionEventArgs> handler = this.ConnectionLost;
            if (handler != null)
            {
                handler(this, new ConnectionEventArgs(side, false));
            }
        }

        /// <summary>
        /// Call this function just before before booting. Subscribers will be able to handle the event
        /// </summary>
        protected internal void RaiseBeforeBoot(BootType bootType)
        {
            EventHandler<BootEventArgs> handler = this.BeforeBoot;
            if (handler != null)
            {
                handler(this, new BootEventArgs(bootType));
            }
        }

        /// <summary>
        /// Call this function after booting occurred (even if booting failed). Subscribers will be able to handle the event
        /// </summary>
        protected internal void RaiseAfterBoot(BootType bootType, bool bootFailed, Side side)
        {
            EventHandler<BootEventArgs> handler = this.AfterBoot;
            if (handler != null)
            {
                handler(this, new BootEventArgs(bootType, bootFailed, side));
            }
        }

        /// <summary>
        /// Get the memoryspace commit-order eg. in the csv file. If it cannot be found int.Maxvalue will be returned
        /// </summary>
        /// <returns>
        /// Memoryspace commit order for chosen platform
        /// </returns>
        public int GetCommitOrder(string memorySpace)
        {
            var commitOrder = int.MaxValue;

            // Returns int.MaxValue when the space is missing or is not a FixedSizeMemorySpace, so
            // such spaces sort last.
            if (this.MemorySpaces.ContainsKey(memorySpace) &&
                this.MemorySpaces[memorySpace] is FixedSizeMemorySpace)
            {
                commitOrder = ((FixedSizeMemorySpace)this.MemorySpaces[memorySpace]).CommitOrder;
            }

            return commitOrder;
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// Overridden to make sure we have value equality, not default referrence equality.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            Platform that = obj as Platform;
            if (that == null)
            {
                return false;
            }

            // Equality and the hash code use only Name, so platforms with the same name but
            // different tape-out versions compare equal.
            return this.Name == that.Name;
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// Overridden to make sure we have value equality, not default referrence equality.
        /// </summary>
        /// <returns>A hash code for the current System.Object.</returns>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// Checks if this platform is compatible with another platform (which generally means they are the same processor type)
        /// </summary>
        /// <param name="other">Platform to compare with</param>
        /// <returns>True if compatible</returns>
        public virtual bool IsCompatible(Platform other)
        {
            return this.IsCompatible((IPlatform)other);
        }


        /// <summary>
        /// Checks if this platform is compatible with another platform (which generally means they are the same processor type)
        /// </summary>
        /// <param name="other">Platform to compare with</param>
        /// <returns>True if compatible</returns>
        public virtual bool IsCompatible(IPlatform other)
        {
            // A null other is never compatible. Otherwise only the processor type is compared.
            return other != null && other.ProcessorType == this.ProcessorType;
        }

        /// <summary>
        /// Rebuild platform information, using passed info4.
        /// </summary>
        /// <param name="side"> Side in which this platform is attached</param>
        /// <param name="info">Info4 structure from file</param>
        protected internal virtual void UpdatePlatform(Side side, LolaInfo info)
        {
        }

        #endregion Public Methods

        /// <summary>
        /// Creates a platform based on its name.
        /// NB: C7 and Coyote.16 will always create a generic platform since the platform cannot be inferred from these platform names.
        /// </summary>
        public static Platform CreatePlatform(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The case-insensitive check accepts a lowercase "c", but the StartsWith and Replace
            // calls below only match an uppercase "C".
            if (!name.ToUpperInvariant().StartsWith("C"))
            {
                throw new ArgumentException("Only Coyote platforms are supported");
            }

            // Any name beginning with "C7" maps to the single "C7" platform, whatever follows it.
            if (name.StartsWith("C7"))
            {
                return CommunicationReflector.Instance.CreatePlatform("C7");
            }

            // Every "C" in the name becomes "Coyote", and the part after the first dot is dropped.
            // For example, "C5.2" gives "Coyote5".
            String platformName = name.Replace("C", "Coyote").Split('.')[0];

            // "Coyote4" is looked up as "Coyote4Arm".
            if (platformName == "Coyote4")
            {
                platformName += "Arm";
            }

            return CommunicationReflector.Instance.CreatePlatform(platformName);
        }
    }

    #region Event Argument classes

    /// <summary>
    /// Arguments for platform-related events that include information about the platform
    /// </summary>
    public class PlatformChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PlatformChangedEventArgs(Platform platform)
        {
            this.Platform = platform;
        }

        /// <summary>
        /// Platform associated with the event
        /// </summary>
        public Platform Platform { get; }
    }

    #endregion Event Argument classes
}
