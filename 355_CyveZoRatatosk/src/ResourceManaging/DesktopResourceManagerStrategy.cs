/*
 * Resolves assemblies, configs and resource streams on the local disk. Each operation first tries
 * the path as given and then falls back to FileSystemResourceLocator, which searches the
 * registered locations and the current directory. Mutexes are wrapped by DesktopWaitOnMutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NLog;

namespace CyveZo.Ratatosk.ResourceManaging
{
	public class DesktopResourceManagerStrategy : ResourceManagerStrategy
	{
		private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.ResourceManager");

		public DesktopResourceManagerStrategy()
		{
			// Each construction appends the directory of the executing assembly to the resource
			// locations. The list is never checked for duplicates.
			ResourceManager.AddResourceLocation(Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
		}

		public override Assembly LoadAssembly(string path)
		{
			// The suffix check is case sensitive: "Foo" becomes "Foo.dll", and "Foo.DLL" becomes
			// "Foo.DLL.dll".
			if (!path.EndsWith(".dll"))
			{
				path += ".dll";
			}
			if (!File.Exists(path))
			{
				if(Logger.IsDebugEnabled)
				{
					Logger.Debug("File '" + path + "' does not exist in local folder. Trying locate from known resource locations.");
				}
				// The fallback search throws FileNotFoundException when no location holds the
				// file, so a missing assembly fails here rather than in LoadFrom.
				path = this.LocateResource(path, Array.Empty<string>());
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("LoadAssembly: " + path);
			}
			return Assembly.LoadFrom(path);
		}

		public override XElement LoadAssemblyConfig(string assemblyPath)
		{
			string path = assemblyPath + ".config";

			if (!File.Exists(path))
			{
				// Only the name plus ".config" is searched, and only the name part is matched, so
				// a config stored under a different directory name can still be found.
				path = this.LocateResource(path, Array.Empty<string>());
				if (!File.Exists(path))
				{
					throw new FileNotFoundException(path);
				}
			}
			return XElement.Load(path);
		}
		public override Stream GetResourceStream(string path)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("GetResourceStream: " + path);
			}

			if (File.Exists(path)) return new FileStream(path, FileMode.Open, FileAccess.Read);

			var fullpath = this.LocateResource(path, Array.Empty<string>());
			if (!File.Exists(fullpath))
			{
				throw new FileNotFoundException(path);
			}

			return new FileStream(fullpath, FileMode.Open, FileAccess.Read);
		}

		public override string LocateResource(string path, string[] extensions)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.Debug("LocateResource: " + path);
			}
			// ResolvePathName either returns a match or throws, so the existence check that
			// follows only applies to a non-empty result.
			var fullpath = FileSystemResourceLocator.ResolvePathName(path, extensions.ToArray());

			if (!string.IsNullOrEmpty(fullpath) && !File.Exists(fullpath))
			{
				throw new FileNotFoundException("Resource does not exist:" + path);
			}
			return fullpath;
		}
		public override WaitOnMutex CreateWaitOnMutex(string mutexName)
		{
			if (Logger.IsTraceEnabled)
			{
				Logger.Trace("Creating Mutex with name=" + mutexName);
			}
			return new DesktopWaitOnMutex(mutexName);
		}
	}
}
