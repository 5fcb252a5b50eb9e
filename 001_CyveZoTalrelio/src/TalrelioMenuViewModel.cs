/*
 * Builds, once at construction, a string-keyed dictionary of menu item view models for the File,
 * Edit, View, Instrument, Fitting and Help menus. Most entries pair a label fetched by ID from the
 * config's string service with a command from the injected MenuCommands, or with one of WPF's
 * ApplicationCommands. The constructor checks its three dependencies, registers the menu strings,
 * then runs the per-menu builders in a fixed order; some builders add an entry only when a session
 * preference or the data service allows it. Dispose disposes every entry that implements
 * IDisposable and then drops the dictionary. BinauralCorrectionViewModel, one of those entries,
 * keeps an availability flag current by asking the session's fitting rule manager again when the
 * target rule or an active product changes, or when an initial fit completes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.CustomWindows;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Common.DataServiceSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Builds a dictionary of Talrelio Explorer Menu Viewmodels and exposes it
    /// so they may be consumed within the MenuItemsTemplate.
    /// </summary>
    public class TalrelioMenuViewModel : IDisposable
    {
        /// <summary>
        /// Dependencies kept for the builder methods, which read them while the constructor runs;
        /// nothing reassigns them after construction.
        /// </summary>
        private ISession _Session;
        private IConfigMan _ConfigMan;
        private MenuCommands _Commands;

        /// <summary>
        /// Keys are fixed names that the menu template looks up. Values are of several types: plain
        /// CommandViewModel, its subclasses (mute, use-BC/UCL/gain-clamping, binaural correction),
        /// the preference-backed language, coupler and stimulus view models, and
        /// TargetRulesViewModel. Some keys are added only under conditions, so a consumer must
        /// allow for a missing key. After Dispose this property is null.
        /// </summary>
        public Dictionary<String, object> ViewModels { get; private set; }

        public TalrelioMenuViewModel(ISession session, IConfigMan configMan, MenuCommands menuCommands) 
        {
            // All three arguments are required because the builders dereference each one without
            // further checks; a null argument throws here, before any view model is created.
            if (session == null)
            {
                throw new ArgumentNullException("You must provide a valid Session instance in order to use this class.");    
            }

            if (configMan == null)
            {
                throw new ArgumentNullException("You must provide a valid ConfigMan instance in order to use this class.");
            }

            if (menuCommands == null)
            {
                throw new ArgumentNullException("You must provide a valid MenuCommands instance in order to use this class.");
            }

            _Session = session;
            _ConfigMan = configMan;
            _Commands = menuCommands;

            // Registers the MenuStrings type under the "Menu" key with the shared WinSession
            // before any entry is built.
            WinSession.Instance.AddStrings("Menu", typeof(MenuStrings));
            // The dictionary must exist before BuildViewModels runs, because every builder adds
            // straight into it.
            this.ViewModels = new Dictionary<String, Object>();
            BuildViewModels();
        }

        /// <summary>
        /// Each builder calls Dictionary.Add, which throws ArgumentException on a duplicate key.
        /// All keys across these builders must therefore stay distinct, or the constructor fails
        /// partway through.
        /// </summary>
        private void BuildViewModels()
        {
            this.BuildFileMenuViewModels();
            this.BuildEditMenuViewModels();
            this.BuildViewMenuViewModels();
            this.BuildInstrumentMenuViewModels();
            this.BuildFittingMenuViewModels();
            this.BuildHelpMenuViewModels();
        }

        private void BuildFileMenuViewModels()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;
            CommandViewModel cmdSaveAs = new CommandViewModel(ssMan.GetString("2933"), _Commands.File_SaveFitting);
            CommandViewModel cmdPrint = new CommandViewModel(ssMan.GetString("2936"), _Commands.File_Print);
            CommandViewModel cmdExit = new CommandViewModel(ssMan.GetString("2937"), _Commands.File_Exit);

            this.ViewModels.Add("FileSaveFitting", cmdSaveAs);
            this.ViewModels.Add("FilePrint", cmdPrint);
            this.ViewModels.Add("FileExit", cmdExit);
        }

        private void BuildEditMenuViewModels()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;

            CommandViewModel cmdUndo = new CommandViewModel(ssMan.GetString("2939"), _Commands.EditUndo);
            CommandViewModel cmdRedo = new CommandViewModel(ssMan.GetString("2940"), _Commands.EditRedo);
            // Cut, Copy and Paste use WPF's built-in routed ApplicationCommands rather than
            // MenuCommands, so WPF routes them to the element that has focus instead of to the
            // application's own handlers.
            CommandViewModel cmdCut = new CommandViewModel(ssMan.GetString("5487"), ApplicationCommands.Cut);
            CommandViewModel cmdCopy = new CommandViewModel(ssMan.GetString("5488"), ApplicationCommands.Copy);
            CommandViewModel cmdPaste = new CommandViewModel(ssMan.GetString("5489"), ApplicationCommands.Paste);
            CommandViewModel cmdPrefs = new CommandViewModel(ssMan.GetString("2941"), _Commands.EditPreferences);
            CommandViewModel cmdPedPrefs = new CommandViewModel(ssMan.GetString("6876"), _Commands.EditPediatricPreferences);

            this.ViewModels.Add("EditUndo", cmdUndo);
            this.ViewModels.Add("EditRedo", cmdRedo);
            this.ViewModels.Add("EditCut", cmdCut);
            this.ViewModels.Add("EditCopy", cmdCopy);
            this.ViewModels.Add("EditPaste", cmdPaste);
            this.ViewModels.Add("EditPreferences", cmdPrefs);
            this.ViewModels.Add("EditPediatricPreferences", cmdPedPrefs);
        }

        private void BuildViewMenuViewModels()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;

            // These three sub-builders add their entries only when the matching session preference
            // exists and is a PreferenceEnum; otherwise the key is absent and no error is raised.
            BuildLanguageMenuViewModels();
            BuildCouplerMenuViewModels();
            BuildStimulusMenuViewModels();

            // These entries share the one Navigate command and differ only in the NavigationIDs
            // value passed alongside it. Adding another navigation item means adding a
            // NavigationIDs value, not a new command.
            CommandViewModel cmdAudCounceling = new CommandViewModel(ssMan.GetString("6893"), _Commands.Navigate, NavigationIDs.CouncelingAudiogram);
            CommandViewModel cmdFittingSimulator = new CommandViewModel(ssMan.GetString("1980"), _Commands.Navigate, NavigationIDs.CouncelingHLSIM);
            CommandViewModel cmdInsitu = new CommandViewModel(ssMan.GetString("5831"), _Commands.Navigate, NavigationIDs.Insitu);
            this.ViewModels.Add("ViewAudCounceling", cmdAudCounceling);
            this.ViewModels.Add("ViewHLSim", cmdFittingSimulator);
            this.ViewModels.Add("ViewInsitu", cmdInsitu);
        }

        private void BuildLanguageMenuViewModels()
        {
            // The 'as' cast yields null both when the preference is missing and when it has
            // another type, so both cases skip the entry.
            PreferenceEnum pref = this._Session.FindPreference("Language") as PreferenceEnum;
            if(pref != null)
            {
                LanguageMenuViewlModel prefViewModel = new LanguageMenuViewlModel(pref, this._Commands, this._Session);
                this.ViewModels.Add("ViewLanguage", prefViewModel);
            } 
        }

        private void BuildCouplerMenuViewModels()
        {
            PreferenceEnum pref = this._Session.FindPreference("CouplerType") as PreferenceEnum;
            if (pref != null)
            {
                CouplerMenuViewlModel prefViewModel = new CouplerMenuViewlModel(pref, this._Commands, this._Session);
                this.ViewModels.Add("ViewCoupler", prefViewModel);
            }
        }

        private void BuildStimulusMenuViewModels()
        {
            PreferenceEnum pref = this._Session.FindPreference("StimulusType") as PreferenceEnum;
            if (pref != null)
            {
                StimulusMenuViewlModel prefViewModel = new StimulusMenuViewlModel(pref, this._Commands, this._Session);
                this.ViewModels.Add("ViewStimulus", prefViewModel);
            } 
        }

        private void BuildInstrumentMenuViewModels()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;

            // The accessory entries are added before the instrument entries below, and their keys
            // share the "Instrument" prefix.
            BuildManageAccessoriesMenu();

            CommandViewModel cmdConnect = new CommandViewModel(ssMan.GetString("2955"), _Commands.Instrument_Connect);
            CommandViewModel cmdRead = new CommandViewModel(ssMan.GetString("2956"), _Commands.Instrument_Read);
            CommandViewModel cmdReconfigure = new CommandViewModel(ssMan.GetString("3370"), _Commands.Instrument_Reconfigure);
            CommandViewModel cmdDFST = new CommandViewModel(ssMan.GetString("2957"), _Commands.Instrument_Feedback_Calibrate);
            CommandViewModel cmdTestDevice = new CommandViewModel(ssMan.GetString("8248"), _Commands.Instrument_TestDevice);
            CommandViewModel cmdReset = new CommandViewModel(ssMan.GetString("2951"), _Commands.Instrument_ResetFactory);
            CommandViewModel cmdUpdateInstrumentFimware = new CommandViewModel(ssMan.GetString("6980"), _Commands.Instrument_UpdateInstrument);
            CommandViewModel cmdE2EMasterControl = new CommandViewModel(ssMan.GetString("6943"), _Commands.Instrument_E2EMasterControl);
            // The mute entries also take the session and an ear side, so each one is bound to a
            // single ear's mute command.
            MuteViewModel muteRightCmdVM = new MuteViewModel(ssMan.GetString("2958"), this._Commands.Instrument_MuteRight, this._Session, EarSide.RIGHT_EAR);
            MuteViewModel muteLeftCmdVM = new MuteViewModel(ssMan.GetString("2959"), this._Commands.Instrument_MuteLeft, this._Session, EarSide.LEFT_EAR);
            
            this.ViewModels.Add("InstrumentConnect", cmdConnect);
            this.ViewModels.Add("InstrumentRead", cmdRead);
            this.ViewModels.Add("InstrumentReconfigure", cmdReconfigure);
            this.ViewModels.Add("InstrumentCalibrateDFS", cmdDFST);
            this.ViewModels.Add("InstrumentTestDevice", cmdTestDevice);
            this.ViewModels.Add("InstrumentResetToFactory", cmdReset);
            this.ViewModels.Add("InstrumentUpdateFirmware", cmdUpdateInstrumentFimware);
            this.ViewModels.Add("InstrumentE2EMasterControl", cmdE2EMasterControl);
            this.ViewModels.Add("InstrumentMuteRight", muteRightCmdVM);
            this.ViewModels.Add("InstrumentMuteLeft", muteLeftCmdVM);
        }

        private void BuildManageAccessoriesMenu() 
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;

            // Unlike the Navigate entries, these have dedicated instrument commands but still pass
            // a NavigationIDs value as the third argument.
            CommandViewModel cmd1 = new CommandViewModel(ssMan.GetString("3758"), _Commands.Instrument_UniteAccessories, NavigationIDs.WirelessAccessory);
            CommandViewModel cmd2 = new CommandViewModel(ssMan.GetString("3759"), _Commands.Instrument_BluetoothDevices, NavigationIDs.WirelessBLE);
  
            this.ViewModels.Add("InstrumentAccessories", cmd1);
            this.ViewModels.Add("InstrumentBluetoothDevice", cmd2);
        }

        private void BuildFittingMenuViewModels()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;

            // The target-rule, reset and tools entries are added before the rest of the Fitting
            // menu.
            BuildTargetRulesViewModel();
            BuildResetViewModel();
            BuildToolsViewModel();

            // The binaural correction entry subscribes to session and framework controller events
            // in its constructor. It takes the framework controller from the WinSession singleton
            // rather than from this class's constructor arguments.
            BinauralCorrectionViewModel binauralCorrectionVM = new BinauralCorrectionViewModel(ssMan.GetString("6166"), this._Commands.Fitting_BinauralCorrection, this._Session, WinSession.Instance.FrameWorkControllerInstance);
            CommandViewModel readFromHostCmdVM = new CommandViewModel(ssMan.GetString("5470"), this._Commands.Fitting_ReadFromHost);
            CommandViewModel autoRelateCmdVM = new CommandViewModel(ssMan.GetString("2970"), this._Commands.Fitting_AutoRelate);
            CommandViewModel autoREMWizardCmdVM = new CommandViewModel(ssMan.GetString("6079"), this._Commands.Fitting_AutoREM_Wizard);
            UseBCViewModel useBcVM = new UseBCViewModel(ssMan.GetString("2974"), this._Commands.Fitting_UseBoneConduction, this._Session);
            // The check state of each toggle entry is seeded from the session's current value at
            // build time. For example, if UseBoneConduction is true when this runs, the
            // "FittingUseBC" entry starts selected.
            useBcVM.IsSelected = this._Session.UseBoneConduction;

            UseUCLViewModel useUCLVM = new UseUCLViewModel(ssMan.GetString("2975"), this._Commands.Fitting_UseUCL, this._Session);
            useUCLVM.IsSelected = this._Session.UseUCL;

            UseGainClampingViewModel gainClampingVM = new UseGainClampingViewModel(ssMan.GetString("3880"), this._Commands.Fitting_UseGainClamping, this._Session);
            gainClampingVM.IsSelected = this._Session.UseGainClamping;

            this.ViewModels.Add("FittingBinauralCorrection", binauralCorrectionVM);
            this.ViewModels.Add("FittingAutoRelate", autoRelateCmdVM);
            this.ViewModels.Add("FittingReadFromHost", readFromHostCmdVM);
            this.ViewModels.Add("FittingAutoREMWizard", autoREMWizardCmdVM);
            this.ViewModels.Add("FittingUseBC", useBcVM);
            this.ViewModels.Add("FittingUseUCL", useUCLVM);
            this.ViewModels.Add("FittingUseGainClamping", gainClampingVM);
        }

        private void BuildToolsViewModel()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;
            
            // Fitting_HeaderItem is also used for the target rules header entry, so both header
            // items run the same command.
            CommandViewModel toolsCmdVM = new CommandViewModel(ssMan.GetString("2962"), this._Commands.Fitting_HeaderItem);
            CommandViewModel toolsGainApdCmdVM = new CommandViewModel(ssMan.GetString("1985"), this._Commands.Navigate, NavigationIDs.GainAdjustMent);
            CommandViewModel toolsAdvFeaturesCmdVM = new CommandViewModel(ssMan.GetString("1986"), this._Commands.Navigate, NavigationIDs.Features);
            CommandViewModel toolsSatisfyCmdVM = new CommandViewModel(ssMan.GetString("7917"), this._Commands.Fitting_Satisfy, NavigationIDs.Satisfy);
            CommandViewModel toolsPhysicalPropsCmdVM = new CommandViewModel(ssMan.GetString("1987"), this._Commands.Navigate, NavigationIDs.PhysicalProperties);
            CommandViewModel toolsTalrelioGuideCmdVM = new CommandViewModel(ssMan.GetString("1988"), this._Commands.Navigate, NavigationIDs.TextBasedSolutions);
            CommandViewModel toolsDataLoggingCmdVM = new CommandViewModel(ssMan.GetString("1989"), this._Commands.Navigate, NavigationIDs.DataLogging);
            CommandViewModel toolsEvft2CmdVM = new CommandViewModel(ssMan.GetString("3734"), this._Commands.Navigate, NavigationIDs.EVFT2);
            CommandViewModel toolsBeepVcCmdVM = new CommandViewModel(ssMan.GetString("1992"), this._Commands.Navigate, NavigationIDs.BeepsAndVC);
            CommandViewModel tsgCmdVM = new CommandViewModel(ssMan.GetString("2968"), this._Commands.Navigate, NavigationIDs.TSG);

            this.ViewModels.Add("ToolsMenu", toolsCmdVM);
            this.ViewModels.Add("ToolsGainAdjustment", toolsGainApdCmdVM);
            this.ViewModels.Add("ToolsAdvancedFeatures", toolsAdvFeaturesCmdVM);
            this.ViewModels.Add("ToolsSatisfy", toolsSatisfyCmdVM);
            this.ViewModels.Add("ToolsPhysicalProperties", toolsPhysicalPropsCmdVM);
            this.ViewModels.Add("ToolsTalrelioGuide", toolsTalrelioGuideCmdVM);
            this.ViewModels.Add("ToolsDataLogging", toolsDataLoggingCmdVM);
            this.ViewModels.Add("ToolsEvft2", toolsEvft2CmdVM);
            this.ViewModels.Add("ToolsBeepVC", toolsBeepVcCmdVM);
            this.ViewModels.Add("ToolsTsg", tsgCmdVM);
        }

        private void BuildResetViewModel()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;	

            CommandViewModel initialFitCmdVM = new CommandViewModel(ssMan.GetString("2971"), this._Commands.Fitting_ResetToInitialFit);
            // This label uses the same string ID as the AutoREM wizard entry, so both items show
            // the same text.
            CommandViewModel autoRemResetCmdVM = new CommandViewModel(ssMan.GetString("6079"), this._Commands.Fitting_AutoRemReset);

            this.ViewModels.Add("ResetToInitialFit", initialFitCmdVM);
            this.ViewModels.Add("ResetAutoRem", autoRemResetCmdVM);
        }

        private void BuildTargetRulesViewModel()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;

            CommandViewModel cmdVM = new CommandViewModel(ssMan.GetString("2961"), this._Commands.Fitting_HeaderItem);
            this.ViewModels.Add("FittingTargetRulesHeader", cmdVM);

            // Takes the config manager as well as the commands and session, unlike the other
            // entries, which receive a label and a command.
            TargetRulesViewModel trTool = new TargetRulesViewModel(this._Commands, this._Session, this._ConfigMan);
            this.ViewModels.Add("FittingTargetRules", trTool);
        }

        private void BuildHelpMenuViewModels()
        {
            IStringServiceManager ssMan = this._ConfigMan.StrServiceManager;

            CommandViewModel cmdUserGuide = new CommandViewModel(ssMan.GetString("2977"), _Commands.Help_UserGuide);
            this.ViewModels.Add("UserGuide", cmdUserGuide);

            // Each Help visibility check hides its item only when the preference exists, is a
            // PreferenceBool and is false. A missing preference, or one of another type, shows the
            // item. For example, ShowCableGuideMenu set to false leaves no "CableGuide" key, while
            // no such preference at all adds it.
            PreferenceBool prefVisible = this._Session.FindPreference("ShowCableGuideMenu") as PreferenceBool;
            if (prefVisible == null || prefVisible.Value == true)
            {
                CommandViewModel cmdCableGuide = new CommandViewModel(ssMan.GetString("2978"), _Commands.Help_CableGuide);
                this.ViewModels.Add("CableGuide", cmdCableGuide);
            }

            CommandViewModel cmdFeatureDemos = new CommandViewModel(ssMan.GetString("8374"), _Commands.Help_FeatureDemos);
            this.ViewModels.Add("FeatureDemos", cmdFeatureDemos);

            // The same local is reused for each visibility preference and reassigned before each
            // check.
            prefVisible = this._Session.FindPreference("ShowBrandWebsiteMenu") as PreferenceBool;
            if (prefVisible == null || prefVisible.Value == true)
            {
                CommandViewModel cmdAbout = new CommandViewModel(ssMan.GetString("2979"), _Commands.Help_InternetAboutCyvezo);
                this.ViewModels.Add("AboutCyvezo", cmdAbout);
            }

            prefVisible = this._Session.FindPreference("ShoweCademyMenu") as PreferenceBool;
            if (prefVisible == null || prefVisible.Value == true)
            {
                CommandViewModel cmdeCademy = new CommandViewModel(ssMan.GetString("5938"), _Commands.Help_eCademy);
                this.ViewModels.Add("eCademy", cmdeCademy);
            }

            prefVisible = this._Session.FindPreference("ShoweCommerceMenu") as PreferenceBool;
            if (prefVisible == null || prefVisible.Value == true)
            {
                CommandViewModel cmdeCommerce = new CommandViewModel(ssMan.GetString("7734"), _Commands.Help_eCommerce);
                this.ViewModels.Add("eCommerce", cmdeCommerce);
            }

            CommandViewModel cmdAboutDSL = new CommandViewModel(ssMan.GetString("10313"), _Commands.Help_AboutDSL);
            this.ViewModels.Add("HelpAboutDSL", cmdAboutDSL);

            CommandViewModel cmdAboutTalrelio = new CommandViewModel(ssMan.GetString("3427"), _Commands.Help_AboutTalrelio);
            this.ViewModels.Add("AboutTalrelio", cmdAboutTalrelio);

            // Checked once, at construction. If the data service starts later, the entry does not
            // appear until a new instance of this class is built.
            if (DataServiceUtility.IsDataServiceInstalledAndStarted())
            {
                CommandViewModel cmdExperienceImprovement = new CommandViewModel(ssMan.GetString("8952"), _Commands.Help_ExperienceImprovement);
                this.ViewModels.Add("ExperienceImprovement", cmdExperienceImprovement);
            }
        }

        /// <summary>
        /// A second call does nothing, because the first call sets ViewModels to null and the null
        /// check then skips the body.
        /// </summary>
        public void Dispose()
        {
            if(this.ViewModels != null)
            {
                foreach(var vm in this.ViewModels.Values)
                {
                    // Only entries that implement IDisposable are disposed; the others are dropped
                    // with the dictionary.
                    if (vm is IDisposable)
                        ((IDisposable)vm).Dispose();
                }

                // The dictionary is cleared before the property is set to null, so any caller
                // still holding the dictionary sees it empty rather than holding disposed entries.
                this.ViewModels.Clear();
                this.ViewModels = null;
            }            
        }
    }

    /// <summary>
    /// A Fitting-menu command entry that also exposes whether binaural correction is available. It
    /// keeps that flag current by listening to the session and the framework controller, so Dispose
    /// must be called to remove those subscriptions.
    /// </summary>
    public class BinauralCorrectionViewModel : CommandViewModel
    {
        #region Members
        private readonly ISession _Session;
        private readonly IFrameWorkController _FrameWorkController;
        /// <summary>
        /// The backing field starts false and is updated only through the property, so each change
        /// raises PropertyChanged.
        /// </summary>
        private bool _IsBinauralCorrectionAvailable;
        #endregion

        #region Properties

        /// <summary>
        /// Is the Binaural Correction option available to user for the current target rule
        /// </summary>
        public bool IsBinauralCorrectionAvailable {
            get {
                return _IsBinauralCorrectionAvailable;
            }
            set {
                // Raises PropertyChanged on every set, even when the value is unchanged, so a
                // binding is notified each time UpdateIsEnabled runs.
                _IsBinauralCorrectionAvailable = value;
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IsBinauralCorrectionAvailable"));
            }
        }
        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="session">Domain Model</param>
        public BinauralCorrectionViewModel(ObjectName name, System.Windows.Input.ICommand command, ISession session, IFrameWorkController frameWorkController)
            : base(name, command)
        {
            // Only the session is checked here; the framework controller is dereferenced two lines
            // below when the handler is attached.
            if(session == null)
            {
                throw new ArgumentNullException("You must provide a valid Session instance to use this class.");
            }
            _Session = session;
            _FrameWorkController = frameWorkController;

            // The event sources keep a reference to this instance through these handlers until
            // Dispose detaches them.
            _Session.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Session_PropertyChanged);
            _FrameWorkController.InitialFitCompletedHandler += new FuseWorkerCompletedEventHandler(FrameWorkController_InitialFitCompletedHandler);
            // Starts unavailable. The flag becomes true only after a relevant session property
            // changes or an initial fit completes and the rule manager then allows binaural
            // correction.
            IsBinauralCorrectionAvailable = false;
        }

        private void Session_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to the target rule or to either active product triggers a recheck;
            // other session property changes are ignored.
            if(e.PropertyName.Equals("TargetRule") || e.PropertyName.Equals("ActiveProductLeft") || e.PropertyName.Equals("ActiveProductRight"))
            {
                UpdateIsEnabled();
            }
        }

        private void FrameWorkController_InitialFitCompletedHandler(object sender, FuseWorkerCompletedEventArgs e)
        {
            UpdateIsEnabled();
        }

        private void UpdateIsEnabled()
        {
            // Availability depends only on the session's current target rule as judged by the
            // session's fitting rule manager; the two branches just copy that boolean result into
            // the property.
            if (_Session.FittingRuleManager.CanApplyBinauralCorrection(_Session.TargetRule))
            {
                IsBinauralCorrectionAvailable = true;
            }
            else
            {
                IsBinauralCorrectionAvailable = false;
            }
        }

        /// <summary>
        /// Unsubscribes from session and framework controller events
        /// </summary>
        public void Dispose()
        {
            // Detaches the same two handlers the constructor attached, so the session and
            // framework controller no longer keep this instance alive or call into it.
            _Session.PropertyChanged -= Session_PropertyChanged;
            _FrameWorkController.InitialFitCompletedHandler -= FrameWorkController_InitialFitCompletedHandler;
        }
        #endregion
    }
}
