/*
 * Hooks the current AppDomain's AssemblyResolve event so that failed assembly loads are retried
 * from the executing assembly's folder. The constructor builds an ordered list that pairs name
 * fragments with search directories, then subscribes the handler. For each request, names
 * containing an excluded fragment are skipped silently. Otherwise the first entry whose fragment
 * occurs in the name and whose .dll exists is loaded with Assembly.LoadFrom, and requests with no
 * such file are logged as unresolved. Dispose removes the handler, and the finalizer calls it
 * directly or posts it to the stored dispatcher.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Threading;

namespace CyveZo.Fuse2.JALLERIX;



public class AssemblyResolver
{
    #region Variables

    private const char COMMA = ',';
    private const string DLL_EXTENTION = ".dll";

    private Dispatcher _CurrentDispatcher;

    #endregion Variables

    #region Properties

    public ICyveZoLogger Logger { get; set; }
    /// <summary>
    /// Keys are substrings tested against the full requested name, and values are the directories
    /// to search. Order matters: the first entry whose key matches and whose file exists wins.
    /// </summary>
    public IList<KeyValuePair<string, string>> AssemblyResolverCollection { get; } = null;

    /// <summary>
    /// Item1 is a subfolder combined with the executing assembly's directory, and Item2 is the name
    /// fragment. The last entry picks the x64 or x86 subfolder from the process bitness.
    /// </summary>
    private readonly Tuple<string,string>[] _AssemblyResolverNames =
    [
        new(string.Empty, "CyveZo.XPlatform"), // Finds all assemblies whose name contains "CyveZo.XPlatform"
        new(string.Empty, "CyveZo.Fuse"), // Finds all assemblies whose name contains "CyveZo.Fuse".
        new(string.Empty, "GN."), // Finds all assemblies whose name contains "GN."
        new(string.Empty, "System.ValueTuple"), 
        new(string.Empty, "System.Runtime.CompilerServices"),
        new(string.Empty, "System.ComponentModel.Annotations"),
        new(string.Empty, "Newtonsoft.Json"),
        new(string.Empty, "BouncyCastle.Crypto"),
        new(string.Empty, "Prism"),
        new(string.Empty, "Unity.Abstractions"),
        new(string.Empty, "Unity.Container"),
        new(string.Empty, "NLog"),
        new(string.Empty, "System.Threading.Tasks.Extensions"),
        new(string.Empty, "System.Collections.Immutable"),
        new(string.Empty, "System.Buffers"),
        new(string.Empty, "System.Diagnostics.DiagnosticSource"),
        new(string.Empty, "Azure.Core"),
        new(string.Empty, "System.Text.Json"),
        new(string.Empty, "System.Text.Encoding.CodePages"),
        new(string.Empty, "System.Data.SQLite"),
        new(string.Empty, "SQLite.Interop"),
        new(string.Empty, "Microsoft"),
        new(string.Empty, "System.Memory"),
        new(string.Empty, "Google.Protobuf"),
        new(string.Empty, "ModuleApiProxyLib"), 
        new(string.Empty, "SharedLib"), 
        new(string.Empty, "System.Configuration.ConfigurationManager"), 
        new(string.Empty, "Microsoft.Identity.Client"),
        new(string.Empty, "EntityFramework.SqlServerCompact"),
        new(Path.Combine(@"TelririaOneProgrammer", (Environment.Is64BitProcess ? "x64" : "x86")), "Telriria.Programmer.Core") 
    ];
    
    /// <summary>
    /// A request containing any of these is neither looked up nor logged; for example
    /// "Foo.resources, Culture=de" matches ".resources".
    /// </summary>
    private readonly string[] _AssemblyResolverExcludeNames = 
    [   // Those assembles should not be unresolved, we should NOT log them.
        ".resources",
        ".Aero",
        ".Aero2",
        ".classic",
        ".XmlSerializers"
    ];
    #endregion Properties

    #region Constructors
    public AssemblyResolver(Dispatcher currentDispatcher)
    {
        _CurrentDispatcher = currentDispatcher;
        AssemblyResolverCollection = InitializeAssemblyResolverCollection();
        // The handler stays subscribed until Dispose removes it.
        AppDomain.CurrentDomain.AssemblyResolve += new System.ResolveEventHandler(CurrentDomain_AssemblyResolve);
    }
    #endregion Constructors

    #region Destructors

    /// <summary>
    /// Runs Dispose directly when the finalizer thread has dispatcher access, otherwise queues it
    /// at Background priority; every exception is swallowed so the finalizer never throws.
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
                    _CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Dispose));
                }
            }
        }
        catch
        {
            // Do nothing.
        }
    }

    #endregion Destructors

    #region Methods
    public void Dispose()
    {
        // A new delegate still removes the constructor's subscription because delegate equality
        // compares target and method.
        AppDomain.CurrentDomain.AssemblyResolve -= new System.ResolveEventHandler(CurrentDomain_AssemblyResolve);
    }

    private IList<KeyValuePair<string, string>> InitializeAssemblyResolverCollection()
    {
        List<KeyValuePair<string, string>> AssemblyResolverCollection = new List<KeyValuePair<string, string>>();
        // LocalPath turns the location URI into a file-system path; this is the folder of this
        // assembly, not necessarily the process executable.
        string exePath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath);

        // When there is no directory the list stays empty, so no request can be resolved.
        if (exePath != null)
        {
            for (int i = 0; i < _AssemblyResolverNames.Length; i++)
            {
                AssemblyResolverCollection.Add(new KeyValuePair<string, string>(_AssemblyResolverNames[i].Item2, Path.Combine(exePath, _AssemblyResolverNames[i].Item1)));
            }
        }
        return AssemblyResolverCollection;
    }

    private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
        Assembly assemblyReferenced = null;
        bool isExcluded = false;

        // Are we trying to resolve assemblies that should be excluded?
        for (int i = 0; i < _AssemblyResolverExcludeNames.Length; i++)
        {
            string excludeName = _AssemblyResolverExcludeNames[i];

            // Case-sensitive substring test against the full display name, version and culture
            // included.
            if (args.Name.Contains(excludeName))
            {
                isExcluded = true;
                break;
            }
        }

        bool isIncluded = false;

        try
        {
            if (!isExcluded)
            {
                // isIncluded is true only when a candidate file existed; any exception leaves the
                // result null.
                assemblyReferenced = AssemblyResolve(AssemblyResolverCollection, args.Name, out isIncluded);
            }
        }
        catch { }

        if (!isExcluded && !isIncluded)
        {
            Logger?.Log("The following assembly is NOT resolved:" + Environment.NewLine + args.Name, Category.Info);
        }

        // Returning null lets the runtime continue with its normal load failure.
        return assemblyReferenced;
    }

    private Assembly AssemblyResolve(IList<KeyValuePair<string, string>> assembliesResolverCollection, string assemblyToResolve, out bool isIncluded)
    {
        Assembly assemblyReferenced = null;
        isIncluded = false;

        if (assembliesResolverCollection != null && !string.IsNullOrWhiteSpace(assemblyToResolve))
        {
            for (int i = 0; i < assembliesResolverCollection.Count; i++)
            {
                KeyValuePair<string, string> resolver = assembliesResolverCollection[i];

                // Plain substring match, so "Prism.Wpf, Version=..." matches the "Prism" key.
                if (assemblyToResolve.Contains(resolver.Key))
                {
                    string assemblyName = assemblyToResolve.Contains(COMMA) ? assemblyToResolve.Substring(0, assemblyToResolve.IndexOf(COMMA)) : assemblyToResolve;

                    string dll = Path.Combine(resolver.Value, assemblyName) + DLL_EXTENTION;
                 
                    // When the file is missing the loop goes on, so a later key may still match
                    // and supply another folder.
                    if (File.Exists(dll))
                    {
                        try
                        {
                            Logger?.Log("Loading assembly: " + dll, Category.Info);
                            assemblyReferenced = Assembly.LoadFrom(dll);
                        }
                        catch
                        {
                            Logger?.Log("The following assembly count not be resolved:" + Environment.NewLine + assemblyToResolve, Category.Info);
                        }
                      
                        // Set even when LoadFrom threw, so the caller does not log a second "NOT
                        // resolved" message; the break stops at the first existing file.
                        isIncluded = true;

                        break;
                    }
                }
            }
        }
        return assemblyReferenced;
    }
    #endregion Methods
}
