/*
 * Caches settings for each assembly and converts their string values into typed results.
 * RatatoskConfiguration keeps one process-wide ConcurrentDictionary of RatatoskSettings. It finds
 * an entry either by a case-insensitive scan of AssemblyName or by its key, and loads through
 * ResourceManager on a miss. Array values are joined with '§' on load and split again by Value<T>,
 * which the TryGetSetting overloads and ValueOrDefault wrap with different fallbacks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using JetBrains.Annotations;
using NLog;
using CyveZo.Ratatosk.Exceptions;
using CyveZo.Ratatosk.ResourceManaging;

namespace CyveZo.Ratatosk
{
    public static class RatatoskConfiguration
    {
        /// <summary>
        /// Keys differ by caller: GetSettings uses the full assembly path, TryGetSettings the
        /// located dll path, and RegisterSettings the bare name, so name lookups scan Values
        /// instead of indexing.
        /// </summary>
        private static readonly ConcurrentDictionary<string, RatatoskSettings> Sets = new ConcurrentDictionary<string, RatatoskSettings>();

        /// <summary>
        /// Resolves settings for the assembly that called this method. The first match is by file
        /// name without extension, ignoring case, so an entry registered as "Foo" is returned to a
        /// caller loaded from Foo.dll.
        /// </summary>
        public static RatatoskSettings GetSettings()
        {
            var assemblyLocation = Assembly.GetCallingAssembly().Location;
            var assemblyName = Path.GetFileNameWithoutExtension(assemblyLocation);

            var alreadyExisting = Sets.Values.FirstOrDefault(settings => settings.AssemblyName.ToLowerInvariant().Equals(assemblyName.ToLowerInvariant()));
            if (alreadyExisting != null)
            {
                return alreadyExisting;
            }

            if (Sets.ContainsKey(assemblyLocation))
            {
                return Sets[assemblyLocation];
            }
            // Any load failure, not only a missing file, is rethrown as FileNotFoundException
            // naming the location, with the original exception as the inner one; on success the
            // indexer assignment both caches and returns the settings.
            try
            {
                return Sets[assemblyLocation] = new RatatoskSettings(assemblyName, ResourceManager.LoadAssemblyConfig(assemblyLocation));
            }
            catch (Exception e)
            {
                throw new FileNotFoundException("Cannot find Ratatosk settings " + assemblyLocation, e);
            }
        }

        /// <summary>
        /// Method used to get settings with a specific assembly name. For example if the assembly name is com.example.product, then
        /// TryGetSettings("com.example.product") will be invoked
        /// </summary>
        /// <param name="assemblyName">name of assembly settings</param>
        /// <returns>the settings, or null if they cannot be found</returns>
        public static RatatoskSettings TryGetSettings(string assemblyName)
        {
            if (assemblyName == null)
            {
                return null;
            }
            // This check runs before ".dll" is appended, while entries this method creates store
            // the suffixed name, so those are found again through the path key below.
            var alreadyExisting = Sets.Values.FirstOrDefault(settings => settings.AssemblyName.ToLowerInvariant().Equals(assemblyName.ToLowerInvariant()));
            if (alreadyExisting != null)
            {
                return alreadyExisting;
            }
            if (!assemblyName.EndsWith(".dll"))
            {
                assemblyName += ".dll";
            }
            string assemblyDll;
            // A locate failure and a null result both map to null instead of propagating.
            try
            {
                assemblyDll = ResourceManager.LocateResource(assemblyName, ".dll");
            }
            catch
            {
                return null;
            }
            if (assemblyDll == null)
            {
                return null;
            }
            if (!Sets.ContainsKey(assemblyDll))
            {
                // Only FileNotFoundException becomes null here; other load failures, such as a
                // duplicate setting name rejected by Add, propagate.
                try
                {
                    Sets[assemblyDll] = new RatatoskSettings(assemblyName, ResourceManager.LoadAssemblyConfig(assemblyDll));
                }
                catch (FileNotFoundException)
                {
                    return null;
                }
            }
            return Sets[assemblyDll];
        }

        /// <summary>
        /// Method to load a setting/value from the settings. If either assemblyName or index is wrong, or the value
        /// cannot be converted, the default value is returned
        /// </summary>
        /// <typeparam name="T">Value of setting</typeparam>
        /// <param name="assemblyName">name of assembly settings</param>
        /// <param name="index">name of setting id tag</param>
        /// <param name="defaultValue">value returned if settings tag cannot be found</param>
        /// <returns>value of setting</returns>
        public static T TryGetSetting<T>(string assemblyName, string index, T defaultValue)
        {
            // Returns defaultValue when the settings or key are absent or Value<T> throws for any
            // reason, including an unsupported T; exceptions that TryGetSettings lets through are
            // not caught.
            var settings = TryGetSettings(assemblyName);
            if (settings != null && settings.ContainsKey(index))
            {
                try
                {
                    return settings.Value<T>(index);
                }
                catch
                {
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Method to load a setting/value from the settings. If either assemblyName or index is wrong, or the value
        /// cannot be converted, a ConfigurationErrorsException is thrown
        /// </summary>
        /// <typeparam name="T">Value of setting</typeparam>
        /// <param name="assemblyName">name of assembly settings</param>
        /// <param name="index">name of setting id tag</param>
        /// <returns>value of setting</returns>
        public static T TryGetSetting<T>(string assemblyName, string index)
        {
            var settings = TryGetSettings(assemblyName);
            if (settings == null)
            {
                throw new ConfigurationErrorsException("Unable to load settings from assembly=" + assemblyName);
            }
            if (settings.ContainsKey(index))
            {
                try
                {
                    return settings.Value<T>(index);
                }
                catch
                {
                }
            }
            // Conversion failures also end here, so they are reported as a missing key and the
            // original exception is dropped.
            throw new ConfigurationErrorsException("Unable to find key with id=" + index);
        }

        /// <summary>
        /// Method to register settings for an assembly name. Throws if settings with that name already exist
        /// </summary>
        /// <param name="assemblyName">name of assembly settings</param>
        /// <param name="settings">key/value pairs of the settings</param>
        public static void RegisterSettings(string assemblyName, IEnumerable<(string key, string value)> settings)
        {
            // Compares the name, ignoring case, against every cached AssemblyName, including ones
            // loaded from files. The new entry is keyed by the name itself, which the name scans
            // in the lookup methods then find.
            if (Sets.Values.Any(set => set.AssemblyName.ToLowerInvariant().Equals(assemblyName.ToLowerInvariant())))
            {
                throw new ConfigurationErrorsException("Settings already exist");
            }
            Sets[assemblyName] = new RatatoskSettings(assemblyName, settings);
        }
    }

    /// <summary>
    /// Keys use the default ordinal, case-sensitive comparer, even though AssemblyName matching
    /// ignores case.
    /// </summary>
    public class RatatoskSettings : Dictionary<string, string>
    {
        internal string AssemblyName { get; }

        /// <summary>
        /// Chains to the XElement constructor first, so the debug line is written only after
        /// parsing and all adds succeed.
        /// </summary>
        internal RatatoskSettings(string assemblyName, string path)
            : this(assemblyName, XElement.Load(path))
        {
            var logger = LogManager.GetLogger(nameof(RatatoskSettings));
            logger.Debug($"Loading settings from {path}");
        }

        internal RatatoskSettings(string assemblyName, XElement xml)
        {
            AssemblyName = assemblyName;
            // Each setting element at any depth adds one entry; a setting without a value
            // descendant makes ElementAt(0) throw, and a repeated name fails in Add.
            foreach (var setting in xml.Descendants("setting"))
            {
                var name = setting.GetAttributeWithCheck("name").Value;
                var value = setting.Descendants("value").ElementAt(0);

                string foundValue;
                // Example: a value holding ArrayOfString with strings " a " and "b" is stored as
                // "a§b".
                if (value.Descendants("ArrayOfString").Count() != 0)
                {
                    // Array, add all string values separated by section character
                    var values = value.Descendants("string").Select(x2 => x2.Value.Trim()).ToArray();
                    foundValue = string.Join("§", values);
                }
                else
                {
                    // XElement.Value concatenates all nested text, trimmed only at the ends.
                    foundValue = setting.Descendants("value").ElementAt(0).Value.Trim();
                }
                Add(name, foundValue);
            }
        }

        internal RatatoskSettings(string assemblyName, IEnumerable<(string key, string value)> settings)
        {
            AssemblyName = assemblyName;
            foreach (var setting in settings)
            {
                Add(setting.key, setting.value);
            }
        }

        private static T Cast<T>(object o)
        {
            return (T) o;
        }

        /// <summary>
        /// An empty value counts as absent; a whitespace-only value counts as present, since XML
        /// values are trimmed but registered ones are not.
        /// </summary>
        public bool Existance(string key)
        {
            return ContainsKey(key) && !string.IsNullOrEmpty(this[key]);
        }

        /// <summary>
        /// Dispatches on exact type, so nullable or other types end in ArgumentOutOfRangeException
        /// named after T. A missing key throws KeyNotFoundException before any parsing. Numeric
        /// conversions go through Convert and follow the current culture.
        /// </summary>
        [CanBeNull]
        public T Value<T>(string index)
        {
            if (typeof (T) == typeof (byte))
            {
                return Cast<T>(Convert.ToByte(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (sbyte))
            {
                return Cast<T>(Convert.ToSByte(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (short))
            {
                return Cast<T>(Convert.ToInt16(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (ushort))
            {
                return Cast<T>(Convert.ToUInt16(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (int))
            {
                return Cast<T>(Convert.ToInt32(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (uint))
            {
                return Cast<T>(Convert.ToUInt32(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (long))
            {
                return Cast<T>(Convert.ToInt64(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (ulong))
            {
                return Cast<T>(Convert.ToUInt64(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (double))
            {
                return Cast<T>(Convert.ToDouble(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (float))
            {
                return Cast<T>(Convert.ToSingle(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (bool))
            {
                return Cast<T>(Convert.ToBoolean(GetWithNiceError(index)));
            }
            if (typeof (T) == typeof (string))
            {
                return Cast<T>(GetWithNiceError(index));
            }
            if (typeof (T) == typeof (TimeSpan))
            {
                return Cast<T>(TimeSpan.Parse(GetWithNiceError(index)));
            }
            if (typeof (T).IsEnum)
            {
                // Enum.Parse accepts a member name or numeric text and is case-sensitive; its
                // boxed result needs only a plain cast.
                return (T) Enum.Parse(typeof (T), GetWithNiceError(index));
            }
            if (typeof(T) == typeof(StringCollection))
            {
                var stringCollection = new StringCollection();
                // Splitting never yields an empty array: an empty value gives one empty string.
                var values = GetWithNiceError(index).Split('§');
                stringCollection.AddRange(values);

                return Cast<T>(stringCollection);
            }
            if (typeof(T) == typeof(string[]))
            {
                var values = GetWithNiceError(index).Split('§');
                return Cast<T>(values);
            }
            if (typeof(T) == typeof(int[]))
            {
                // Integer lists use commas: "1, 2,3" becomes {1, 2, 3}; an empty value or item
                // makes int.Parse throw FormatException.
                var values = GetWithNiceError(index).Split(',').Select(value => int.Parse(value.Trim())).ToArray();
                return Cast<T>(values);
            }

            throw new ArgumentOutOfRangeException(typeof (T).Name);
        }

        /// <summary>
        /// Missing or empty keys return defaultValue unparsed. On a conversion failure, a non-null
        /// default is returned, for example "abc" read as int with default 5 gives 5. A null
        /// default turns the failure into ConfigurationErrorsException quoting the raw value.
        /// </summary>
        [CanBeNull]
        public T ValueOrDefault<T>(string name, T defaultValue)
        {
            if (!Existance(name))
            {
                return defaultValue;
            }
            try
            {
                return Value<T>(name);
            }
            catch (Exception)
            {
                if (defaultValue != null)
                {
                    return defaultValue;
                }

                throw new ConfigurationErrorsException(string.Format("Unable to parse {0} setting to {1}, value: {2}", name, typeof (T), this[name]));
            }
        }

        /// <summary>
        /// Hides Dictionary.Add with new, so only calls made through a RatatoskSettings reference
        /// get this wrapping; duplicate or null keys surface as ConfigurationErrorsException.
        /// </summary>
        internal new void Add(string key, string value)
        {
            try
            {
                base.Add(key, value);
            }
            catch (Exception e)
            {
                throw new ConfigurationErrorsException("Unable to add key '" + key + "' with new value '" + value + "': " + e.Message, e);
            }
        }

        /// <summary>
        /// Every Value&lt;T&gt; branch reads through here, getting an exception message that names
        /// the key.
        /// </summary>
        private string GetWithNiceError(string index)
        {
            string value;
            if (TryGetValue(index, out value))
            {
                return value;
            }
            throw new KeyNotFoundException("Key '" + index + "' not found in dictionary");
        }
    }
}
