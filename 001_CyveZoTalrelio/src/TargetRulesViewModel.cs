using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Provides a view model (i.e. -- a data wrapper) class that a view (in Talrelio's case --
    /// a XAML-derived WPF UI) can use so that Views don't have to "know" about PreferenceEnums
    /// or how related Domain Services Commands and internal framework data should be rendered
    /// in the UI.  Commonly provided functionality includes:
    /// - Exposing related DomainService Commands
    /// - Merging data "presentable" in a UI (i.e. -- exposing a strongly typed code-based object as a string)
    /// - Exposing methods that are significant for a given UI section
    /// 
    /// See the Passive View Supervising Controller MVP pattern for more details.
    /// </summary>
	public class TargetRulesViewModel : INotifyPropertyChanged
    {
        private MenuCommands _Commands;
        private ISession _Session;
        private IConfigMan _ConfigMan;
        private ObservableCollection<CommandViewModel> _TargetRules = new ObservableCollection<CommandViewModel>();
        private ObservableCollection<CommandViewModel> _LowerMenu = new ObservableCollection<CommandViewModel>();
        
        /// <summary>
		/// Constructor for the TargetRulesViewModel
		/// </summary>
		/// <param name="menuCommands">A reference to the Domain Service's Command Manager</param>
		/// <param name="session">A reference to the Current Domain Service Session</param>
		/// <param name="configMan">A reference to the configuration manager</param>
		public TargetRulesViewModel(MenuCommands menuCommands, ISession session, IConfigMan configMan)
        {
            if (menuCommands == null)
            {
                throw new System.ArgumentNullException("You must provide a valid MenuCommands instance to use this class.");
            }
            if (session == null)
            {
                throw new System.ArgumentNullException("You must provide a valid Session instance to use this class.");
            }
            if (configMan == null)
            {
                throw new System.ArgumentNullException("You must provide a valid ConfigMan instance to use this class.");
            }

            _Commands = menuCommands;
            _Session = session;
            _ConfigMan = configMan;

            UpdateViewModel();
            _Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
        }

        /// <summary>
        /// The ObservableCollection including CommandViewModels for the "TargetRule" Preference
        /// </summary>
        public ObservableCollection<CommandViewModel> TargetRules
        {
            get
            {
                return _TargetRules;
            }
            private set
            {
                _TargetRules = value;
                this.OnPropertyChanged(_TargetRulesEventArgs);
            }
        }

        /// <summary>
        /// The ObservableCollection including the CommandViewModels shown below the target rules
        /// </summary>
        public ObservableCollection<CommandViewModel> LowerMenu
        {
            get
            {
                return _LowerMenu;
            }
            private set
            {
                _LowerMenu = value;
                this.OnPropertyChanged(_LowerMenuEventArgs);
            }
        }

        /// <summary>
        /// Performs the bulk of the updating work to the this View's Model
        /// </summary>
        private void UpdateViewModel()
        {
            // The old entries are disposed before being dropped, because the whole menu is rebuilt
            // on each update.
            foreach (CommandViewModel cvm in TargetRules)
            {
                cvm.Dispose();
            }
            foreach (CommandViewModel cvm in LowerMenu)
            {
                cvm.Dispose();
            }

            // Standard rules come first and custom rules after them. SetCurrentRule runs last so
            // it can see every rule already listed.
            TargetRules.Clear();
            LowerMenu.Clear();
            GetStandardRules();
            GetCustomRules();

            IStringServiceManager stringServiceMgr = _ConfigMan.StrServiceManager;

            // The two lower entries carry no preference or value. They are plain commands, not
            // rule choices.
            CommandViewModel custom = new CommandViewModel(stringServiceMgr.GetString(LocalStrings.CustomTargetRules), _Commands.Fitting_CustomTargetRule, null, null);
            // After the custom rule command runs, the whole menu is rebuilt so added or changed
            // custom rules show up.
            custom.CommandCallback = new System.Action(UpdateViewModel);
            CommandViewModel ruleParams = new CommandViewModel(stringServiceMgr.GetString(LocalStrings.RuleParams),_Commands.Fitting_ShowTargetRuleParams, null, null);

            LowerMenu.Add(custom);
            LowerMenu.Add(ruleParams);

            SetCurrentRule();
        }
        
        private void GetStandardRules()
        {
            List<RulePreferenceValue> stdRules = _Session.FittingRuleManager.StandardRules;

            PreferenceBool showPedFit = _Session.FindPreference("ShowPediatricFittingRules") as PreferenceBool;

            // Pediatric rules are hidden only when the preference exists and is false. If the
            // preference is missing, they are shown.
            if (showPedFit != null && showPedFit.Value == false)
            {
                // Find returns null when the rule is absent, and Remove(null) then removes nothing
                // and does not throw.
                stdRules.Remove(stdRules.Find(p => p.Type == FittingRuleTypes.DSLV5_Pediatric));
                stdRules.Remove(stdRules.Find(p => p.Type == FittingRuleTypes.NAL_NL2_Pediatric));
            }

            foreach (RulePreferenceValue rpv in stdRules)
            {
                // Standard rules use localized names, while custom rules use their own names.
                ObjectName header = this.GetString(rpv);
                ICommand setPreferenceCommand = _Commands.Fitting_SetTargetRule;
                CommandViewModel stim = new CommandViewModel(header, setPreferenceCommand, null, rpv);
                // After a rule is chosen, the check marks are recomputed from the session's target
                // rule.
                stim.CommandCallback = new System.Action(this.SetCurrentRule);
                stim.IsCheckable = true;
                TargetRules.Add(stim);
            }
        }

        private void GetCustomRules()
        {
            foreach (RulePreferenceValue rpv in _Session.FittingRuleManager.CustomRules)
            {
                ObjectName header = rpv.Name;
                ICommand setPreferenceCommand = _Commands.Fitting_SetTargetRule;
                CommandViewModel stim = new CommandViewModel(header, setPreferenceCommand, null, rpv);
                stim.CommandCallback = new System.Action(this.SetCurrentRule);
                stim.IsCheckable = true;
                TargetRules.Add(stim);
            }
        }

        /// <summary>
        /// Marks the entry whose ID matches the session's target rule. This requires a current
        /// target rule, since its ID is read for every entry.
        /// </summary>
        private void SetCurrentRule()
        {
            RulePreferenceValue curTR = _Session.TargetRule;
            bool found = false;
            foreach (CommandViewModel cm in TargetRules)
            {
				cm.IsSelected = (cm.PreferenceValue.ID == curTR.ID);
                if (cm.IsSelected)
				{
					found = true;
				}
            }
			// if the current rule is not in the list, add it as the selected entry.
			if (!found)
			{
				ObjectName header = curTR.Name;
				ICommand setPreferenceCommand = _Commands.Fitting_SetTargetRule;
				CommandViewModel stim = new CommandViewModel(header, setPreferenceCommand, null, curTR);
				stim.CommandCallback = new System.Action(this.SetCurrentRule);
				stim.IsCheckable = true;
                stim.IsSelected = true;
				TargetRules.Add(stim);
			}

		}

        /// <summary>
        /// Gives localized names for the known standard rule types. Any other type, NAL_NL2_Pediatric
        /// included, shows the rule's own name.
        /// </summary>
        private ObjectName GetString(RulePreferenceValue rpv)
        {
            ObjectName val = null;

            IStringServiceManager stringServiceMgr = _ConfigMan.StrServiceManager;

            switch (rpv.Type)
            {
                case FittingRuleTypes.AudioPlus:
                    val = stringServiceMgr.GetString(LocalStrings.AudioPlus);
                    break;
                case FittingRuleTypes.DSL:
                    val = stringServiceMgr.GetString(LocalStrings.DSL);
                    break;
                case FittingRuleTypes.NAL:
                    val = stringServiceMgr.GetString(LocalStrings.NAL);
                    break;
                case FittingRuleTypes.NAL_RP:
                    val = stringServiceMgr.GetString(LocalStrings.NAL_RP);
                    break;
                case FittingRuleTypes.DSLV5_Pediatric:
                    // New DSL for pediatrics and adult PEDs.
                    val = stringServiceMgr.GetString(LocalStrings.DSL5_PED);
                    break;
                case FittingRuleTypes.DSLV5_Adult:
                    // New DSL for pediatrics and adult PEDs.
                    val = stringServiceMgr.GetString(LocalStrings.DSL5_ADULT);
                    break;
                default:
					// Rules we don't know about are shown by their own name
					// so they can still be seen in the UI.
                    val = rpv.Name;
                    break;
            }

            return val;
        }

        /// <summary>
        /// Event handler for all caught Session events
        /// </summary>
        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A rule change only moves the check mark. The list is rebuilt only through the custom
            // rule command's callback.
            if (e.PropertyName == "TargetRule")
            {
                SetCurrentRule();
            }
        }

        #region Private Domain Service Strings class

        /// <summary>
        /// Private carrier class for Domain String Services objects
        /// </summary>
        private static class LocalStrings
        {
            public const string AudioPlus = "2981";
            public const string DSL = "836";
            public const string NAL = "2983";
            public const string NAL_RP = "2984";

            public const string DSL5_PED = "6299";
            public const string DSL5_ADULT = "6409";

            public const string CustomTargetRules = "2985";
            public const string RuleParams = "6683";
        }

        #endregion

        #region INotifyPropertyChanged Interface Implementation

        private static readonly PropertyChangedEventArgs _TargetRulesEventArgs =
            new PropertyChangedEventArgs("TargetRules");

        private static readonly PropertyChangedEventArgs _LowerMenuEventArgs =
            new PropertyChangedEventArgs("LowerMenu");

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default handler for the INotifyPropertyChanged Interface implementation.
        /// </summary>
        /// <param name="eventArgs"></param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, eventArgs);
            }
        }

        #endregion
    }
}
