/*
 * Keeps a group of blackboards in step by pooling the properties, commands, value-domain
 * coordinators and calibration properties they mark as shared, then copying clones of pooled items
 * into each registered blackboard. Adding a blackboard merges its shared items into the pools,
 * pushes missing clones into all blackboards, copies the first blackboard's values into the
 * newcomer and initializes the blackboards that gained properties. Removing one drops the items
 * that no remaining blackboard declares and strips them from the others. Component add and remove
 * events on a blackboard run the same merge and prune paths. Shared-property change events mark
 * the other initialized blackboards dirty. Separately, it caches the most frequent custom DSP
 * commands across sound-processing presets, along with environment and global data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Membership changes go through AddBlackboard and RemoveBlackboard, which also attach and
    /// detach the two event handlers that keep the pools current.
    /// </summary>
    public sealed class BlackboardsController : IDisposable
    {
        /// <summary>
        /// The same name is used for the shared calibration property built in the constructor and
        /// is passed to CalibrationComponent, so both refer to one property.
        /// </summary>
        private const string calibrationPropertyName = "Calibrations";

        /// <summary>
        /// Wraps the private list rather than copying it, so it reflects later adds and removes
        /// without being rebuilt.
        /// </summary>
        public ReadOnlyCollection<Blackboard> Blackboards { get; }
        public Blackboard ActiveBlackboard { get; set; }
        internal IReadOnlyList<ValueDomainCoordinator> SharedCoordinators => sharedCoordinators.AsReadOnly();
        internal IReadOnlyList<InternalCalibrationProperty> CalibrationProperties => calibrationProperties.AsReadOnly();
        /// <summary>
        /// Builds a new dictionary keyed by property name on every read.
        /// </summary>
        public ReadOnlyDictionary<string, BlackboardProperty> SharedProperties { get { return new ReadOnlyDictionary<string, BlackboardProperty>(sharedProperties, p => p.Name); } }
        public ReadOnlyDictionary<string, BlackboardCommand> SharedCommands { get { return new ReadOnlyDictionary<string, BlackboardCommand>(sharedCommands, c => c.Name); } }
        internal Calibration Calibration { get; private set; }
        /// <summary>
        /// Taken from the first blackboard that declares a switching property; later blackboards
        /// must declare the same name or none. It is reset to null once no blackboards remain.
        /// </summary>
        internal string CalibrationSwitchPropertyName { get; set; }

        private List<Blackboard> blackboards = new List<Blackboard>();
        private List<InternalCalibrationProperty> calibrationProperties = new List<InternalCalibrationProperty>();
        private List<ValueDomainCoordinator> sharedCoordinators = new List<ValueDomainCoordinator>();
        private List<BlackboardProperty> sharedProperties = new List<BlackboardProperty>();
        private List<BlackboardCommand> sharedCommands = new List<BlackboardCommand>();
        /// <summary>
        /// An empty list means the cache is not built; the MostCommonCommands getter rebuilds it on
        /// the next read.
        /// </summary>
        private List<DspCommand> mostCommonCommands = new List<DspCommand>();
        /// <summary>
        /// Filled at most once, through the supplier passed to GetControllerData, while it is still
        /// empty.
        /// </summary>
        private Dictionary<short, List<short>> environmentData = new Dictionary<short, List<short>>();
        private List<DspCommand> globalData = new List<DspCommand>();

        /// <summary>
        /// Created the first time UpdateCalibrations runs with a switching property name known, and
        /// added to the blackboard being processed then.
        /// </summary>
        private CalibrationComponent calibrationComponent { get; set; }

        /// <summary>
        /// While this is null, BuildMostCommonCommands leaves the cache empty.
        /// </summary>
        private HearingInstrumentProgramCollection Programs { get; set; }

        /// <summary>
        /// Seeds the shared pool with a calibration property visible on the global-properties
        /// program, so every blackboard added later receives a clone of it.
        /// </summary>
        public BlackboardsController()
        {
            var calibrationProperty = new PropertyAttribute(calibrationPropertyName, typeof(Calibration));
            Blackboards = new ReadOnlyCollection<Blackboard>(blackboards);
            calibrationProperty.IsVisibleOn = ProgramType.GlobalPropertiesProgram.ToString();
            var v = BlackboardProperty.CreateProperty(calibrationProperty);
            v.IsShared = true;
            sharedProperties.Add(v);
            // The property must exist first because Calibration takes its name; the Calibration
            // object then becomes that property's value.
            Calibration = new Calibration(v.Name, this);
            v.Value = Calibration;
        }

        /// <summary>
        /// The pools are merged from the newcomer before any cloning, so one pass of
        /// AddSharedElementsToBlackboards pushes the newcomer's items into older blackboards and
        /// older items into the newcomer. Adding the same blackboard twice throws.
        /// </summary>
        public void AddBlackboard(Blackboard blackboard)
        {
            _logger.Debug($"Adding blackboard {blackboard} to controller");
            if (blackboards.Contains(blackboard))
                throw new BlackboardException("Blackboard has already been added.");
            blackboards.Add(blackboard);
            blackboard.BlackboardsController = this;
            blackboard.OnBlackboardChanged += blackboard_OnBlackboardChanged;
            blackboard.OnSharedPropertiesChanged += blackboard_OnSharedPropertiesChanged;
            UpdateSharedProperties(blackboard);
            UpdateSharedCommands(blackboard);
            UpdateSharedCoordinators(blackboard);
            // Initialization is deferred until values are synced and calibrations are set up, so
            // blackboards are initialized with their final members.
            var blackboardsToInitialize = AddSharedElementsToBlackboards();
            foreach (var p in sharedProperties)
            {
                if (blackboard.Properties.ContainsKey(p.Name))
                {
                    // The earliest registered blackboard is the value source; for example, with A
                    // and B registered, adding C gives C the values of A's shared properties. For
                    // the first blackboard, it copies from itself.
                    var masterValue = blackboards[0].Properties[p.Name].Value;
                    blackboard.Properties[p.Name].SetValue(masterValue);
                }
            }
            // This may add the calibration component to this blackboard and initialize it before
            // the deferred initializations below.
            UpdateCalibrations(blackboard);
            foreach (var b in blackboardsToInitialize)
                b.Initialize();
        }

        /// <summary>
        /// Merges calibration properties by name, first one kept, and enforces a single switching
        /// property name across all blackboards.
        /// </summary>
        private void UpdateCalibrations(Blackboard blackboard)
        {
            var calibrationPropertiesToAdd = blackboard.CalibrationProperties.Values
                       .Where(p => calibrationProperties.All(p1 => p1.Name != p.Name))
                       .ToList();
            calibrationProperties.AddRange(calibrationPropertiesToAdd);
            if (CalibrationSwitchPropertyName != null)
            {
                // For example, if the first blackboard declared "X", a later one declaring "Y"
                // throws, while one declaring nothing passes.
                if ((blackboard.CalibrationSwitchPropertyName != null) && (blackboard.CalibrationSwitchPropertyName != CalibrationSwitchPropertyName))
                    throw new BlackboardException("Multiple CalibrationSwitchPropertyNameAttribute are defined");
            }
            else if (blackboard.CalibrationSwitchPropertyName != null)
            {
                // The switching property must already be in the shared pool, which is why both
                // callers merge shared properties before calling this method.
                if (!sharedProperties.Any(p => p.Name == blackboard.CalibrationSwitchPropertyName))
                    throw new BlackboardException("Switching property doesn't exist as a shared property");
                CalibrationSwitchPropertyName = blackboard.CalibrationSwitchPropertyName;
                Calibration.SetNameOfSwitchingProperty(CalibrationSwitchPropertyName);
            }
            if (CalibrationSwitchPropertyName == null)
                return;
            if (calibrationComponent == null)
            {
                calibrationComponent = new CalibrationComponent(Calibration, CalibrationSwitchPropertyName, calibrationPropertyName);
                Calibration.Update(calibrationProperties);
                blackboard.Add(calibrationComponent);
                blackboard.Initialize();
            }
            // On the call that creates the component, this repeats the update above when new
            // properties also arrived.
            if (calibrationPropertiesToAdd.Any())
                Calibration.Update(calibrationProperties);
        }

        /// <summary>
        /// Merges commands by name against the names pooled before this call; a pooled command is
        /// never replaced by a later same-named one.
        /// </summary>
        private void UpdateSharedCommands(Blackboard blackboard)
        {
            var existingNames = new HashSet<string>(sharedCommands.Select(c => c.Name));
            var commandsToAdd = blackboard.SharedCommands
                       .Where(c => !existingNames.Contains(c.Name));
            sharedCommands.AddRange(commandsToAdd);
        }

        /// <summary>
        /// Gives each blackboard except the given one clones of the pooled properties and commands
        /// whose names it lacks. Only blackboards that gained a property are returned for
        /// initialization; new commands and coordinators alone do not add a blackboard to the list.
        /// </summary>
        private List<Blackboard> AddSharedElementsToBlackboards(Blackboard except = null)
        {
            var blackboardsToInitializeList = new List<Blackboard>();
            foreach (var blackboard in blackboards.Where(it => it != except))
            {
                var propertiesToAdd = sharedProperties.Where(p => !blackboard.Properties.ContainsKey(p.Name)).ToList();
                if (propertiesToAdd.Any())
                {
                    foreach (var p in propertiesToAdd)
                        blackboard.AddBlackboardMember(p.Clone());
                    blackboardsToInitializeList.Add(blackboard);
                }
                var commandsToAdd = sharedCommands.Where(c => !blackboard.Commands.ContainsKey(c.Name));
                foreach (var c in commandsToAdd)
                    blackboard.AddBlackboardMember(BlackboardCommand.Clone(c));
                // Coordinators are added with no presence check here, so each call hands every
                // visited blackboard a fresh clone of each pooled coordinator.
                foreach (var coordinator in sharedCoordinators)
                    blackboard.AddBlackboardMember(coordinator.Clone());
            }

            return blackboardsToInitializeList;
        }

        /// <summary>
        /// Merges by name with the first property kept; a later blackboard's same-named property
        /// stays local, and other blackboards keep the pooled instance's clone.
        /// </summary>
        private void UpdateSharedProperties(Blackboard blackboard)
        {
            var propertiesToAdd = blackboard.SharedProperties
                                            .Where(p => sharedProperties.All(p1 => p1.Name != p.Name))
                                            .ToList();
            sharedProperties.AddRange(propertiesToAdd);
        }

        /// <summary>
        /// Gathers the coordinators of every property on the blackboard and compares them by
        /// Equals, not by name, before pooling them.
        /// </summary>
        private void UpdateSharedCoordinators(Blackboard blackboard)
        {
            var coordinators = blackboard.Properties.Values.SelectMany(l => blackboard.GetCoordinators(l.Name))
                                         .Where(valueDomainCoordinator => sharedCoordinators.All(coordinator => !coordinator.Equals(valueDomainCoordinator)));
            foreach (var valueDomainCoordinator in coordinators)
                sharedCoordinators.Add(valueDomainCoordinator);
        }

        /// <summary>
        /// The blackboard leaves the list before pruning, so the checks for items still declared
        /// elsewhere see only the remaining blackboards. An unknown blackboard throws with its id.
        /// </summary>
        public void RemoveBlackboard(Blackboard blackboard)
        {
            _logger.Debug($"Removing blackboard {blackboard} from controller");
            if (!blackboards.Contains(blackboard))
                throw new BlackboardException(string.Format("Blackboard {0} is unknown to this controller.", blackboard.BlackboardId));
            blackboards.Remove(blackboard);
            RemoveSharedElementsFromOtherBlackboards(blackboard);
            blackboard.CleanUp();
            blackboard.OnBlackboardChanged -= blackboard_OnBlackboardChanged;
            blackboard.OnSharedPropertiesChanged -= blackboard_OnSharedPropertiesChanged;
            blackboard.BlackboardsController = null;
        }

        /// <summary>
        /// Properties are pruned first because their removal reports which blackboards lost
        /// members; these are initialized along with any blackboards that regain items from the
        /// refill below.
        /// </summary>
        private void RemoveSharedElementsFromOtherBlackboards(Blackboard blackboard)
        {
            var blackboardsToInitialize = RemoveSharedProperties(blackboard.SharedProperties, blackboard);
            RemoveSharedCoordinators(blackboard.SharedCoordinators, blackboard);
            RemoveSharedCommands(blackboard.SharedCommands, blackboard);
            RemoveSharedCalibrations(blackboard.CalibrationProperties, blackboard);
            // During Dispose, each remaining blackboard is removed in turn, so refilling and
            // initializing them here is skipped.
            if (!_disposing)
            {
                foreach (var b in AddSharedElementsToBlackboards(blackboard))
                    blackboardsToInitialize.Add(b);
                foreach (var b in blackboardsToInitialize)
                    b.Initialize();
            }
        }

        /// <summary>
        /// An item is dropped only when no registered blackboard still lists a calibration property
        /// with that name; the Calibration object is refreshed only if something was dropped and
        /// the pool is still non-empty.
        /// </summary>
        private void RemoveSharedCalibrations(IEnumerable<InternalCalibrationProperty> blackboardSharedCommands, Blackboard owner)
        {
            var sharedCalibrationsInOthers = Blackboards.SelectMany(it => it.CalibrationProperties.Values);
            // ToList fixes the removal set before any member is removed from a blackboard, so the
            // removals cannot change which names qualify.
            var commandsToRemove = blackboardSharedCommands
                        .Where(calibration => sharedCalibrationsInOthers.All(other => calibration.Name != other.Name))
                        .ToList();
            foreach (var calibration in commandsToRemove)
            {
                calibrationProperties.RemoveAll(calibrationProperty => calibrationProperty.Name == calibration.Name);
                foreach (var b in OtherBlackboards(owner))
                    b.RemoveBlackboardMember(calibration);
            }
            if (calibrationProperties.Any() && commandsToRemove.Any())
                Calibration.Update(calibrationProperties);
            // Once the last blackboard is gone, the switching property name is cleared, so the
            // next blackboard may declare any name.
            if (blackboards.IsNullOrEmpty())
            {
                Calibration.SetNameOfSwitchingProperty(null);
                CalibrationSwitchPropertyName = null;
            }
        }

        /// <summary>
        /// Uses the same name rule as the other prune methods: a command stays pooled while any
        /// registered blackboard still lists a shared command of that name.
        /// </summary>
        private void RemoveSharedCommands(IEnumerable<BlackboardCommand> blackboardSharedCommands, Blackboard owner)
        {
            var sharedCommandsInOthers = Blackboards.SelectMany(it => it.SharedCommands);
            var commandsToRemove = blackboardSharedCommands
                        .Where(command => sharedCommandsInOthers.All(other => command.Name != other.Name))
                        .ToList();
            foreach (var command in commandsToRemove)
            {
                sharedCommands.RemoveAll(shared => command.Name == shared.Name);
                foreach (var b in OtherBlackboards(owner))
                    b.RemoveBlackboardMember(command);
            }

        }

        /// <summary>
        /// Returns the blackboards for which RemoveBlackboardMember reported a removal; the set
        /// ensures each one is initialized only once, even if it loses several properties.
        /// </summary>
        private ISet<Blackboard> RemoveSharedProperties(IEnumerable<BlackboardProperty> properties, Blackboard owner)
        {
            var blackboardsToInitialize = new HashSet<Blackboard>();
            var sharedPropertiesInOthers = Blackboards.SelectMany(it => it.SharedProperties);
            var propertiesToRemove = properties
                        .Where(property => sharedPropertiesInOthers.All(other => property.Name != other.Name))
                        .ToList();
            foreach (var property in propertiesToRemove)
            {
                sharedProperties.RemoveAll(shared => property.Name == shared.Name);
                // The removal runs inside the filter, so every other blackboard has the removal
                // attempted, and only those reporting true are collected.
                foreach (var blackboard in OtherBlackboards(owner).Where(blackboard => blackboard.RemoveBlackboardMember(property)))
                    blackboardsToInitialize.Add(blackboard);
            }
            return blackboardsToInitialize;
        }

        /// <summary>
        /// Coordinators are matched by Equals, consistent with UpdateSharedCoordinators.
        /// </summary>
        private void RemoveSharedCoordinators(IEnumerable<ValueDomainCoordinator> coordinators, Blackboard owner)
        {
            var sharedCoordinatorsInOthers = Blackboards.SelectMany(it => it.SharedCoordinators);
            var coordinatorsToRemove = coordinators.Where(coordinator => sharedCoordinatorsInOthers.All(other => !coordinator.Equals(other))).ToList();
            foreach (var coordinator in coordinatorsToRemove)
            {
                sharedCoordinators.RemoveAll(shared => coordinator.Equals(shared));
                foreach (var b in OtherBlackboards(owner))
                    b.RemoveBlackboardMember(coordinator);
            }
        }

        /// <summary>
        /// Lazy, so it reflects the list at each enumeration; after RemoveBlackboard the owner is
        /// already absent, while for component events it is still registered and is skipped.
        /// </summary>
        private IEnumerable<Blackboard> OtherBlackboards(Blackboard blackboard)
        {
            return Blackboards.Where(it => it != blackboard);
        }

        private void blackboard_OnBlackboardChanged(object sender, BlackboardChangedEventArgs e)
        {
            // The event carries the changed component; the add or remove path reads the
            // component's blackboard from it.
            if (e.AddRequested)
                InsertBlackboardMembers(e.BlackboardComponent);
            else
                RemoveBlackboardMembers(e.BlackboardComponent);
        }

        /// <summary>
        /// Properties are merged before calibrations so that a switching property introduced by the
        /// component passes the shared-pool check. Unlike AddBlackboard, no values are copied, and
        /// the changed blackboard itself receives no clones.
        /// </summary>
        private void InsertBlackboardMembers(BlackboardComponent component)
        {
            UpdateSharedProperties(component.Blackboard);
            UpdateCalibrations(component.Blackboard);
            UpdateSharedCommands(component.Blackboard);
            UpdateSharedCoordinators(component.Blackboard);
            foreach (var b in AddSharedElementsToBlackboards(component.Blackboard))
                b.Initialize();
        }

        /// <summary>
        /// Only properties and commands flagged IsShared are pruned, while all of the component's
        /// coordinators and calibration properties are passed. The owner is still registered, so an
        /// item also survives if the owner's own shared lists still include it.
        /// </summary>
        private void RemoveBlackboardMembers(BlackboardComponent component)
        {
            var blackboardsToInitialize = RemoveSharedProperties(component.GetProperties().Where(p => p.IsShared), component.Blackboard);
            RemoveSharedCommands(component.GetCommands().Where(c => c.IsShared), component.Blackboard);
            RemoveSharedCoordinators(component.GetCoordinators(), component.Blackboard);
            RemoveSharedCalibrations(component.GetCalibrationProperties(), component.Blackboard);
            foreach (var b in AddSharedElementsToBlackboards(component.Blackboard))
                blackboardsToInitialize.Add(b);
            foreach (var b in blackboardsToInitialize)
                b.Initialize();
        }

        private void blackboard_OnSharedPropertiesChanged(object sender, SharedPropertiesChangedEventArgs e)
        {
            // Blackboards are compared by id; the sender and blackboards not yet initialized are
            // skipped.
            var blackboardsToNotify = blackboards.Where(b => (b.BlackboardId != (sender as Blackboard).BlackboardId) && b.IsInitialized);
            if (!blackboardsToNotify.Any() || !e.SharedProperties.Any())
                return;
            foreach (var b in blackboardsToNotify)
                b.SetDirty(e.SharedProperties);
        }

        /// <summary>
        /// For blackboard to show the changes, the blackboard needs to be removed and added again
        /// </summary>
        internal void Update()
        {
            // A copy is taken because RemoveBlackboard alters the list during the loop; re-adding
            // in the same order keeps the same blackboard first, so it remains the value source in
            // AddBlackboard.
            var blackboardsInController = new List<Blackboard>(blackboards);
            foreach (var b in blackboardsInController)
                RemoveBlackboard(b);
            foreach (var b in blackboardsInController)
                AddBlackboard(b);
        }

        /// <summary>
        /// Returns the live cached list; because an empty result counts as unbuilt, a build that
        /// finds nothing runs again on every read.
        /// </summary>
        public List<DspCommand> MostCommonCommands
        {
            get
            {
                if (!mostCommonCommands.Any())
                {
                    BuildMostCommonCommands();
                }
                return mostCommonCommands;
            }
        }

        public List<DspCommand> GlobalData
        {
            get { return globalData; }
            internal set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                globalData = value;
            }
        }

        /// <summary>
        /// Only sound-processing programs with a preset contribute, through the first DSP-command
        /// synchronizer on each program's blackboard. The filter already requires IsCustom, so
        /// grouping is effectively by GroupByKey. For example, if three presets give c1, c1 and c2
        /// for a key, c1 has count two and is kept; c1, c2 and c3 give a top count of one, so
        /// nothing is kept. On a tie, the stable sort keeps the command that appeared first.
        /// </summary>
        private void BuildMostCommonCommands()
        {
            if (Programs == null)
                return;
            var commandsFromSyncForPreset =
                Programs.Where(p => p.ProgramType == ProgramType.SoundProcessing && p.PresetNumber != -1)
                    .Select(p => p.Blackboard.Synchronizers.Values.FirstOrDefault(s => s is BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>)
                        as BlackboardSynchronizer<DspCommand, ReadOnlyCollection<DspCommand>>)
                    .SelectMany(s => s != null
                        ? DspCommandSynchronizerExtension.SelectCommands(SynchronizationType.ForPreset, s)
                            .Where(c => IsForMostCommonCommandsBuilding(c))
                        : new List<DspCommand>());

            mostCommonCommands = commandsFromSyncForPreset
                .GroupBy(cmd => new { cmd.IsCustom, cmd.GroupByKey },
                         (key, group) => new
                         {
                             MostCommand = group.GroupBy(cmd => cmd,
                                                         (subKey, subGroups) => new { Command = subKey, Count = subGroups.Count() })
                                                .OrderByDescending(g => g.Count)
                                                .First()
                         })
                .Where(g => g.MostCommand.Count > 1)
                .Select(g => g.MostCommand.Command)
                .ToList();
        }

        /// <summary>
        /// The next read of MostCommonCommands rebuilds the list from the current programs.
        /// </summary>
        public void ClearMostCommonCommands()
        {
            mostCommonCommands.Clear();
        }

        internal bool IsForMostCommonCommandsBuilding(DspCommand command)
        {
            // A command qualifies only if it is non-null, custom, not excluded from the global
            // preset, and carries non-empty custom data.
            return command != null && command.IsCustom && !command.IsExcludedFromGlobalPreset && command.CustomData.Length != 0;
        }

        internal void Presynchronize(SynchronizationType synchronizationType)
        {

        }

        /// <summary>
        /// The supplier is used only for EnvironmentData; reading MostCommonCommands may trigger a
        /// build, and an unrecognized type throws ArgumentException.
        /// </summary>
        public object GetControllerData(BlackboardsControllerDataType type, Func<object> method = null)
        {
            switch (type)
            {
                case BlackboardsControllerDataType.MostCommonCommands:
                {
                    return MostCommonCommands;
                }
                case BlackboardsControllerDataType.EnvironmentData:
                {
                    // The supplier runs only while the cached data is empty; a result that is not
                    // this dictionary type leaves the cache empty.
                    if (environmentData.Count == 0 && method != null)
                    {
                        environmentData = method.Invoke() as Dictionary<short, List<short>> ?? environmentData;
                    }
                    return environmentData;
                }
                case BlackboardsControllerDataType.GlobalData:
                {
                    return globalData;
                }
                default:
                {
                    throw new ArgumentException("Unknown controller data type", nameof(type));
                }
            }
        }

        /// <summary>
        /// Every program with a different instance id is deactivated; the matching program's
        /// IsActive is left as it is.
        /// </summary>
        internal void DisableOtherPrograms(Guid instanceId)
        {
            foreach (var p in Programs.Where(pp => pp.InstanceId != instanceId))
            {
                p.IsActive = false;
            }
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("Ratatosk.Blackboard");
        private bool _disposed;
        /// <summary>
        /// True only while Dispose runs, so that removal skips refilling and initializing the
        /// blackboards that are about to be removed.
        /// </summary>
        private bool _disposing;

        /// <summary>
        /// Later calls return at once. The list is copied because RemoveBlackboard changes it, and
        /// the finally block marks the controller disposed even if a removal throws, so no later
        /// call retries.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            try
            {
                _disposing = true;
                foreach (var blackboard in blackboards.ToList())
                    RemoveBlackboard(blackboard);
            }
            finally
            {
                _disposing = false;
                _disposed = true;
            }
        }
    }
}
