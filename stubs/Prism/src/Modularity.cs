// Stand-in for Prism (Prism.Core / Prism.Wpf): Prism.Modularity, the module catalog, loader and manager.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Prism.Ioc;

namespace Prism.Modularity
{
    /// <summary>A module: it registers its types, then starts once all modules are registered.</summary>
    public interface IModule
    {
        /// <summary>A module with nothing to register leaves this out.</summary>
        void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        void OnInitialized(IContainerProvider containerProvider);
    }

    public enum ModuleState
    {
        NotStarted,
        LoadingTypes,
        ReadyForInitialization,
        Initializing,
        Initialized
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    public interface IModuleInfo
    {
        List<string> DependsOn { get; set; }

        InitializationMode InitializationMode { get; set; }

        string ModuleName { get; set; }

        string ModuleType { get; set; }

        string Ref { get; set; }

        ModuleState State { get; set; }
    }

    /// <summary>What the catalog knows of a module: its name, type, where its assembly is, and what it needs first.</summary>
    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo() : this(null, null, new string[0])
        {
        }

        public ModuleInfo(string name, string type, params string[] dependsOn)
        {
            ModuleName = name;
            ModuleType = type;
            DependsOn = new List<string>(dependsOn ?? new string[0]);
        }

        public ModuleInfo(string name, string type) : this(name, type, new string[0])
        {
        }

        public ModuleInfo(Type moduleType) : this(moduleType.Name, moduleType.AssemblyQualifiedName)
        {
        }

        public List<string> DependsOn { get; set; }

        public InitializationMode InitializationMode { get; set; }

        public string ModuleName { get; set; }

        public string ModuleType { get; set; }

        public string Ref { get; set; }

        public ModuleState State { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<IModuleInfo> Modules { get; }

        IEnumerable<IModuleInfo> GetDependentModules(IModuleInfo moduleInfo);

        IEnumerable<IModuleInfo> CompleteListWithDependencies(IEnumerable<IModuleInfo> modules);

        void Initialize();

        IModuleCatalog AddModule(IModuleInfo moduleInfo);
    }

    /// <summary>The list of modules; Initialize loads it (InnerLoad) and checks the dependencies.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<IModuleInfo> _modules = new List<IModuleInfo>();
        private bool _isLoaded;

        public ModuleCatalog()
        {
        }

        public ModuleCatalog(IEnumerable<ModuleInfo> modules)
        {
            foreach (var module in modules)
                _modules.Add(module);
        }

        public virtual IEnumerable<IModuleInfo> Modules => _modules;

        public virtual void Initialize()
        {
            if (!_isLoaded)
                Load();
            Validate();
        }

        public virtual void Load()
        {
            _isLoaded = true;
            InnerLoad();
        }

        protected virtual void InnerLoad()
        {
        }

        public virtual IModuleCatalog AddModule(IModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
            return this;
        }

        public ModuleCatalog AddModule(Type moduleType, params string[] dependsOn) =>
            AddModule(moduleType, InitializationMode.WhenAvailable, dependsOn);

        public ModuleCatalog AddModule(Type moduleType, InitializationMode mode, params string[] dependsOn)
        {
            AddModule(new ModuleInfo(moduleType.Name, moduleType.AssemblyQualifiedName, dependsOn) { InitializationMode = mode });
            return this;
        }

        public virtual IEnumerable<IModuleInfo> GetDependentModules(IModuleInfo moduleInfo) =>
            moduleInfo.DependsOn.Select(name => _modules.FirstOrDefault(m => m.ModuleName == name)
                ?? throw new ModularityException(name, $"Module {moduleInfo.ModuleName} depends on {name}, which the catalog does not hold."));

        /// <summary>The modules with every module they need, needed ones first.</summary>
        public virtual IEnumerable<IModuleInfo> CompleteListWithDependencies(IEnumerable<IModuleInfo> modules)
        {
            var result = new List<IModuleInfo>();
            var visiting = new HashSet<IModuleInfo>();
            foreach (var module in modules)
                AddWithDependencies(module, result, visiting);
            return result;
        }

