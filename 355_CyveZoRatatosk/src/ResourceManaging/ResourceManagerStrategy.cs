/*
 * Contract each platform implements: load assemblies and configs, open and locate resources, and
 * create mutex wrappers. ResourceManager forwards its static calls to the current instance.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace CyveZo.Ratatosk.ResourceManaging
{
	public abstract class ResourceManagerStrategy
	{
		public abstract Assembly LoadAssembly(string path);

		public abstract XElement LoadAssemblyConfig(string assemblyPath);

		public abstract Stream GetResourceStream(string path);
		public abstract string LocateResource(string path, string[] extensions);
		public abstract WaitOnMutex CreateWaitOnMutex(string mutexName);
	}
}
