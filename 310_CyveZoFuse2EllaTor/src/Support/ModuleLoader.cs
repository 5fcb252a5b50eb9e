/*
 * Drives Prism module loading from a catalog, group by group, through a chainable API. A group is
 * every `CyveZoModuleInfo` whose `Group` contains the given name. `LoadModules` starts that
 * group's loads, either directly or queued on the dispatcher, and records it as the current group.
 * `OnLoadModuleCompleted` then runs per-module actions, releases actions from one shared FIFO when
 * the group's first module finishes and when the whole group finishes, and starts the next queued
 * group. Once no group is waiting it runs the `FinishWith` action. `LoadModule` uses a separate
 * one-shot handler, and `LoadAllRemainingModules` loads whatever is left, one module at a time,
 * before publishing `ModulesLoadedEvent`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Prism.Modularity;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.UICommon;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.EllaTor.Support
{
    public class ModuleLoader
    {
        /// <summary>
        /// Groups waiting behind the current one; `PerformNextModulesLoad` takes them in FIFO
        /// order.
        /// </summary>
        private Queue<List<string>> _ModulesQueue;
        /// <summary>
        /// A single FIFO shared by `QueueAction`, `ContinueWithAction`, `PreceedWithAction`, the
        /// group completion handler and the single-module handler; whichever handler fires first
        /// takes the next action.
        /// </summary>
        private Queue<Action> _OrderlyActionsQueue;
        /// <summary>
        /// The current group's module names; `PerformNextModulesLoad` empties this list once no
        /// further group is queued.
        /// </summary>
        private List<string> _Modules;
        /// <summary>
        /// The first background load is queued at Background priority; later ones use the lower
        /// ContextIdle priority.
        /// </summary>
        private bool _FirstModuleLoaded;
        private IModuleManager _ModuleManager;
        private IModuleCatalog _ModuleCatalog;
        /// <summary>
        /// Actions keyed by module name; on each completion only the first entry matching that name
        /// runs, and entries are never removed.
        /// </summary>
        private List<ModuleLoadNextActionObject> _DisorderlyActions;
        private ICyveZoLogger _Logger;
        private IEventAggregator _EventAggregator;
        private Action _LastAction;
        private string _ModuleName;

        private class ModuleLoadNextActionObject
        {
            public Action Action { get; set; }
            public string ModuleName { get; set; }
        }

        public ModuleLoader(IModuleManager moduleManager, ICyveZoLogger logger, IModuleCatalog moduleCatalog, IEventAggregator eventAggregator)
        {
            _ModuleCatalog = moduleCatalog;
            _ModuleManager = moduleManager;
            _Logger = logger;
            _EventAggregator = eventAggregator;
            _ModulesQueue = new Queue<List<string>>();
            _OrderlyActionsQueue = new Queue<Action>();
            _DisorderlyActions = new List<ModuleLoadNextActionObject>();
        }

        public async Task LoadAllRemainingModules(Func<string, bool> excludeModule)
        {
            // `excludeModule` is applied during enumeration, so any module whose state changes
            // before its turn is still judged on its state at that moment.
            var runningActions = _ModuleCatalog.Modules.Where(x => x.State != ModuleState.Initialized && !excludeModule(x.ModuleName));
            foreach (var module in runningActions)
            {
                // Each load is awaited on the application dispatcher, so modules load strictly one
                // after another before `LoadComplete` runs.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
                {
                    _Logger?.Log("ModuleLoader", "Loading " + module.ModuleName, Category.Info);
                    _ModuleManager.LoadModule(module.ModuleName);
                });
                
            }
            LoadComplete();
        }

        public void LoadComplete()
        {
            // Only this catalog type carries the all-loaded flag; any other catalog just gets the
            // event.
            if (_ModuleCatalog is CyveZoModuleConfigurationCatalog configurationCatalog)
            {
                configurationCatalog.AreAllModulesLoaded = true;
            }

            _EventAggregator.GetEvent<ModulesLoadedEvent>().Publish(null);
            // Detaches the group handler so that later load completions no longer release actions
            // or start groups.
            _ModuleManager.LoadModuleCompleted -= OnLoadModuleCompleted;
        }

        /// <summary>
        /// `inBackground` is false here, so every module of the group is loaded synchronously on
        /// the calling thread.
        /// </summary>
        public ModuleLoader Load(string groupName)
        {
            LoadModules(GetModulesInGroup(groupName), false);
            return this;
        }

        public ModuleLoader LoadModule(string moduleName)
        {
            _ModuleName = moduleName;
            // The handler detaches itself on the next completion event, whichever module raised
            // it, and then runs one queued action.
            _ModuleManager.LoadModuleCompleted += OnSingleModuleLoadCompleted;
            _Logger?.Log("ModuleLoader", "Loading " + moduleName, Category.Info);
            _ModuleManager.LoadModule(moduleName);
            return this;
        }

        public ModuleLoader ThenLoadModule(string moduleName)
        {
            return LoadModule(moduleName);
        }

        private void OnSingleModuleLoadCompleted(object sender, LoadModuleCompletedEventArgs e)
        {
            _ModuleManager.LoadModuleCompleted -= OnSingleModuleLoadCompleted;
            if (_OrderlyActionsQueue.Any())
            {
                _OrderlyActionsQueue?.Dequeue()?.Invoke();
            }
        }

        public ModuleLoader LoadInBackground(string groupName)
        {
            LoadModules(GetModulesInGroup(groupName));
            return this;
        }

        /// <summary>
        /// If groups are already waiting or the current group is still loading, this one joins the
        /// queue behind them. Otherwise it starts loading immediately.
        /// </summary>
        public ModuleLoader ThenContinueToLoad(string groupName)
        {
            if (_ModulesQueue.Any() || (_Modules != null && !AllModulesLoaded(_Modules)))
            {
                _ModulesQueue.Enqueue(GetModulesInGroup(groupName));
            }
            else
            {
                LoadModules(GetModulesInGroup(groupName));
            } 
            return this;
        }

        /// <summary>
        /// This method, `ContinueWithAction` and `PreceedWithAction` all enqueue at the tail of the
        /// same queue, so they do the same thing.
        /// </summary>
        public ModuleLoader QueueAction(Action action)
        {
            _OrderlyActionsQueue.Enqueue(action);
            return this;
        }

        public ModuleLoader ContinueWithAction(Action action)
        {
            _OrderlyActionsQueue.Enqueue(action);
            return this;
        }

        public ModuleLoader PreceedWithAction(Action action)
        {
            _OrderlyActionsQueue.Enqueue(action);
            return this;
        }

        public ModuleLoader PerformActionWhenModuleIs(string module, Action action)
        {
            _DisorderlyActions.Add(new ModuleLoadNextActionObject { Action = action, ModuleName = module });
            return this;
        }

        /// <summary>
        /// Runs after a completion event that leaves no waiting group and an empty current group.
        /// </summary>
        public void FinishWith(Action action)
        {
            _LastAction = action;
        }

        public bool ModulesAlreadyLoaded(string groupName)
        {
            // `TrueForAll` on an empty list returns true, so a group name that matches no module
            // reports as loaded.
            return _ModuleCatalog.Modules.OfType<CyveZoModuleInfo>().Where(x => x.Group.Contains(groupName)).ToList()?.TrueForAll(x => x.State.Equals(ModuleState.Initialized)) == true;
        }

        public bool IsModuleLoaded(string moduleName)
        {
            // A name absent from the catalog reports false rather than throwing.
            var module = _ModuleCatalog.Modules.FirstOrDefault(x => x.ModuleName == moduleName);
            if (module == null)
            {
                return false;
            }
            else
            {
                return module.State.Equals(ModuleState.Initialized);
            }
        }

        public void ReInitializeModule(string moduleName)
        {
            // The name must exist in the catalog. Setting `ReadyForInitialization` lets a later
            // load initialize the module again.
            var module = _ModuleCatalog.Modules.FirstOrDefault(x => x.ModuleName == moduleName);
            module.State = ModuleState.ReadyForInitialization;
        }

        private List<string> GetModulesInGroup(string groupName)
        {
            return _ModuleCatalog.Modules.OfType<CyveZoModuleInfo>()?.Where(x => x.Group.Contains(groupName)).Select(x => x.ModuleName).ToList();
        }

        public void LoadModules(List<string> modules, bool inBackground = true)
        {
            var moduleName = "";
            try
            {
                if (modules != null && modules.Any())
                {
                    // A copy is kept, so the caller's list can change without affecting the
                    // completion checks.
                    _Modules = new List<string>(modules);
                    var stuffToDo = false;
                    foreach (var module in modules)
                    {
                        moduleName = module;
                        // `|=` does not short-circuit, so every module is started, and the result
                        // is true if any one needed loading.
                        stuffToDo |= PerformModuleLoad(module, inBackground);
                    }

                    if (stuffToDo)
                    {
                        // Removing before adding keeps a single subscription when groups are
                        // started repeatedly.
                        _ModuleManager.LoadModuleCompleted -= OnLoadModuleCompleted;
                        _ModuleManager.LoadModuleCompleted += OnLoadModuleCompleted;
                    }
                    else
                    {
                        // Nothing needed loading, so the chain moves straight to the next queued
                        // group, which may cascade through several already-loaded groups.
                        PerformNextModulesLoad();
                    }
                }
                else
                {
                    PerformNextModulesLoad();
                }
            }
            catch (Exception e)
            {
                _Logger.Log("Module failed to load: " + moduleName, Category.Exception);
                _Logger.Log(e.Message, Category.Exception);
                var inner = e.InnerException;
                do
                {
                    if (inner != null)
                    {
                        _Logger.Log(inner.Message, Category.Exception);
                        inner = inner.InnerException;
                    }
                }
                while (inner != null);
            }
        }

        private bool PerformModuleLoad(string module, bool inBackground)
        {
            var stuffToDo = false;
            // A name missing from the catalog logs a warning and counts as nothing to do.
            IModuleInfo moduleToLoad = _ModuleCatalog.Modules.FirstOrDefault(x => x.ModuleName == module);
            if (moduleToLoad == null)
                _Logger.Log(module + " does not exist in Catalog. Double check the App.config entry for " + module, Category.Warn);
            else
            {
                // An already initialized module adds no work, so it does not keep the completion
                // handler subscribed.
                if (moduleToLoad.State.Equals(ModuleState.Initialized))//When module is initialized, we don't need to load it.
                {
                    stuffToDo = false;
                }
                else
                {
                    if (inBackground)
                    {
                        var priority = DispatcherPriority.ContextIdle;
                        if (!_FirstModuleLoaded)
                        {
                            _FirstModuleLoaded = true;
                            priority = DispatcherPriority.Background;
                        }

                        // Queued on the calling thread's dispatcher, so `LoadModules` returns
                        // before any of these loads actually run.
                        Dispatcher.CurrentDispatcher.BeginInvoke(priority, (Action)delegate
                        {
                            _Logger?.Log("ModuleLoader", "Loading " + module, Category.Info);
                            _ModuleManager.LoadModule(module);
                        });
                    }
                    else
                    {
                        _Logger?.Log("ModuleLoader", "Loading " + module, Category.Info);
                        _ModuleManager.LoadModule(module);
                    }

                    stuffToDo = true;
                }

            }
            return stuffToDo;
        }


        private void OnLoadModuleCompleted(object sender, LoadModuleCompletedEventArgs e)
        {
            var loadedModuleName = e.ModuleInfo.ModuleName;
            if (_DisorderlyActions.Exists(x => x.ModuleName == loadedModuleName))
            {
                var loadNextActionObject = _DisorderlyActions.FirstOrDefault(x => x.ModuleName == loadedModuleName);
                loadNextActionObject?.Action?.Invoke();
            }

            // True only when the finished module belongs to the current group and the catalog
            // reports every name in the group as Initialized.
            var groupLoaded = _Modules.Contains(loadedModuleName) && AllModulesLoaded(_Modules);
            // With group [A,B] and queued actions [x,y]: A finishing runs x, and B finishing
            // completes the group and runs y. For a one-module group, only the branch below fires,
            // so one action runs.
            if (loadedModuleName == _Modules.FirstOrDefault() && !groupLoaded)
            {
                InvokeOrderlyAction();
            }
            // This branch runs once every module of the current group has loaded; the next group
            // then starts.
            if (groupLoaded)
            {
                InvokeOrderlyAction();
                // Detached before the next group starts, because `LoadModules` re-subscribes only
                // when that group has work.
                _ModuleManager.LoadModuleCompleted -= OnLoadModuleCompleted;
                PerformNextModulesLoad();
            }

            // After the last group, `PerformNextModulesLoad` has emptied `_Modules`, so the final
            // action runs here.
            if (!_ModulesQueue.Any() && !_Modules.Any())
            {
                _LastAction?.Invoke();
            }
        }

        private void PerformNextModulesLoad()
        {
            if (_ModulesQueue.Any())
            {
                LoadModules(_ModulesQueue.Dequeue());
            }
            else
            {
                _Modules?.Clear();
            }
        }

        private void InvokeOrderlyAction()
        {
            if (_OrderlyActionsQueue.Any())
            {
                _OrderlyActionsQueue.Dequeue()?.Invoke();
            }

        }

        private bool AllModulesLoaded(List<string> modules)
        {
            // Names absent from the catalog are not counted as pending, so they do not block a
            // group from completing.
            return !modules.Any(x => _ModuleCatalog.Modules.Any(m => m.ModuleName == x && !m.State.Equals(ModuleState.Initialized)));
        }
    }
}
