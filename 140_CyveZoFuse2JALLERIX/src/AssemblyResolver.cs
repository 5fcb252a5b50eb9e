/*
 * Supplies assemblies the runtime cannot find by itself, by handling the current AppDomain's
 * AssemblyResolve event. At construction, name fragments are paired with folders under the
 * executing assembly's directory, and then the handler is subscribed. Dispose, or the finalizer
 * through the dispatcher, unsubscribes it. For each failed lookup, the handler skips names that
 * contain an excluded fragment. Otherwise it loads the DLL for the first matching fragment whose
 * file exists, and it logs names that were neither excluded nor found.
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
   public class AssemblyResolver
   {
      private const char COMMA          = ',';
      private const string DLL_EXTENTION = ".dll";
      /// <summary>
      /// Dispatcher the instance was created with; the finalizer uses it so Dispose runs on that
      /// dispatcher's thread rather than on the finalizer thread.
      /// </summary>
      private Dispatcher _CurrentDispatcher;
      /// <summary>
      /// Optional: every log call goes through the null-conditional operator, so leaving it unset
      /// only suppresses logging.
      /// </summary>
      public ICyveZoLogger Logger { get; set; }
      /// <summary>
      /// Pairs of (name fragment, search folder) in the order of _AssemblyResolverNames. Resolution
      /// takes the first matching pair whose DLL exists, so the order decides which folder wins.
      /// </summary>
      public IList<KeyValuePair<String, String>> AssemblyResolverCollection { get; }

      // Increase probability to locate assembly. Also here to add trace when finding required assemblies.
      private readonly Tuple<String, String>[] _AssemblyResolverNames = new[]
      {
         new Tuple<String, String>(String .Empty,  @"CyveZo.XPlatform"), 
         new Tuple<String, String>(String .Empty,  @"CyveZo.Fuse"), 
         new Tuple<String, String>(String .Empty,  @"GN."), 
         new Tuple<String, String>(String .Empty,  @"System.ValueTuple"), 
         new Tuple<String, String>(String .Empty,  @"System.Runtime.CompilerServices"), 
         new Tuple<String, String>(String .Empty,  @"System.ComponentModel.Annotations"), 
         new Tuple<String, String>(String .Empty,  @"Newtonsoft.Json"), 
         new Tuple<String, String>(String.Empty,   @"BouncyCastle.Crypto"),
         new Tuple<String, String>(String .Empty,  @"Prism"), 
         new Tuple<String, String>(String.Empty,   @"Unity.Abstractions"),
         new Tuple<String, String>(String .Empty,  @"Unity.Container"), 
         new Tuple<String, String>(String .Empty,  @"NLog"), 
         new Tuple<String, String>(String .Empty,  @"System.Threading.Tasks.Extensions"), 
         new Tuple<String, String>(String .Empty,  @"System.Collections.Immutable"), 
         new Tuple<String, String>(String .Empty,  @"System.Buffers"), 
         new Tuple<String, String>(String .Empty,  @"System.Diagnostics.DiagnosticSource"), 
         new Tuple<String, String>(String .Empty,  @"Azure.Core"),
         new Tuple<String, String>(String .Empty,  @"System.Text.Json"),
         new Tuple<String, String>(String .Empty,  @"System.Text.Encoding.CodePages"), 
         new Tuple<String, String>(String .Empty,  @"System.Data.SQLite"), 
         new Tuple<String, String>(String .Empty,  @"SQLite.Interop"), 
         new Tuple<String, String>(String .Empty,  @"Microsoft"), 
         new Tuple<String, String>(String .Empty,  @"System.Memory"), 
         new Tuple<String, String>(String .Empty,  @"Google.Protobuf"), 
         new Tuple<String, String>(String .Empty,  @"ModuleApiProxyLib"), 
         new Tuple<String, String>(String .Empty,  @"SharedLib"), 
         new Tuple<String, String>(String .Empty,  @"System.Configuration.ConfigurationManager"), 
         new Tuple<String, String>(String .Empty,  @"Microsoft.Identity.Client"), 
         new Tuple<String, String>(String .Empty,  @"EntityFramework.SqlServerCompact"), 
         new Tuple<String, String>(Path.Combine(@"TelririaOneProgrammer", Environment.Is64BitProcess ? @"x64" : @"x86"),  @"Telriria.Programmer.Core"),
      };

      /// <summary>
      /// Substring fragments: a requested name that contains any of them is neither resolved nor
      /// logged, as with satellite lookups like "X.resources, Version=...".
      /// </summary>
      private readonly String[] _AssemblyResolverExcludeNames = {".resources", ".Aero", ".Aero2", ".classic", ".XmlSerializers"};

      /// <summary>
      /// The collection is filled before subscribing, so every lookup sees the full list. From then
      /// on, this instance serves all failed lookups in the AppDomain until Dispose.
      /// </summary>
      public AssemblyResolver(Dispatcher currentDispatcher)
      {
         _CurrentDispatcher = currentDispatcher;
         AssemblyResolverCollection = InitializeAssemblyResolverCollection();
         AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
      }

      /// <summary>
      /// When the finalizer runs off the dispatcher's thread, Dispose is queued at ApplicationIdle
      /// priority instead of being called directly. Any exception is swallowed, because an
      /// exception escaping a finalizer ends the process.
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
                  _CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action) Dispose);
               }
            }
         }
         catch
         {
            // ignored
         }
      }

      public void Dispose()
      {
         AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
      }

      /// <summary>
      /// Each folder is the application directory combined with the tuple's first item. For an
      /// empty first item, Path.Combine returns the directory itself. One entry adds an x64 or x86
      /// subfolder, chosen by process bitness.
      /// </summary>
      private IList<KeyValuePair<String, String>> InitializeAssemblyResolverCollection()
      {
         var assemblyResolverCollection = new List<KeyValuePair<String, String>>();

         //the assemblies is in the startup folder
         var appPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath);

         // If the directory cannot be determined, the list stays empty, and every lookup that
         // isn't excluded ends in the NOT resolved log entry.
         if (appPath != null)
         {
            for (int i = 0; i < _AssemblyResolverNames.Length; i++)
            {
               assemblyResolverCollection.Add(new KeyValuePair<String, String>(_AssemblyResolverNames[i].Item2, Path.Combine(appPath, _AssemblyResolverNames[i].Item1)));
            }
         }

         return assemblyResolverCollection;
      }

      private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
      {
         // Check excludes
         //
         Boolean assemblyExcludedFlag = false;
         // Plain substring test over the whole display name, so a fragment can match anywhere in
         // it, including the version or culture parts.
         for (int i = 0; i < _AssemblyResolverExcludeNames.Length; i++)
         {
            String excludedAssemblyName = _AssemblyResolverExcludeNames[i];
            if (args.Name.Contains(excludedAssemblyName))
            {
               assemblyExcludedFlag = true;
               break;
            }
         }

         //
         // Resolve assembly
         //
         Assembly assembly = null;

         // Prevent logging assemblies that cannot be loaded as they for some reason are being attempted to be resolved,
         // which are likely to be actually one of the assemblies handeled by the excludes in the for-loop above.
         bool isLoaded = false;

         // Exceptions from the lookup are swallowed; isLoaded then stays false, so the name is
         // still logged below, and null lets the runtime report its usual failure.
         try
         {
            if (!assemblyExcludedFlag)
            {
               assembly = AssemblyResolve(AssemblyResolverCollection, args.Name, out var isIncluded);
               isLoaded = isIncluded;
            }
         }
         catch
         {
            // Don't write to console here, as this has negative performance impact for this developer editions of JALLERIX1
         }

         //
         // Write to the log if not loaded
         //
         if (!assemblyExcludedFlag && !isLoaded)
         {
            Logger?.Log("The following assembly is NOT resolved:" + Environment.NewLine + args.Name, Category.Information);
         }

         return assembly;
      }


      private Assembly AssemblyResolve(IList<KeyValuePair<String, String>> assembliesResolverCollection, String assemblyToResolve, out Boolean isIncluded)
      {
         Assembly assembly = null;

         isIncluded = false;
         if (assembliesResolverCollection != null && !String.IsNullOrWhiteSpace(assemblyToResolve))
         {
            for (int i = 0; i < assembliesResolverCollection.Count; i++)
            {
               var pair = assembliesResolverCollection[i];
               if (assemblyToResolve.Contains(pair.Key))
               {
                  var name     = assemblyToResolve.Contains(COMMA) ? assemblyToResolve.Substring(0, assemblyToResolve.IndexOf(COMMA)) : assemblyToResolve;
                  var filePath = Path.Combine(pair.Value, name) + DLL_EXTENTION;
                  // Only an existing file ends the search. isIncluded is set even when LoadFrom
                  // throws; null is then returned with its own log line, so the caller adds no
                  // second entry.
                  if (File.Exists(filePath))
                  {
                     try
                     {
                        Logger?.Log("Loading assembly: " + filePath, Category.Information);
                        assembly = Assembly.LoadFrom(filePath);
                     }
                     catch
                     {
                        Logger?.Log("The following assembly count not be resolved:" + Environment.NewLine + assemblyToResolve, Category.Information);
                     }

                     isIncluded = true;
                     break;
                  }
               }
            }
         }

         return assembly;
      }
   }
}
