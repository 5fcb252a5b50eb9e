/*
 * Reads module definitions from the application's "modules" configuration section and turns them
 * into catalog entries. The section, collection and element types extend Prism's configuration
 * classes so that each element also carries an optional Group attribute. On load,
 * CyveZoModuleConfigurationCatalog walks those elements and resolves each assembly path to a file
 * URI. It may swap an assembly ending in SA.dll for another such file in the same folder, and it
 * rewrites the type name with the file's actual version. It then adds a CyveZoModuleInfo with its
 * groups and dependencies, which prints as its module name.
 */
using Prism.Modularity;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
	public class CyveZoModulesConfigurationSection : ConfigurationSection
	{
		public CyveZoModulesConfigurationSection()
		{
		}

		/// <summary>
		/// The empty property name with IsDefaultCollection maps module elements written directly
		/// under the section element into this collection.
		/// </summary>
		[ConfigurationProperty("", IsDefaultCollection = true, IsKey = false)]
		public CyveZoModuleConfigurationElementCollection Modules
		{
			get
			{
				return (CyveZoModuleConfigurationElementCollection)this[string.Empty];
			}
			set
			{
				this[string.Empty] = value;
			}
		}
	}

	public class CyveZoModuleConfigurationElementCollection : ModuleConfigurationElementCollection
	{
		public CyveZoModuleConfigurationElementCollection() { }

		/// <summary>
		/// Overriding the factory makes the configuration system build elements that expose Group.
		/// </summary>
		protected override ConfigurationElement CreateNewElement()
		{
			return new CyveZoModuleConfigurationElement();
		}
	}

	public class CyveZoModuleConfigurationElement : ModuleConfigurationElement
	{
		[ConfigurationProperty("Group", IsRequired = false, IsKey = false, IsDefaultCollection = false)]
		public string Group
		{
			get
			{
				return this["Group"].ToString();
			}
		}
	}

	public class CyveZoModuleConfigurationCatalog : ConfigurationModuleCatalog
	{
		ICyveZoLogger _CyveZoLogger;

		public bool AreAllModulesLoaded
		{
			get; set;
		}
		public CyveZoModuleConfigurationCatalog(

			ICyveZoLogger cyvezoLogger

			)
		{
			this._CyveZoLogger = cyvezoLogger;
		}

		/// <summary>
		/// Replaces the base loading with discovery from the configuration section.
		/// </summary>
		protected override void InnerLoad()
		{

			EnsureModulesDiscovered();

		}

		/// <summary>
		/// Path.GetFullPath resolves a relative path against the current directory, so relative
		/// AssemblyFile values depend on where the process runs.
		/// </summary>
		private static Uri GetFileAbsoluteUri(string filePath)
		{
			UriBuilder uriBuilder = new UriBuilder();
			uriBuilder.Host = string.Empty;
			uriBuilder.Scheme = Uri.UriSchemeFile;
			uriBuilder.Path = Path.GetFullPath(filePath);

			return uriBuilder.Uri;
		}

		private void EnsureModulesDiscovered()
		{

			var moduleSection = (ConfigurationManager.GetSection("modules") as CyveZoModulesConfigurationSection);

			foreach (CyveZoModuleConfigurationElement element in moduleSection.Modules)
			{
				IList<string> dependencies = new List<string>();

				if (element.Dependencies.Count > 0)
				{
					foreach (ModuleDependencyConfigurationElement dependency in element.Dependencies)
					{
						dependencies.Add(dependency.ModuleName);
					}
				}

				Uri referenceUri = GetFileAbsoluteUri(element.AssemblyFile);
				string fileName = Path.GetFileName(referenceUri.LocalPath);
				// Ordinal comparison makes the suffix check case-sensitive: "XSA.dll" matches,
				// "Xsa.dll" does not.
				bool isCaseFile = fileName.EndsWith("SA.dll", StringComparison.Ordinal);
				if (isCaseFile)
				{
					var containingDirectory = Path.GetDirectoryName(referenceUri.LocalPath);
					if (!String.IsNullOrWhiteSpace(containingDirectory) && Directory.Exists(containingDirectory))
					{
						// Picks the first other file in that folder ending in SA.dll; if the
						// configured file is the only one, the configured path is kept.
						string tenantFile = Directory.EnumerateFiles(containingDirectory, "*SA.dll").FirstOrDefault(p =>
								!string.Equals(p, referenceUri.LocalPath, StringComparison.Ordinal)
						);
						if (tenantFile != null)
						{
							referenceUri = new Uri(tenantFile, UriKind.Absolute);
						}
					}
				}

				if (File.Exists(referenceUri.LocalPath))
				{
					FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(referenceUri.LocalPath);

					string updatedType = element.ModuleType.Replace("1.0.0.0", fileVersion.FileVersion);

					if (isCaseFile)
					{
						// When another SA file was chosen, the configured assembly's base name in
						// the type string is also swapped for the chosen file's base name.
						updatedType = updatedType.Replace(Path.GetFileNameWithoutExtension(element.AssemblyFile), Path.GetFileNameWithoutExtension(referenceUri.LocalPath));
					}

					// Group text is split on spaces and commas with empty parts dropped, so "Core,
					// Admin Reports" yields Core, Admin and Reports; StartupLoaded chooses
					// WhenAvailable over OnDemand.
					var thisModuleInfo = new CyveZoModuleInfo(element.ModuleName, updatedType)
					{
						Group = element.Group.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
						Ref = referenceUri.AbsoluteUri,
						InitializationMode = element.StartupLoaded ? InitializationMode.WhenAvailable : InitializationMode.OnDemand,
					};
					if (dependencies != null && dependencies.Count > 0)
					{
						thisModuleInfo.DependsOn.AddRange(dependencies);
					}

					this.AddModule(thisModuleInfo);

				}
				else if (!isCaseFile)
				{
					// A missing SA file is skipped without logging; any other missing assembly is
					// logged as a warning and left out of the catalog.
					_CyveZoLogger?.Log($"Missing module: {referenceUri.LocalPath}", Category.Warning);
				}
			}
		}
	}

	public class CyveZoModuleInfo : ModuleInfo
	{
		public CyveZoModuleInfo()
		: base()
		{
		}

		public CyveZoModuleInfo(string name, string type)
		: base(name, type)
		{
		}

		public CyveZoModuleInfo(string name, string type, params string[] dependsOn)
		: base(name, type, dependsOn)
		{
		}

		public IEnumerable<string> Group
		{
			get; set;
		}

		public override string ToString()
		{
			return ModuleName;
		}

	}

}
