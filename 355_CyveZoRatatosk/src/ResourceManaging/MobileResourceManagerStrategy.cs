using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace CyveZo.Ratatosk.ResourceManaging
{
	/// <summary>
	/// Strategy for mobile devices, resolving files under a fixed prefix and falling back to
	/// embedded resources.
	/// </summary>
	sealed class MobileResourceManagerStrategy : ResourceManagerStrategy
	{
	    private readonly string _assemblyPath;

		public MobileResourceManagerStrategy(string pathPrefix)
		{
			this._assemblyPath = pathPrefix;
		}

		public override Assembly LoadAssembly(string path)
		{
			if (!path.EndsWith(".dll")) path += ".dll";
			// No existence check; a missing file makes LoadFrom throw.
			return Assembly.LoadFrom(Path.Combine(this._assemblyPath, path));
		}

		public override XElement LoadAssemblyConfig(string assemblyPath)
		{
			string path = Path.Combine(this._assemblyPath, assemblyPath + ".config");
			if (!File.Exists(path))
			{
				throw new FileNotFoundException(path);
			}
			return XElement.Load(path);
		}
	    public override Stream GetResourceStream(string path)
	    { // on mobile devics - no instability of binding to resources yet - spend a few cycles checking for file existance
			var resource = Path.Combine(this._assemblyPath, path);

            if (File.Exists(resource)) return new FileStream(resource, FileMode.Open, FileAccess.Read);

            // The fallback returns a manifest resource name, which is opened from the assembly
            // that embeds it.
            var fullpath = this.LocateResource(path, Array.Empty<string>());
            var stream = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetManifestResourceStream(fullpath)).FirstOrDefault(s => s != null);
            if (stream == null)
            {
                throw new FileNotFoundException(path);
            }
            return stream;
	    }

        public override string LocateResource(string path, string[] extensions)
        {
            // Exact, case sensitive match against the embedded resource names of every loaded
            // assembly, either as given or with one of the extensions appended.
            var manifestResource = AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetManifestResourceNames()).FirstOrDefault(res => res == path || (extensions != null && extensions.Any(ext => res == path + ext)));
            if(manifestResource!=null) return manifestResource;

            throw new FileNotFoundException(path);
		}

		public override WaitOnMutex CreateWaitOnMutex(string mutexName)
		{
			return new MobileWaitOnMutex(mutexName);
		}
	}
}
