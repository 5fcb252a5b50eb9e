/*
 * Static entry point for loading assemblies, configs and resources and for named mutexes. It
 * forwards each call to a replaceable strategy and adds debug and info logging with timings. It
 * also keeps the resource location list that FileSystemResourceLocator searches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Collections.Generic;
using NLog;

namespace CyveZo.Ratatosk.ResourceManaging
{
	public static class ResourceManager
	{
		private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.ResourceManager");
		private static readonly object ResourceLocationLock = new object();

		private static ResourceManagerStrategy _resourceManagerStrategy = null;

		public static ResourceManagerStrategy ResourceManagerStrategy
		{
			// If no strategy has been assigned, the first read creates a
			// DesktopResourceManagerStrategy, and its constructor registers the assembly
			// directory. Assigning null lets the next read create a new desktop strategy.
			get => _resourceManagerStrategy ?? (_resourceManagerStrategy = new DesktopResourceManagerStrategy());
			set => _resourceManagerStrategy = value;
		}

		internal static List<string> ResourceLocations
		{
			get
			{
				lock (ResourceLocationLock)
				{
					return _innerResourceLocations ?? (_innerResourceLocations = new List<string>());
				}
			}
		}
		/// <summary>
		/// ThreadStatic gives each thread its own list, created empty the first time that thread
		/// reads it. Locations added on one thread are not seen by searches running on another
		/// thread.
		/// </summary>
		[ThreadStatic]
		private static List<string> _innerResourceLocations;

		public static Assembly LoadAssembly(string path)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("ResourceManager: Load=" + path);
			}
			// The stopwatch times only the strategy call, and the result is logged only at info
			// level.
			var sw = Stopwatch.StartNew();

			Assembly assembly = ResourceManagerStrategy.LoadAssembly(path);

			if (Logger.IsInfoEnabled)
			{
				Logger.Info($"{nameof(ResourceManager)}: LoadAssembly={path} (in {sw.ElapsedMilliseconds} ms)");
			}

			return assembly;
		}

		public static XElement LoadAssemblyConfig(string path)
		{
			if (Logger.IsInfoEnabled)
			{
				Logger.Info("ResourceManager: LoadAssemblyConfig=" + path);
			}
			return ResourceManagerStrategy.LoadAssemblyConfig(path);
		}

		public static Stream GetResourceStream(string path)
		{
			return ResourceManagerStrategy.GetResourceStream(path);
		}
		public static string LocateResource(string path, params string[] extensions)
		{
			var sw = Stopwatch.StartNew();

			string resource = ResourceManagerStrategy.LocateResource(path, extensions);

            if (Logger.IsDebugEnabled)
			{
				Logger.Debug($"{nameof(ResourceManager)}: LocateResource={path} (in {sw.ElapsedMilliseconds} ms)");
			}
			// The result of any strategy is checked here, so a null or empty location becomes
			// FileNotFoundException instead of being returned.
			if (string.IsNullOrEmpty(resource))
			{
				throw new FileNotFoundException("Resource not found=" + path);
			}
			return resource;
		}

		/// <summary>
		/// The returned handle is already acquired, and disposing it releases the mutex.
		/// </summary>
		public static IDisposable WaitOnMutex(string mutexName)
		{
			var mutex = ResourceManagerStrategy.CreateWaitOnMutex(mutexName);
			mutex.SafeWaitOne();
			return mutex;
		}
		/// <summary>
		/// The timeout is passed to the strategy's mutex. The desktop mutex throws
		/// InvalidOperationException if it cannot acquire the lock in time.
		/// </summary>
		public static IDisposable WaitOnMutex(string mutexName, TimeSpan timeout)
		{
			var mutex = ResourceManagerStrategy.CreateWaitOnMutex(mutexName);
			mutex.SafeWaitOne(timeout);
			return mutex;
		}
		
		/// <summary>
		/// Appends to the current thread's list without removing duplicates.
		/// </summary>
		internal static void AddResourceLocation(string location)
		{
			lock (ResourceLocationLock)
			{
				ResourceLocations.Add(location);
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("ResourceManager: Added resource location=" + location);
				}
			}
		}

		/// <summary>
		/// Clears only the calling thread's list.
		/// </summary>
		internal static void ClearResourceLocations()
		{
			lock (ResourceLocationLock)
			{
				ResourceLocations.Clear();
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("ResourceManager: Cleared resource locations");
				}
			}
		}
	}
}
