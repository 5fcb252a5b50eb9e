using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.ResourceManaging;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The CommunicationReflector is a singleton object and functions as a factory object for various communication types.
    /// It provides access to communication devices, channels, platforms, and strategy sets.
    /// </summary>
    public class CommunicationReflector
    {
        #region Private Statics

        /// <summary>
        /// Created eagerly by the static initializer, so the constructor's Rescan runs the first
        /// time the class is touched, and any scan failure surfaces as a type initialization error.
        /// </summary>
        private static readonly CommunicationReflector instance = new CommunicationReflector();

        #endregion

        #region Private Fields

        private readonly Dictionary<string, Type> platformTypes = new Dictionary<string, Type>();
        private readonly List<string> platformNames = new List<string>();
        private readonly List<CommunicationDeviceEnumerator> enumerators = new List<CommunicationDeviceEnumerator>();
        /// <summary>
        /// Keyed by device id name; DetectDevices refills it with Add, so two enumerators reporting
        /// the same name throw inside that enumerator's try and its remaining ids are silently
        /// dropped.
        /// </summary>
        private readonly Dictionary<string, CommunicationDeviceId> ids = new Dictionary<string, CommunicationDeviceId>();
        private readonly Dictionary<PlatformDeviceTuple, List<CommunicationStrategyDescription>> strategySets = new Dictionary<PlatformDeviceTuple, List<CommunicationStrategyDescription>>();
        private readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");
        private readonly object _detectDevicesLock = new object();
        private readonly HashSet<string> _additionalAssembliesForReflectionScan = new HashSet<string>();
        
        /// <summary>
        /// Guarded by _detectDevicesLock; true only while one DetectDevices call is running
        /// detection.
        /// </summary>
        private bool _isDetectDevicesBusy;
        private readonly int _detectDevicesTimeoutMilliseconds;

        #endregion

        #region Constructor

        internal CommunicationReflector()
        {
            // The read-only wrappers are views over the live collections, so each Rescan shows
            // through them without rebuilding the wrappers.
            PlatformNames = new ReadOnlyCollection<string>(platformNames);
            PlatformTypes = new ReadOnlyDictionary<string, Type>(platformTypes);
            Rescan();

            // The timeout is read after Rescan, so it is still zero while the constructor scans;
            // it defaults to 120000 ms (two minutes).
            _detectDevicesTimeoutMilliseconds = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication", "DetectDevicesTimeoutMilliseconds", 120000);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Rebuilds every registry from scratch: the configured assembly list (comma separated,
        /// default "CyveZo.Ratatosk.Platforms") plus any added names, duplicates removed before
        /// loading.
        /// </summary>
        internal void Rescan()
        {
            try
            {
                var assemblies = new List<Assembly>();
                string communicationAssemblies = null;
                var connectBleSettings = RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication");
                if (connectBleSettings != null)
                {
                    if (connectBleSettings.Existance("RatatoskCommunicationAssemblies"))
                        communicationAssemblies = connectBleSettings.Value<string>("RatatoskCommunicationAssemblies");
                }

                if (communicationAssemblies == null)
                    communicationAssemblies = "CyveZo.Ratatosk.Platforms";
                // Names are trimmed before Distinct, so " A" and "A" are loaded only once.
                foreach (var assemblyName in communicationAssemblies.Split(',').Concat(_additionalAssembliesForReflectionScan).Select(n => n.Trim()).Distinct())
                {
                    // Missing, unloadable or bad-image assemblies are skipped with a warning; any
                    // other load failure aborts the whole scan.
                    try
                    {
                        var assembly = ResourceManager.LoadAssembly(assemblyName.Trim());
                        assemblies.Add(assembly);
                    }
                    catch (FileNotFoundException)
                    {
                        Logger.Warn("CommunicationReflector: Unable to find assembly=" + assemblyName);
                        continue;
                    }
                    catch (FileLoadException)
                    {
                        Logger.Warn("CommunicationReflector: Unable to load assembly=" + assemblyName);
                        continue;
                    }
                    catch (BadImageFormatException)
                    {
                        Logger.Warn("CommunicationReflector: BadImageFormatException=" + assemblyName);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        throw new CommunicationReflectorException("CommunicationReflector: " + assemblyName, ex);
                    }
                }

                // We must always reflect on the Communication assembly.
                assemblies.Add(Assembly.GetExecutingAssembly());
                // Clears all registries first, so a failure part way leaves them partly filled
                // rather than holding the previous scan.
                ReflectOnAssemblies(assemblies);
            }
            catch (Exception ex)
            {
                throw new CommunicationReflectorException("Exception while Rescan", ex);
            }
        }

        /// <summary>
        /// Takes effect only on the next Rescan; adding a name does not trigger a scan.
        /// </summary>
        internal void AddAdditionalAssemblyForReflectionScan(string assemblyName)
        {
            if (assemblyName == null)
                throw new ArgumentNullException("assemblyName");

            _additionalAssembliesForReflectionScan.Add(assemblyName);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the single instance of the CommunicationReflector.
        /// </summary>
        public static CommunicationReflector Instance => instance;

        /// <summary>
        /// Gets the collection of registered communication device names.
        /// </summary>
        public ReadOnlyCollection<string> DeviceNames => new ReadOnlyCollection<string>(
                                                                                        (from e in enumerators
                                                                                         from d in e.DeviceNames
                                                                                         select d)
                                                                                            .ToList());

        /// <summary>
        /// Gets the collection of registered hardware platform names.
        /// </summary>
        public ReadOnlyCollection<string> PlatformNames { get; }

        /// <summary>
        /// Gets the dictionary of platform name and corresponding class Type.
        /// </summary>
        public ReadOnlyDictionary<string, Type> PlatformTypes { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a CommunicationDevice object for the specified CommunicationDeviceId.
        /// There will only be one instance of the CommunicationDevice at any one time for a given deviceId.
        /// All monitors or threads that create a communication node for a deviceId, will operate on the same instance of CommunicationDevice.
        /// If a CommunicationDevice has already been created earlier, that existing object will be returned rather than new object being created.
        /// To create a CommunicationDeviceId object, use the DetectDevices method.
        /// </summary>
        /// <param name="deviceId">The CommunicationDeviceId object which identifies the physical device.</param>
        /// <returns>The instance of CommunicationDevce for the given deviceId.</returns>
        public CommunicationDevice CreateCommunicationDevice(CommunicationDeviceId deviceId)
        {
            if (deviceId == null)
                throw new ArgumentNullException(nameof(deviceId));

            // An empty id table triggers detection first, which can block for at least 500 ms.
            if (ids.Count == 0)
                DetectDevices();

            return CommunicationDeviceCache.CreateDevice(deviceId, enumerators).Item1;
        }

        /// <summary>
        /// Creates a communication channel for the specified ChannelId object.
        /// </summary>
        ///	<param name="channelId">The ChannelId object which identifies the communication channel.</param>
        ///	<returns>The Channel object.</returns>
        public Channel CreateChannel(ChannelId channelId)
        {
            if (channelId == null)
                throw new ArgumentNullException(nameof(channelId));

            if (ids.Count == 0)
                DetectDevices();

            // Matching is by device name only, against whatever the last detection found.
            bool known;
            lock (ids)
                known = ids.Values.Any(cdid => cdid.Matches(channelId.DeviceId.DeviceName));
            if (!known)
                throw new UnknownCommunicationDeviceException(Properties.Resources.UnknownCommunicationDevice,
                                                              channelId.DeviceId.DeviceName, "channelId");

            return CommunicationDeviceCache.CreateChannel(channelId, enumerators);
        }

        public ReadOnlyCollection<DetectPlatformStrategy> CreateDetectPlatformStrategies(CommunicationDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // Orders detect strategies by ascending Priority; an entry whose description is not a
            // DetectStrategyDescription would throw on b.d.Priority.
            return new ReadOnlyCollection<DetectPlatformStrategy>((from b in (from s in this.GetStrategies(device.GetType(), typeof(DetectStrategyDescription))
                                                                              select new { s, d = s as DetectStrategyDescription })
                                                                   orderby b.d.Priority
                                                                   let detectStrategy = b.d.CreateStrategyInstance(device)
                                                        select detectStrategy as DetectPlatformStrategy).Cast<DetectPlatformStrategy>().ToList());
        }

        /// <summary>
        /// Create a experimental platform based on the given platform name.
        /// </summary>
        /// <param name="platformName">the given platform name</param>
        /// <returns>the new platform</returns>
        public Platform CreatePlatform(string platformName)
        {
            if (platformName == null)
                throw new ArgumentNullException(nameof(platformName));

            if (!platformTypes.ContainsKey(platformName))
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnknownPlatformName, platformName), nameof(platformName));

            var type = platformTypes[platformName];
            // Only a public parameterless constructor is accepted; platform types without one fail
            // here, not during scanning.
            var ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null)
                throw new CommunicationTypeException(Properties.Resources.PlatformMissingConstructor, type);

            return (Platform)ctor.Invoke(null);
        }

        /// <summary>
        /// The CreateStrategySet method creates and populates a StrategySet object. Each strategy in the set is created based
        /// on the CommunicationDevice object, its most up-to-date for its type, and the platform it is currently running on.
        /// </summary>
        /// <param name="device">The specific communication node.</param>
        /// <param name="platform">The platform object representing the HW platform running on the attached node.</param>
        /// <returns>A StrategySet object that is populated with appropriate communication and memory space strategies.</returns>
        /// <remarks>TThe StrategySet object contains objects derived from the following classes:
        /// ConnectionStrategy, CheckHashStrategy, MemorySpaceStrategy, ExecuteFromAddressStrategy.</remarks>
        public StrategySet CreateStrategySet(CommunicationDevice device, Platform platform)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            if (platform == null)
                throw new ArgumentNullException(nameof(platform));

            var set = new StrategySet();

            var deviceType = device.GetType();
            var platformType = platform.GetType();

            // Only the boot strategy is filtered by the device's current protocol; the others
            // match any protocol.
            var firstOrDefault = GetStrategies(deviceType, platformType, typeof(BootStrategyDescription), device.CurrentProtocol).FirstOrDefault();
            // FirstOrDefault picks whichever match the Union order yields first: the exact device
            // and platform types before their base types.
            if (firstOrDefault != null) set.BootStrategy = firstOrDefault.CreateStrategyInstance(device, platform) as BootStrategy;

            firstOrDefault = GetStrategies(deviceType, platformType, typeof(ConnectionStrategyDescription)).FirstOrDefault();
            if (firstOrDefault != null) set.ConnectionStrategy = firstOrDefault.CreateStrategyInstance(device, platform) as ConnectionStrategy;

            firstOrDefault = GetStrategies(deviceType, platformType, typeof(ConnectNetworkStrategyDescription)).FirstOrDefault();
            if (firstOrDefault != null) set.ConnectNetworkStrategy = firstOrDefault.CreateStrategyInstance(device, platform) as ConnectNetworkStrategy;

            firstOrDefault = GetStrategies(deviceType, platformType, typeof(ExecuteStrategyDescription)).FirstOrDefault();
            if (firstOrDefault != null) set.ExecuteFromAddressStrategy = firstOrDefault.CreateStrategyInstance(device, platform) as ExecuteFromAddressStrategy;

            firstOrDefault = GetStrategies(deviceType, platformType, typeof(FittingNodeDetectionStrategyDescription)).FirstOrDefault();
            if (firstOrDefault != null) set.FittingNodeDetectionStrategy = firstOrDefault.CreateStrategyInstance(device, platform) as FittingNodeDetectionStrategy;

            firstOrDefault = GetStrategies(deviceType, platformType, typeof(Strategies.Description.HiCommandingServiceStrategyDescription)).FirstOrDefault();
            if (firstOrDefault != null) set.HiCommandingServiceStrategy = firstOrDefault.CreateStrategyInstance(device, platform) as Strategies.HiCommandingService.HiCommandingServiceStrategy;

            // Not To forget about getting CyveZo wrapper BLE services.
            firstOrDefault = GetStrategies(deviceType, platformType, typeof(GattCharacteristicStrategyDescription)).FirstOrDefault();
            if (firstOrDefault != null) set.BleStrategy = firstOrDefault.CreateStrategyInstance(device, platform) as GattCharacteristicStrategy;

            

            // Memory and register strategies are picked per named space with GetBestMatch, so a
            // space with no matching description gets no strategy entry.
            foreach (var space in platform.MemorySpaces.Values)
            {
                var description = GetStrategies(deviceType, platformType, typeof(MemorySpaceStrategyDescription))
                                    .Select(sd => new { s = sd as MemorySpaceStrategyDescription, sd })
                                    .Where(b => b.s.MemorySpace == space.Name)
                                    .Select(b => b.sd)
                                    .GetBestMatch(platform);
                if (description != null)
                {
                    var strategy = description.CreateStrategyInstance(device, platform) as MemorySpaceStrategy;
                    if (strategy != null)
                    {
                        set.MemorySpaceStrategies.Add(space.Name, strategy);
                        // Hooks the strategy to reboot notifications; calling CreateStrategySet
                        // again on the same platform adds another handler.
                        platform.AfterBoot += strategy.DeviceHasBeenRebooted;
                    }
                }

                var md5 = GetStrategies(deviceType, platformType, typeof(CheckHashStrategyDescription))
                                    .Select(sd => new { s = sd as CheckHashStrategyDescription, sd })
                                    .Where(b => b.s.MemorySpace == space.Name)
                                    .Select(b => b.sd)
                                    .GetBestMatch(platform);
                if (md5 != null)
                {
                    var strategy = md5.CreateStrategyInstance(device, platform) as CheckHashStrategy;
                    // Unlike memory strategies, a failed cast here still adds a null entry for the
                    // space.
                    set.CheckHashStrategies.Add(space.Name, strategy);
                }
            }

            foreach (var space in platform.RegisterSpaces.Values)
            {
                var description = GetStrategies(deviceType, platformType, typeof(RegisterSpaceStrategyDescription))
                                    .Select(sd => new { s = sd as RegisterSpaceStrategyDescription, sd })
                                    .Where(b => b.s.RegisterSpace == space.Name)
                                    .Select(b => b.sd)
                                    .GetBestMatch(platform);
                if (description != null)
                    set.RegisterSpaceStrategies.Add(space.Name, description.CreateStrategyInstance(device, platform) as RegisterSpaceStrategy);
            }

            return set;
        }


        /// <summary>
        /// Internal method for getting an IEnumerable collection of CommunicationStrategyDescription objects,
        /// which match the passed deviceType and strategyType.
        /// </summary>		
        /// <param name="deviceType">The subclasses of CommunicationDevice.</param>
        /// <param name="strategyType">The subclasses of the CommunicationStrategyDescription.</param>				
        /// <returns>The IEnumerable collection.</returns>
        private IEnumerable<CommunicationStrategyDescription> GetStrategies(Type deviceType, Type strategyType)
        {
            // Platform-independent lookup: walks the device type up its base classes to
            // CommunicationDevice, merging matches with Union, so duplicates collapse.
            var strategies = strategySets.Keys.Where(sd => sd.DeviceType == deviceType)
                                     .SelectMany(sd => strategySets[sd], (sd,    s) => new { sd, s })
                                     .Where     (    b => b.s.GetType() == strategyType)
                                     .Select    (    b => b.s);

            // Recursion stops at CommunicationDevice; a device type not derived from it would
            // recurse until BaseType is null and fail.
            return deviceType != typeof(CommunicationDevice) ? strategies.Union(GetStrategies(deviceType.BaseType, strategyType)) : strategies;
        }

        /// <summary>
        /// Internal method for getting an IEnumerable collection of CommunicationStrategyDescription objects,
        /// which match the passed deviceType, platformType, and strategyType.
        /// </summary>
        /// <param name="deviceType">The subclasses of CommunicationDevice.</param>
        /// <param name="platformType">The subclasses of the Platform.</param>
        /// <param name="strategyType">The subclasses of the CommunicationStrategyDescription.</param>
        /// <param name="protocol">The subclasses of the protocol used for communication with device.</param>
        /// <returns>The IEnumerable collection.</returns>
        internal IEnumerable<CommunicationStrategyDescription> GetStrategies(Type deviceType, Type platformType, Type strategyType, Protocols protocol = Protocols.None)
        {
            // A null PlatformType on a key means the description applies to any platform;
            // Protocols.None disables protocol filtering.
            var strategies = strategySets.Keys.Where(sd =>
                                                sd.DeviceType   == deviceType
                                             && (sd.PlatformType == null || sd.PlatformType == platformType)
                                             && (protocol == Protocols.None || sd.Protocol == protocol))
                                     .SelectMany(sd => strategySets[sd], (sd   , s) => new { sd, s })
                                     .Where     (    b => b.s.GetType() == strategyType)
                                     .Select    (    b => b.s);
            // Recurses over both device and platform base chains, so a deep hierarchy makes many
            // overlapping queries; Union removes the repeats.
            if (deviceType != typeof(CommunicationDevice))
                strategies = strategies.Union(GetStrategies(deviceType.BaseType, platformType, strategyType, protocol));
            if (platformType != typeof(Platform))
                strategies = strategies.Union(GetStrategies(deviceType, platformType.BaseType, strategyType, protocol));
            return strategies;
        }

        /// <summary>
        /// The ReflectOnAssemblies method not only reflects on classes defined in the specified assemblies,
        /// it also reflects on the classes in this assembly.
        /// The reason for reflecting on this assembly is that most everything in the Communication project is
        /// implemented as strategies, so instances of CommunicationStrategyOption, CommunicationDeviceEnumerator,
        /// and CommunicationStrategy are discovered and saved for later experimental creation.
        /// </summary>
        /// <param name="assemblies">The collection of assemblies to be reflected.</param>
        private void ReflectOnAssemblies(IEnumerable<Assembly> assemblies)
        {
            platformNames.Clear();
            platformTypes.Clear();
            strategySets.Clear();
            enumerators.Clear();

            foreach (var assembly in assemblies)
            {
                ReflectOnAssembly(assembly);
            }

            // Names are sorted ordinally by the default comparer so PlatformNames has a stable
            // order.
            platformNames.AddRange(platformTypes.Keys.OrderBy(platformName => platformName));
        }



        /// <summary>		
        /// Reflect on an assembly.		
        /// </summary>
        /// <param name="assembly">The assembly object.</param>
        private void ReflectOnAssembly(Assembly assembly)
        {
            try
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (!type.IsClass || type.IsAbstract)
                        continue;							// Only non-abstract classes may be processed

                    // Only enumerators whose direct base is a closed generic type are
                    // instantiated; any constructor visibility is accepted.
                    if (type.IsSubclassOf(typeof(CommunicationDeviceEnumerator)) && type.BaseType != null && type.BaseType.IsConstructedGenericType)
                    {
                        var constructor = type.GetConstructor(BindingFlags.CreateInstance |
                                                              BindingFlags.Instance | BindingFlags.Public |
                                                              BindingFlags.NonPublic | BindingFlags.FlattenHierarchy,
                                                              null, CallingConventions.Any, Type.EmptyTypes, null);

                        if (constructor != null)
                            enumerators.Add(constructor.Invoke(null) as CommunicationDeviceEnumerator);
                    }
                    else if (type.IsSubclassOf(typeof(Platform)))
                    {
                        // "HiPlatform" registers as "Hi"; a type named just "Platform" registers
                        // under an empty name.
                        var platformName = type.Name;
                        if (platformName.EndsWith("Platform", StringComparison.Ordinal))
                            platformName = platformName.Substring(0, platformName.Length - "Platform".Length);


                        // Two platform classes reducing to the same name abort the scan for that
                        // assembly.
                        if (platformTypes.ContainsKey(platformName))
                            throw new CommunicationTypeException(Properties.Resources.PlatformAlreadyDefined,
                                                                 type);

                        platformTypes.Add(platformName, type);
                    }
                    else if (type.IsSubclassOf(typeof(CommunicationStrategy))) // Some code find strategies used for communication
                    {
                        AddStrategies(type);
                    }
                } // foreach
            }
            catch (ReflectionTypeLoadException reflectionTypeLoadException)
            {
                // Loader exception messages are joined into the message because the outer
                // exception alone does not show which types failed.
                throw new CommunicationReflectorException($"ReflectOnAssembly: ReflectionTypeLoadException reflecting on assembly={assembly}. Exceptions={string.Join("\n", reflectionTypeLoadException.LoaderExceptions.Select(ex => $"[{ex.Message}]"))} ", reflectionTypeLoadException);
            }
            catch (Exception ex)
            {
                throw new CommunicationReflectorException($"ReflectOnAssembly: Error reflecting on assembly={assembly}", ex);
            }
        }

        /// <summary>
        /// Add all the communication strategies (found by reflection) from an assembly.
        /// </summary>
        /// <param name="type">the type of the communication strategy.</param>
        private void AddStrategies(Type type)
        {
            foreach (var strategy in CommunicationStrategyDescription.CreateDescriptions(type))
            {
                if (!strategySets.ContainsKey(strategy.Tuple))
                {
                    strategySets.Add(strategy.Tuple, new List<CommunicationStrategyDescription>());
                }

                // A duplicate of the same strategy type, tape-out and minor version is rejected
                // only when CanBeOnlyOnePerTuple; otherwise both are kept.
                if (strategySets[strategy.Tuple].Count(dd => dd.StrategyType == strategy.StrategyType && dd.TapeOutVersion == strategy.TapeOutVersion && dd.MinorVersion == strategy.MinorVersion) > 0 &&
                    strategy.CanBeOnlyOnePerTuple)
                    throw new CommunicationTypeException("More than one strategy of type {0} was defined for the combination {1}.", strategy.Type, strategy.Tuple);

                strategySets[strategy.Tuple].Add(strategy);
            }
        }

        #endregion

        /// <summary>
        /// Identifies all of the connected communication nodes.
        /// </summary>		
        /// <returns>The IDictionary collection of CommunicationDeviceId.</returns>
        public IDictionary<string, CommunicationDeviceId> DetectDevices(bool includeDefect = false)
        {
            try
            {
                // Only one caller runs detection; concurrent callers wait for it and then read the
                // same shared ids dictionary.
                bool runDetection = false;

                lock (_detectDevicesLock)
                {
                    if (!_isDetectDevicesBusy)
                    {
                        _isDetectDevicesBusy = true;
                        runDetection = true;
                    }
                }

                if (runDetection)
                {
                    try
                    {
                        // Fixed 500 ms delay before every detection run.
                        Thread.Sleep(500);

                        if (enumerators.Count == 0)
                            Rescan();

                        var detected = new Dictionary<string, CommunicationDeviceId>();

                        foreach (var e in enumerators)
                        {
                            try
                            {
                                // Equivalent to includeDefect || e.IsAvailableForFitting.
                                if ((!includeDefect && e.IsAvailableForFitting) || includeDefect)
                                {
                                    e.EnumerateDevices();
                                    foreach (var i in e.DeviceIds)
                                    {
                                        detected.Add(i.Name, i);
                                    }
                                }
                            }
                            catch { }
                        }

                        lock (ids)
                        {
                            ids.Clear();
                            foreach (var pair in detected)
                                ids.Add(pair.Key, pair.Value);
                        }

                        // Returns the live dictionary, not a copy; a later detection clears and
                        // refills it under the caller.
                        return ids;
                    }
                    finally
                    {
                        lock (_detectDevicesLock)
                        {
                            _isDetectDevicesBusy = false;
                        }
                    }
                }
                else
                {
                    Logger.Trace("DetectDevices ongoing. Waiting for completion and returning the result.");
                    // If the running detection outlasts the timeout this throws, which the outer
                    // catch logs and rethrows.
                    WaitDetectDevices();
                    return ids;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "E DetectDevices error: {0}", ex.Message);
                throw;
            }
        }

        public void WaitDetectDevices()
        {
            lock (_detectDevicesLock)
            {
                if (!_isDetectDevicesBusy)
                    return;
            }

            int awaitingTimeMilliseconds = 0;

            // Polls every 100 ms; with 120000 ms it sleeps up to 1201 times before timing out.
            do
            {
                lock (_detectDevicesLock)
                {
                    if (!_isDetectDevicesBusy)
                        return;
                }

                Thread.Sleep(100);
                awaitingTimeMilliseconds += 100;
            } while (awaitingTimeMilliseconds <= _detectDevicesTimeoutMilliseconds);

            throw new CommunicationTypeException("DetectDevices timed out waiting for operation to finish");
        }

        public CommunicationDeviceEnumerator GetEnumerator(Type deviceType)
        {
            // Matches the exact device type only, returning null if no enumerator reports it.
            return enumerators.FirstOrDefault(e => e.DeviceType == deviceType);
        }

        public T GetEnumerator<T>() where T : CommunicationDeviceEnumerator
        {
            return enumerators.OfType<T>().FirstOrDefault();
        }
    }
}
