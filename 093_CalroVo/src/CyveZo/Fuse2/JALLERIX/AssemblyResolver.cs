/*
 * Hooks AppDomain.AssemblyResolve so that an assembly the runtime fails to load can be searched
 * for as a DLL beside the executing assembly. A failed name containing any exclusion fragment is
 * passed over. Otherwise the first name fragment it contains, whose folder holds a matching file,
 * decides where that file is loaded from. The lookup table is built in the constructor before the
 * handler is attached. Dispose detaches it, and the finalizer calls Dispose on the dispatcher
 * thread. Both success and failure are reported through the optional Logger.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Threading;

namespace CyveZo.Fuse2.JALLERIX
{
    /// <summary>
    /// Tries to resolve assemblies with the assembly files in the directory of the executing assembly
    /// </summary>
    public class AssemblyResolver
    {
        /// <summary>
        /// Assembly endsWith
        /// </summary>
        private const char COMMA = ',';

        /// <summary>
        /// Assembly Extention
        /// </summary>
        private const string DLL_EXTENTION = ".dll";

        /// <summary>
        /// The dispatcher whose thread the finalizer sends Dispose to. When it is null, the
        /// finalizer does nothing.
        /// </summary>
        private Dispatcher _CurrentDispatcher;

        /// <summary>
        /// Optional logger. Every log call is null-conditional, so resolution works without one.
        /// </summary>
        public ICyveZoLogger Logger { get; set; }

        /// <summary>
        /// Pairs of name fragment and folder, built once from _AssemblyResolverNames, in the same
        /// order as that array.
        /// </summary>
        public IList<KeyValuePair<string, string>> AssemblyResolverCollection { get; }

        /*
         *  Add any assembly name that this library does not resolve. 
         * 
         */

        private readonly Tuple<string, string>[] _AssemblyResolverNames =
        {
            new Tuple<string, string>(string.Empty, "CyveZo.XPlatform"),
            new Tuple<string, string>(string.Empty, "CyveZo.Fuse"),
            new Tuple<string, string>(string.Empty, "GN."),
            new Tuple<string, string>(string.Empty, "System.ValueTuple"),
            new Tuple<string, string>(string.Empty, "System.Runtime.CompilerServices"),
            new Tuple<string, string>(string.Empty, "System.ComponentModel.Annotations"),
            new Tuple<string, string>(string.Empty, "Newtonsoft.Json"),
            new Tuple<string, string>(string.Empty, "BouncyCastle.Crypto"),
            new Tuple<string, string>(string.Empty, "Prism"),
            new Tuple<string, string>(string.Empty, "Unity.Abstractions"),
            new Tuple<string, string>(string.Empty, "Unity.Container"),
            new Tuple<string, string>(string.Empty, "NLog"),
            new Tuple<string, string>(string.Empty, "System.Threading.Tasks.Extensions"),
            new Tuple<string, string>(string.Empty, "System.Collections.Immutable"),
            new Tuple<string, string>(string.Empty, "System.Buffers"),
            new Tuple<string, string>(string.Empty, "System.Diagnostics.DiagnosticSource"),
            new Tuple<string, string>(string.Empty, "Azure.Core"),
            new Tuple<string, string>(string.Empty, "System.Text.Json"),
            new Tuple<string, string>(string.Empty, "System.Text.Encoding.CodePages"),
            new Tuple<string, string>(string.Empty, "System.Data.SQLite"),
            new Tuple<string, string>(string.Empty, "SQLite.Interop"),
            new Tuple<string, string>(string.Empty, "Microsoft"),
            new Tuple<string, string>(string.Empty, "System.Memory"),
            new Tuple<string, string>(string.Empty, "Google.Protobuf"),
            new Tuple<string, string>(string.Empty, "ModuleApiProxyLib"),
            new Tuple<string, string>(string.Empty, "SharedLib"),
            new Tuple<string, string>(string.Empty, "System.Configuration.ConfigurationManager"),
            new Tuple<string, string>(string.Empty, "Microsoft.Identity.Client"),
            new Tuple<string, string>(string.Empty, "EntityFramework.SqlServerCompact"),

            new Tuple<string, string>(
                Path.Combine("TelririaOneProgrammer", Environment.Is64BitProcess ? "x64" : "x86"), "Telriria.Programmer.Core")
        };

        /// <summary>
        /// Failed names containing any of these fragments are not resolved and are not logged. For
        /// example, "App.resources, Culture=de" is passed over.
        /// </summary>
        private readonly string[] _AssemblyResolverExcludeNames =
        {
            ".resources", ".Aero", ".Aero2", ".classic", ".XmlSerializers"
        };



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currentDispatcher">to ensure disposal on assembly resolver's calling thread</param>
        public AssemblyResolver(Dispatcher currentDispatcher)
        {
            // The collection is built before the event is attached, so the handler never reads a
            // null collection.
            _CurrentDispatcher = currentDispatcher;
            AssemblyResolverCollection = InitializeAssemblyResolverCollection();

            // Registers for the event
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// When no dispatcher was given, the handler stays attached. Exceptions are swallowed
        /// because one escaping a finalizer ends the process.
        /// </summary>
        ~AssemblyResolver()
        {
            try
            {
                if (_CurrentDispatcher != null)
                {
                    if (_CurrentDispatcher.CheckAccess())
                    {
                        Dispose();
                    }
                    else
                    {
                        // Dispose is queued at ApplicationIdle priority to run on the dispatcher's
                        // own thread instead of the finalizer thread.
                        _CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(Dispose));
                    }
                }
            }
            catch
            {
                // NOP
            }
        }

        /// <summary>
        /// Detaches the handler. After this, failed loads are no longer redirected.
        /// </summary>
        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Each folder is the executing assembly's directory joined with the entry's subfolder. An
        /// empty subfolder leaves the directory unchanged, and the last entry uses an x64 or x86
        /// subfolder chosen by process bitness. If the directory is null, the list stays empty and
        /// nothing resolves.
        /// </summary>
        private IList<KeyValuePair<string, string>> InitializeAssemblyResolverCollection()
        {
            var assemblyCollection = new List<KeyValuePair<string, string>>();
            var currentCodeBase = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath);

            if (currentCodeBase != null)
            {
                for (var index = 0; index < _AssemblyResolverNames.Length; index++)
                {
                    assemblyCollection.Add(new KeyValuePair<string, string>(_AssemblyResolverNames[index].Item2,
                        Path.Combine(currentCodeBase, _AssemblyResolverNames[index].Item1)));
                }
            }

            return assemblyCollection;
        }

        /// <summary>
        /// Returns the loaded assembly or null. A null return lets the runtime report the original
        /// load failure.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly resolvedAssembly = null;

            var isExcluded = false;

            for (var index = 0; index < _AssemblyResolverExcludeNames.Length; index++)
            {
                var excludeName = _AssemblyResolverExcludeNames[index];

                // Exclusion uses a plain substring test on the full name, including version and
                // culture text.
                if (args.Name.Contains(excludeName))
                {
                    isExcluded = true;
                    break;
                }
            }

            var isResolved = false;

            try
            {
                if (!isExcluded)
                {
                    resolvedAssembly = AssemblyResolve(AssemblyResolverCollection, args.Name, out isResolved);
                }
            }
            catch
            {
                // NOP
            }

            // Logs a name as not resolved only when it was not excluded and no listed file was
            // found, or when the lookup threw.
            if (!isExcluded && !isResolved)
            {
                Logger?.Log("The following assembly is NOT resolved:" + Environment.NewLine + args.Name, Category.Error);
            }

            return resolvedAssembly;
        }

        /// <summary>
        /// Finds the assembly and loads the same with the corresponding virtual path if it can resolve.
        /// </summary>
        /// <param name="assembliesResolverCollection"></param>
        /// <param name="assemblyToResolve"></param>
        /// <param name="isIncluded">whether the assembly was found on the whitelist</param>
        /// <returns>Assembly to resolve</returns>
        private Assembly AssemblyResolve(IList<KeyValuePair<string, string>> assembliesResolverCollection,
            string assemblyToResolve, out bool isIncluded)
        {
            Assembly resolvedAssembly = null;

            isIncluded = false;

            // There are dependencies in many dlls in JALLERIX that doesn't get resolved properly or cannot be found unless we do this, 
            // so we show the way for JALLERIX.exe
            if (assembliesResolverCollection != null && !string.IsNullOrWhiteSpace(assemblyToResolve))
            {
                // Entries are tried in list order and matched by substring, so a broad fragment
                // such as "Microsoft" matches any name containing it. An entry whose file is
                // missing lets the search continue.
                for (var index = 0; index < assembliesResolverCollection.Count; index++)
                {
                    var keyValue = assembliesResolverCollection[index];

                    if (assemblyToResolve.Contains(keyValue.Key))
                    {
                        // Keeps the simple name before the first comma. For example,
                        // "Newtonsoft.Json, Version=…, Culture=neutral" gives "Newtonsoft.Json",
                        // and the file tried is "<folder>\Newtonsoft.Json.dll".
                        var fileName = assemblyToResolve.Contains(COMMA)
                                 ? assemblyToResolve.Substring(0, assemblyToResolve.IndexOf(COMMA)) : assemblyToResolve;

                        var fileLocation = Path.Combine(keyValue.Value, fileName) + DLL_EXTENTION;

                        if (File.Exists(fileLocation))
                        {
                            try
                            {
                                Logger?.Log("Loading assembly: " + fileLocation, Category.Error);

                                resolvedAssembly = Assembly.LoadFrom(fileLocation);
                            }
                            catch
                            {
                                Logger?.Log("The following assembly count not be resolved:" + Environment.NewLine + assemblyToResolve, Category.Error);
                            }

                            // Marked included once the file exists, even if LoadFrom failed, so
                            // the caller logs no second message after the one above.
                            isIncluded = true;

                            break;
                        }
                    }
                }
            }

            return resolvedAssembly;
        }
    }
}
