/*
 * Builds the application's menu bar through a menu service and wires each menu command to its
 * action. SetupMenus queues two builds on the WPF dispatcher. The first registers the top-level
 * entries. The second registers the File, View, Help, Counseling, Language and hidden developer
 * theme items, many of them shown only when a preference allows. Commands open links or local PDF
 * guides, navigate Prism regions, change language and culture, switch theme, shut down, or return
 * home. Home works with the current page through a pair of request and response events, and
 * Dispose removes any response subscription that is still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.Automation.Menu;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.JALLERIX;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Windows.Threading;
using Unity.Resolution;
using CyveZo.Fuse2.JALLERIX.Views;

namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    /// <summary>
    /// Serves both as the system menu provider and as a general menu provider. Menus exist only
    /// after SetupMenus has run, because the constructor just stores dependencies.
    /// </summary>
    public sealed class SystemMenusProvider : ISystemMenusProvider, IMenuProvider, IDisposable
    {
        /// <summary>
        /// String-resource IDs passed to the string service, which resolves them to localized
        /// ObjectName values. The values are lookup keys, not display text.
        /// </summary>
        private class RuntimeStrings
        {
            public const string View = "2942";
            public const string Language = "2943";
            public const string Couplers = "2944";
            public const string StimulusType = "2948";

            public const string Measurement = "2926";
            public const string PureTone = "2949";
            public const string SpeechWeight = "2950";
            public const string HearingLossSimulation = "1980";
            public const string InSituAudiometry = "5869";
            public const string Save = "2184";
            public const string Exit = "3014";
            public const string CheckForUpdates = "3584";
            public const string CableGuide = "2978";
            public const string CyveZoeCademy = "5938";
            public const string CyveZoeCommerce = "7734";
            public const string InternetAboutCyvezo = "2979";
            public const string Help = "2977";
            public const string About = "3224";
            public const string About_DSLv5 = "9748";
            public const string BrandServiceSupport = "10117";
            public const string BrandTV = "10118";
            public const string FeaturesAndSpecs = "10602";
            public const string WebUpdater = "3573";
            public const string Guides = "10705";
            public const string Counseling = "6372";
            public const string Education = "9178";
            public const string HearingLossSimulator = "9664";
            public const string AudiogramCounseling = "6893";

            public const string FileOpenError = "5350";
            public const string FileNotFound = "5351";
            public const string CanNotAccess = "5352";
            public const string PromptDownLoadAdobe = "5353";
            public const string OutOfMemoryError = "5354";
            public const string UnknownFileOpenError = "5355";


            public const string File = "3222";
            public const string Edit = "5829";
            public const string Instrument = "2954";
            public const string HELP = "3223";
            public const string Fitting = "2960";
            public const string PromptToSave = "10708";
            public const string Yes = "843";
            public const string No = "841";
            public const string SaveTitle = "9680";
            public const string DisabledMenuToolTip = "10973";
            public const string GuideToolTip = "11087";

            public const string Home = "11187";
            public const string HomeTooltip = "11188";
        }

        /// <summary>
        /// Native Win32 error codes that TryLaunchHelp compares against
        /// Win32Exception.NativeErrorCode. Access denied and out of memory each have two codes, and
        /// both codes of a pair collapse into one PDFOpenReturnCode.
        /// </summary>
        private static class SystemError
        {
            public const int ERROR_FILE_NOT_FOUND = 2;
            public const int ERROR_PATH_NOT_FOUND = 3;
            public const int ERROR_ACCESS_DENIED1 = 5;
            public const int ERROR_ACCESS_DENIED2 = 12;
            public const int ERROR_NOT_ENOUGH_MEMORY1 = 8;
            public const int ERROR_NOT_ENOUGH_MEMORY2 = 14;
            public const int ERROR_NO_ASSOCIATION = 1155;
        }

        /// <summary>
        /// Outcome of trying to open a help PDF. SUCCESS is 0 and the other members follow
        /// implicitly. OpenPDFFile turns every failure value into an error dialog.
        /// </summary>
        private enum PDFOpenReturnCode
        {
            SUCCESS = 0,
            ERROR_FILE_NOT_FOUND,
            ERROR_PATH_NOT_FOUND,
            ERROR_ACCESS_DENIED,
            ERROR_NOT_ENOUGH_MEMORY,
            ERROR_NO_ASSOCIATION,
            HELPTYPE_UNKNOWN,
            GENERAL_ERRORS
        }

        /// <summary>
        /// Selects which application preference OpenHelpFile reads to find the help-file directory.
        /// </summary>
        private enum HelpFileType
        {
            UserGuide,
            CableGuide,
            FeaturesAndSpecsGuide
        }

        private const string WEBUPDATE_ARG_LANGUAGE = " /language=";
        private const string WEBUPDATE_DLL_CONFIG = "CyveZo.Fuse2.Config.dll.config";
        private const string BIN_PATH = "BinPath";
        private const string WEBUPDATE_EXE = "WebUpdater.exe";
        /// <summary>
        /// Fixed size, in device-independent units, passed to the About dialog by About().
        /// </summary>
        private const double DIALOG_PARAMETER_HEIGHT = 600;
        private const double DIALOG_PARAMETER_WIDTH = 1000;
        /// <summary>
        /// Culture used as the fallback in SetCultureInfo and pinned to the top of the language
        /// list by SortLanguages.
        /// </summary>
        private const string _UsCultureID = "en-US";

        private readonly IMenuService _MenuService;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;

        private readonly IConfigMan _ConfigMan;
        private readonly ICyveZoLogger _Logger;
        private readonly ISystemStateService _SystemStateService;
        /// <summary>
        /// Taken from the config manager rather than injected on its own. Every GetString call and
        /// the current language go through it.
        /// </summary>
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IRegionManager _RegionManager;

        public bool ShowWebUpdateDialogAfterSave { get; private set; }

        /// <summary>
        /// Only stores references. Nothing is subscribed and no menu is registered until SetupMenus
        /// runs.
        /// </summary>
        public SystemMenusProvider(IMenuService menuService,
                                   ICyveZoDialogService cyvezoDialogService,
                                   IConfigMan configMan,
                                   ICyveZoLogger logger,
                                   ISystemStateService systemStateService,
                                   IEventAggregator eventAggregator,
                                   IRegionManager regionManager,
                                   IWebpageActionRequest webActionRequest,
                                   DRANOZA.Fitting.Preferences.IPreferenceService preferenceService)
        {
            _ConfigMan = configMan;
            // The null-conditional means a null configMan leaves _StringService null instead of
            // throwing here.
            _StringService = configMan?.StrServiceManager;

            _MenuService = menuService;
            _CyveZoDialogService = cyvezoDialogService;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _SystemStateService = systemStateService;
            _EventAggregator = eventAggregator;
            _RegionManager = regionManager;
        }


        /// <summary>
        /// The order matters. BuildHelpSubMenu registers the "Counseling" parent before
        /// RegisterHelpMenuItems adds items whose ParentID is "Counseling". The "Dev" parent
        /// already exists from BuildTopLevelMenus when RegisterDevMenuItems attaches theme items to
        /// it.
        /// </summary>
        private void BuildMenus()
        {
            BuildFileSubMenus();
            BuildViewSubMenu();
            BuildHelpSubMenu();
            RegisterHelpMenuItems();
            RegisterDevMenuItems();
        }

        /// <summary>
        /// Registers the top-level entries with SortIndex 1 through 7, with Home and a separator
        /// first. Each entry from File to Help shows its tooltip only while disabled, while Home
        /// shows its own tooltip while enabled. "Dev" sits at 25, hidden and collapsed when
        /// disabled.
        /// </summary>
        private void BuildTopLevelMenus()
        {
            // Home is the only top-level entry given its own command. The other entries act as
            // parents that later items attach to by ParentID.
            var topLevelMenu = new List<CyveZoMenuItem>
            {
                new CyveZoMenuItem
                {
                    ID = "Home",
                    Title = _StringService.GetString(RuntimeStrings.Home),
                    Icon = new IconViewModel() { IconType = IconTypes.Home, StrokeThickness = 1, IsFill = false },
                    SortIndex = 1,
                    AutomationId = MenuAutomationIds.HomeAction,
                    ToolTip = GetString(RuntimeStrings.HomeTooltip),
                    ShowToolTipOnEnabled = true,
                    Command = new AnalyticsDelegateCommand(Home, MenuAutomationIds.HomeAction),
                },
                new CyveZoMenuItem
                {
                    ID = "HomeFileSeparator",
                    SortIndex = 2,
                    IsSeparator = true,
                },
                new CyveZoMenuItem
                {
                    ID = "File",
                    Title = _StringService.GetString(RuntimeStrings.File),
                    SortIndex = 3,
                    AutomationId = MenuAutomationIds.FileAction,
                    ToolTip = GetString(RuntimeStrings.DisabledMenuToolTip),
                    ShowToolTipOnDisabled = true,
                },
                new CyveZoMenuItem
                {
                    ID = "View",
                    Title = _StringService.GetString(RuntimeStrings.View),
                    SortIndex = 4,
                    AutomationId = MenuAutomationIds.ViewAction,
                    ToolTip = GetString(RuntimeStrings.DisabledMenuToolTip),
                    ShowToolTipOnDisabled = true,
                },
                new CyveZoMenuItem
                {
                    ID = "Instrument",
                    Title = _StringService.GetString(RuntimeStrings.Instrument),
                    SortIndex = 5,
                    AutomationId = MenuAutomationIds.InstrumentAction,
                    ToolTip = GetString(RuntimeStrings.DisabledMenuToolTip),
                    ShowToolTipOnDisabled = true,
                },
                new CyveZoMenuItem
                {
                    ID = "Fitting",
                    Title = _StringService.GetString(RuntimeStrings.Fitting),
                    SortIndex = 6,
                    AutomationId = MenuAutomationIds.FittingAction,
                    ToolTip = _StringService.GetString(RuntimeStrings.DisabledMenuToolTip),
                    ShowToolTipOnDisabled = true,
                },
                new CyveZoMenuItem
                {
                    ID = "Help",
                    Title = _StringService.GetString(RuntimeStrings.HELP),
                    SortIndex = 7,
                    AutomationId = MenuAutomationIds.HelpAction,
                    ToolTip = GetString(RuntimeStrings.DisabledMenuToolTip),
                    ShowToolTipOnDisabled = true,
                },
                new CyveZoMenuItem()
                {
                    ID = "Dev",
                    Title = new ObjectName(-1, "¯\\_(ツ)_/¯"),
                    SortIndex = 25,
                    IsCollapsedWhenDisabled = true,
                    IsVisible = false
                }
            };

            // Entries are registered in list order, so each parent ID exists before BuildMenus
            // refers to it.
            topLevelMenu.ForEach(x => _MenuService.RegisterMenu(x));
        }

        /// <summary>
        /// Awaiting the first dispatcher operation makes sure the top-level entries exist before
        /// the second is queued. The second runs at ContextIdle, so submenu building waits until
        /// the dispatcher has handled its higher-priority work.
        /// </summary>
        public async Task SetupMenus()
        {
            await Application.Current.Dispatcher.BeginInvoke(BuildTopLevelMenus);
            await Application.Current.Dispatcher.BeginInvoke(BuildMenus, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Removes the handler Home may have subscribed and left waiting for a reply. Prism's
        /// Unsubscribe does nothing when the handler is not subscribed, so calling this without a
        /// pending Home request is harmless.
        /// </summary>
        public void Dispose()
        {
            _EventAggregator?.GetEvent<PageExitResponseEvent>().Unsubscribe(OnPageExitResponse);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Looks the item up among the hamburger menu items. The pattern match fails both when
        /// nothing is found and when the result is not a CyveZoMenuItem, and in either case the
        /// count is dropped after an information log.
        /// </summary>
        public void UpdateNotificationCount(int nCount)
        {
            if (!(_MenuService.GetMenuItemById("NotificationsLocation", _MenuService.HamburgerMenuItems) is CyveZoMenuItem notificationMenu))
            {
                _Logger.Log("NotificationsLocation not found in Hammburger menu", Category.Information);
                return;
            }
            notificationMenu.NotificationCount = nCount;
        }

        /// <summary>
        /// With no session handler, or a null answer, the ?? makes this report false, meaning no
        /// save prompt.
        /// </summary>
        private bool ShouldPromptForSave()
        {
            return _SessionHandler?.IsSessionDirty() ?? false;
        }

        /// <summary>
        /// A null action is ignored. On the UI thread the action runs synchronously. From any other
        /// thread it is queued at the given priority (DataBind by default) and not awaited, so the
        /// caller cannot assume it has finished on return.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.DataBind)
        {
            if (action != null)
            {
                //loading a ui thread action from threadpool thread will cause cross-thread exceptions.
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }

        /// <summary>
        /// Short form of the string-service lookup. It needs a non-null _StringService.
        /// </summary>
        private ObjectName GetString(string stringId)
        {
            return _StringService.GetString(stringId);
        }

        /// <summary>
        /// Registers an item under "File" with no ID and a null Title at SortIndex 1, then the Exit
        /// item at SortIndex 2.
        /// </summary>
        private void BuildFileSubMenus()
        {

            var fileContent = new CyveZoMenuItem()
            {
                ParentID = "File",
                Title = null,
                SortIndex = 1,
            };
            _MenuService.RegisterMenu(fileContent);

            // This is a nullable bool because of ?.; a null preference service yields null here.
            var shouldLoadInputGesture = _PreferenceService?.GetValue<bool>("ShowInputGesturesInMenuBar");

            // GetValueOrDefault(true) shows the "Alt+F4" hint when the preference service is
            // missing, and hides it only when the preference is explicitly false. The command
            // passes the shutdown task to Await instead of returning it, because the delegate
            // command takes a synchronous action.
            var buildFileExitMenu = new CyveZoMenuItem
            {
                ID = "Exit",
                ParentID = "File",
                Title = GetString(RuntimeStrings.Exit),
                Command = new AnalyticsDelegateCommand(() => InitializeShutDown().Await(), FileAutomationIds.ExitAction),
                InputGestureText = shouldLoadInputGesture.GetValueOrDefault(true) ? "Alt+F4" : string.Empty,
                SortIndex = 2,
                AutomationId = FileAutomationIds.ExitAction,
            };
            _MenuService.RegisterMenu(buildFileExitMenu);
        }

        /// <summary>
        /// The "Language" parent must be registered first, because BuildLanguageSubMenu finds it by
        /// ID in MenuItems in order to add and sort its children.
        /// </summary>
        private void BuildViewSubMenu()
        {
            var buildViewLanguageMenu = new CyveZoMenuItem
            {
                ID = "Language",
                ParentID = "View",
                Title = GetString(RuntimeStrings.Language),
                SortIndex = 4,
                AutomationId = ViewAutomationIds.LanguageAction,
            };

            _MenuService.RegisterMenu(buildViewLanguageMenu);

            BuildLanguageSubMenu();
        }

        /// <summary>
        /// Registers "Counseling" under Help at SortIndex 60. RegisterHelpMenuItems later hangs its
        /// audiogram, education and simulator items under it.
        /// </summary>
        private void BuildHelpSubMenu()
        {
            var buildHelpCounselingMenu = new CyveZoMenuItem
            {
                ID = "Counseling",
                ParentID = "Help",
                Title = _StringService.GetString(RuntimeStrings.Counseling),
                SortIndex = 60,
                AutomationId = HelpAutomationIds.CounselingAction,
            };
            _MenuService.RegisterMenu(buildHelpCounselingMenu);
        }

        /// <summary>
        /// Registers the remaining Help items, most of them gated on boolean preferences. Where a
        /// preference is missing, GetValueOrDefault() treats it as false, so those items stay
        /// hidden. The DSL about and brand About items are the exceptions: they use
        /// GetValueOrDefault(true) and show by default.
        /// </summary>
        private void RegisterHelpMenuItems()
        {
            // This lookup dereferences _PreferenceService directly, so the service must be
            // non-null by this point. The later lookups use ?. and read a missing service as
            // false.
            var shouldLoadInputGesture = _PreferenceService.GetValue<bool>("ShowInputGesturesInMenuBar");

            // The guides item uses the tooltip menu item type. Its F1 hint follows the same
            // preference as the Exit item's Alt+F4 hint, and its can-execute always returns true.
            var buildHelpBrandHelpMenu = new CyveZoToolTipMenuItem
            {
                ID = "BrandHelp",
                ParentID = "Help",
                InputGestureText = shouldLoadInputGesture ? "F1" : string.Empty,
                Command = new AnalyticsDelegateCommand(() => HelpCommandEx().Await(), HelpCommandCanEx, HelpAutomationIds.HelpAction),
                Title = GetString(RuntimeStrings.Guides),
                ToolTip = GetString(RuntimeStrings.GuideToolTip),
                SortIndex = 59,
                AutomationId = HelpAutomationIds.HelpAction,
            };
            _MenuService.RegisterMenu(buildHelpBrandHelpMenu);


            // Registered unconditionally under Counseling. It navigates to the audiogram view
            // without any preference check.
            var buildHelpAudiogramCounselingMenu = new CyveZoMenuItem
            {
                ID = "AudiogramCounseling",
                ParentID = "Counseling",
                Title = _StringService.GetString(RuntimeStrings.AudiogramCounseling),
                SortIndex = 8,
                Command = new AnalyticsDelegateCommand(NavigateToAudiogramView, HelpAutomationIds.AudiogramCounselingAction),
                AutomationId = HelpAutomationIds.AudiogramCounselingAction
            };
            _MenuService.RegisterMenu(buildHelpAudiogramCounselingMenu);

            // bShow is reused for each following preference. The gated items below are registered
            // only when their value is exactly true.
            var bShow = _PreferenceService?.GetValue<bool>("ShowPatientEducation");
            if (bShow.GetValueOrDefault())
            {
                var buildHelpEducationMenu = new CyveZoMenuItem
                {
                    ID = "Education",
                    ParentID = "Counseling",
                    Title = GetString(RuntimeStrings.Education),
                    SortIndex = 61,
                    Command = new AnalyticsDelegateCommand(EducationCommandEx, EducationCommandCanEx, HelpAutomationIds.EducationAction),
                    AutomationId = HelpAutomationIds.EducationAction
                };
                _MenuService.RegisterMenu(buildHelpEducationMenu);
            }

            bShow = _PreferenceService?.GetValue<bool>("ShowPatientHearingLosssSimulator");
            if (bShow.GetValueOrDefault())
            {
                var buildHelpHearingLossSimulatorMenu = new CyveZoMenuItem
                {
                    ID = "HearingLossSimulator",
                    ParentID = "Counseling",
                    Title = GetString(RuntimeStrings.HearingLossSimulator),
                    SortIndex = 62,
                    Command = new AnalyticsDelegateCommand(HLSCommandEx, HLSCommandCanEx, HelpAutomationIds.HearingLossSimulatorAction),
                    AutomationId = HelpAutomationIds.HearingLossSimulatorAction
                };
                _MenuService.RegisterMenu(buildHelpHearingLossSimulatorMenu);
            }

            // The eCademy and eCommerce items are considered only when the Brand application
            // preference equals one of these two codes exactly, by ordinal comparison. Any other
            // brand never sees them, whatever their preferences say.
            if (string.CompareOrdinal(_ConfigMan.GetApplicationPreference("Brand"), "RS") == 0 ||
                string.CompareOrdinal(_ConfigMan.GetApplicationPreference("Brand"), "CO") == 0)
            {

                bShow = _PreferenceService?.GetValue<bool>("ShoweCademyMenu");
                if (bShow.GetValueOrDefault())
                {
                    var buildHelpOnlineAcademyMenu = new CyveZoMenuItem
                    {
                        ID = "BrandeCademy",
                        ParentID = "Help",
                        Title = GetString(RuntimeStrings.CyveZoeCademy),
                        SortIndex = 70,
                        Command = new AnalyticsDelegateCommand(BrandecademyCommandEx, BrandecademyCommandCanEx, HelpAutomationIds.CademyAction),
                        AutomationId = HelpAutomationIds.CademyAction
                    };
                    _MenuService.RegisterMenu(buildHelpOnlineAcademyMenu);
                }

                bShow = _PreferenceService?.GetValue<bool>("ShoweCommerceMenu");
                if (bShow.GetValueOrDefault())
                {
                    var buildHelpOnlineCommerceMenu = new CyveZoMenuItem()
                    {
                        ID = "BrandeCommerce",
                        ParentID = "Help",
                        Title = GetString(RuntimeStrings.CyveZoeCommerce),
                        SortIndex = 71,
                        Command = new AnalyticsDelegateCommand(BrandeCommerceCommandEx, BrandeCommerceCommandCanEx, HelpAutomationIds.CommerceAction),
                        AutomationId = HelpAutomationIds.CommerceAction
                    };
                    _MenuService.RegisterMenu(buildHelpOnlineCommerceMenu);
                }
            }

            // Registered every time, with a null Title, under Help. Its ID and SortIndex both come
            // from the same MenuSortOrderEnum member, so its position is defined by that enum.
            _MenuService?.RegisterMenu(new CyveZoMenuItem { ID = MenuSortOrderEnum.Separator_CheckUpdates_About.ToString(), Title = null, ParentID = "Help", SortIndex = (int)MenuSortOrderEnum.Separator_CheckUpdates_About });

            // Each web item below runs LaunchPreference with its own preference key. A missing URL
            // value is only logged when the command runs, not checked at build time.
            bShow = _PreferenceService?.GetValue<bool>("ShowBrandWebsiteMenu");
            if (bShow.GetValueOrDefault())
            {
                var buildBrandWebSiteMenu = new CyveZoMenuItem()
                {
                    ID = "BrandWebSite",
                    ParentID = "Help",
                    Title = GetString(RuntimeStrings.InternetAboutCyvezo),
                    SortIndex = 69,
                    Command = new AnalyticsDelegateCommand(BrandWebSiteCommandEx, HelpAutomationIds.BrandWebsiteAction),
                    AutomationId = HelpAutomationIds.BrandWebsiteAction,
                };
                _MenuService.RegisterMenu(buildBrandWebSiteMenu);
            }

            bShow = _PreferenceService?.GetValue<bool>("ShowServiceSupportMenuItem");
            if (bShow.GetValueOrDefault())
            {
                var buildServiceSupportMenu = new CyveZoMenuItem()
                {
                    ID = "BrandServiceSupport",
                    ParentID = "Help",
                    Title = GetString(RuntimeStrings.BrandServiceSupport),
                    SortIndex = 73,
                    Command = new AnalyticsDelegateCommand(BrandServiceSupportCommandEx, BrandServiceSupportCommandCanEx, HelpAutomationIds.BrandServiceSupportAction),
                    AutomationId = HelpAutomationIds.BrandServiceSupportAction
                };
                _MenuService.RegisterMenu(buildServiceSupportMenu);
            }

            bShow = _PreferenceService?.GetValue<bool>("ShowTVMenuItem");
            if (bShow.GetValueOrDefault())
            {
                var buildTVMenu = new CyveZoMenuItem()
                {
                    ID = "BrandTV",
                    ParentID = "Help",
                    Title = GetString(RuntimeStrings.BrandTV),
                    SortIndex = 74,
                    Command = new AnalyticsDelegateCommand(BrandTVCommandEx, BrandTVCommandCanEx, HelpAutomationIds.BrandTVWebsiteAction),
                    AutomationId = HelpAutomationIds.BrandTVWebsiteAction,
                };
                _MenuService.RegisterMenu(buildTVMenu);
            }

            bShow = _PreferenceService?.GetValue<bool>("ShowHelpAboutDSL");
            // The DSL about item defaults to shown when the preference is missing, but it also
            // requires PediatricsJallerix to be true.
            if (bShow.GetValueOrDefault(true))
            {
                // ?? false means a missing preference service hides the item even though
                // ShowHelpAboutDSL defaults to shown.
                var pediatricsDSL_JALLERIX = _PreferenceService?.GetValue<bool>("PediatricsJallerix") ?? false;
                if (pediatricsDSL_JALLERIX)
                {
                    var aboutDSLv5Menu = new CyveZoMenuItem
                    {
                        ID = "AboutDSLv5",
                        ParentID = "Help",
                        Title = GetString(RuntimeStrings.About_DSLv5),
                        Command = new AnalyticsDelegateCommand(() => AboutDSLv5().Await(), HelpAutomationIds.AboutDSLv5Action),
                        SortIndex = 76,
                        AutomationId = HelpAutomationIds.AboutDSLv5Action
                    };
                    // Unlike the other items, this one is registered through a synchronous
                    // Dispatcher.Invoke, which blocks until the UI thread has registered it.
                    Application.Current.Dispatcher.Invoke(() => _MenuService.RegisterMenu(aboutDSLv5Menu));
                }
            }

            bShow = _PreferenceService?.GetValue<bool>("ShowHelpAboutBrand");
            // Defaults to true, so About is shown unless the preference is explicitly false.
            if (bShow.GetValueOrDefault(true))
            {
                var buildHelpAboutMenu = new CyveZoMenuItem
                {
                    ID = "About",
                    ParentID = "Help",
                    Title = GetString(RuntimeStrings.About),
                    Command = new AnalyticsDelegateCommand(() => About().Await(), HelpAutomationIds.AboutAction),
                    SortIndex = 77,
                    AutomationId = HelpAutomationIds.AboutAction
                };
                _MenuService.RegisterMenu(buildHelpAboutMenu);
            }

            // The same preference controls both whether the item and its separator are registered
            // and whether FeaturesAndSpecsCommandEx opens anything.
            bShow = _PreferenceService?.GetValue<bool>("FeaturesAndSpecsAsPDF");
            if (bShow.GetValueOrDefault())
            {
                _MenuService?.RegisterMenu(new CyveZoMenuItem { ID = MenuSortOrderEnum.Separator_FeaturesAndSpecs.ToString(), Title = null, ParentID = "Help", SortIndex = (int)MenuSortOrderEnum.Separator_FeaturesAndSpecs });
                var buildHelpFeaturesAndSpecsMenu = new CyveZoMenuItem
                {
                    Title = GetString(RuntimeStrings.FeaturesAndSpecs),
                    ParentID = "Help",
                    ID = "FeaturesAndSpecs",
                    Command = new AnalyticsDelegateCommand(() => FeaturesAndSpecsCommandEx().Await(), FeaturesAndSpecsCommandCanEx, HelpAutomationIds.FeaturesAndSpecsAction),
                    SortIndex = 64,
                    AutomationId = HelpAutomationIds.FeaturesAndSpecsAction
                };
                _MenuService.RegisterMenu(buildHelpFeaturesAndSpecsMenu);
            }
        }


        /// <summary>
        /// Fills the hidden Dev menu with one checkable theme item per Brand value plus one for no
        /// brand. Sorting uses the enum name, and null sorts as an empty string. For example,
        /// values B and A become [A, B, null], which sorts to [null, A, B] and is registered as
        /// "GN", "A", "B" with SortIndex 0, 1, 2.
        /// </summary>
        private void RegisterDevMenuItems()
        {
            var devThemeMenu = new CyveZoMenuItem { ID = "Dev_Theme", ParentID = "Dev", Title = new ObjectName(-1, "Theme"), SortIndex = 78 };
            _MenuService.RegisterMenu(devThemeMenu);

            // Casting to Brand? lets null be added as an extra choice standing for "no brand
            // override".
            var brands = Enum.GetValues(typeof(CyveZo.XPlatform.Common.Brand)).Cast<Brand?>().ToList();
            brands.Add(null);
            brands = brands.OrderBy(p => p?.ToString() ?? string.Empty).ToList();

            int index = 0;
            foreach (var brand in brands)
            {
                // The null entry gets the literal "GN" as both its ID and its title.
                var sBrand = (brand != null) ? brand.ToString() : "GN";
                var brandMenu = new CyveZoMenuItem
                {
                    ID = sBrand,
                    ParentID = "Dev_Theme",
                    SortIndex = index,
                    Title = new ObjectName(-1, sBrand),
                    IsCheckable = true,
                    Command = new DelegateCommand<CyveZoMenuItem>(OnThemeChangedCommand)
                };
                // Checks the item whose label matches the current brand's metadata name. When
                // there is no brand constant, the "GN" entry is the one checked.
                brandMenu.IsChecked = sBrand == (Branding.GetBrandConstant() is not null ? BrandMetadataMapper.GetBrandMetadataByBrandConstant(Branding.GetBrandConstant().Value).ToString() : "GN");
                // The item is its own command parameter, so OnThemeChangedCommand knows which
                // entry was clicked and can check it.
                brandMenu.CommandParameter = brandMenu;
                _MenuService.RegisterMenu(brandMenu);
                index++;
            }
        }

        /// <summary>
        /// Returns true when the AllowWebUpdates preference is null or empty, or equals "1"
        /// ignoring case. For example, a missing value gives true, "1" gives true, and "0" gives
        /// false.
        /// </summary>
        private bool AreWebUpdatesAllowed()
        {
            return string.IsNullOrEmpty(_ConfigMan.GetApplicationPreference("AllowWebUpdates")) ||
                   _ConfigMan.GetApplicationPreference("AllowWebUpdates").Equals("1", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Calls OpenHelpFile synchronously, then shows one MessageView dialog chosen by the
        /// result, always titled with the file-open error string and forced to show. With no dialog
        /// service, a completed task is awaited instead. Exceptions from opening the file or
        /// showing the dialog are logged, not rethrown.
        /// </summary>
        private async Task OpenPDFFile(HelpFileType type)
        {
            try
            {
                IMessageViewParameter messageViewParameter = null;
                DialogParameters parameters = null;

                switch (OpenHelpFile(type))
                {
                    // A missing directory and a missing file share the same "file not found"
                    // message.
                    case PDFOpenReturnCode.ERROR_FILE_NOT_FOUND:
                    case PDFOpenReturnCode.ERROR_PATH_NOT_FOUND:
                        messageViewParameter = new MessageViewParameter
                        {
                            Message = GetString(RuntimeStrings.FileNotFound),
                            Thumbnail = ProgressStates.Error,
                            PositiveLabel = GetString("2197")
                        };
                        parameters = new DialogParameters { { "Title", GetString(RuntimeStrings.FileOpenError) }, { "MessageViewParameter", messageViewParameter } };
                        await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters, isForceShow: true) ?? Task.CompletedTask);
                        break;
                    case PDFOpenReturnCode.ERROR_NOT_ENOUGH_MEMORY:
                        messageViewParameter = new MessageViewParameter
                        {
                            Message = GetString(RuntimeStrings.OutOfMemoryError),
                            Thumbnail = ProgressStates.Error,
                            PositiveLabel = GetString("2197")
                        };
                        parameters = new DialogParameters { { "Title", GetString(RuntimeStrings.FileOpenError) }, { "MessageViewParameter", messageViewParameter } };
                        await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters, isForceShow: true) ?? Task.CompletedTask);

                        break;
                    case PDFOpenReturnCode.ERROR_ACCESS_DENIED:
                        messageViewParameter = new MessageViewParameter
                        {
                            Message = GetString(RuntimeStrings.CanNotAccess),
                            Thumbnail = ProgressStates.Error,
                            PositiveLabel = GetString("2197")
                        };
                        parameters = new DialogParameters { { "Title", GetString(RuntimeStrings.FileOpenError) }, { "MessageViewParameter", messageViewParameter } };
                        await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters, isForceShow: true) ?? Task.CompletedTask);

                        break;
                    // This case alone uses a warning thumbnail and attaches a positive action that
                    // sends the user to a download address from application preferences.
                    case PDFOpenReturnCode.ERROR_NO_ASSOCIATION:
                        messageViewParameter = new MessageViewParameter
                        {
                            Message = GetString(RuntimeStrings.PromptDownLoadAdobe),
                            Thumbnail = ProgressStates.Warning,
                            PositiveLabel = GetString("2197"),
                            PositiveAction = () =>
                            {
                                // Passes the configured address to Windows Forms Help with no
                                // parent control.
                                System.Windows.Forms.Help.ShowHelp(null, _ConfigMan.GetApplicationPreference("AdobeDownloadAddress"));
                                return Task.CompletedTask;
                            },
                            IsPositiveActionTriggeredOnCloseAction = true
                        };
                        parameters = new DialogParameters { { "Title", GetString(RuntimeStrings.FileOpenError) }, { "MessageViewParameter", messageViewParameter } };
                        await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters, isForceShow: true) ?? Task.CompletedTask);

                        break;
                    case PDFOpenReturnCode.HELPTYPE_UNKNOWN:
                    case PDFOpenReturnCode.GENERAL_ERRORS:
                        messageViewParameter = new MessageViewParameter
                        {
                            Message = GetString(RuntimeStrings.UnknownFileOpenError),
                            Thumbnail = ProgressStates.Error,
                            PositiveLabel = GetString("2197")
                        };
                        parameters = new DialogParameters { { "Title", GetString(RuntimeStrings.FileOpenError) }, { "MessageViewParameter", messageViewParameter } };
                        await (_CyveZoDialogService?.ShowDialogAsync("MessageView", parameters, isForceShow: true) ?? Task.CompletedTask);
                        break;
                    // A successful launch, like any unhandled value, shows nothing.
                    case PDFOpenReturnCode.SUCCESS:
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // This catch also covers Trim on a null preference inside TryLaunchHelp, so such a
                // failure ends up only in the log.
                _Logger.Log($"Exception while launching pdf {type} : {ex.Message}", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
            }
        }

        /// <summary>
        /// Treats the preference's EditValue as a link. A missing preference or an empty value is
        /// logged and nothing starts. Otherwise the link is shell-executed, so the system's default
        /// handler opens it. Any exception, including one from a null preference service, is caught
        /// and logged at Information level.
        /// </summary>
        private void LaunchPreference(string prefId)
        {
            try
            {
                var pref = _PreferenceService.GetPreference(prefId);
                string link = string.Empty;
                if (pref != null)
                {
                    link = pref.EditValue;
                }

                if (string.IsNullOrEmpty(link))
                {
                    _Logger.Log($"Preference ID '{prefId}' is not set in market data",
                               CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                }
                else
                {
                    _Logger.Log($"Launching '{link}'",
                               CyveZo.XPlatform.Logging.Interfaces.Category.Information);

                    // UseShellExecute is required so a URL or document path opens in its
                    // associated application instead of being run as an executable.
                    Process.Start(new ProcessStartInfo(link)
                    {
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception exception)
            {
                _Logger.Log($"Can't Start new Process!  {exception.Message}", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
            }
        }

        /// <summary>
        /// Always true, so the eCommerce command is never disabled. The other *CommandCanEx methods
        /// below behave the same way.
        /// </summary>
        private bool BrandeCommerceCommandCanEx()
        {
            return true;
        }

        /// <summary>
        /// Each *CommandEx method in this group only maps its menu item to a preference key that
        /// holds the URL to open.
        /// </summary>
        private void BrandeCommerceCommandEx()
        {
            LaunchPreference("ECommerceWebSite");
        }

        private void BrandecademyCommandEx()
        {
            LaunchPreference("EcademyWebSite");
        }

        private bool BrandecademyCommandCanEx()
        {
            return true;
        }

        private void BrandWebSiteCommandEx()
        {
            LaunchPreference("WebLaunchSite");
        }

        private bool BrandWebSiteCommandCanEx()
        {
            return true;
        }

        private void BrandServiceSupportCommandEx()
        {
            LaunchPreference("ServiceSupportWebSite");
        }

        private bool BrandServiceSupportCommandCanEx()
        {
            return true;
        }

        private void BrandTVCommandEx()
        {
            LaunchPreference("TVWebSite");
        }

        private bool BrandTVCommandCanEx()
        {
            return true;
        }

        /// <summary>
        /// Opens the cable guide as a local PDF when CableGuidesAsPDF is true. When it is false or
        /// missing, the URL in the CableGuideWebSite preference is opened instead.
        /// </summary>
        private async Task CableGuideCommandEx()
        {
            var cablePDF = _PreferenceService?.GetValue<bool>("CableGuidesAsPDF");
            if (cablePDF.GetValueOrDefault())
            {
                await OpenPDFFile(HelpFileType.CableGuide);
            }
            else
            {
                LaunchPreference("CableGuideWebSite");
            }
        }

        private bool CableGuideCommandCanEx()
        {
            return true;
        }
        /// <summary>
        /// Has no fallback. When FeaturesAndSpecsAsPDF is false or missing, the command does
        /// nothing.
        /// </summary>
        private async Task FeaturesAndSpecsCommandEx()
        {
            var featuresAndSpecsPDF = _PreferenceService?.GetValue<bool>("FeaturesAndSpecsAsPDF");
            if (featuresAndSpecsPDF.GetValueOrDefault())
            {
                await OpenPDFFile(HelpFileType.FeaturesAndSpecsGuide);
            }
        }

        private bool FeaturesAndSpecsCommandCanEx()
        {
            return true;
        }

        /// <summary>
        /// Runs the F1 guides item: the local user-guide PDF when UserGuidesAsPDF is true,
        /// otherwise the UserGuidesUrl link.
        /// </summary>
        private async Task HelpCommandEx()
        {
            var userGuidesAsPDF = _PreferenceService?.GetValue<bool>("UserGuidesAsPDF");
            if (userGuidesAsPDF.GetValueOrDefault())
            {
                await OpenPDFFile(HelpFileType.UserGuide);
            }
            else
            {
                LaunchPreference("UserGuidesUrl");
            }
        }

        private bool HelpCommandCanEx()
        {
            return true;
        }

        /// <summary>
        /// Navigates the "MainSystemContent" region to the audiogram view and passes
        /// showNavigation=Menu as a query-style navigation parameter.
        /// </summary>
        private void NavigateToAudiogramView()
        {
            _RegionManager.NavigateTo("AudiogramView")
                          .In("MainSystemContent", new NavigationParameters("?showNavigation=Menu"));
        }

        private bool EducationCommandCanEx()
        {
            return true;
        }

        /// <summary>
        /// Navigates the same main region to the patient education view, without parameters.
        /// </summary>
        private void EducationCommandEx()
        {
            _RegionManager.NavigateTo("PatientEducationView")
                          .In("MainSystemContent");
        }

        private bool HLSCommandCanEx()
        {
            return true;
        }

        private void HLSCommandEx()
        {
            _RegionManager.NavigateTo("HearingLossView")
                          .In("MainSystemContent");
        }

        /// <summary>
        /// Adds one child per value of the "Language" preference, but only when the Language item
        /// has no children yet, so a second call does not create duplicates. A missing Language
        /// item also counts as "no children", via ?? false. Sorting runs whether or not anything
        /// was added.
        /// </summary>
        private void BuildLanguageSubMenu()
        {
            var languages = _PreferenceService.GetPreference("Language");
            if (languages is not null)
            {
                if (!(_MenuService.GetMenuItemById("Language", _MenuService.MenuItems)?.Children?.Any() ?? false))
                {
                    languages.Values.ForEach(p =>
                    {
                        AddLanguageToMenu(p);
                    });
                }
                SortLanguages();
            }
        }

        /// <summary>
        /// Puts en-US first and orders the other languages by localized title, ignoring case, with
        /// null IDs and titles tolerated. For example, titles Français (fr-FR), English (en-US) and
        /// Deutsch (de-DE) end up as en-US, Deutsch, Français. It then checks the entry for the
        /// current language.
        /// </summary>
        public void SortLanguages()
        {
            var languageMenu = _MenuService.GetMenuItemById("Language", _MenuService.MenuItems);

            if (languageMenu != null)
            {

                var children = languageMenu.Children.ToList();

                children.Sort((x, y) =>
                {
                    if (x?.ID == _UsCultureID)
                        return -1;

                    if (y?.ID == _UsCultureID)
                        return 1;

                    return string.Compare(x?.Title?.StringValue, y?.Title?.StringValue, StringComparison.InvariantCultureIgnoreCase);
                });
                // Replaces the Children collection instead of reordering it in place, so anything
                // bound to the menu picks up the change through the property.
                languageMenu.Children = new ObservableCollection<ICyveZoMenuItem>(children);
                // Matches by ID, which holds the language code, against the string service's
                // current language. If nothing matches, no item is checked.
                var currentLanguageMenu = languageMenu.Children.FirstOrDefault(m => m.ID == _StringService.Language);
                if (null != currentLanguageMenu)
                {
                    _MenuService.CheckMenuItem(currentLanguageMenu);
                }
            }
        }

        /// <summary>
        /// Makes one checkable language item. Its ID is the language code, and its title comes from
        /// resolving the preference value's Name as a string ID. It starts checked when that code
        /// is the active language.
        /// </summary>
        private void AddLanguageToMenu(DRANOZA.Fitting.Preferences.PreferenceValue prefValue)
        {
            var actionItemAutomationId = ViewAutomationIds.GetLanguageActionItemsAutomationIds(prefValue.Id);
            var languageMenuItem = new CyveZoMenuItem
            {
                ID = prefValue.Id,
                ParentID = "Language",
                Title = GetString(prefValue.Name),
                IsChecked = _StringService.Language == prefValue.Id,
                IsCheckable = true,
                Command = new AnalyticsDelegateCommand<CyveZoMenuItem>(OnChangeLanguageCommand, actionItemAutomationId),
                AutomationId = actionItemAutomationId
            };
            // The item is passed as its own parameter, so OnChangeLanguageCommand receives both
            // the language code and the item to check.
            languageMenuItem.CommandParameter = languageMenuItem;

            _MenuService.RegisterMenu(languageMenuItem);
        }

        /// <summary>
        /// Setting Language must come first, because GetCurrentCultureID and the standalone
        /// notification both read the language that was just set.
        /// </summary>
        private void OnChangeLanguageCommand(CyveZoMenuItem param)
        {
            CyveZoLogger.Instance.Log("Workflow:: Change language", Category.Debug);

            _StringService.Language = param.ID;
            SetCultureInfo(_StringService.GetCurrentCultureID());

            _MenuService.CheckMenuItem(param);

            SendLanguageToStandalone();
        }

        /// <summary>
        /// Checks the clicked entry, then reloads theme overrides for the brand parsed from its ID,
        /// ignoring case. An ID that does not parse as a Brand leaves brand null. Reinitializing
        /// the theme and republishing the main window's current size, 0 by 0 when there is no
        /// window, notifies size-dependent subscribers after the change.
        /// </summary>
        private void OnThemeChangedCommand(CyveZoMenuItem param)
        {
            _MenuService.CheckMenuItem(param);

            Brand? brand = null;
            if (Enum.TryParse(param.ID, true, out Brand b))
            {
                brand = b;
            }

            // Theme should be changed here
            CyveZo.Fuse3.JALLERIX.App.GlobalThemeLoader?.LoadOverrides(brand.ToBrandNamespace());
            CyveZo.Fuse3.JALLERIX.App.GlobalThemeLoader?.Initialize();
            _EventAggregator?.GetEvent<WindowSizeChangedEvent>()
                            .Publish(new Tuple<double, double>(Application.Current?.MainWindow?.ActualWidth ?? default(double),
                                                               Application.Current?.MainWindow?.ActualHeight ?? default(double)));
        }

        /// <summary>
        /// Changes the culture only on the calling thread. It falls back step by step: an empty ID
        /// becomes en-US; an ID that fails is retried with its first two characters; if that also
        /// fails, the invariant culture is used. For example, a one-character ID makes Substring
        /// throw, and the second catch turns that into the invariant culture.
        /// </summary>
        private void SetCultureInfo(string languageID)
        {
            System.Globalization.CultureInfo cultureInfo = null;
            if (string.IsNullOrEmpty(languageID))
            {
                _Logger.Log("SetCultureInfo: LanguageID was not set! Check xlf value. Defaulting to en-US", CyveZo.XPlatform.Logging.Interfaces.Category.Information);
                languageID = _UsCultureID;
            }
            try
            {
                cultureInfo = new System.Globalization.CultureInfo(languageID);
            }
            catch (Exception ex1)
            {
                CyveZoLogger.Instance.LogException(ex1);
                try
                {
                    _Logger.Log("SetCultureInfo: CultureInfo creation failed. for '" + languageID + "' trying just country.", CyveZo.XPlatform.Logging.Interfaces.Category.Debug);
                    cultureInfo = new System.Globalization.CultureInfo(languageID.Substring(0, 2));
                }
                catch (Exception ex2)
                {
                    CyveZoLogger.Instance.LogXPlatformException(ex2);
                    _Logger.Log("SetCultureInfo: CultureInfo creation failed again using just 1st two characters of '" + languageID + "' trying Invariant.", CyveZo.XPlatform.Logging.Interfaces.Category.Error);
                    cultureInfo = new System.Globalization.CultureInfo(string.Empty);
                }
            }
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        /// <summary>
        /// Finds the first process whose name is this process's name plus "SA". It posts the
        /// current language to that window one UTF-8 byte per message, then a separate completion
        /// message. For example, "de-DE" takes five byte messages and then the done message. Both
        /// message names include the logger's brand, so the receiver must use the same brand string
        /// and put the bytes back together in posting order.
        /// </summary>
        private void SendLanguageToStandalone()
        {
            Process currentProcess = Process.GetCurrentProcess();
            var standaloneProcess = Process.GetProcessesByName(currentProcess.ProcessName + "SA")?.FirstOrDefault();
            if (standaloneProcess != null)
            {
                var lngBytes = System.Text.Encoding.UTF8.GetBytes(_StringService.Language);
                foreach (var byteStream in lngBytes)
                {
                    WinAPI.PostMessage(standaloneProcess.MainWindowHandle, WinAPI.RegisterWindowMessage("LANGUAGE_CHANGED_" + CyveZoLogger.Instance.Brand), IntPtr.Zero, new IntPtr(byteStream));
                }

                WinAPI.PostMessage(standaloneProcess.MainWindowHandle, WinAPI.RegisterWindowMessage("LANGUAGE_CHANGED_DONE_" + CyveZoLogger.Instance.Brand), IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// If any page listens for exit requests, Home subscribes for the matching "Home" response
        /// and publishes a request that carries the launch-pad action, letting the page answer, for
        /// example after a save prompt. With no listeners, it goes to the launch pad directly.
        /// </summary>
        private void Home()
        {
            bool exitRequest = _EventAggregator.GetEvent<PageExitRequestedEvent>().Subscribers.Count() > 0;
            if (exitRequest)
            {
                _EventAggregator.GetEvent<PageExitResponseEvent>().Subscribe(OnPageExitResponse, e => e.ValueOne == "Home");
                _EventAggregator.GetEvent<PageExitRequestedEvent>().Publish(new EventArgs<string, Action>("Home", () => _SystemStateService.RequestLaunchPad()));
            }
            else
            {
                _SystemStateService.RequestLaunchPad();
            }
        }

        /// <summary>
        /// Unsubscribes first, so each Home request is answered at most once. The response's own
        /// action runs only when its boolean says to proceed.
        /// </summary>
        private void OnPageExitResponse(GenericEventArgs<string, bool, System.Action> genericEventArgs)
        {
            _EventAggregator.GetEvent<PageExitResponseEvent>().Unsubscribe(OnPageExitResponse);
            if (genericEventArgs != null && genericEventArgs.ValueTwo)
            {
                genericEventArgs.ValueThree?.Invoke();
            }
        }

        #region Help Menus Actions

        /// <summary>
        /// Shows the About dialog at the fixed 1000 by 600 size. With no dialog service, it returns
        /// a completed task.
        /// </summary>
        private Task About()
        {
            var parameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.About) },
                { "Width", DIALOG_PARAMETER_WIDTH },
                { "Height", DIALOG_PARAMETER_HEIGHT }
            };

            return _CyveZoDialogService?.ShowDialogAsync(nameof(AboutView), parameters, isForceShow: true) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Shows the DSL about dialog by view name, titled with its string, with no size
        /// parameters.
        /// </summary>
        private Task AboutDSLv5()
        {
            var parameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.About_DSLv5) }
            };

            return _CyveZoDialogService?.ShowDialogAsync("DSLv5AboutDialog", parameters, isForceShow: true) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Starts the shutdown request and returns its task. The Exit menu command hands that task
        /// to Await.
        /// </summary>
        private Task InitializeShutDown()
        {
            CyveZoLogger.Instance.Log("Workflow:: Shutdown from menu", Category.Debug);

            return _SystemStateService.RequestShutDown(false, true);
        }

        #endregion Help Menus Actions

        /// <summary>
        /// Chooses the directory preference for the guide type. FeaturesAndSpecsGuide reads the
        /// same CableHelpFilesPath preference as CableGuide. helpFilePartialName stays null, so
        /// TryLaunchHelp applies no name filter beyond the language.
        /// </summary>
        private PDFOpenReturnCode OpenHelpFile(HelpFileType type)
        {
            string helpPath = null;
            string helpFilePartialName = null;

            switch (type)
            {
                case HelpFileType.UserGuide:
                    helpPath = _ConfigMan.GetApplicationPreference("UserHelpFilesPath");
                    break;
                case HelpFileType.CableGuide:
                    helpPath = _ConfigMan.GetApplicationPreference("CableHelpFilesPath");
                    break;
                case HelpFileType.FeaturesAndSpecsGuide:
                    helpPath = _ConfigMan.GetApplicationPreference("CableHelpFilesPath");
                    break;
                default:
                    return PDFOpenReturnCode.GENERAL_ERRORS;
            }
            var returnResult = TryLaunchHelp(helpPath, helpFilePartialName);
            return returnResult;
        }

        /// <summary>
        /// Picks a PDF in the directory by language, then shell-opens it and translates launch
        /// failures into return codes. A null or missing directory returns ERROR_PATH_NOT_FOUND
        /// before any file lookup.
        /// </summary>
        private PDFOpenReturnCode TryLaunchHelp(
            string path,
            string helpFilePartialName = null)
        {
            if (path == null || !Directory.Exists(path))
            {
                return PDFOpenReturnCode.ERROR_PATH_NOT_FOUND;
            }

            // A null or empty language leaves strCurrentLanguage empty, and Contains("") then
            // matches every file, so the first file in the directory is picked.
            string strLanguage = _StringService.Language;
            string strCurrentLanguage = string.Empty;

            if (!string.IsNullOrEmpty(strLanguage))
            {
                strCurrentLanguage = strLanguage;
            }
            //use current language's file path
            string internationalLanguageID = _ConfigMan.GetApplicationPreference("InternationalLanguageID").Trim();

            // Directory.GetFiles returns paths that already start with the directory, so Contains
            // also tests the directory part. The first match in enumeration order wins.
            string fileName = Directory.GetFiles(path).Where(f => f.Contains(strCurrentLanguage) && (string.IsNullOrEmpty(helpFilePartialName) || f.Contains(helpFilePartialName))).FirstOrDefault()?.Trim();
            string market = _ConfigMan.GetApplicationPreference("Market").Trim();
            // If the InternationalLanguageID contains the Market value, the language-specific
            // choice is dropped and the international file is used. An empty Market is contained
            // in any string, so it always forces the international file.
            if (internationalLanguageID.Contains(market))
                fileName = string.Empty;

            // since the fileName is empty use InternationalLanguageID
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Directory.GetFiles(path).Where(f => f.Contains(internationalLanguageID) && (string.IsNullOrEmpty(helpFilePartialName) || f.Contains(helpFilePartialName))).FirstOrDefault()?.Trim();
            }

            // The extension test is case-insensitive and matches ".PDF" anywhere in the path, not
            // only at the end.
            if (string.IsNullOrEmpty(fileName) || !fileName.ToUpper().Contains(".PDF"))
            {
                return PDFOpenReturnCode.ERROR_FILE_NOT_FOUND;
            }

            // When the file path from GetFiles is rooted, Path.Combine returns it unchanged.
            string pdfPathName = Path.Combine(path, fileName);

            if (!File.Exists(pdfPathName))
            {
                return PDFOpenReturnCode.ERROR_FILE_NOT_FOUND;
            }

            try
            {
                // Shell execution opens the PDF in its associated viewer. Close only releases this
                // Process object; it does not end the viewer.
                var pdfProcess = new System.Diagnostics.Process();
                pdfProcess.StartInfo.FileName = pdfPathName;
                pdfProcess.StartInfo.UseShellExecute = true;
                pdfProcess.Start();
                pdfProcess.Close();
            }
            catch (System.ComponentModel.Win32Exception webException)
            {
                // Maps the native error code to a return code. Two codes lead to access denied and
                // two to out of memory, and any other code becomes GENERAL_ERRORS.
                if (webException.NativeErrorCode == SystemError.ERROR_FILE_NOT_FOUND)
                {
                    return PDFOpenReturnCode.ERROR_FILE_NOT_FOUND;
                }
                if (webException.NativeErrorCode == SystemError.ERROR_PATH_NOT_FOUND)
                {
                    return PDFOpenReturnCode.ERROR_PATH_NOT_FOUND;
                }
                if (webException.NativeErrorCode == SystemError.ERROR_ACCESS_DENIED1 || webException.NativeErrorCode == SystemError.ERROR_ACCESS_DENIED2)
                {
                    return PDFOpenReturnCode.ERROR_ACCESS_DENIED;
                }
                if (webException.NativeErrorCode == SystemError.ERROR_NOT_ENOUGH_MEMORY1 || webException.NativeErrorCode == SystemError.ERROR_NOT_ENOUGH_MEMORY2)
                {
                    return PDFOpenReturnCode.ERROR_NOT_ENOUGH_MEMORY;
                }
                if (webException.NativeErrorCode == SystemError.ERROR_NO_ASSOCIATION)
                {
                    return PDFOpenReturnCode.ERROR_NO_ASSOCIATION;
                }
                return PDFOpenReturnCode.GENERAL_ERRORS;
            }
            return PDFOpenReturnCode.SUCCESS;
        }
    }
}
