/*
 * Wraps one hearing-instrument program. Its settings come from configuration properties, its
 * components, properties and commands live on a private Blackboard, and a strategy built by a
 * factory carries out every device operation over a Channel. Assigning blackboardComponents fills
 * the blackboard and rebuilds the command map. SetProperties then wraps the visible blackboard
 * properties, merging Actual/Desired pairs, and PropertyChangedHandler subscribes to those
 * wrappers, so it has to be set after SetProperties. Preset values are serialized into and
 * restored from Configuration, keyed by Id and PresetNumber. Dispose returns the preset to Offline
 * before it unhooks and disposes the blackboard, the properties and the components.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Properties;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Product
{
    ///<inheritdoc cref="IEquatable{T}"/>
    ///<inheritdoc cref="IDisposable"/>
    public class HearingInstrumentProgram : IEquatable<HearingInstrumentProgram>, IDisposable
    {
        /// <summary>
        /// The trace and debug calls check IsTraceEnabled or IsDebugEnabled first, so the
        /// interpolated messages are built only when that level is on.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("Ratatosk.HearingInstrument.Program");
        private HearingInstrument _hearingInstrument;
        private ICollection<Ratatosk.Firmware> _firmwares;
        /// <summary>
        /// Start, stop, read, write, synchronize, PresetType and IsActive are all forwarded to this
        /// object. It is replaced each time HearingInstrument is assigned.
        /// </summary>
        private HearingInstrumentProgramStrategies.IHearingInstrumentProgramStrategy _hearingInstrumentProgramStrategy;
        /// <summary>
        /// -1 means no preset has been assigned. The constructor sets it, and CanReadProgram
        /// refuses to read while it is still -1.
        /// </summary>
        private int presetNumber;
        /// <summary>
        /// Written directly only by SetPresetType and the constructor. The public PresetType setter
        /// does not store into it.
        /// </summary>
        private PresetType presetType;
        private BlackboardComponent[] components;
        /// <summary>
        /// Created together with the program and owned by it. Dispose releases it.
        /// </summary>
        private readonly Blackboard blackboard = new Blackboard();
        private StorageLayout storageLayout;
        private ProgramType programType;
        /// <summary>
        /// Makes Dispose run its teardown once. Later calls return at once.
        /// </summary>
        private bool _disposed;

        /// <summary>The Id of the HearingInstrumentProgram specified in the configuration file</summary>
        [ConfigurationProperty]
        public Guid Id { get; internal set; }

        /// <summary>
        /// Gets a unique identifier for this HearingInstrumentProgram instance. Even instances with the same name will
        /// have this value set to a different GUID.
        /// </summary>
        public Guid InstanceId { get; internal set; }

        private string _name;

        ///<inheritdoc cref="HearingInstrumentProgramElement.Name" />
        [ConfigurationProperty]
        public string Name
        {
            get => _name;
            set
            {
                _name      = value;
                // The blackboard's Name is kept equal to the program name on every assignment.
                Blackboard.Name = _name;
            }
        }

        /// <summary>Describes if a fitting team can write and read this program. For example the SPL-Program are used by manufacturer and therefore not allowed to fit</summary>
        [ConfigurationProperty]
        public bool IsFittable { get; internal set; }

        /// <summary> Id/Offset of the application IDs, this is used by the NvramTool to retrieve the program and program links</summary>
        [ConfigurationProperty]
        public int ApplicationId { get; private set; }

        /// <summary>Slot or Container flag</summary>
        [ConfigurationProperty]
        public int ApplicationSlot { get; private set; }

        /// <summary>Gets array of HearingInstrumentProgramLink for backing HearingInstrumentProgramLinkDictionary. Used when serializing/deserializing xml.</summary>
        [ConfigurationProperty]
        internal HearingInstrumentProgramLink[] ProgramLinksBackingCollection
        {
            // Builds a new array from the current dictionary values on each read, so serialization
            // works on a snapshot.
            get => ProgramLinks.Values.ToArray();
            set
            {
                // A null or empty array skips the back-link step, but it is still passed on to
                // build the dictionary.
                if (value != null && value.Any())
                {
                    foreach (var hearingInstrumentProgramLink in value)
                    {
                        // Each link is pointed back at this program before it goes into the
                        // dictionary.
                        hearingInstrumentProgramLink.BaseProgram = this;
                    }
                }

                ProgramLinks = new HearingInstrumentProgramLinkDictionary(value);
            }
        }

        /// <summary>The Preset index of this HearingInstrumentProgram</summary>
        public int? PresetIndex { get; internal set; }

        /// <summary>The program execution priority. 0 is the default priority.
        /// 1 is the lowest priority and is overwritten by 0.
        /// -1 is the highest priority and overwrites 0.</summary>
        [ConfigurationProperty]
        public int ExecutionPriority { get; internal set; }

        /// <summary>Gets the number of the preset, -1 if it hasn't been set</summary>
        public int PresetNumber
        {
            get => presetNumber;
            internal set
            {
                presetNumber = value;
                // Any assignment marks the program dirty, even when the number is unchanged.
                IsDirty     = true;
            }
        }
        /// <summary>SetPresetType of this HearingInstrumentProgram</summary>
        /// <param name="presetType">The type of preset</param>
        internal void SetPresetType(PresetType presetType)
        {
            // Records the type without calling the strategy. Only this method and the constructor
            // change what the PresetType getter returns.
            this.presetType = presetType;
        }

        /// <summary>Gets and sets the PresetType of this HearingInstrumentProgram</summary>
        public PresetType PresetType
        {
            get => presetType;
            set
            {
                // An unchanged type returns early, so the strategy is not asked to switch presets
                // again.
                if (presetType == value)
                {
                    return;
                }

                // The request goes to the strategy. This setter does not write presetType itself.
                _hearingInstrumentProgramStrategy.SetPresetType(value);
            }
        }

        /// <inheritdoc />
        /// <summary>Determines whether any of the properties in the HearingInstrument program has been changed</summary>
        public bool IsDirty { get; set; }

        /// <summary>Gets and sets if the preset is the active preset</summary>
        public bool IsActive
        {
            // No local state is kept; both the getter and the setter go through the current
            // strategy.
            get            => _hearingInstrumentProgramStrategy.IsActive;
            set            => _hearingInstrumentProgramStrategy.IsActive = value;
        }

        /// <summary>Used to spoof dirty state from the outside, for unit testing</summary>
        public void ClearDirty()
        {
            IsDirty = false;
        }

        private ReadOnlyDictionary<string, BlackboardProperty> BlackboardProperties => Blackboard.Properties;

        /// <summary>
        /// CanReadProgram uses this view to call the preset-table command.
        /// </summary>
        private ReadOnlyDictionary<string, BlackboardCommand> BlackboardCommands => Blackboard.Commands;

        /// <summary>Gets the blackboard. For unit-testing.</summary>
        public Blackboard Blackboard => blackboard;

        /// <summary>Feature changed event handler for associated blackboard program</summary>
        /// <param name="a">Sender object</param>
        /// <param name="e">PropertyChanged event argument</param>
        private void OnFeatureChanged(object a, HearingInstrumentPropertyChangedEventArgs e)
        {
            // The args are stamped with this program before forwarding, so subscribers can tell
            // which program raised the change.
            e.Program = this;
            propertyChangedHandler?.Invoke(this, e);
        }

        /// <summary>Gets or sets array of BlackboardComponents for the blackboard. Used in config files</summary>
        [ConfigurationProperty]
        internal BlackboardComponent[] blackboardComponents
        {
            get => components;
            set
            {
                // Assigning null when no components are loaded does nothing.
                if (components == null && value == null)
                {
                    return;
                }

                var blackboardsController = blackboard.BlackboardsController;
                // The blackboard is taken off its controller while it is rebuilt and re-added
                // afterwards, so the controller only sees it after the new components are in
                // place.
                blackboardsController?.RemoveBlackboard(blackboard);

                if (components != null)
                {
                    // The old components are removed one by one before the full Clear.
                    foreach (var comp in components)
                    {
                        blackboard.Remove(comp);
                    }
                }

                blackboard.Clear();
                // ProgramId is copied from Id here, so Id must already be set before components
                // are assigned for the blackboard to carry the right program id.
                blackboard.ProgramId = Id;
                components              = value;
                blackboard.Add(components);

                blackboardsController?.AddBlackboard(blackboard);

                // set programs command dictionary
                commandsDictionary.Clear();
                foreach (var cmd in blackboard.Commands.Keys
                    .Where(n => !blackboard.Commands[n].IsHidden))
                {
                    commandsDictionary.Add(cmd, new HearingInstrumentCommand(cmd, blackboard.Commands[cmd]));
                }
            }
        }

        internal StorageLayout StorageLayout
        {
            get => storageLayout;
            set
            {
                storageLayout           = value;
                // The layout is mirrored onto the blackboard, which holds its own copy of the
                // reference.
                blackboard.StorageLayout = value;
            }
        }

        /// <summary>Reference to the HearingInstrument instance that the HearingInstrumentProgram is connected to</summary>
        public HearingInstrument HearingInstrument
        {
            get => _hearingInstrument;
            internal set
            {
                // Create the ProgramStrategy
                _hearingInstrument                    = value;
                // The instrument is stored first, so the factory's Create(this) sees it. The
                // strategy made in the constructor is discarded, and IsActive and PresetType
                // requests go to the new one from then on.
                _hearingInstrumentProgramStrategy     = new HearingInstrumentProgramStrategies.HearingInstrumentProgramStrategyFactory().Create(this);
            }
        }

        /// <summary>Describes if this program can be persisted to a preset</summary>
        public bool IsAllowedInPreset { get; private set; }

        /// <summary>BlackboardComponents of this program</summary>
        public ReadOnlyCollection<BlackboardComponent> BlackboardComponents
        {
            get
            {
                if (components != null)
                {
                    // A new read-only wrapper is made on each call. It reflects the array held at
                    // that moment.
                    return new ReadOnlyCollection<BlackboardComponent>(components);
                }

                // With no components loaded, an empty collection is returned instead of null.
                return new ReadOnlyCollection<BlackboardComponent>(new List<BlackboardComponent>());
            }
        }

        /// <summary>
        /// Only these three program types count as base programs.
        /// </summary>
        internal bool IsBaseProgram => ProgramType == ProgramType.SoundProcessing || ProgramType == ProgramType.InSituAudiometry || ProgramType == ProgramType.DfsInitialization;

        internal bool IsLinkedProgram => ProgramType == ProgramType.LinkedProgram;

        ///<inheritdoc cref="HearingInstrumentProgramElement.ProgramType" />
        [ConfigurationProperty]
        public ProgramType ProgramType
        {
            get => programType;
            set
            {
                // Reflection finds the enum member matching value. If value is not a named member,
                // GetName returns null and GetField throws.
                var @field = value.GetType().GetField(Enum.GetName(value.GetType(),                value));
                object[] attrs = @field.GetCustomAttributes(typeof(CanBePersistedToAPresetAttribute), false);
                // A program is allowed in a preset only when its ProgramType member carries
                // CanBePersistedToAPresetAttribute.
                IsAllowedInPreset = attrs.Length > 0;
                programType       = value;
                // The type is also pushed to the blackboard, which the visibility filter in
                // SetProperties depends on.
                blackboard.ProgramType = value;
            }
        }

        internal Ratatosk.Firmware Firmware
        {
            get => blackboard.Firmware;
            // The firmware lives on the blackboard; this property only forwards to it.
            set => blackboard.Firmware = value;
        }

        /// <summary>Reads and writes/parses list of firmware files </summary>
        [ConfigurationProperty]
        internal Ratatosk.Firmware[] Firmwares
        {
            // Returns null if no firmware list has been assigned.
            get => _firmwares?.ToArray();
            set
            {
                _firmwares = value;
                // With two or more files all of them are wrapped in one CompositeFirmware. With
                // one, that file is used. With none, FirstOrDefault yields null.
                if (_firmwares.Count > 1)
                {
                    Firmware = new CompositeFirmware(_firmwares);
                }
                else
                {
                    Firmware = _firmwares.FirstOrDefault();
                }

            }
        }
        /// <summary>Properties of this program</summary>
        public ReadOnlyDictionary<string, HearingInstrumentProperty> Properties => new ReadOnlyDictionary<string, HearingInstrumentProperty>(PropertiesDictionary);
        /// <summary>
        /// Keys are blackboard property names. For an Actual/Desired pair the key is the shared
        /// suffix, for example "Gain" for ActualGain and DesiredGain.
        /// </summary>
        internal Dictionary<string, HearingInstrumentProperty> PropertiesDictionary { get; } = new Dictionary<string, HearingInstrumentProperty>();
        /// <summary>Determines if a program read is possible with the current state</summary>
        public bool CanReadProgram
        {
            get
            {
                // The checks run in order: an invalid type, then a disconnected instrument, then
                // an unset preset number each return false before the device is asked.
                if (ProgramType == ProgramType.Invalid || !HearingInstrument.IsConnected || presetNumber == -1)
                {
                    return false;
                }

                // The blackboard command is given the preset number, and its result is cast to
                // bool.
                return (bool) BlackboardCommands["PresetTableHandler.CanReadPresetAtPresetNumber"].Invoke(PresetNumber);
            }
        }

        /// <summary>
        /// Wraps every blackboard property visible for the current ProgramType, so ProgramType must
        /// be set first. On a rerun, plain entries are replaced and existing paired entries are
        /// kept.
        /// </summary>
        internal void SetProperties()
        {
            foreach (var p in Blackboard.Properties.Values.Where(pr => pr.IsVisible(ProgramType)))
            {
                // Names with an Actual or Desired prefix go through pairing instead of being
                // wrapped on their own.
                if (p.Name.StartsWith("Actual") || p.Name.StartsWith("Desired"))
                {
                    HandlePairedVariables(p);
                }
                else
                {
                    PropertiesDictionary[p.Name] = new HearingInstrumentProperty(this, p);
                }
            }
        }


        /// <summary>
        /// Holds the combined subscribers. OnFeatureChanged and Dispose use it.
        /// </summary>
        private event EventHandler<HearingInstrumentPropertyChangedEventArgs> propertyChangedHandler;

        /// <summary>
        /// Write-only. Each assignment adds the handler and subscribes the combined delegate to
        /// every property that exists now. Properties created later by SetProperties are not
        /// subscribed.
        /// </summary>
        internal EventHandler<HearingInstrumentPropertyChangedEventArgs> PropertyChangedHandler
        {
            set
            {
                propertyChangedHandler += value;
                foreach (var hip in Properties.Values)
                {
                    hip.HiPropertyChanged += propertyChangedHandler;
                }
            }
        }
        /// <summary>Commands of this program</summary>
        public ReadOnlyDictionary<string, HearingInstrumentCommand> Commands => new ReadOnlyDictionary<string, HearingInstrumentCommand>(commandsDictionary);

        /// <summary>
        /// Filled only by the blackboardComponents setter.
        /// </summary>
        private readonly Dictionary<string, HearingInstrumentCommand> commandsDictionary = new Dictionary<string, HearingInstrumentCommand>();

        /// <summary>
        /// Gets the properties used for binaural synchronization.
        /// </summary>
        public IReadOnlyDictionary<string, object> PropertiesForBinauralSynchronization =>
            blackboard.PropertiesForBinauralSynchronization
                .ToDictionary(p => p.Key, p => Blackboard.Properties[p.Value].Value);

        /// <summary>Program links of this program</summary>
        public HearingInstrumentProgramLinkDictionary ProgramLinks { get; private set; } =
            new HearingInstrumentProgramLinkDictionary(Array.Empty<HearingInstrumentProgramLink>());

        /// <summary>
        /// Internal, so instances come from configuration loading or from Clone and
        /// CreateProgramOfThisType.
        /// </summary>
        internal HearingInstrumentProgram()
        {
            // Keeps AllowedValues of the wrapped properties in step with the blackboard. Dispose
            // removes this hook.
            Blackboard.OnValueDomainChanged += Blackboard_OnValueDomainChanged;

            // A new program starts Offline with no preset number.
            presetType = PresetType.Offline;
            presetNumber   = -1;
            // Gives the blackboard a back reference to its program before the strategy is created.
            Blackboard.Program       = this;
            // At this point HearingInstrument is still null. Assigning it later replaces this
            // strategy.
            _hearingInstrumentProgramStrategy = new HearingInstrumentProgramStrategies.HearingInstrumentProgramStrategyFactory().Create(this);
        }

        /// <summary>
        /// Adds a component unless one with the same Name is already present. For example, adding a
        /// second "Eq" when "Eq" exists is ignored.
        /// </summary>
        private void AddBlackboardComponent(BlackboardComponent comp)
        {
            if (components == null)
            {
                components = new[] { comp };
                return;
            }

            // Duplicates are detected by Name, not by reference.
            if (components.All(c => c.Name != comp.Name))
            {
                var complist = new List<BlackboardComponent>(components) { comp };
                comp.Blackboard          = blackboard;
                // The component's blackboard gets this program's Id, the same as the setter does
                // for bulk assignment.
                comp.Blackboard.ProgramId = Id;
                components                = complist.ToArray();
            }
        }

        private void RemoveBlackboardComponent(BlackboardComponent cmp)
        {
            // Rebuilds the array without the first entry equal to cmp, then removes the component
            // from the blackboard as well.
            var complist = new List<BlackboardComponent>(components);
            complist.Remove(cmp);
            components = complist.ToArray();
            blackboard.Remove(cmp);
        }

        private void AddProgramLink(HearingInstrumentProgramLink link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            // Link Ids must be unique. The dictionary is rebuilt with the new link appended
            // instead of being changed in place.
            if (ProgramLinks.Values.All(c => c.Id != link.Id))
            {
                ProgramLinks = new HearingInstrumentProgramLinkDictionary(ProgramLinks.Values.Append(link).ToArray());
            }
            else
            {
                // A duplicate Id throws, and ProgramLinks stays as it was.
                throw new InvalidOperationException("Cannot add a program link with the same ID");
            }
        }

        private void RemoveProgramLink(HearingInstrumentProgramLink link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }

            // Rebuilds the dictionary without the entries equal to link. A link that is not
            // present leaves the set unchanged.
            ProgramLinks = new HearingInstrumentProgramLinkDictionary(ProgramLinks.Values.Where(l => l != link).ToArray());
        }

        private void Blackboard_OnValueDomainChanged(object sender, ValueDomainChangedEventArgs e)
        {
            // Only properties that already have a wrapper are updated. Value-domain changes for
            // other names are ignored.
            if (PropertiesDictionary.TryGetValue(e.PropertyName, out var hiProperty))
            {
                // The new domain is copied into an array, so later changes to the event's sequence
                // do not affect the property.
                hiProperty.AllowedValues = e.ValueDomain.ToArray();
            }
        }

        /// <summary>Starts NLP strategy on the specified port</summary>
        /// <param name="channel">Specifies the communication port used to run the strategy mode</param>
        public void Start(Channel channel)
        {
            if (_logger?.IsTraceEnabled == true)
            {
                // The entry trace runs before the argument checks, so a call with a null channel
                // is still logged.
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(Start)}:> Name={Name}, channel: {channel}");
            }

            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // The instrument must be connected; otherwise a BlackboardException is thrown and the
            // strategy is never called.
            if (!HearingInstrument.IsConnected)
            {
                throw new BlackboardException("HearingInstrument isn't started");
            }

            // Times only the strategy call, for the exit trace.
            var st = Stopwatch.StartNew();

            _hearingInstrumentProgramStrategy.StartProgram(channel);

            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(Start)}:< Name={Name}, Time={st.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>Releases control of the hearing instrument program</summary>
        /// <param name="channel">Specifies the communication port used to release any control</param>
        public void Stop(Channel channel)
        {
            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(Stop)}:> Name={Name}, channel: {channel}");
            }

            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Stop has the same preconditions as Start but no timing trace.
            if (!HearingInstrument.IsConnected)
            {
                throw new BlackboardException("HearingInstrument is not connected");
            }

            _hearingInstrumentProgramStrategy.StopProgram(channel);
        }

        /// <inheritdoc cref="Synchronize(Channel,SynchronizationType)" />
        ///<remarks>Will use <see cref="SynchronizationType.Incremental"/> unless overridden</remarks>
        public void Synchronize(Channel channel)
        {
            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(Synchronize)}: Name={Name}, channel: {channel}");
            }

            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Delegates with Incremental. The overload checks the channel again.
            Synchronize(channel, SynchronizationType.Incremental);
        }

        /// <summary>Starts the synchronization of the programs</summary>
        /// <param name="channel">Specifies the communication port used to run the synchronization</param>
        /// <param name="synchronizationType">Specifies the synchronization type (Full or Incremental)</param>
        public void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(Synchronize)}:> Name={Name}, channel: {channel}, synchronizationType: {synchronizationType}");
            }

            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Unlike Start, there is no connection check here; the strategy decides how to handle
            // a disconnected instrument.
            var st = Stopwatch.StartNew();

            _hearingInstrumentProgramStrategy.Synchronize(channel, synchronizationType);

            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(Synchronize)}:< Name={Name}, Time={st.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>Writes the program to the hearing instrument using the specified communication port</summary>
        /// <param name="channel">Specifies the communication port used to write the program</param>
        internal void WriteProgram(Channel channel)
        {
            if (_logger?.IsDebugEnabled == true)
            {
                _logger.Debug($"{nameof(HearingInstrumentProgram)}.{nameof(WriteProgram)}:> Name={Name}, Preset={PresetNumber}, Channel={channel}");
            }

            // No type or connection check is made here; the strategy handles the write.
            var st = Stopwatch.StartNew();
            _hearingInstrumentProgramStrategy.WriteProgram(channel);

            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(WriteProgram)}:< Name={Name}, Time={st.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>Writes the program to the hearing instrument using the specified communication port</summary>
        /// <param name="channel">Specifies the communication port used to write the program</param>
        internal void WriteGlobalPropertiesProgram(Channel channel)
        {
            if (_logger?.IsDebugEnabled == true)
            {
                _logger.Debug($"{nameof(HearingInstrumentProgram)}.{nameof(WriteGlobalPropertiesProgram)}:> Name={Name}, Preset={PresetNumber}, Channel={channel}");
            }

            var st = Stopwatch.StartNew();
            // Unlike the parameterless overload, this one does not reset the blackboard's dirty
            // flag.
            _hearingInstrumentProgramStrategy.WriteGlobalPropertiesProgram(channel);

            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(WriteGlobalPropertiesProgram)}:< Name={Name}, Time={st.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>Writes the program to the connected hearing instrument</summary>
        internal void WriteProgram()
        {
            if (_logger?.IsDebugEnabled == true)
            {
                _logger.Debug($"{nameof(HearingInstrumentProgram)}.{nameof(WriteProgram)}:> Name={Name}, Preset={PresetNumber}");
            }

            var st = Stopwatch.StartNew();
            _hearingInstrumentProgramStrategy.WriteProgram();

            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(WriteProgram)}:< Name={Name}, Time={st.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>Writes the program to the connected hearing instrument</summary>
        internal void WriteGlobalPropertiesProgram()
        {
            if (_logger?.IsDebugEnabled == true)
            {
                _logger.Debug($"{nameof(HearingInstrumentProgram)}.{nameof(WriteGlobalPropertiesProgram)}: Name={Name}, Preset={PresetNumber}");
            }

            // The dirty flag is reset only after the strategy returns. If the write throws, the
            // flag stays set.
            _hearingInstrumentProgramStrategy.WriteGlobalPropertiesProgram();
            blackboard.IsDirty = false;
        }

        internal void WriteProgramAsFastLoadPreset()
        {
            // Programs of type Invalid are never written as fast-load presets.
            if (ProgramType == ProgramType.Invalid)
            {
                throw new ProductException("Do not write the HearingInstrument program");
            }

            // Logged at debug level without a level check, so this message is built on every call.
            _logger?.Debug($"{nameof(HearingInstrumentProgram)}.{nameof(WriteProgramAsFastLoadPreset)}: Name={Name}, Preset={PresetNumber}");

            _hearingInstrumentProgramStrategy.WriteProgramAsFastLoadPreset();
        }


        /// <summary>Reads the program from the hearing instrument using the specified communication port</summary>
        /// <param name="channel">Specifies the communication port used to read the program</param>
        public void ReadProgram(Channel channel)
        {
            if (_logger?.IsDebugEnabled == true)
            {
                _logger.Debug($"{nameof(HearingInstrumentProgram)}.{nameof(ReadProgram)}:> Name={Name}, Channel={channel}");
            }

            // Checks run in order: an invalid type, then a disconnected instrument, each throwing
            // ProductException. The channel itself is not checked here.
            if (ProgramType == ProgramType.Invalid)
            {
                throw new ProductException("Do not read HearingInstrument program");
            }

            if (!HearingInstrument.IsConnected)
            {
                throw new ProductException("HearingInstrument not started");
            }

            var st = Stopwatch.StartNew();
            _hearingInstrumentProgramStrategy.ReadProgram(channel);

            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(ReadProgram)}:< Name={Name}, Time={st.ElapsedMilliseconds} ms");
            }
        }

        internal HearingInstrumentProgram CreateProgramOfThisType()
        {
            // Clears Configuration's search locations through reflection on its non-public static
            // methods. Configuration is static, so this affects every later lookup.
            var clearLocationsMethod = typeof(Configuration).GetMethod("ClearLocations", BindingFlags.NonPublic | BindingFlags.Static);
            clearLocationsMethod.Invoke(null, new object[] { });
            var addlocationMethod = typeof(Configuration).GetMethod("AddLocation", BindingFlags.NonPublic | BindingFlags.Static);
            // The instrument's Project and then OSProject values, read by reflection, become the
            // new locations, in that order, before the instance is created.
            addlocationMethod.Invoke(null, new object[] { ReflectionHelper.GetProperty<string>(HearingInstrument, "Project") });
            addlocationMethod.Invoke(null, new object[] { ReflectionHelper.GetProperty<string>(HearingInstrument, "OSProject") });
            // Returns a fresh program built from configuration with this program's Id. Its state
            // is not copied from this instance.
            return Configuration.CreateInstance<HearingInstrumentProgram>(Id);
        }

        internal HearingInstrumentProgram Clone()
        {
            // Initializers run in the order written: Id comes before blackboardComponents so the
            // clone's blackboard gets the right ProgramId, and HearingInstrument builds the
            // clone's own strategy. The component array is shared with this program, while the
            // firmware is rebuilt from its Path. A new InstanceId makes the clone unequal to this
            // program.
            var clone                           = new HearingInstrumentProgram
                                                      {
                                                          Name                = Name,
                                                          Firmware            = new Ratatosk.Firmware(Firmware.Path),
                                                          ProgramType         = ProgramType,
                                                          Id                  = Id,
                                                          InstanceId          = Guid.NewGuid(),
                                                          StorageLayout       = StorageLayout,
                                                          HearingInstrument   = HearingInstrument,
                                                          blackboardComponents = components,
                                                          IsDirty             = true
                                                      };
            clone.Blackboard.IsDirtyEventHandler += (_, e) => { IsDirty = e.IsDirty; };
            return clone;
        }

        internal void HookupEvent()
        {
            // Copies each dirty change on the blackboard into IsDirty. Each call adds one more
            // handler.
            Blackboard.IsDirtyEventHandler += (_, e) => { IsDirty = e.IsDirty; };
        }

        private void HandlePairedVariables(BlackboardProperty p)
        {
            // Each Actual property must have a Desired partner, found by swapping the prefix, or a
            // BlackboardException is thrown.
            if(p.Name.StartsWith("Actual") && !blackboard.Properties.ContainsKey(p.Name.Replace("Actual", "Desired")))
            {
                throw new BlackboardException("Found a property named {0} without a matching 'Desired' property.", p.Name);
            }

            // The same rule applies the other way: each Desired property needs an Actual partner.
            if(p.Name.StartsWith("Desired") && !blackboard.Properties.ContainsKey(p.Name.Replace("Desired", "Actual")))
            {
                throw new BlackboardException("Found a property named {0} without a matching 'Actual' property.", p.Name);
            }

            // The prefix is stripped by length: "Actual" has 6 characters and "Desired" has 7, so
            // both ActualGain and DesiredGain give "Gain".
            string key = p.Name.StartsWith("Actual") ? p.Name.Substring(6) : p.Name.Substring(7);

            // Whichever member of the pair comes first creates the combined wrapper, and the
            // second one is skipped.
            if(!PropertiesDictionary.ContainsKey(key))
            {
                PropertiesDictionary[key] = new HearingInstrumentProperty(this, blackboard.Properties["Actual" + key], blackboard.Properties["Desired" + key]);
            }
        }

        /// <summary>Parse and save the data to be persisted in a preset</summary>
        /// <param name="propertiesNames">List of the properties names which are to be persisted</param>
        public void SetPresetData(IEnumerable<string> propertiesNames)
        {
            // A null or empty list returns without touching the stored preset data.
            if (propertiesNames == null) { return; }
            // If no properties were specified, stop processing any further to the save step
            var propList = propertiesNames.ToList();
            if (!propList.Any())
            {
                return;
            }
            // Names that are not in Properties are dropped. Each remaining value is serialized
            // with the serializer for its property's type. The query is lazy and runs when
            // Configuration enumerates it.
            var valuesToSave = propList.Where(p => Properties.ContainsKey(p))
                .Select(p => new { p, prop = Properties[p] })
                .Select(a => new { a, val = ValueSerializer.CreateSerializer(a.prop.Type).Serialize(a.prop.Value) })
                .Select(a => new KeyValuePair<string, string>(a.a.p, a.val));

            // Store the data in the config file, in the designated preset
            Configuration.SetPresetData(Id, PresetNumber, valuesToSave);
        }

        /// <summary>Gets the preset data</summary>
        public void GetPresetData()
        {
            // Entries with null or unknown keys are skipped. Properties that have outgoing
            // coordinators are applied first, because true sorts before false in descending order,
            // and the rest are applied after.
            foreach (var kv in Configuration.GetPresetData(Id, PresetNumber).Where(pair => pair.Key != null && Properties.ContainsKey(pair.Key)).OrderByDescending(p => Properties[p.Key].OutgoingCoordinators.Any()))
            {
                var serializer = ValueSerializer.CreateSerializer(Properties[kv.Key].Type);
                var value      = serializer.Deserialize(kv.Value);

                // With no allowed-value list, the stored value is applied as is.
                if (Properties[kv.Key].AllowedValues == null)
                {
                    Properties[kv.Key].Value = value;
                }
                else if (Properties[kv.Key].AllowedValues.Contains(serializer.Serialize(value)))
                {
                    Properties[kv.Key].Value = value;
                }
                else
                {
                    // A stored value outside the domain is replaced by the first allowed value.
                    // For example, "Mid" against allowed {"Low","High"} becomes "Low".
                    Properties[kv.Key].Value = serializer.Deserialize(Properties[kv.Key].AllowedValues.First());
                }
            }
        }

        /// <summary>
        /// For binaural synchronization demonstrator purposes: Set the values of the properties in a program instance
        /// </summary>
        /// <param name="propertyKeyValueDictionary">Dictionary of key-value pairs containing the properties and their values</param>
        public void SetPropertyValues(IReadOnlyDictionary<string, object> propertyKeyValueDictionary)
        {
            if (_logger?.IsTraceEnabled == true)
            {
                _logger.Trace($"{nameof(HearingInstrumentProgram)}.{nameof(SetPropertyValues)}: Name={Name}, propertyKeyValueDictionary: {propertyKeyValueDictionary}");
            }

            if (propertyKeyValueDictionary == null) { throw new ArgumentNullException(nameof(propertyKeyValueDictionary)); }

            // Writes go straight to the blackboard properties, not through the
            // HearingInstrumentProperty wrappers. Paired values therefore need their full Actual
            // or Desired names.
            var properties = blackboard.Properties;
            foreach (var keyValuePair in propertyKeyValueDictionary)
            {
                // Unknown keys are logged as warnings and skipped, so one bad key does not stop
                // the others from being applied.
                if (!properties.TryGetValue(keyValuePair.Key, out var prop))
                {
                    _logger.Warn($"W BinauralSynchronizeTo error: Property {keyValuePair.Key} not found");
                    continue;
                }

                prop.Value = keyValuePair.Value;
            }
        }

        internal HearingInstrumentProgramLink GetActiveProgramLinkForApplicationSlot(int slot)
        {
            // Returns the first link that is active and whose program's ApplicationSlot equals
            // slot, or null if there is none.
            return ProgramLinks.Values
                .FirstOrDefault(link => link.IsActive & link.Program.ApplicationSlot == slot);
        }

        ///<inheritdoc cref="System.Object.ToString" />
        public override string ToString()
        {
            var linkString = ProgramLinks.Values.Select(link => link.Name).ToList();
            // The link names are added only when at least one link exists.
            var linkNames  = linkString.Any() ? $"; ProgramLinks={string.Join(",", linkString)}" : string.Empty;

            // IsActive is read through the strategy, so formatting this string queries it.
            return $"Name={Name}, Id={Id}, InstanceId={InstanceId}, PresetNumber={PresetNumber}, PresetType={PresetType}, IsActive={IsActive}, IsAllowedInPreset={IsAllowedInPreset}, ProgramType={ProgramType}{linkNames}, IsFittable={IsFittable}";
        }

        /// <summary>
        /// Evaluates if this program has the same instance id.
        /// </summary>
        /// <param name="other">Other program</param>
        /// <returns>True, if both Hearing Instrument programs have the same instance guid, otherwise false</returns>
        public bool Equals(HearingInstrumentProgram other) => InstanceId == other.InstanceId;

        /// <summary>Resets blackboard to offline, and removes event hooks</summary>
        public void Dispose()
        {
            // A second call does nothing.
            if (_disposed)
            {
                return;
            }

            try
            {
                // gracefully put the instrument to offline before we remove the event hooks
                if (HearingInstrument != null && !HearingInstrument.DisposedOrDisposing)
                {
                    PresetType = PresetType.Offline;
                }

                // Unhooks the blackboard before disposing it, so value-domain changes no longer
                // reach this program.
                Blackboard.OnValueDomainChanged -= Blackboard_OnValueDomainChanged;
                blackboard?.Dispose();
                // Each wrapper is first detached from the combined handler and then disposed.
                foreach (var hp in Properties.Values)
                {
                    hp.HiPropertyChanged -= propertyChangedHandler;
                    hp.Dispose();
                }

                propertyChangedHandler = null;

                // A null component array is treated as empty.
                foreach (var c in components ?? Array.Empty<BlackboardComponent>())
                {
                    c.Dispose();
                }

                components = null;
            }
            finally
            {
                // Set in finally, so teardown is not repeated after an exception part way through.
                _disposed = true;
            }
        }
    }
}
