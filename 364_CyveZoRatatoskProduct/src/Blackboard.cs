/*
 * Holds a named set of properties, transformations, commands, validators, encoders, decoders,
 * value-domain coordinators and synchronizers, and keeps property values consistent by running
 * transformations in dependency order. Components are registered through Add, which links each
 * part to the parts already present and parks links whose other end is not yet registered.
 * Initialize then sorts the property graph by depth and pushes values from the root properties
 * downward. Later changes enter through SetDirty, which reruns the affected transformations,
 * re-encodes values into matching synchronizers and reports shared properties to listeners.
 * Synchronize hands the encoded state to a channel, and Dispose detaches from the controller,
 * removes clones and clears the registries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NvramLayout;
using NLog;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Central class for property handling, contains the properties and functionality for manipulating them
    /// </summary>
    public sealed class Blackboard : IDisposable
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Blackboard");

        /// <summary>
        /// Name-keyed registries. AddProperty and AddCommand throw on a second entry with the same
        /// name, and calibration properties go through Dictionary.Add, which throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        private readonly Dictionary<string, BlackboardCommand> commands = new Dictionary<string, BlackboardCommand>();
        private readonly Dictionary<string, BlackboardProperty> properties = new Dictionary<string, BlackboardProperty>();
        private readonly Dictionary<string, InternalCalibrationProperty> calibrationProperties = new Dictionary<string, InternalCalibrationProperty>();

        /// <summary>
        /// Rebuilt by TopologicalSort. Each property is paired with its depth, the longest chain of
        /// transformations from it to a property with no outgoing transformations, so root
        /// properties carry the largest depths.
        /// </summary>
        private Dictionary<string, Pair<BlackboardProperty, int>> sortedProperties =
            new Dictionary<string, Pair<BlackboardProperty, int>>();

        /// <summary>
        /// Rebuilt by TopologicalSort. Each transformation is paired with the smallest depth among
        /// its registered inputs, and SetDirtyInternal counts that depth down to run upstream
        /// transformations before downstream ones.
        /// </summary>
        private Dictionary<string, Pair<BlackboardTransformation, int>> sortedTransformations =
            new Dictionary<string, Pair<BlackboardTransformation, int>>();

        /// <summary>
        /// Keyed by the synchronizer's full type name, so a second synchronizer of the same type
        /// makes Dictionary.Add throw in Add.
        /// </summary>
        private readonly Dictionary<string, BlackboardSynchronizer> synchronizers = new Dictionary<string, BlackboardSynchronizer>();

        private readonly Dictionary<string, BlackboardTransformation> transformations = new Dictionary<string, BlackboardTransformation>();

        /// <summary>
        /// Validators parked for properties not yet added. AddProperty attaches them and removes
        /// the key, so a key left here names a missing property or holds the empty list
        /// AddValidator creates.
        /// </summary>
        private readonly Dictionary<string, List<PropertyValidator>> validators =
            new Dictionary<string, List<PropertyValidator>>();

        /// <summary>
        /// Calibration validators parked until the calibration property with that name arrives;
        /// AddCalibrationPropertiesFromBlackboardComponent attaches them and drops the entry.
        /// </summary>
        private readonly Dictionary<string, List<PropertyValidator>> calibrationValidators =
            new Dictionary<string, List<PropertyValidator>>();

        private readonly List<PropertyEncoder> encoders = new List<PropertyEncoder>();

        /// <summary>
        /// Decoders per property name. RemoveDecoder empties these lists but leaves the keys in
        /// place.
        /// </summary>
        private readonly Dictionary<string, List<PropertyDecoder>> decoders = new Dictionary<string, List<PropertyDecoder>>();

        /// <summary>
        /// Commands parked under the name of a command that was not registered yet. An entry X →
        /// [C] in runBefores means C listed X in MustRunBefore while X was absent; AddCommand
        /// attaches C to X and drops the entry when X arrives. runAfters and overrides work the
        /// same way.
        /// </summary>
        private readonly Dictionary<string, List<BlackboardCommand>> runBefores = new Dictionary<string, List<BlackboardCommand>>();
        private readonly Dictionary<string, List<BlackboardCommand>> runAfters = new Dictionary<string, List<BlackboardCommand>>();
        private readonly Dictionary<string, List<BlackboardCommand>> overrides = new Dictionary<string, List<BlackboardCommand>>();

        /// <summary>
        /// Coordinators keyed by dependent property name. One coordinator sits under every name in
        /// its DependentProperties, and AddProperty removes a key once it has attached that list to
        /// the new property.
        /// </summary>
        private readonly Dictionary<string, List<ValueDomainCoordinator>> coordinators =
            new Dictionary<string, List<ValueDomainCoordinator>>();

        /// <summary>
        /// Read-only view over decoders, built once in the constructor and handed out by
        /// GetDecoders.
        /// </summary>
        private ReadOnlyDictionary<string, List<PropertyDecoder>> _readonlyDecoders;

        /// <summary>
        /// Trigger commands keyed by TriggerPropertyName and adapters keyed by AdapterPropertyName.
        /// Unlike validators, these entries stay after being attached, so properties added later,
        /// shared members included, pick them up too.
        /// </summary>
        private readonly Dictionary<string, List<BlackboardCommand>> triggers = new Dictionary<string, List<BlackboardCommand>>();
        private readonly Dictionary<string, BlackboardCommand> adapters = new Dictionary<string, BlackboardCommand>();

        /// <summary>
        /// Shared properties and commands that came from components. Other blackboards see them
        /// through SharedProperties and SharedCommands.
        /// </summary>
        private readonly List<BlackboardProperty> sharedProperties = new List<BlackboardProperty>();
        private readonly List<BlackboardCommand> sharedCommands = new List<BlackboardCommand>();

        /// <summary>
        /// Store the name of the dependent property based on binaural-sync'ed property. The key stores the 
        /// name of the binaural-sync'ed property.
        /// </summary>
        private readonly Dictionary<string, string> _propertiesForBinauralSynchronization =
            new Dictionary<string, string>();

        /// <summary>
        /// Binaural validation rules keyed by rule name; Add throws when a name repeats.
        /// </summary>
        private readonly Dictionary<string, BinauralValidationRule> validationRules =
            new Dictionary<string, BinauralValidationRule>();

        /// <summary>
        /// Coordinators that arrived inside components, as opposed to ones added as shared members
        /// through AddBlackboardMember.
        /// </summary>
        private readonly List<ValueDomainCoordinator> _sharedCoordinators = new List<ValueDomainCoordinator>();
        private bool isDirty;
        private bool _disposed;
        private string name = "Blackboard";

        /// <summary>
        /// Initializes the Blackboard.
        /// </summary>
        /// <remarks>
        /// WARNING! The default constructor should only be used by generated Blackboards.
        /// Has to have public parameterless constructor for generic type constraints.
        /// </remarks>
        public Blackboard()
        {
            // ProgramId starts empty, so SetCustomData skips LoadConfigurableProperties until an
            // id is assigned. Setting IsDirty raises IsDirtyEventHandler, but nothing can be
            // subscribed yet.
            ProgramId = default(Guid);
            BlackboardId = Guid.NewGuid();
            IsDirty = true;
            // These wrappers are live views over the private collections, so later additions and
            // removals show through them. The get-only properties are never reassigned.
            Commands = new ReadOnlyDictionary<string, BlackboardCommand>(commands);
            SharedProperties = new ReadOnlyCollection<BlackboardProperty>(sharedProperties);
            SharedCommands = new ReadOnlyCollection<BlackboardCommand>(sharedCommands);
            Transformations = new ReadOnlyDictionary<string, BlackboardTransformation>(transformations);
            Properties = new ReadOnlyDictionary<string, BlackboardProperty>(properties);
            CalibrationProperties = new ReadOnlyDictionary<string, InternalCalibrationProperty>(calibrationProperties);
            Synchronizers = new ReadOnlyDictionary<string, BlackboardSynchronizer>(synchronizers);
            SharedCoordinators = new ReadOnlyCollection<ValueDomainCoordinator>(_sharedCoordinators);
            _readonlyDecoders = new ReadOnlyDictionary<string, List<PropertyDecoder>>(decoders);
        }

        /// <summary>
        /// Initializes the specified firmware.
        /// </summary>
        /// <param name="firmware">The firmware.</param>
        /// <exception cref="System.ArgumentNullException">firmware</exception>
        public Blackboard(Firmware firmware) : this()
        {
            // Runs after the default constructor, so all collections already exist when the
            // firmware check throws.
            if (firmware == null)
            {
                throw new ArgumentNullException("firmware");
            }

            Firmware = firmware;
        }

        /// <summary>
        /// The name must be non-empty; null and "" both throw ArgumentException.
        /// </summary>
        public Blackboard(string name) : this()
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            this.name = name;
        }

        #region Helper

        /// <summary>
        /// Looks only in the list stored under the coordinator's own PropertyName and compares with
        /// Equals. AddBlackboardMember(ValueDomainCoordinator) uses this to skip a coordinator it
        /// already holds.
        /// </summary>
        private bool HasCoordinator(ValueDomainCoordinator coord)
        {
            return coordinators.TryGetValue(coord.PropertyName, out var list) && list.Exists(p => p.Equals(coord));
        }

        #endregion

        /// <summary>
        /// this(name) validates the name first, so an empty name throws before the firmware is
        /// checked.
        /// </summary>
        public Blackboard(string name, Firmware firmware) : this(name)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException("firmware");
            }

            Firmware = firmware;
        }
        #region Properties

        /// <summary>
        /// Set from a component in Add, and at most one component may declare each name, otherwise
        /// Add throws. Clear resets both to null.
        /// </summary>
        internal string CalibrationSwitchPropertyName { get; private set; }
        internal string CalibrationPropertyName { get; private set; }

        /// <summary>
        /// Gets the name of the project. This will be derived from the default stream if a directory has been loaded.
        /// </summary>
        /// <value>The name of the project.</value>
        public string ProjectName { get; internal set; }

        /// <summary>
        /// Gets or sets whether this instance is dirty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is dirty]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirty
        {
            get { return isDirty; }
            // Raises IsDirtyEventHandler only when the value actually changes. Clear writes the
            // backing field directly, so clearing raises no event.
            internal set
            {
                if (isDirty == value) return;
                isDirty = value;
                RaiseIsDirtyChanged(value);
            }
        }

        /// <summary>
        /// Gets or sets a globally unique identity used for identifying the blackboard. Used for blackboard-member removal.
        /// </summary>
        internal Guid BlackboardId { get; set; }

        public ReadOnlyDictionary<string, BlackboardCommand> Commands { get; }

        /// <summary>
        /// Defines the type of compiled program
        /// </summary>
        /// <value>The program type.</value>
        public ProgramType ProgramType { get; set; }

        /// <summary>
        /// Gets the dictionary of available property decoders keyed on the
        /// corresponding property name.
        /// </summary>
        /// <returns>A dictionary of available property decoders keyed on the
        /// corresponding property name.</returns>
        public ReadOnlyDictionary<string, List<PropertyDecoder>> GetDecoders()
        {
            // The dictionary is read-only, but its lists are the same mutable lists that
            // AddDecoder and RemoveDecoder change.
            return _readonlyDecoders;
        }

        /// <summary>
        /// Gets the list of available property encoders.
        /// </summary>
        /// <returns>A list of available property encoders.</returns>
        public List<PropertyEncoder> GetEncoders()
        {
            // A copy, so callers can't change the registry. The encoder objects themselves are
            // shared.
            return new List<PropertyEncoder>(encoders);
        }

        /// <summary>
        /// Gets or sets the instance of StorageLayout class.
        /// </summary>
        /// <value>The storage layout.</value>
        public StorageLayout StorageLayout { get; internal set; }

        internal BlackboardsController BlackboardsController { get; set; }

        /// <summary>
        /// Gets or sets the specific firmware for this instance of the Blackboard.
        /// </summary>
        /// <value>The firmware.</value>
        public Firmware Firmware { get; set; }

        /// <summary>
        /// Gets the layout items from layout parser.
        /// </summary>
        /// <value>The layout items.</value>
        public ReadOnlyDictionary<string, LayoutItem> LayoutItems
        {
            get
            {
                // Builds a new wrapper on each call. StorageLayout must be set first; reading this
                // while it is null throws NullReferenceException.
                return new ReadOnlyDictionary<string, LayoutItem>(StorageLayout.LayoutItems);
            }
        }

        /// <summary>
        /// Gets or sets the blackboard's name
        /// </summary>
        /// <value>The Name.</value>
        public string Name
        {
            get { return name; }
            set
            {
                // Same rule as the constructor: a null or empty name throws and leaves the current
                // name unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Name must be non-empty");
                }

                name = value;
            }
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public ReadOnlyDictionary<string, BlackboardProperty> Properties { get; }

        internal ReadOnlyDictionary<string, InternalCalibrationProperty> CalibrationProperties { get; }

        /// <summary>
        /// Flattens all lists into a new list on each read. A coordinator registered under several
        /// dependent property names appears once per key still in the map.
        /// </summary>
        internal IReadOnlyList<ValueDomainCoordinator> Coordinators
        {
            get { return coordinators.Values.SelectMany(it => it).ToList(); }
        }

        /// <summary>
        /// Gets the synchronizers.
        /// </summary>
        /// <value>The synchronizers.</value>
        public ReadOnlyDictionary<string, BlackboardSynchronizer> Synchronizers { get; }

        /// <summary>
        /// Gets the transformations.
        /// </summary>
        /// <value>The transformations.</value>
        public ReadOnlyDictionary<string, BlackboardTransformation> Transformations { get; }

        internal ReadOnlyCollection<BlackboardProperty> SharedProperties { get; }
        internal ReadOnlyCollection<BlackboardCommand> SharedCommands { get; }
        internal ReadOnlyCollection<ValueDomainCoordinator> SharedCoordinators { get; }

        internal IEnumerable<ValueDomainCoordinator> GetCoordinators(string propName)
        {
            // Flattens every list, then filters on each coordinator's own PropertyName rather than
            // on the dictionary key. A coordinator stored under two keys is returned twice.
            return
                coordinators.Keys.SelectMany(p => coordinators[p], (p, c) => new { p, c })
                            .Where(a => a.c.PropertyName == propName)
                            .Select(a => a.c);
        }

        /// <summary>
        /// Gets or sets the program ID for the blackboard
        /// </summary>
        public Guid ProgramId { get; internal set; }

        public HearingInstrumentProgram Program { get; internal set; }

        /// <summary>
        /// Returns the current dictionary object. TopologicalSort replaces it rather than refilling
        /// it, so a reference held across a sort goes stale.
        /// </summary>
        internal Dictionary<string, Pair<BlackboardProperty, int>> SortedProperties
        {
            get { return sortedProperties; }
        }

        internal Dictionary<string, Pair<BlackboardTransformation, int>> SortedTransformations
        {
            get { return sortedTransformations; }
        }

        /// <summary>
        /// Cleared by Add, AddBlackboardMember(BlackboardProperty) and Clear, and set by
        /// Initialize. SetDirty(BlackboardProperty) throws while it is false.
        /// </summary>
        public bool IsInitialized { get; internal set; }
        /// <summary>
        /// True only while Initialize runs its SetDirtyInternal pass. It enables coordinator
        /// invocation there.
        /// </summary>
        private bool UnderInitialization { get; set; }
        /// <summary>
        /// Initialize resets it to false. When it is true, SetDirtyInternal skips every
        /// transformation that is not a TableTransformation, and also generated table ones.
        /// </summary>
        private bool AreTransformationsDisabled { get; set; }

        internal bool ShouldForcePropertyUpdate { get; set; }

        /// <summary>
        /// Keys are the BinauralSynchronizeTo names declared by properties; values are the names of
        /// the declaring properties.
        /// </summary>
        public IReadOnlyDictionary<string, string> PropertiesForBinauralSynchronization
        {
            get { return _propertiesForBinauralSynchronization; }
        }
        #endregion

        #region Events

        internal event EventHandler<IsDirtyEventArgs> IsDirtyEventHandler;
        private void RaiseIsDirtyChanged(bool value)
        {
            // Copies the delegate into a local so the null check and the call use the same handler
            // list.
            var handler = IsDirtyEventHandler;
            handler?.Invoke(this, new IsDirtyEventArgs(value));
        }

        internal event EventHandler<BlackboardChangedEventArgs> OnBlackboardChanged;
        private void RaiseBlackboardChanged(BlackboardComponent component, bool add)
        {
            var handler = OnBlackboardChanged;
            handler?.Invoke(this, new BlackboardChangedEventArgs(component, add));
        }

        internal event EventHandler<ValueDomainChangedEventArgs> OnValueDomainChanged;
        private void RaiseValueDomainChanged(string property, IEnumerable<string> domain)
        {
            var handler = OnValueDomainChanged;
            handler?.Invoke(this, new ValueDomainChangedEventArgs(property, domain));
        }

        internal event EventHandler<SharedPropertiesChangedEventArgs> OnSharedPropertiesChanged;

        private void RaiseSharedPropertiesChanged(IEnumerable<BlackboardProperty> dirtySharedProperties)
        {
            var handler = OnSharedPropertiesChanged;
            handler?.Invoke(this, new SharedPropertiesChangedEventArgs { SharedProperties = dirtySharedProperties });
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Assigns the value while the property's ShouldValueSetterNotUpdateFully flag is set
        /// through reflection, which steers the setter onto its reduced path. The finally block
        /// clears the flag even when the setter throws, so a failed assignment doesn't leave the
        /// property in that mode. SetDirtyInternal uses this for every value it copies.
        /// </summary>
        internal static void SetPropInternal(BlackboardProperty prop, object value)
        {
            try
            {
                ReflectionHelper.SetProperty(prop, "ShouldValueSetterNotUpdateFully", true);
                prop.Value = value;
            }
            finally // ensure fallback to default
            {
                ReflectionHelper.SetProperty(prop, "ShouldValueSetterNotUpdateFully", false);
            }
        }

        /// <summary>
        /// Orders the graph and recomputes every value from the roots. Add(IEnumerable) and Remove
        /// call it, and SetDirty refuses to run until it has completed.
        /// </summary>
        public void Initialize()
        {
            Logger?.Debug($"Blackboard.{nameof(Initialize)}: {nameof(Name)}={Name}");
            
            // Sorting first means a cycle, or a graph with no roots, throws GraphCycleException
            // before IsInitialized is set.
            TopologicalSort();
            IsInitialized = true;
            UnderInitialization = true;
            AreTransformationsDisabled = false;
            var dirtyProperties = new Dictionary<string, BlackboardProperty>();
            // Resets each synchronizer's decoded-property record before values are pushed again.
            foreach (var s in synchronizers.Values)
            {
                s.ClearDecodedProperties();
            }
            // Seeds the pass with roots: properties with no incoming transformations. Properties
            // whose depth is int.MinValue are left out; those are properties whose outgoing
            // transformations only feed unregistered names. For A → T → B, only A qualifies.
            foreach (
                var p in
                    sortedProperties.Values.Where(
                        pp => pp.Second != int.MinValue && pp.First.IncomingTransformations.Count == 0))
            {
                if (dirtyProperties.ContainsKey(p.First.Name))
                {
                    throw new BlackboardException("Property '{0}' cannot be added twice.", p.First.Name);
                }
                dirtyProperties.Add(p.First.Name, p.First);
            }

            if (dirtyProperties.Count != 0)
            {
                // ToList forces the whole propagation to finish before listeners hear about shared
                // properties.
                var changedSharedProperties = SetDirtyInternal(dirtyProperties).ToList();
                if (changedSharedProperties.Any())
                {
                    RaiseSharedPropertiesChanged(changedSharedProperties);
                }
            }

            UnderInitialization = false;
        }

        public void Add(IEnumerable<BlackboardComponent> components)
        {
            var componentList = components.ToList();
            // Plain components are added first, then UI components (recognised only by the name
            // suffix), then synchronizers. The list is materialised once so the three filters see
            // the same items.
            foreach (var c in componentList.Where(c => !(c is BlackboardSynchronizer) && !c.Name.EndsWith("UIComponent") && !c.Name.EndsWith("UIInformationComponent")))
                Add(c);

            foreach (var c in componentList.Where(c => c.Name.EndsWith("UIComponent") || c.Name.EndsWith("UIInformationComponent")))
                Add(c);

            foreach (var c in componentList.Where(c => c is BlackboardSynchronizer))
                Add(c);
            // Initialize runs once after the whole batch instead of after each component.
            Initialize();
        }

        /// <summary>
        /// Adds the specified descriptor.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <exception cref="System.ArgumentNullException">component is null</exception>
        public void Add(BlackboardComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            // The blackboard counts as uninitialized until Initialize runs again, so SetDirty
            // throws until then.
            IsInitialized = false;
            // The back-reference is set before any part is registered.
            component.Blackboard = this;
            foreach (var p in component.GetProperties())
            {
                // AddProperty throws on a duplicate name. Parts of this component registered
                // before that point stay registered.
                AddProperty(p, component);

                // in case that trigger and adapter commands exist in the system, before this property is created.
                if (triggers.ContainsKey(p.Name))
                {
                    foreach (var tc in triggers[p.Name])
                    {
                        p.AddTrigger(tc);
                    }
                }
                // in case that an adapter command exists in the system, before this property is created.
                if (adapters.ContainsKey(p.Name))
                {
                    p.AddAdapter(adapters[p.Name]);
                }
            }

            // Transformations are added after the properties, so AddTransformation links them to
            // this component's own properties. A link that closes a cycle throws
            // GraphCycleException naming the transformation.
            foreach (var t in component.GetTransformations())
            {
                AddTransformation(t);
            }

            // Each command is registered, then filed as a trigger or an adapter so properties
            // present now or added later get it attached.
            foreach (var cmd in component.GetCommands())
            {
                AddCommand(cmd, true);
                if (cmd.IsTrigger)
                {
                    AddTrigger(cmd);
                }
                else if (cmd.IsAdapter)
                {
                    AddAdapter(cmd);
                }
            }

            // Calibration properties come before calibration validators, so validators for them
            // attach directly instead of being parked.
            AddCalibrationPropertiesFromBlackboardComponent(component);

            // Across all components, a blackboard accepts only one calibration switch property
            // name and one calibration property name.
            if (component.GetCalibrationSwitchPropertyName() != null)
            {
                if (CalibrationSwitchPropertyName != null)
                {
                    throw new BlackboardException("Blackboard already has one CalibrationSwitchPropertyNameAttribute defined {0}", CalibrationSwitchPropertyName);
                }

                CalibrationSwitchPropertyName = component.GetCalibrationSwitchPropertyName();
            }

            if (component.GetCalibrationPropertyName() != null)
            {
                if (CalibrationPropertyName != null)
                {
                    throw new BlackboardException("Blackboard already has one CalibrationPropertyNameAttribute defined {0}", CalibrationPropertyName);
                }

                CalibrationPropertyName = component.GetCalibrationPropertyName();
            }

            // Validators may name properties that don't exist yet; AddValidator parks those until
            // AddProperty.
            var containerValidators = component.GetValidators();
            foreach (var v in containerValidators.Keys)
            {
                foreach (var method in containerValidators[v])
                {
                    AddValidator(v, method);
                }
            }

            var containerCalibrationValidators = component.GetCalibrationValidators();
            foreach (var v in containerCalibrationValidators.Keys)
            {
                AddCalibrationValidators(v, containerCalibrationValidators[v]);
            }

            // Ordinary and foreign-entity encoders share one list, which SetDirtyInternal matches
            // against synchronizers.
            foreach (var e in component.GetEncoders())
            {
                AddEncoder(e);
            }

            var containerDecoder = component.GetDecoders();
            foreach (var containerDecoderKey in containerDecoder.Keys)
            {
                foreach (var decoder in containerDecoder[containerDecoderKey])
                {
                    AddDecoder(containerDecoderKey, decoder);
                }
            }

            foreach (var fee in component.GetForeignEntityEncoders())
            {
                AddEncoder(fee);
            }

            // true marks these as component-owned, which puts them in SharedCoordinators.
            foreach (var coordinator in component.GetCoordinators())
            {
                AddCoordinator(coordinator, true);
            }

            //Store synchronizer objects.
            if (component is BlackboardSynchronizer)
            {
                var synchronizer = (BlackboardSynchronizer)component;
                // A second synchronizer of the same full type name makes Dictionary.Add throw
                // ArgumentException.
                synchronizers.Add(component.GetType().FullName, synchronizer);
                synchronizer.Blackboard = this;
            }

            // Rule names must be unique across the blackboard; a repeat throws
            // BlackboardException.
            var rules = component.GetBinauralRules();
            foreach (var key in rules.Keys)
            {
                if (!validationRules.ContainsKey(key))
                {
                    validationRules.Add(key, rules[key]);
                }
                else
                {
                    throw new BlackboardException("A binaural validation rule with the same name '{0}' has already been added.", key);
                }
            }

            // The change event is raised last, so listeners see the component fully registered.
            SetCustomData(component);

            RaiseBlackboardChanged(component, true);
        }

        /// <summary>
        /// A duplicate calibration property name throws from Dictionary.Add. Parked validators for
        /// the name are attached and their entry dropped, so each list is attached once.
        /// </summary>
        private void AddCalibrationPropertiesFromBlackboardComponent(BlackboardComponent component)
        {
            foreach (var calibrationProperty in component.GetCalibrationProperties())
            {
                calibrationProperties.Add(calibrationProperty.Name, calibrationProperty);
                if (calibrationValidators.ContainsKey(calibrationProperty.Name))
                {
                    calibrationProperty.AttachValidators(calibrationValidators[calibrationProperty.Name]);
                    calibrationValidators.Remove(calibrationProperty.Name);
                }
            }
        }

        /// <summary>
        /// Removes the specified descriptor.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Remove(BlackboardComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            // Dropping transformation links from the removed property keeps the next
            // TopologicalSort from walking through it. Shared entries are matched by name, not by
            // reference.
            foreach (var property in component.GetProperties())
            {
                properties.Remove(property.Name);
                property.ClearTransformations();
                sharedProperties.RemoveAll(a => a.Name == property.Name);
            }

            foreach (var calibrationProperty in component.GetCalibrationProperties())
            {
                calibrationProperties.Remove(calibrationProperty.Name);
            }

            foreach (var command in component.GetCommands())
            {
                commands.Remove(command.Name);
                sharedCommands.RemoveAll(a => a.Name == command.Name);
            }

            foreach (var t in component.GetTransformations())
            {
                transformations.Remove(t.Name);
            }

            foreach (var encoder in component.GetEncoders())
            {
                RemoveEncoder(encoder);
            }

            // Decoders are removed per key, not per decoder object.
            RemoveDecoder(component);

            foreach (var fe in component.GetForeignEntityEncoders())
            {
                RemoveEncoder(fe);
            }

            // Removed both from the per-property map and from the component-owned list.
            foreach (var coordinator in component.GetCoordinators())
            {
                RemoveCoordinator(coordinator);
                _sharedCoordinators.RemoveAll(a=>a.Equals(coordinator));
            }

            //Remove synchronizer object.
            if (component is BlackboardSynchronizer)
            {
                var synchronizer = (BlackboardSynchronizer)component;
                // Keyed by full type name, mirroring how Add stored it.
                synchronizers.Remove(component.GetType().FullName);
                synchronizer.Blackboard = null;
            }

            // Re-sorts and recomputes the remaining graph before listeners are told about the
            // removal.
            Initialize();
            RaiseBlackboardChanged(component, false);
        }

        /// <summary>
        /// Runs every binaural rule against the device and merges the outcomes. A failed rule's
        /// error is wrapped in a BlackboardException that names the rule, so the combined result
        /// says which rule failed.
        /// </summary>
        internal BinauralValidationResult Validate(CommunicationDevice comDev)
        {
            var results = new List<BinauralValidationResult>();

            foreach (var ruleName in validationRules.Keys)
            {
                var result = validationRules[ruleName].Validate(comDev);

                if (!result.IsValid)
                {
                    results.Add(new BinauralValidationResult { Error = new BlackboardException(result.Error, "Validation rule '{0}' failed.", ruleName) });
                }
                else
                {
                    results.Add(result);
                }
            }

            return BinauralValidationResult.CombineResult(results);
        }

        /// <summary>
        /// Removes the validator.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="validatorMethod">The validator method.</param>
        private void RemoveValidator(string propertyName, PropertyValidator validatorMethod)
        {
            // Removes the validator from the parked list and detaches it from the property if that
            // property exists, covering both states a validator can be in.
            if (validators.ContainsKey(propertyName))
            {
                validators[propertyName].Remove(validatorMethod);
            }

            if (properties.ContainsKey(propertyName))
            {
                properties[propertyName].DetachValidator(validatorMethod);
            }
        }

        /// <summary>
        /// Clears the encoder's back-reference before dropping it from the list SetDirtyInternal
        /// scans.
        /// </summary>
        private void RemoveEncoder(PropertyEncoder encoder)
        {
            encoder.BlackBoard = null;
            encoders.Remove(encoder);
        }

        /// <summary>
        /// Clears the whole list under each key the component declares. Decoders that other
        /// components registered under the same property name are dropped as well, and all of them
        /// lose their back-reference.
        /// </summary>
        private void RemoveDecoder(BlackboardComponent component)
        {
            foreach (var key in component.GetDecoders().Keys)
            {
                if (decoders.ContainsKey(key))
                {
                    foreach (var decoder in decoders[key])
                    {
                        decoder.BlackBoard = null;
                    }
                    decoders[key].Clear();
                }
            }
        }

        /// <summary>
        /// Walks every dependent property, since AddCoordinator stored the coordinator under each
        /// one. Remove(BlackboardComponent) calls this per coordinator.
        /// </summary>
        private void RemoveCoordinator(ValueDomainCoordinator coordinator)
        {
            coordinator.Blackboard = null;
            foreach (var p in coordinator.DependentProperties)
            {
                if (coordinators.ContainsKey(p))
                {
                    coordinators[p].Remove(coordinator);
                }

                if (properties.ContainsKey(p))
                {
                    properties[p].DetachCoordinator(coordinator);
                }
            }
        }

        /// <summary>
        /// Sends the encoded state through the channel. Synchronizers marked OnlyForPreset take no
        /// part.
        /// </summary>
        public void Synchronize(Channel channel, SynchronizationType synchronizationType)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            Logger?.Debug($"{nameof(Blackboard)}.{nameof(Synchronize)}: {nameof(Name)}={Name}, SynchronizationType={synchronizationType}");
            // Ordered by descending Priority. The list is materialised so both passes use the same
            // order.
            var sorted = synchronizers.Values.Where(s => !s.OnlyForPreset).OrderByDescending(s => s.Priority).ToList();

            // Every synchronizer presynchronizes before any of them synchronizes, and the
            // controller presynchronizes between the two passes.
            foreach (var bbs in sorted)
            {
                bbs.Presynchronize(synchronizationType);
            }

            if (BlackboardsController != null)
            {
                BlackboardsController.Presynchronize(synchronizationType);
            }

            foreach (var bbs in sorted)
            {
                bbs.Synchronize(channel, synchronizationType);
            }
        }

        /// <summary>
        /// Clear all the information this blackboard is holding.
        /// </summary>
        public void Clear()
        {
            // Empties every registry and resets the initialization flags and calibration names.
            // BlackboardId, Name, ProgramId, Firmware, StorageLayout and event subscriptions are
            // kept. isDirty is written directly, so no dirty event fires.
            adapters.Clear();
            overrides.Clear();
            triggers.Clear();

            sortedProperties.Clear();
            sortedTransformations.Clear();
            properties.Clear();
            calibrationProperties.Clear();
            transformations.Clear();
            synchronizers.Clear();
            commands.Clear();
            encoders.Clear();
            decoders.Clear();
            sharedCommands.Clear();
            sharedProperties.Clear();
            _sharedCoordinators.Clear();
            validators.Clear();
            sortedProperties.Clear();
            sortedTransformations.Clear();
            coordinators.Clear();
            runAfters.Clear();
            runBefores.Clear();
            CalibrationPropertyName = null;
            CalibrationSwitchPropertyName = null;
            validationRules.Clear();
            calibrationValidators.Clear();
            _propertiesForBinauralSynchronization.Clear();
            IsInitialized = false;
            UnderInitialization = false;
            isDirty = false;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Brings in a property owned by another blackboard. A name already present throws. The
        /// property is re-pointed to this blackboard and linked to existing transformations in both
        /// directions, so a property that is both input and output of one transformation gets both
        /// links. It doesn't go into sharedProperties.
        /// </summary>
        internal void AddBlackboardMember(BlackboardProperty sharedProperty)
        {
            if (properties.ContainsKey(sharedProperty.Name))
            {
                throw new BlackboardException(Resources.ItemHasAlreadyBeenAdded, typeof(BlackboardProperty).Name, sharedProperty.Name);
            }

            IsInitialized = false;
            sharedProperty.Blackboard = this;
            foreach (var t in transformations.Values)
            {
                if (t.Inputs.Contains(sharedProperty.Name))
                {
                    sharedProperty.AddOutgoingTransformation(t);
                }

                if (t.Outputs.Contains(sharedProperty.Name))
                {
                    sharedProperty.AddIncomingTransformation(t);
                }
            }
            properties.Add(sharedProperty.Name, sharedProperty);

            // Triggers and adapters parked for this name are attached just as for a component
            // property.
            if (triggers.ContainsKey(sharedProperty.Name))
            {
                foreach (var triggerCommand in triggers[sharedProperty.Name])
                {
                    sharedProperty.AddTrigger(triggerCommand);
                }
            }

            if (adapters.ContainsKey(sharedProperty.Name))
            {
                sharedProperty.AddAdapter(adapters[sharedProperty.Name]);
            }
        }

        /// <summary>
        /// A command whose name is already registered is silently ignored. false keeps it out of
        /// sharedCommands, so it is not republished.
        /// </summary>
        internal void AddBlackboardMember(BlackboardCommand sharedCommand)
        {
            if (commands.ContainsKey(sharedCommand.Name))
            {
                return;
            }
            AddCommand(sharedCommand, false);
            if (sharedCommand.IsTrigger)
            {
                AddTrigger(sharedCommand);
            }
            else if (sharedCommand.IsAdapter)
            {
                AddAdapter(sharedCommand);
            }
        }

        /// <summary>
        /// Triggers are filed under TriggerPropertyName without repeating the same command. They
        /// are attached right away if the property exists, and AddProperty attaches them otherwise.
        /// </summary>
        private void AddTrigger(BlackboardCommand triggerCommand)
        {
            if (!triggers.Keys.Contains(triggerCommand.TriggerPropertyName))
                triggers.Add(triggerCommand.TriggerPropertyName, new List<BlackboardCommand> { triggerCommand });
            else if (!triggers[triggerCommand.TriggerPropertyName].Contains(triggerCommand))
                triggers[triggerCommand.TriggerPropertyName].Add(triggerCommand);
            if (properties.Keys.Contains(triggerCommand.TriggerPropertyName))
            {
                properties[triggerCommand.TriggerPropertyName].AddTrigger(triggerCommand);
            }
        }

        /// <summary>
        /// A property accepts exactly one adapter, and a command cannot be both trigger and
        /// adapter; either case throws.
        /// </summary>
        private void AddAdapter(BlackboardCommand adapterCommand)
        {
            if (adapterCommand.IsTrigger)
            {
                throw new BlackboardException("The command({0}) must not be a trigger and adapter at the same time.", adapterCommand.Name);
            }
            if (adapters.Keys.Contains(adapterCommand.AdapterPropertyName))
            {
                throw new BlackboardException("The property({0}) has already associated with one adapter {1}.",
                                              adapterCommand.AdapterPropertyName, adapters[adapterCommand.AdapterPropertyName]);
            }
            adapters.Add(adapterCommand.AdapterPropertyName, adapterCommand);
            if (properties.Keys.Contains(adapterCommand.AdapterPropertyName))
            {
                properties[adapterCommand.AdapterPropertyName].AddAdapter(adapterCommand);
            }
        }

        /// <summary>
        /// Skips coordinators that HasCoordinator finds, so re-sharing one is harmless. false keeps
        /// it out of SharedCoordinators.
        /// </summary>
        internal void AddBlackboardMember(ValueDomainCoordinator coordinator)
        {
            if (HasCoordinator(coordinator)) return;
            AddCoordinator(coordinator, false);
        }

        /// <summary>
        /// Re-sorts only when something was removed. The property's transformation links are left
        /// in place.
        /// </summary>
        internal bool RemoveBlackboardMember(BlackboardProperty sharedProperty)
        {
            var result = properties.ContainsKey(sharedProperty.Name) && properties.Remove(sharedProperty.Name);
            if (result)
            {
                TopologicalSort();
            }
            return result;
        }

        /// <summary>
        /// Returns whether a command with that name was present. Parked ordering entries and
        /// triggers referring to it stay.
        /// </summary>
        internal bool RemoveBlackboardMember(BlackboardCommand sharedCommand)
        {
            return commands.Remove(sharedCommand.Name);
        }

        internal bool RemoveBlackboardMember(InternalCalibrationProperty property)
        {
            return calibrationProperties.Remove(property.Name);
        }

        /// <summary>
        /// Clears the coordinator's back-reference only if it points at this blackboard, then
        /// removes every Equal entry under each dependent property. Returns true if at least one
        /// entry went.
        /// </summary>
        internal bool RemoveBlackboardMember(ValueDomainCoordinator coordinator)
        {
            var changed = false;
            if (Equals(coordinator.Blackboard, this))
            {
                coordinator.Blackboard = null;
            }

            foreach (var prop in coordinator.DependentProperties.Where(prop => coordinators.ContainsKey(prop)))
            {
                var len = coordinators[prop].RemoveAll(c => c.Equals(coordinator));
                if (len > 0)
                {
                    changed = true;
                }
                if (properties.ContainsKey(prop))
                {
                    properties[prop].DetachCoordinator(coordinator);
                }
            }
            return changed;
        }

        /// <summary>
        /// Only notifies listeners; no property or coordinator is changed here.
        /// </summary>
        internal void ChangeValueDomain(string propertyName, IEnumerable<string> newDomain)
        {
            RaiseValueDomainChanged(propertyName, newDomain);
        }

        #endregion

        #region validation-update tree

        /// <summary>
        /// Sets the given property to dirty, dirtying all reachable properties from that property
        /// </summary>
        /// <param name="property">The property to set dirty</param>
        internal void SetDirty(BlackboardProperty property)
        {
            // Requires a completed Initialize.
            if (!IsInitialized)
            {
                throw new BlackboardException(Resources.UnInitializedBlackboard);
            }

            // A property not registered here, by name, is ignored without error.
            if (!properties.ContainsKey(property.Name))
                return;

            // Properties marked IsNotForPreset propagate without marking the blackboard dirty.
            if (!property.IsNotForPreset)
            {
                IsDirty = true;
            }
            // Starts propagation from just this property.
            var nodes = new Dictionary<string, BlackboardProperty> { { property.Name, property } };

            var sharedProps = SetDirtyInternal(nodes).ToList();
            if (sharedProps.Any())
            {
                RaiseSharedPropertiesChanged(sharedProps);
            }
        }

        /// <summary>
        /// Compares values with null handled. Both null gives true, only one null gives false,
        /// otherwise Equals on a's value decides.
        /// </summary>
        internal static bool IsEqual(BlackboardProperty a, BlackboardProperty b)
        {
            if (a.Value == null)
            {
                return b.Value == null;
            }

            if (b.Value == null)
            {
                return false;
            }

            return a.Value.Equals(b.Value);
        }

        /// <summary>
        /// Receives shared properties changed on another blackboard. Only names registered here
        /// whose local instance is not Equal to the incoming one become start nodes.
        /// </summary>
        internal void SetDirty(IEnumerable<BlackboardProperty> dirtySharedProperties)
        {
            var nodes = new Dictionary<string, BlackboardProperty>();
            var dirtySharedPropertiesList = dirtySharedProperties.ToList();
            foreach (var newP in dirtySharedPropertiesList.Where(pp => properties.ContainsKey(pp.Name) && !(properties[pp.Name]).Equals(pp)))
            {
                nodes.Add(newP.Name, newP);
            }

            if (nodes.Count > 0)
            {
                // Shared properties the caller already reported are excluded, so only newly
                // affected ones count.
                var changedSharedProperties =
                    SetDirtyInternal(nodes).Where(newP => dirtySharedPropertiesList.All(p => p.Name != newP.Name)).ToList();

                // The event fires only when propagation reached further shared properties. It
                // reports the incoming ones together with those, with duplicates removed by Union.
                if (changedSharedProperties.Count() != 0)
                {
                    RaiseSharedPropertiesChanged(dirtySharedPropertiesList.Union(changedSharedProperties));
                }
            }
        }

        /// <summary>
        /// Core propagation. It copies start values into local properties, runs transformations
        /// depth by depth from the deepest start node downward, and feeds each encoder whose inputs
        /// were touched into matching synchronizers. It returns every shared property among the
        /// start nodes and newly reached outputs.
        /// </summary>
        private IEnumerable<BlackboardProperty> SetDirtyInternal(Dictionary<string, BlackboardProperty> nodes)
        {
            // Nothing to propagate, so nothing is run and nothing is reported.
            if (nodes == null || !nodes.Any())
            {
                return new List<BlackboardProperty>();
            }

            var changedSharedProperties = new Dictionary<string, BlackboardProperty>(); // fix for #1123 - Shared properties must be updated on NOT changed

            // Deferred query: it is evaluated at the minDepth line, after any roots added below,
            // so those roots count too.
            var knownPropertyNames = nodes.Where(p => properties.ContainsKey(p.Key)).Select(p => p.Value.Name);

            // A start node missing from sortedProperties was added since the last sort. The graph
            // is re-sorted and every root is seeded, so the whole graph is recomputed.
            if (nodes.Keys.Any(k => !sortedProperties.ContainsKey(k)))
            {
                TopologicalSort();
                var p3 =
                    from pp in sortedProperties.Values
                    where pp.Second != int.MinValue && pp.First.IncomingTransformations.Count == 0 && !nodes.ContainsKey(pp.First.Name)
                    select pp.First;
                foreach (var p in p3)
                {
                    nodes.Add(p.Name, p);
                }
            }

            // Despite its name, minDepth is the largest depth among the start nodes (ascending
            // order, then Last). With start nodes at depths 2 and 1, it is 2. Callers pass only
            // registered names, so the sequence is not empty.
            var minDepth = knownPropertyNames.Select(p => new { p, Depth = sortedProperties[p].Second }).OrderBy(n => n.Depth).Select(n => n.Depth).Last();
            foreach (var updatedPropertey in nodes.Values)
            {
                // Coordinators run only during Initialize and only while transformations are
                // enabled.
                if (!AreTransformationsDisabled && UnderInitialization && updatedPropertey.Coordinators.Count > 0)
                {
                    foreach (var coordinator in updatedPropertey.Coordinators)
                    {
                        coordinator.Invoke();
                    }
                }

                // A start node can be another blackboard's instance of a property. Its value is
                // copied into the local instance without a full setter update.
                if (!updatedPropertey.Equals(properties[updatedPropertey.Name]))
                {
                    SetPropInternal(properties[updatedPropertey.Name], updatedPropertey.Value);
                    if (!properties[updatedPropertey.Name].IsNotForPreset)
                    {
                        IsDirty = true;
                    }
                }

                // Shared start nodes are reported whether or not their value changed.
                if (updatedPropertey.IsShared)
                {
                    changedSharedProperties.Add(updatedPropertey.Name, updatedPropertey);
                }
            }

            // Worked example for the chain A → T1 → B → T2 → C: depths are A=2, B=1, C=0, so T1
            // has depth 2 and T2 depth 1. Starting from A, i=2 runs T1, which adds B to the nodes,
            // then i=1 runs T2.
            for (var i = minDepth; i > -1; i--)
            {
                // Snapshot the depth's transformations before running them.
                foreach (var t in sortedTransformations.Values.Where(t => t.Second == i).Select(t => t.First).ToList())
                {
                    // && binds tighter than ||. When transformations are disabled, a
                    // transformation is skipped if it is not a TableTransformation, or if its name
                    // starts with "Generated_" and ends with ".Trafo".
                    if (AreTransformationsDisabled && (!(t is TableTransformation) || t.Name.StartsWith("Generated_") && t.Name.EndsWith(".Trafo")))
                        continue;

                    // A transformation runs only if all its inputs and outputs are registered and
                    // at least one input is a start node or an output reached earlier in this
                    // pass.
                    if (t.Inputs.All(input => properties.ContainsKey(input)) &&
                        t.Outputs.All(output => properties.ContainsKey(output)) &&
                        nodes.Any(pair => t.Inputs.Contains(pair.Key))
                    )
                    {
                        // Only outputs whose value differs are written, but every output joins the
                        // nodes. Downstream transformations therefore still run on an unchanged
                        // value.
                        var output = t.Invoke(this);
                        foreach (var outPairKey in output.Keys)
                        {
                            if (!properties[outPairKey].Equals(output[outPairKey]))
                            {
                                SetPropInternal(properties[outPairKey], output[outPairKey]);
                                if (!properties[outPairKey].IsNotForPreset)
                                {
                                    IsDirty = true;
                                }
                            }

                            if (!nodes.ContainsKey(outPairKey))
                            {
                                nodes.Add(outPairKey, properties[outPairKey]);

                                // fix for #1123 Shared properties must be updated on NOT changed
                                if (properties[outPairKey].IsShared && !changedSharedProperties.ContainsKey(outPairKey))
                                    changedSharedProperties.Add(outPairKey, properties[outPairKey]);
                            }
                        }
                    }
                }
            }

            foreach (var sync in synchronizers.Values)
            {
                // An encoder matches a synchronizer if it encodes the synchronizer's EncodedType X
                // or IEnumerable<X>.
                foreach (var encoder in encoders.Where(e => e.EncodedType == typeof(IEnumerable<>).MakeGenericType(sync.EncodedType) || e.EncodedType == sync.EncodedType))
                {
                    // Re-encode only when one of the encoder's properties was touched in this
                    // pass.
                    if (nodes.Values.Any(p => encoder.PropertyNames.Contains(p.Name)))
                    {
                        // Null means some input was missing or null when the synchronizer
                        // disallows null, so this encoder is skipped.
                        var valueProducer = ValueProducer(encoder, sync.AllowsNull);
                        if (valueProducer != null)
                        {
                            var updatedEncoderValue = encoder.Encode(valueProducer);
                            if (encoder.EncodedType == sync.EncodedType)
                            {
                                sync.Update(updatedEncoderValue, encoder.NotForPreset);
                            }
                            else
                            {
                                // UpdateMany is found by name at run time, so the synchronizer
                                // type must declare a public method of that name taking the
                                // encoded value and the NotForPreset flag.
                                sync.GetType().GetMethod("UpdateMany").Invoke(sync, new[] { updatedEncoderValue, encoder.NotForPreset });
                            }
                        }
                    }
                }
            }

            return changedSharedProperties.Values;
        }

        /// <summary>
        /// Produce value corresponses to the Encoder requirement.
        /// </summary>
        /// <param name="pe">PropertyEncoder object.</param>
        /// <param name="allowsNull">
        /// indicates if programmer allows null value.
        /// </param>
        /// <returns>
        /// Array includes values corresponses to the Encoder requirement. 
        /// If cannot obtain all values , return null.
        /// </returns>
		private object[] ValueProducer(PropertyEncoder pe, bool allowsNull)
        {
            // Collects the encoder's input values in PropertyNames order. If a name is
            // unregistered, or its value is null while allowsNull is false, it returns null
            // instead of a partial array. For names ["A","B"] with B null and allowsNull false,
            // the result is null.
            var len = pe.PropertyNames.Length;
            var obj = new object[len];
            for (var i = 0; i < len; i++)
            {
                string pn = pe.PropertyNames[i];
                if (Properties.ContainsKey(pn))
                {
                    if (allowsNull || (Properties[pn].Value != null))
                    {
                        // Values of bool properties go through Convert.ToBoolean, so the encoder
                        // always receives a real bool.
                        if (Properties[pn].Type == typeof(bool))
                        {
                            obj[i] = Convert.ToBoolean(Properties[pn].Value);
                        }
                        else
                        {
                            obj[i] = Properties[pn].Value;
                        }
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            return obj;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Registers a property and wires everything that was waiting for its name:
        /// transformations, parked validators and coordinators, shared listing and binaural
        /// mapping. Trigger and adapter attachment is left to the callers.
        /// </summary>
        internal void AddProperty(BlackboardProperty property, BlackboardComponent component)
        {
            if (properties.ContainsKey(property.Name))
            {
                throw new BlackboardException(Resources.AlreadyExists, typeof(BlackboardProperty).Name, property.Name);
            }

            properties.Add(property.Name, property);
            property.Blackboard = this;

            // else-if: when the property is both an input and an output of the same
            // transformation, only the outgoing link is made.
            foreach (var t in transformations.Values)
            {
                if (t.Inputs.Contains(property.Name))
                {
                    property.AddOutgoingTransformation(t);
                }
                else if (t.Outputs.Contains(property.Name))
                {
                    property.AddIncomingTransformation(t);
                }
            }

            // Parked validators are attached, and their entry is removed so they are not attached
            // twice.
            if (validators.ContainsKey(property.Name))
            {
                foreach (var v in validators[property.Name])
                {
                    property.AttachValidator(v);
                }
                validators.Remove(property.Name);
            }

            // Parked coordinators are attached and their key removed, so Coordinators and CleanUp
            // no longer see them through this map.
            if (coordinators.ContainsKey(property.Name))
            {
                foreach (var c in coordinators[property.Name])
                {
                    property.AttachCoordinator(c);
                }
                coordinators.Remove(property.Name);
            }

            if (property.IsShared)
            {
                sharedProperties.Add(property);
            }

            // Maps the target name to this property. For example, property "R" with
            // BinauralSynchronizeTo "L" stores L → R, and a second property targeting "L" throws.
            var syncFrom = property.BinauralSynchronizeTo;
            if (syncFrom != null)
            {
                if (_propertiesForBinauralSynchronization.ContainsKey(syncFrom))
                {
                    throw new BlackboardException($"Property {syncFrom} is already set to binaural-synchronize with {_propertiesForBinauralSynchronization[syncFrom]}");
                }
                _propertiesForBinauralSynchronization[syncFrom] = property.Name;
            }
        }

        /// <summary>
        /// Adds the transformation.
        /// </summary>
        /// <param name="transformation">The transformation.</param>
        /// <exception cref="BlackboardException">If already exists</exception>
        /// <exception cref="BlackboardException">If new transformation will cause a Graph.GraphCycleException</exception>
        internal void AddTransformation(BlackboardTransformation transformation)
        {
            // A duplicate name throws before any link is made. A GraphCycleException raised while
            // linking is rethrown naming this transformation. The transformation joins the
            // registry only after every link succeeded, but links made before the throw remain on
            // their properties.
            if (transformations.ContainsKey(transformation.Name))
            {
                throw new BlackboardException(Resources.AlreadyExists, typeof(BlackboardTransformation).Name,
                                              transformation.Name);
            }

            try
            {
                foreach (var p in properties.Values)
                {
                    if (transformation.Inputs.Contains(p.Name))
                    {
                        p.AddOutgoingTransformation(transformation);
                    }
                    else if (transformation.Outputs.Contains(p.Name))
                    {
                        p.AddIncomingTransformation(transformation);
                    }
                }

                transformations.Add(transformation.Name, transformation);
            }
            catch (GraphCycleException e)
            {
                throw new GraphCycleException(e, Resources.TransformationCausedCycle, transformation.Name);
            }
        }

        /// <summary>
        /// Registers a command, resolves ordering requests other commands parked under its name,
        /// and files its own MustRunAfter, MustRunBefore and MustOverride requests either on
        /// existing commands or in the parking maps.
        /// </summary>
        internal void AddCommand(BlackboardCommand newCommand, bool isFromBlackboardComponent)
        {
            if (commands.ContainsKey(newCommand.Name))
            {
                throw new BlackboardException(Resources.AlreadyExists, "BlackboardCommand", newCommand.Name);
            }

            commands.Add(newCommand.Name, newCommand);

            //If the command is shared add it to the property within the Blackboard.
            if (newCommand.IsShared & isFromBlackboardComponent)
            {
                sharedCommands.Add(newCommand);
            }

            // Commands that named this one before it existed are attached now, and their entries
            // are dropped.
            if (runBefores.ContainsKey(newCommand.Name))
            {
                foreach (var before in runBefores[newCommand.Name])
                {
                    newCommand.AttachRunBefore(before);
                }
                runBefores.Remove(newCommand.Name);
            }

            if (runAfters.ContainsKey(newCommand.Name))
            {
                foreach (var after in runAfters[newCommand.Name])
                {
                    newCommand.AttachRunAfter(after);
                }
                runAfters.Remove(newCommand.Name);
            }
            if (overrides.ContainsKey(newCommand.Name))
            {
                foreach (var over in overrides[newCommand.Name])
                {
                    newCommand.AttachOverride(over);
                }
                overrides.Remove(newCommand.Name);
            }

            // For command X with MustRunAfter ["Y"], Y.AttachRunAfter(X) happens now if Y exists;
            // otherwise X is parked under Y until AddCommand registers Y.
            if (newCommand.MustRunAfter != null)
            {
                foreach (string cmd in newCommand.MustRunAfter)
                {
                    if (commands.ContainsKey(cmd))
                    {
                        commands[cmd].AttachRunAfter(newCommand);
                    }
                    else
                    {
                        if (!runAfters.ContainsKey(cmd))
                        {
                            runAfters.Add(cmd, new List<BlackboardCommand>());
                        }
                        runAfters[cmd].Add(newCommand);
                    }
                }
            }

            if (newCommand.MustRunBefore != null)
            {
                foreach (string cmd in newCommand.MustRunBefore)
                {
                    if (commands.ContainsKey(cmd))
                    {
                        commands[cmd].AttachRunBefore(newCommand);
                    }
                    else
                    {
                        if (!runBefores.ContainsKey(cmd))
                        {
                            runBefores.Add(cmd, new List<BlackboardCommand>());
                        }
                        runBefores[cmd].Add(newCommand);
                    }
                }
            }

            if (newCommand.MustOverride != null)
            {
                foreach (string cmd in newCommand.MustOverride)
                {
                    if (commands.ContainsKey(cmd))
                    {
                        commands[cmd].AttachOverride(newCommand);
                    }
                    else
                    {
                        if (!overrides.ContainsKey(cmd))
                        {
                            overrides.Add(cmd, new List<BlackboardCommand>());
                        }
                        overrides[cmd].Add(newCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the list even when the property exists and the validator is attached directly.
        /// Such a key then holds an empty list until AddProperty removes it.
        /// </summary>
        private void AddValidator(string propertyName, PropertyValidator validatorMethod)
        {
            if (!validators.ContainsKey(propertyName))
            {
                validators[propertyName] = new List<PropertyValidator>();
            }
            if (properties.ContainsKey(propertyName))
            {
                properties[propertyName].AttachValidator(validatorMethod);
            }
            else
            {
                validators[propertyName].Add(validatorMethod);
            }
        }

        /// <summary>
        /// The validators parameter shadows the field of the same name; this method writes only to
        /// calibrationValidators and to the calibration property.
        /// </summary>
        private void AddCalibrationValidators(string propertyName, List<PropertyValidator> validators)
        {
            // No supplier for calibration validators, adding internally
            if (calibrationProperties.ContainsKey(propertyName))
            {
                // Only one is ever allowed so there will be nothing in the calibration validators
                calibrationProperties[propertyName].AttachValidators(validators);
            }
            else
            {
                if (!calibrationValidators.ContainsKey(propertyName))
                {
                    calibrationValidators[propertyName] = new List<PropertyValidator>();
                }
                calibrationValidators[propertyName].AddRange(validators);
            }
        }

        /// <summary>
        /// Adds the encoder.
        /// </summary>
        /// <param name="encoder">The encoder.</param>
        private void AddEncoder(PropertyEncoder encoder)
        {
            // The back-reference is set before the encoder becomes visible to SetDirtyInternal.
            encoder.BlackBoard = this;
            encoders.Add(encoder);
        }

        /// <summary>
        /// Adds the decoder.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="decoder">The decoder.</param>
        private void AddDecoder(string propertyName, PropertyDecoder decoder)
        {
            // Several decoders may share one property name; they are kept in arrival order.
            decoder.BlackBoard = this;
            if (!decoders.ContainsKey(propertyName))
            {
                decoders[propertyName] = new List<PropertyDecoder>();
            }
            decoders[propertyName].Add(decoder);
        }

        /// <summary>
        /// Files the coordinator under each dependent property, skipping Equal entries already
        /// there, and attaches it to the properties that exist. Component-owned coordinators are
        /// also listed in SharedCoordinators.
        /// </summary>
        private void AddCoordinator(ValueDomainCoordinator coordinator, bool isFromBlackboardComponent)
        {
            coordinator.Blackboard = this;
            foreach (var p in coordinator.DependentProperties)
            {
                if (!coordinators.ContainsKey(p))
                {
                    coordinators[p] = new List<ValueDomainCoordinator>();
                }

                if (!coordinators[p].Exists(e => e.Equals(coordinator)))
                {
                    coordinators[p].Add(coordinator);
                }

                if (properties.ContainsKey(p))
                {
                    properties[p].AttachCoordinator(coordinator);
                }
            }
            if (isFromBlackboardComponent)
            {
                _sharedCoordinators.Add(coordinator);
            }
        }

        /// <summary>
        /// Runs the property's outgoing transformations in TopologicalComparer order on a copy of
        /// the list. A transformation is skipped unless all its inputs and outputs are registered
        /// and every MustNotBeNull input has a value. Results go through the public Value setter,
        /// not SetPropInternal.
        /// </summary>
        private void InvokeOutgoingTransformations(BlackboardProperty property)
        {
            var transformationList = new List<BlackboardTransformation>(property.OutgoingTransformations);
            transformationList.Sort(BlackboardTransformation.TopologicalComparer);
            foreach (var t in transformationList)
            {
                if (
                    t.Inputs.All(input => properties.ContainsKey(input)) &&
                    t.Outputs.All(output => properties.ContainsKey(output)) &&
                    t.Inputs.All(input => properties[input].Value != null || !(properties[input].MustNotBeNull))
                )
                {
                    var outputValuePairs = t.Invoke(this);
                    foreach (var pairKey in outputValuePairs.Keys)
                    {
                        Properties[pairKey].Value = outputValuePairs[pairKey];
                    }
                }
            }
        }

        /// <summary>
        /// Orders properties while keeping the information about their dependency-graph depth.
        /// </summary>
        private void TopologicalSort()
        {
            // With no properties, only sortedProperties is reset; sortedTransformations keeps its
            // previous contents.
            if (properties.Count == 0)
            {
                sortedProperties = new Dictionary<string, Pair<BlackboardProperty, int>>();
                return;
            }

            // Counts each property's in-edges as the registered inputs of its incoming
            // transformations. A property fed by T with inputs A1 and A2 counts 2.
            var inEdgeCount = new Dictionary<string, int>();
            var noIncomingEdges = new Queue<BlackboardProperty>();

            foreach (var property in properties.Values)
            {
                var count = 0;
                foreach (var transformation in property.IncomingTransformations)
                {
                    foreach (var inputName in transformation.Inputs)
                    {
                        if (!(properties.ContainsKey(inputName)))
                            continue;
                        ++count;
                    }
                }

                if (count > 0)
                {
                    inEdgeCount.Add(property.Name, count);
                }
                else if (count == 0)
                {
                    noIncomingEdges.Enqueue(property);
                }
            }

            // Every registered property has an incoming edge, which can only happen with a cycle.
            if (noIncomingEdges.Count == 0)
            {
                throw new GraphCycleException("No roots in graph");
            }

            var orderedNames = new List<string>(properties.Count);

            // Kahn's algorithm: each dequeued property decrements its outputs' counts, and a
            // property whose count reaches 0 is queued.
            while (noIncomingEdges.Count > 0)
            {
                var newRoot = noIncomingEdges.Dequeue();
                orderedNames.Add(newRoot.Name);

                foreach (var t in newRoot.OutgoingTransformations)
                {
                    foreach (var outputName in t.Outputs)
                    {
                        if (!(properties.ContainsKey(outputName)))
                            continue;
                        var n = --inEdgeCount[outputName];
                        if (n == 0)
                        {
                            noIncomingEdges.Enqueue(properties[outputName]);
                        }
                    }
                }
            }

            // Properties never reached lie on or behind a cycle. For unreached X and Y, the text
            // builds ", X, Y" and Substring(2) trims it to "X, Y".
            if (orderedNames.Count < properties.Count)
            {
                var nodesInCycle = properties.Where(t => !orderedNames.Contains(t.Key)).Aggregate("", (current, t) => current + ", " + t.Key);
                throw new GraphCycleException("A cycle has been detected. Possible node(s) causing the cycle: " + nodesInCycle.Substring(2));
            }

            // Sort properties by their depth
            var sortedPropertiesWithDepths =
                from a in orderedNames.Select(pn => new { pn, p = properties[pn] })
                select new { p = a.p, Depth = FindMaximumDepthOfProperty(a.p) };

            // Depths are computed only after the cycle check, so FindMaximumDepthOfProperty's
            // recursion always ends. The dictionary is built in descending depth order.
            sortedProperties =
                sortedPropertiesWithDepths.OrderByDescending(
                    p => p.Depth).Select(p => new KeyValuePair<string, Pair<BlackboardProperty, int>>(p.p.Name, new Pair<BlackboardProperty, int>(p.p, p.Depth))).ToDictionary(
                            e => e.Key,
                            e => e.Value);

            // Transformation depths read sortedProperties, so they must be computed after it has
            // been rebuilt.
            var sortedTransformationsWithDepths = transformations.Values.Select(t => new { Transformation = t, Depth = FindMaximumDepthOfTransformation(t) });
            sortedTransformations = sortedTransformationsWithDepths.OrderByDescending(
                t => t.Depth).Select(t => new KeyValuePair<string, Pair<BlackboardTransformation, int>>(t.Transformation.Name, new Pair<BlackboardTransformation, int>(t.Transformation, t.Depth))).ToDictionary(
                        e => e.Key,
                        e => e.Value);
        }

        /// <summary>
        /// Finds the maximum depth of property.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        private int FindMaximumDepthOfProperty(BlackboardProperty p)
        {
            // A leaf has depth 0; otherwise the depth is 1 plus the deepest registered output. An
            // unregistered output contributes int.MinValue, so a property feeding only
            // unregistered names gets int.MinValue.
            if (p.OutgoingTransformations.Count == 0)
            {
                return 0;
            }
            return
                p.OutgoingTransformations.SelectMany(t => t.Outputs,
                    (t, po) => properties.ContainsKey(po) ? 1 + FindMaximumDepthOfProperty(properties[po]) : int.MinValue)
                    .Max();
        }

        /// <summary>
        /// Finds the maximum depth of transformation.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns></returns>
        private int FindMaximumDepthOfTransformation(BlackboardTransformation t)
        {
            // Smallest depth among the inputs; unregistered inputs count as int.MaxValue. A
            // transformation whose inputs are all unregistered gets int.MaxValue and is never
            // reached by SetDirtyInternal's depth loop.
            return t.Inputs.ToList().Select(
                p => properties.ContainsKey(p) ? sortedProperties[p].Second : int.MaxValue).Min();
        }

        /// <summary>
        /// Sets the custom data.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns></returns>
        private void SetCustomData(BlackboardComponent component)
        {
            // Without a program id there is nothing to load, so a component added before ProgramId
            // is set keeps its defaults.
            if (ProgramId == default(Guid))
            {
                return;
            }

            component.LoadConfigurableProperties(ProgramId);
        }

        /// <summary>
        /// Removes all cloned coordinators, properties and commands.
        /// </summary>
        internal void CleanUp()
        {
            // Each query is materialised with ToList, because RemoveBlackboardMember changes the
            // collections being walked.
            foreach (var coordinator in
                     coordinators.SelectMany(it => it.Value).
                     Where(it => it.IsClone).ToList())
            {
                RemoveBlackboardMember(coordinator);
            }
        
            foreach (var prop in
                    properties.Values
                    .Where(it => it.IsClone).ToList())
            {
                RemoveBlackboardMember(prop);
            }

            foreach (var cmd in commands.Values.Where(it => it.IsClone)
                    .ToList())
            {
                RemoveBlackboardMember(cmd);
            }
        }
        #endregion
        #region overrides
        [DebuggerNonUserCode]
        public override string ToString()
        {
            // The program name part is added only when Program is set and its name is non-empty.
            return $"{Name} | {BlackboardId} | {nameof(ProgramType)}={ProgramType} | {nameof(ProgramId)}={ProgramId} {(Program?.Name.IsNullOrEmpty() ?? true ? string.Empty : "| ProgramName=" + Program.Name)}";
        }

        /// <summary>
        /// Built in key order, returned as a new dictionary; the command objects are shared with
        /// the registry.
        /// </summary>
        internal Dictionary<string, BlackboardCommand> SortedCommands
        {
            get
            {
                var result =
                    commands.OrderBy(entry => entry.Key).ToDictionary(k => k.Key, v => v.Value);

                return new Dictionary<string, BlackboardCommand>(result);
            }
        }

        /// <summary>
        /// A new dictionary, but its lists are the registry's own lists, not copies.
        /// </summary>
        internal Dictionary<string, List<ValueDomainCoordinator>> SortedCoordinators
        {
            get
            {
                var result =
                    coordinators.OrderBy(entry => entry.Key).ToDictionary(k => k.Key, v => v.Value);

                return new Dictionary<string, List<ValueDomainCoordinator>>(result);
            }
        }

        internal Dictionary<string, List<PropertyValidator>> SortedValidators
        {
            get
            {
                var result =
                    validators.OrderBy(entry => entry.Key).ToDictionary(k => k.Key, v => v.Value);

                return new Dictionary<string, List<PropertyValidator>>(result);
            }
        }

        #endregion

        /// <summary>
        /// Runs once; later calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                // A BlackboardException from the controller is swallowed so cleanup still happens.
                BlackboardsController?.RemoveBlackboard(this);
            }
            catch (BlackboardException)
            {
            }

            // CleanUp runs before Clear, because it finds clones through the registries that Clear
            // empties.
            CleanUp();
            Clear();
            _disposed = true;
        }
    }
}
