namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using AuthenticodeExaminer;
    using global::Prism.Commands;
    using global::Prism.Regions;
    using global::Prism.Services.Dialogs;
    using DRANOZA.Fitting.Preferences;
    using CyveZo.Fuse2.Controls.Support;
    using CyveZo.Fuse2.JALLERIX.Views;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Automation.Navigation;
    using CyveZo.Fuse3.Configuration.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.Logging;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Logging.Interfaces;

    public sealed class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Subfolder of the DataPath preference that holds the three RTF documents below;
        /// Initialize combines them into full paths.
        /// </summary>
        private const string AboutPath = "About";
        private const string CopyrightRTF = "Copyright.rtf";
        private const string PrivacyRTF = "Privacy.rtf";
        private const string LicenseRTF = "License.rtf";

        public const string YEAROFRELEASE = "2020";

        private readonly IConfigMan _ConfigMan;
        private readonly ICyveZoLogger _Logger;
        private readonly IPreferenceService _PreferenceService;
        private readonly IRegionManager _RegionManager;
        private readonly IRegionViewRegistry _RegionViewRegistry;
        /// <summary>
        /// _version and _components stay null until Version and Components are first read.
        /// </summary>
        private AboutVersionViewModel _version;
        private ObservableCollection<AboutComponentViewModel> _components;
        private NavigationItem _CurrentNavigationItem;
        private ObservableCollection<NavigationItem> _NavigationItems;
        private ICommand _ExitCommand;

        public AboutViewModel(
            IRegionManager regionManager, IConfigMan configMan, IStringServiceManager stringService, 
            ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger,
            IPreferenceService preferenceService, IRegionViewRegistry regionViewRegistry)
            : base(stringServiceManager: stringService, cyvezoDialogService: cyvezoDialogService)
        {
            this._RegionManager = regionManager;

            this._ConfigMan = configMan;
            this._Logger = logger;
            this._PreferenceService = preferenceService;
            _RegionViewRegistry = regionViewRegistry;

            // Both values are read from the entry assembly's file once, here. ManufacturingDate is
            // later passed to AboutVersionViewModel as its yearProduced text.
            this.CopyrightInfo = this.GetCopyrightInfo();
            this.ManufacturingDate = this.GetManufacturingDate().ToString(format: "yyyy-MM-dd", provider: CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The numeric values set the page order. RegisterAboutDialogViews walks Enum.GetValues,
        /// which returns values sorted ascending, so Version = 0 becomes the first and preselected
        /// page.
        /// </summary>
        public enum AboutPageID
        {
            [Description("3432")]
            Version = 0,

            [Description("9267")]
            Copyright = 1,

            [Description("10720")]
            LicenseAndPrivacy = 2,

            [Description("9270")]
            Components = 3
        }

        public string ManufacturingDate { get; private set; }

        public string CopyrightInfo { get; private set; }

        public string CopyrightFileName { get; private set; }

        public string License { get; private set; }

        public string Privacy { get; private set; }

        public AboutVersionViewModel Version
        {
            get
            {
                // Created on first read from the GTIN format looked up through the base string
                // service and the manufacturing date string; later reads return the same instance.
                if (this._version == null)
                {
                    this._version = new AboutVersionViewModel(this._ConfigMan, this._Logger, this._PreferenceService, base.GetString(RunTimeStrings.GTIN).StringValue, this.ManufacturingDate);
                }

                return this._version;
            }
        }

        public ObservableCollection<AboutComponentViewModel> Components
        {
            get
            {
                // _components is assigned before collecting because AddComponent reads
                // this.Components for its duplicate check. The getter then returns this same
                // collection instead of starting another collection pass.
                if (this._components == null)
                {
                    this._components = new ObservableCollection<AboutComponentViewModel>();
                    // Loaded assemblies are added first, so when a file on disk has the same
                    // display name, the loaded assembly's entry is the one kept.
                    this.CollectAssemblies();
                    var appBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                    // Only the top level of the application base folder is searched, because
                    // EnumerateFiles without a SearchOption does not recurse.
                    this.CollectModules(appBase, "*.exe");
                    this.CollectModules(appBase, "*.dll");
                }

                return this._components;
            }
        }

        public NavigationItem CurrentNavigationItem
        {
            get => this._CurrentNavigationItem;
            set => this.SetProperty(ref this._CurrentNavigationItem, value, nameof(CurrentNavigationItem));
        }

        public ObservableCollection<NavigationItem> NavigationItems
        {
            get
            {
                if (this._NavigationItems == null)
                {
                    this._NavigationItems = new ObservableCollection<NavigationItem>();
                }

                return this._NavigationItems;
            }
        }

        public ICommand ExitCommand
        {
            get => this._ExitCommand;
            set => this.SetProperty(ref this._ExitCommand, value, nameof(this.ExitCommand));
        }

        private string GetCopyrightInfo()
        {
            var assemblyLocation = Assembly.GetEntryAssembly().Location;
            var versionInfo = FileVersionInfo.GetVersionInfo(assemblyLocation);
            var copyright = versionInfo?.LegalCopyright;
            var copyrightPattern = "Copyright (c)";
            var addLineBreakBeforeThisPattern = "\\xa9";
            var sZeroCharacterPattern = "-([0-9]+)";
            var regEx = new Regex(addLineBreakBeforeThisPattern);
            copyright = regEx.Replace(copyright, copyrightPattern, 1);
            regEx = new Regex(sZeroCharacterPattern);
            copyright = regEx.Replace(copyright, string.Empty, 1);

            return copyright;
        }

        private DateTime GetManufacturingDate()
        {
            // If the entry assembly has no file location, or the file does not exist,
            // DateTime.MinValue is returned.
            var fileName = System.Reflection.Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrWhiteSpace(fileName)
                || !File.Exists(fileName))
            {
                return DateTime.MinValue;
            }

            // Takes the first Authenticode timestamp that has a value across all signatures,
            // converted to UTC. An unsigned or untimestamped file falls back to its file system
            // creation time, which is local time.
            var fileInspector = new FileInspector(fileName);
            var digitalSignatures = fileInspector.GetSignatures();
            var date = digitalSignatures?.SelectMany(sig => sig.TimestampSignatures ?? Enumerable.Empty<TimestampSignature>())
                .FirstOrDefault(ts => ts?.TimestampDateTime != null)?.TimestampDateTime?.UtcDateTime;
            return date ?? new FileInfo(fileName).CreationTime;
        }

        public override void Initialize()
        {
            // The IsInitialized guard keeps repeated calls from registering strings, regions and
            // navigation items twice.
            if (!base.IsInitialized)
            {
                base.Initialize();
                // Strings are added before RegisterAboutDialogViews, which builds page headers
                // through base.StringService.
                base.AddStrings(typeof(RunTimeStrings));

                this.ExitCommand = new DelegateCommand(() =>
                {
                    this.OnExit().Await();
                });

                // Content view types are registered before the navigation items are built, because
                // building them immediately navigates to the first page.
                this.RegisterRegions();
                this.RegisterAboutDialogViews();

                var folder = Path.Combine(
                    this._ConfigMan.GetApplicationPreference("DataPath"), path2: AboutPath);

                this.CopyrightFileName = Path.Combine(path1: folder, path2: CopyrightRTF);
                this.Privacy = Path.Combine(path1: folder, path2: PrivacyRTF);
                this.License = Path.Combine(path1: folder, path2: LicenseRTF);
                base.IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            this.UnregisterRegions();
            base.Dispose();
        }

        private void RegisterAboutDialogViews()
        {
            var pageIDs = Enum.GetValues(typeof(AboutPageID));

            foreach (AboutPageID id in pageIDs)
            {
                var navigationId = id.ToString();
                var header = base.StringService.Description(id);

                Uri uri = null;
                string viewName = null;

                NavigationParameters navigationParameters = null;

                var navAutomationId = string.Empty;
                switch (id)
                {
                    // Both text pages share AboutRtfView. Each is told apart by a PAGE_ID
                    // navigation parameter holding the enum name, which
                    // NavigationParameters.ToString() appends to the view name as a query string.
                    case AboutPageID.Copyright:
                    case AboutPageID.LicenseAndPrivacy:

                        navigationParameters = new NavigationParameters();
                        navigationParameters.Add(AboutRtfView.PAGE_ID, navigationId);
                        viewName = nameof(AboutRtfView);
                        uri = new Uri(nameof(AboutRtfView) + navigationParameters.ToString(), UriKind.Relative);

                        if (id == AboutPageID.Copyright)
                        {
                            navAutomationId = AboutAutomationIds.Copyright;
                        }
                        else if (id == AboutPageID.LicenseAndPrivacy)
                        {
                            navAutomationId = AboutAutomationIds.License;
                        }

                        break;

                    case AboutPageID.Version:
                        viewName = nameof(AboutVersionView);
                        uri = new Uri(nameof(AboutVersionView), UriKind.Relative);
                        navAutomationId = AboutAutomationIds.Version;
                        break;

                    case AboutPageID.Components:
                        viewName = nameof(AboutComponentsView);
                        uri = new Uri(nameof(AboutComponentsView), UriKind.Relative);
                        navAutomationId = AboutAutomationIds.Components;
                        break;
                }

                // uri stays null only for an AboutPageID value that the switch does not handle.
                // Such a page is logged and gets no navigation item.
                if (uri == null)
                {
                    this._Logger.Log($"About dialog view for page '{header}' is null", Category.Info);
                    continue;
                }

                // The item's id is the enum's numeric value, and its NavigateAction asks the
                // region manager to show the page's uri in AboutDialogContent.
                var item = new NavigationItem((int)id)
                {
                    Header = header,
                    NavigationID = navigationId,
                    NavigateAction = () =>
                        {
                            this._RegionManager?.RequestNavigate("AboutDialogContent", uri);
                        },
                    AutomationID = navAutomationId
                };

                this.NavigationItems.Add(item);
                this.RegisterViewWithRegion(item);
            }

            // Items already registered for AboutDialogNavigation are deselected. Then the first
            // item (Version) becomes current, and its NavigateCommand is executed to show that
            // page.
            if (this.NavigationItems.Count > 0)
            {
                this.ClearSelections();

                this.CurrentNavigationItem = this.NavigationItems[0];
                this.CurrentNavigationItem?.NavigateCommand?.Execute(null);
            }
        }

        private void RegisterViewWithRegion(NavigationItem navItem)
        {
            try
            {
                // A NavigationItem whose Header matches one already in the AboutDialogNavigation
                // registry is not registered again. Failures here are logged through
                // CyveZoLogger.Instance rather than _Logger.
                var list = _RegionViewRegistry?.GetContents("AboutDialogNavigation")?.Cast<NavigationItem>()
                    .Select(o => o)
                    .ToList();

                var existItem = list?.FirstOrDefault(n => n.Header == navItem.Header);
                if (existItem == null)
                {
                    _RegionManager?.RegisterViewWithRegion("AboutDialogNavigation", () => navItem);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        private void ClearSelections()
        {
            try
            {
                var selectedViews = _RegionViewRegistry?.GetContents("AboutDialogNavigation")?.Cast<NavigationItem>()
                    .Where(o => o.IsSelected)
                    .Select(x => x)
                    .ToList();

                if (selectedViews != null)
                {
                    foreach (var item in selectedViews)
                    {
                        item.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        private void CollectAssemblies()
        {
            var currentAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in currentAssemblies)
            {
                // Assembly.Location throws NotSupportedException for dynamic assemblies; that
                // exception is ignored silently, while any other failure is logged at Info and the
                // loop continues.
                try
                {
                    this.AddComponent(assembly.Location);
                }
                catch (NotSupportedException)
                {
                }
                catch (Exception ex)
                {
                    this._Logger.Log(ex.Message, Category.Info);
                }
            }
        }

        private void CollectModules(string folder, string extension)
        {
            var files = System.IO.Directory.EnumerateFiles(folder, searchPattern: extension);
            foreach (var f in files)
            {
                this.AddComponent(fileName: f);
            }
        }

        private void AddComponent(string fileName)
        {
            // Empty locations, as with assemblies loaded from memory, and files that do not exist
            // are ignored.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return;
            }

            var info = new FileInfo(fileName);
            // Any file with VSHOST in its name, in any letter case, is left out.
            if (info.Name.ToUpperInvariant().Contains("VSHOST"))
            {
                return;
            }

            var fileVersion = string.Empty;
            var shortName = info.Name;
            var path = info.DirectoryName;
            var date = info.LastWriteTime;
            var size = info.Length;

            var versionInfo = FileVersionInfo.GetVersionInfo(info.FullName);

            if (versionInfo != null)
            {
                fileVersion = $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}.{versionInfo.FileBuildPart}.{versionInfo.FilePrivatePart}";

                // The display name is the trimmed FileDescription unless it mentions .NET
                // Framework, in which case InternalName is used; with no description the file
                // name, such as "Foo.dll", is kept.
                if (!string.IsNullOrWhiteSpace(versionInfo.FileDescription))
                {
                    var desc = versionInfo.FileDescription.Trim();

                    if (!desc.ToUpperInvariant().Contains(".NET FRAMEWORK"))
                    {
                        shortName = desc;
                    }
                    else
                    {
                        shortName = versionInfo.InternalName;
                    }
                }
            }

            // Names are compared case-insensitively and the first entry wins, so a later file
            // whose name matches an existing entry is dropped even if its folder or version
            // differs.
            foreach (var item in this.Components)
            {
                if (string.Compare(shortName, item.ComponentName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
            }

            this.Components.Add(
                new AboutComponentViewModel(
                    componentName: shortName, path: path, version: fileVersion, date: date, size: size));
        }

        private void RegisterRegions()
        {
            if (this._RegionManager != null)
            {
                // All three content view types are registered with AboutDialogContent up front;
                // the page URIs built in RegisterAboutDialogViews then navigate among them.
                this._RegionManager.RegisterViewWithRegion("AboutDialogContent", typeof(AboutRtfView));
                this._RegionManager.RegisterViewWithRegion("AboutDialogContent", typeof(AboutVersionView));
                this._RegionManager.RegisterViewWithRegion("AboutDialogContent", typeof(AboutComponentsView));
            }
        }

        private void UnregisterRegions()
        {
            if (this._RegionManager != null)
            {
                // Each region is removed only if present, so a later dialog instance can add
                // regions with the same names.
                if (this._RegionManager.Regions.ContainsRegionWithName("AboutDialogContent"))
                {
                    this._RegionManager.Regions.Remove("AboutDialogContent");
                }

                if (this._RegionManager.Regions.ContainsRegionWithName("AboutDialogNavigation"))
                {
                    this._RegionManager.Regions.Remove("AboutDialogNavigation");
                }
            }
        }

        /// <summary>
        /// Closes the dialog through the base class's RaiseRequestClose with null arguments.
        /// </summary>
        private Task OnExit()
        {
            return RaiseRequestClose(null, null);
        }

        /// <summary>
        /// Keys for the string service: Initialize registers this class through AddStrings, and the
        /// Version getter looks up GTIN from it.
        /// </summary>
        internal static class RunTimeStrings
        {
            public const string COMPONENT = "3430";
            public const string PATH = "3431";
            public const string VERSION = "3432";
            public const string DATE = "3433";
            public const string SIZE = "3434";
            public const string UPDATES = "3428";
            public const string GTIN = "9549";
            public const string SUPPORT = "7882";
            public const string OK = "2197";
            public const string USERGUIDE_MESSAGE = "10639";
            public const string SUPPORTTOOLS_MESSAGE = "10640";
            public const string USERGUIDE = "2017";
            public const string CLOSE = "2874";
        }
    }
}
