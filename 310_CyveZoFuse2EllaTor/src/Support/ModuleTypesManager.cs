/*
 * Loads the assemblies of Prism catalog modules in the background and separately marks modules
 * ready for initialization. Both public methods select the modules still in NotStarted state whose
 * names the caller's excludeModule predicate does not reject. Loading goes through
 * FileModuleTypeLoader one module at a time, and a failure is logged and does not stop the rest.
 * Because SetAllModulesToReadyForInitialization moves the selected modules out of NotStarted, a
 * load started after it finds none of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Modularity;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using ILogger = CyveZo.XPlatform.Logging.Interfaces.ILogger;


namespace CyveZo.Fuse2.EllaTor.Support
{
    public class ModuleTypesManager
    {
        IModuleCatalog _ModuleCatalog;
        ICyveZoLogger _Logger;

        FileModuleTypeLoader _ModuleTypeLoader;

        public ModuleTypesManager(IModuleCatalog moduleCatalog, ICyveZoLogger logger, FileModuleTypeLoader moduleTypeLoader)
        {
            _ModuleCatalog = moduleCatalog;
            _Logger = logger;


            _ModuleTypeLoader = moduleTypeLoader;
        }

        /// <summary>
        /// The task completes once every selected module has been attempted. Loader exceptions are
        /// caught per module, so they do not fault the task.
        /// </summary>
        public Task LoadModuleAssembliesIntoAppDomain(Func<string, bool> excludeModule)
        {
            return Task.Run(() =>
                            {
                                LoadAllModuleAssemblies(excludeModule);
                            });
        }

        public void SetAllModulesToReadyForInitialization(Func<string, bool> excludeModule)
        {
            // Where is lazy, so excludeModule is called for each NotStarted module while the loop
            // enumerates.
            IEnumerable<IModuleInfo> notInitiatedModules = _ModuleCatalog.Modules.Where(x => x.State == ModuleState.NotStarted && !excludeModule(x.ModuleName));

            foreach (IModuleInfo module in notInitiatedModules)
            {
                module.State = ModuleState.ReadyForInitialization;
            }
        }

        void LoadAllModuleAssemblies(Func<string, bool> excludeModule)
        {
            IEnumerable<IModuleInfo> notInitiatedModules = _ModuleCatalog.Modules.Where(x => x.State == ModuleState.NotStarted && !excludeModule(x.ModuleName));

            foreach (IModuleInfo module in notInitiatedModules)
            {
                RetrievingModuleAssembly(module);
            }
        }

        void RetrievingModuleAssembly(IModuleInfo moduleInfo)
        {
            try
            {
                _Logger.Log($"Attempting to load {moduleInfo.ModuleType} into AppDomain", Category.Info);
                _ModuleTypeLoader.LoadModuleType(moduleInfo);
            }
            catch (Exception ex)
            {
                // Failures are logged through the static CyveZoLogger instance rather than the
                // injected _Logger.
                CyveZoLogger.Instance.LogException(ex);
            }
        }
    }
}