        private void AddWithDependencies(IModuleInfo module, List<IModuleInfo> result, HashSet<IModuleInfo> visiting)
        {
            if (result.Contains(module))
                return;
            if (!visiting.Add(module))
                throw new ModularityException(module.ModuleName, $"Module {module.ModuleName} is part of a dependency cycle.");
            foreach (var dependency in GetDependentModules(module))
                AddWithDependencies(dependency, result, visiting);
            result.Add(module);
        }

        protected virtual void Validate()
        {
            var duplicate = _modules.GroupBy(m => m.ModuleName).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
                throw new ModularityException(duplicate.Key, $"The catalog holds module {duplicate.Key} more than once.");
            CompleteListWithDependencies(_modules);
            foreach (var module in _modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable))
            {
                if (GetDependentModules(module).Any(d => d.InitializationMode == InitializationMode.OnDemand))
                    throw new ModularityException(module.ModuleName, $"Module {module.ModuleName} starts when available but depends on a module loaded on demand.");
            }
        }
    }

    public class ModularityException : Exception
    {
        public ModularityException(string moduleName, string message) : this(moduleName, message, null)
        {
        }

        public ModularityException(string moduleName, string message, Exception innerException) : base(message, innerException)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; set; }
    }

    /// <summary>The &lt;module&gt; elements of the modules section.</summary>
    public class ModuleConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        protected override string ElementName => "module";

        protected override ConfigurationElement CreateNewElement() => new ModuleConfigurationElement();

        protected override object GetElementKey(ConfigurationElement element) => ((ModuleConfigurationElement)element).ModuleName;
    }

    /// <summary>One &lt;module&gt; element: assembly file, type, name, whether it starts with the program, and its dependencies.</summary>
    public class ModuleConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("assemblyFile", IsRequired = true)]
        public string AssemblyFile => (string)this["assemblyFile"];

        [ConfigurationProperty("moduleType", IsRequired = true)]
        public string ModuleType => (string)this["moduleType"];

        [ConfigurationProperty("moduleName", IsRequired = true, IsKey = true)]
        public string ModuleName => (string)this["moduleName"];

        [ConfigurationProperty("startupLoaded", IsRequired = false, DefaultValue = true)]
        public bool StartupLoaded => (bool)this["startupLoaded"];

        [ConfigurationProperty("dependencies", IsRequired = false)]
        public ModuleDependencyCollection Dependencies => (ModuleDependencyCollection)this["dependencies"];
    }

    /// <summary>The &lt;dependency&gt; elements of a module.</summary>
    public class ModuleDependencyCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        protected override string ElementName => "dependency";

        protected override ConfigurationElement CreateNewElement() => new ModuleDependencyConfigurationElement();

        protected override object GetElementKey(ConfigurationElement element) => ((ModuleDependencyConfigurationElement)element).ModuleName;
    }

    public class ModuleDependencyConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("moduleName", IsRequired = true, IsKey = true)]
        public string ModuleName => (string)this["moduleName"];
    }

    /// <summary>The base of a catalog read from the modules section of the configuration file; the program's
    /// catalog reads its own section.</summary>
    public class ConfigurationModuleCatalog : ModuleCatalog
    {
    }

    public class LoadModuleCompletedEventArgs : EventArgs
    {
        public LoadModuleCompletedEventArgs(IModuleInfo moduleInfo, Exception error)
        {
            ModuleInfo = moduleInfo;
            Error = error;
        }

        public IModuleInfo ModuleInfo { get; }

        public Exception Error { get; }

        public bool IsErrorHandled { get; set; }
    }

    /// <summary>Loads a module's assembly from the file its Ref names (file://...).</summary>
    public class FileModuleTypeLoader
    {
        private readonly HashSet<string> _loadedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        public bool CanLoadModuleType(IModuleInfo moduleInfo) =>
            moduleInfo?.Ref != null && moduleInfo.Ref.StartsWith(Uri.UriSchemeFile + "://", StringComparison.Ordinal);

        public void LoadModuleType(IModuleInfo moduleInfo)
        {
            Exception error = null;
            try
            {
                var path = new Uri(moduleInfo.Ref).LocalPath;
                lock (_loadedFiles)
                {
                    if (_loadedFiles.Add(path))
                        Assembly.LoadFrom(path);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            LoadModuleCompleted?.Invoke(this, new LoadModuleCompletedEventArgs(moduleInfo, error));
        }
    }

    public interface IModuleInitializer
    {
        void Initialize(IModuleInfo moduleInfo);
    }

    /// <summary>Builds a module from the container, lets it register its types and starts it.</summary>
    public class ModuleInitializer : IModuleInitializer
    {
        private readonly IContainerExtension _containerExtension;

        public ModuleInitializer(IContainerExtension containerExtension)
        {
            _containerExtension = containerExtension;
        }

        public void Initialize(IModuleInfo moduleInfo)
        {
            try
            {
                var module = CreateModule(moduleInfo);
                module.RegisterTypes(_containerExtension);
                module.OnInitialized(_containerExtension);
            }
            catch (Exception ex)
            {
                throw new ModularityException(moduleInfo.ModuleName, $"Module {moduleInfo.ModuleName} failed to initialize: {ex.Message}", ex);
            }
        }

        protected virtual IModule CreateModule(IModuleInfo moduleInfo)
        {
            var type = Type.GetType(moduleInfo.ModuleType, true);
            return (IModule)_containerExtension.Resolve(type);
        }
    }

    public interface IModuleManager
    {
        IEnumerable<IModuleInfo> Modules { get; }

        void Run();

        void LoadModule(string moduleName);

        event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;
    }

    /// <summary>Loads and starts the catalog's modules: those marked WhenAvailable on Run, others on LoadModule.</summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleInitializer _moduleInitializer;
        private readonly FileModuleTypeLoader _fileLoader = new FileModuleTypeLoader();

        public ModuleManager(IModuleInitializer moduleInitializer, IModuleCatalog moduleCatalog)
        {
            _moduleInitializer = moduleInitializer;
            ModuleCatalog = moduleCatalog;
        }

        protected IModuleCatalog ModuleCatalog { get; }

        public IEnumerable<IModuleInfo> Modules => ModuleCatalog.Modules;

        public event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        public void Run()
        {
            ModuleCatalog.Initialize();
            LoadModules(ModuleCatalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable && m.State == ModuleState.NotStarted));
        }

        public void LoadModule(string moduleName)
        {
            var module = ModuleCatalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName)
                ?? throw new ModularityException(moduleName, $"Module {moduleName} is not in the catalog.");
            LoadModules(new[] { module });
        }

        private void LoadModules(IEnumerable<IModuleInfo> modules)
        {
            foreach (var module in ModuleCatalog.CompleteListWithDependencies(modules.ToList()))
            {
                if (module.State == ModuleState.Initialized)
                    continue;
                Exception error = null;
                try
                {
                    if (module.State == ModuleState.NotStarted)
                    {
                        module.State = ModuleState.LoadingTypes;
                        if (_fileLoader.CanLoadModuleType(module))
                            _fileLoader.LoadModuleType(module);
                        module.State = ModuleState.ReadyForInitialization;
                    }
                    module.State = ModuleState.Initializing;
                    _moduleInitializer.Initialize(module);
                    module.State = ModuleState.Initialized;
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                var args = new LoadModuleCompletedEventArgs(module, error);
                LoadModuleCompleted?.Invoke(this, args);
                if (error != null && !args.IsErrorHandled)
                    throw error;
            }
        }
    }
}
