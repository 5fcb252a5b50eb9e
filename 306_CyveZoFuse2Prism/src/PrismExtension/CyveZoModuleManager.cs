/*
 * Loads the assemblies of catalog modules that have not started, on a thread-pool task. Each
 * module moves from NotStarted through LoadingTypes to ReadyForInitialization around the
 * FileModuleTypeLoader call.
 */
using Prism.Modularity;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
	public class CyveZoModuleManager
	{
		IModuleCatalog _ModuleCatalog;
		ICyveZoLogger _Logger;
		FileModuleTypeLoader _ModuleTypeLoader;
		public CyveZoModuleManager(
			IModuleCatalog moduleCatalog
			, ICyveZoLogger logger
			, FileModuleTypeLoader moduleTypeLoader
			)
		{
			this._ModuleCatalog = moduleCatalog;
			this._Logger = logger;
			_ModuleTypeLoader = moduleTypeLoader;
		}

		public Task LoadModuleAssembliesIntoAppDomain()
		{
			return Task.Run(LoadAllModuleAssemblies);
		}

		private void LoadAllModuleAssemblies()
		{
			var assembliesToLoadInAppDomain = _ModuleCatalog.Modules.Where(x => x.State == ModuleState.NotStarted);

			foreach (var moduleInfo in assembliesToLoadInAppDomain)
			{
				RetrievingModuleAssembly(moduleInfo);
			}

		}

		private void RetrievingModuleAssembly(IModuleInfo moduleInfo)
		{
			try
			{
				_Logger.Log($"Attempting to load {moduleInfo.ModuleType} into AppDomain", Category.Info);

				// States are advanced only from their expected predecessors, so a module whose
				// state the loader changed is left as the loader set it.
				if (moduleInfo.State == ModuleState.NotStarted)
					moduleInfo.State = ModuleState.LoadingTypes;

				_ModuleTypeLoader.LoadModuleType(moduleInfo);

				if (moduleInfo.State == ModuleState.LoadingTypes)
					moduleInfo.State = ModuleState.ReadyForInitialization;
			}
			catch (Exception ex)
			{
				// A failed load is logged and the loop goes on with the next module; the failed
				// module keeps whatever state it had when the exception was thrown.
				_Logger.LogException(ex);
			}
		}

	}
}
