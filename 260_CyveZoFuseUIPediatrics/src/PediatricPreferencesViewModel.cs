/*
 * Backs the pediatric preferences view by loading one defaults object per age group (Baby, School,
 * Teen) from the session and exposing them and the selected fitting mode for binding. It also runs
 * Save, Apply and Cancel commands that persist, keep or roll back the edits. The selected mode is
 * held both as a ClientFittingMode and as the matching PreferenceValue from the session's
 * "ClientFittingMode" enum preference. Each of those two setters re-derives the other, along with
 * the title and CurrentAgeGroupDefaults, so the pair stays in step. Constructors must run
 * InitializeViewModel before assigning the mode, because the lookups and the frequent-environment
 * rows read the three defaults it loads. Window height follows the expanded flag and the
 * large-template flag, and strings come from design-time tuples or run-time string IDs depending
 * on design mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainFeatures;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace CyveZo.Fuse.UI.Pediatrics
{
    /// <summary>
    /// VM for the UserControl and its inner UserControl. This VM and every VM accessible from this VM are the
    /// sources for every binding used in the UserControls.
    /// </summary>
    public class PediatricPreferencesViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// The fitting session
        /// </summary>
        private readonly ISession          _Session;
        /// <summary>
        /// Kept from the constructor; the session-only constructor passes null both here and to the
        /// base class.
        /// </summary>
        private readonly IStringServiceManager _StringService;

        /// <summary>
        /// AgeGroupDefaults for Baby Active Mode
        /// </summary>
        private AgeGroupDefaults       _BabyAgeGroupDefaults;

        /// <summary>
        /// AgeGroupDefaults for School Active Mode
        /// </summary>
        private AgeGroupDefaults       _SchoolAgeGroupDefaults;


        /// <summary>
        /// AgeGroupDefaults for Teen Active Mode
        /// </summary>
        private AgeGroupDefaults       _TeenAgeGroupDefaults;

        /// <summary>
        /// flag to check for large template
        /// </summary>
        private bool _IsLargeTemplate;

        /// <summary>
        /// Value for DefaultShowRecommendationOnStartUp preference
        /// </summary>
        private bool _DefaultShowRecommendationOnStartUp;

        /// <summary>
        /// AgeGroupDefaults for the active mode
        /// </summary>
        private AgeGroupDefaults       _CurrentAgeGroupDefaults;

        /// <summary>
        /// The selected user's fitting mode
        /// </summary>
        private ClientFittingMode          _CurrentClientFittingMode;

        /// <summary>
        /// The Value for preference 'ClientFittingMode'
        /// </summary>
        private PreferenceValue            _CurrentClientFittingModeValue;

        /// <summary>
        /// Flag to know whether the User Interface should be in edit mode
        /// </summary>
        private bool                       _IsReadOnly;

        /// <summary>
        /// Flag to determine whether the controls are expanded or not
        /// </summary>
        private bool                       _IsExpanded;

        /// <summary>
        /// Height of the window
        /// </summary>
        private double _WindowHeight;

        /// <summary>
        /// Minimum height of the window
        /// </summary>
        private double _WindowMinHeight;

        /// <summary>
        /// Flag to determine Whether to Show Recommendation On StartUp
        /// </summary>
        private bool _ShowRecommendationOnStartUp;

        /// <summary>
        /// Flag to determine Whether Reset to initial Fit is selected or not
        /// </summary>
        private bool _IsResetToInitialFit;

        /// <summary>
        /// The Title that appears in Pediatric Preferences "LocalPrefs" control 
        /// </summary>
        private ObjectName _Title;

        #endregion  // Members




        #region Commands

        /// <summary>
        /// Save is enabled through CanExecuteSavePreferences; Cancel and Apply have no can-execute
        /// check. Each handler closes the window only when the command parameter is a Window.
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand ApplyCommand { get; private set; }

        #endregion

        /// <summary>
        /// Set to true by CancelPreferences; nothing in this class sets it back to false.
        /// IsOkayToClose asks for confirmation only while it is true.
        /// </summary>
        public Boolean IsCancel { get; private set; }
        /// <summary>
        /// Tells the caller how the window was closed. Save and Apply set it true, and a windowed
        /// Cancel sets it false. Save sets it true before its DAI check, so it stays true even when
        /// that check refuses the save.
        /// </summary>
        public Boolean IsModifiedClose { get; private set; }


        /// <summary>
        /// Stored as passed to the constructor and may be null; it is assigned after the mode so
        /// the mode setters never see it.
        /// </summary>
        public ControlTemplate SinglePreferenceTemplate { get; private set; }

        /// <summary>
        /// Set true every time the Save command runs, even without a window parameter, and reset to
        /// false by InitializeDefaults during construction.
        /// </summary>
        public Boolean IsSaveRequested { get; set; }

        public List<PreferenceValue> ClientFittingModeValues
        {
            get
            {
                // Looks the preference up on every read, so each call reflects the session's
                // current list. Returns null when the preference is missing or is not a
                // PreferenceEnum, and the mode helpers then skip their lookups.
                var preference = _Session.FindPreference("ClientFittingMode") as PreferenceEnum;

                if (preference != null)
                {
                    return preference.Values;
                }

                return null;
            }            
        }

        #region Reflected Properties

        /// <summary>
        /// Current set of preferences based on the current fitting mode
        /// </summary>
        public AgeGroupDefaults CurrentAgeGroupDefaults
        {
            get
            {
                return _CurrentAgeGroupDefaults;
            }
            set
            {
                _CurrentAgeGroupDefaults = value;
                // Only this property is announced; CurrentProgramOptions and ProgramNames, which
                // may read this field, raise no change notice of their own.
                OnPropertyChanged(_IsCurrentAgeGroupDefaultsChangedArgs);
            }
        }

      
        public ClientFittingMode   CurrentClientFittingMode
        {
            get
            {
                return _CurrentClientFittingMode;
            }
            set
            {
                // Order matters. The title follows the new mode first, then the matching
                // PreferenceValue and the age group defaults are looked up by the mode's name, and
                // then the mode is re-parsed from that value. When the session has no
                // ClientFittingMode list, the lookup is skipped and the parse uses whatever value
                // was stored before. Both mode properties are announced because either may have
                // changed.
                _CurrentClientFittingMode = value;
                UpdateTitle();
                UpdateCurrentClientFittingModeValue();
                UpdateCurrentClientFittingMode();
                OnPropertyChanged(_IsCurrentClientFittingModeChangedArgs);
                OnPropertyChanged(_IsCurrentClientFittingModeValueChangedArgs);
            }
        }

        public PreferenceValue CurrentClientFittingModeValue
        {
            get
            {
                return _CurrentClientFittingModeValue;
            }
            set
            {
                // Here the parse runs first. The mode is taken from the value's ID, so an ID of
                // "Teen" gives ClientFittingMode.Teen. The stored value is then replaced by the
                // list entry whose ID equals that mode's name. A null value, or an ID that does
                // not parse, leaves the mode as it was, and the value is swapped for the old
                // mode's entry. Adult collapses the expanded section.
                _CurrentClientFittingModeValue = value;
                UpdateCurrentClientFittingMode();
                UpdateCurrentClientFittingModeValue();
                UpdateIsExpanded();
                OnPropertyChanged(_IsCurrentClientFittingModeChangedArgs);
                OnPropertyChanged(_IsCurrentClientFittingModeValueChangedArgs);
            }
        }

        /// <summary>
        /// Flag to know whether the User Interface should be in edit mode
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }
            set
            {
                // CanExecuteSavePreferences reads this flag, so setting it true disables Save the
                // next time the command queries its predicate.
                _IsReadOnly = value;
                OnPropertyChanged(_IsReadOnlyChangedArgs);
            }
        }

        /// <summary>
        /// Flag to determine whether the controls are expanded or not
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                // Every change recomputes both window heights before the flag's own notice, so the
                // bound heights and the flag change together.
                _IsExpanded = value;
                UpdateWindowHeight();
                OnPropertyChanged(_IsExpandedChangedArgs);
            }
        }

        /// <summary>
        /// Height of the window
        /// </summary>
        public double WindowHeight
        {
            get
            {
                return _WindowHeight;
            }
            set
            {
                _WindowHeight = value;
                OnPropertyChanged(_WindowHeightChangedArgs);
            }
        }

        /// <summary>
        /// Minimum height of the window
        /// </summary>
        public double WindowMinHeight
        {
            get
            {
                return _WindowMinHeight;
            }
            set
            {
                _WindowMinHeight = value;
                OnPropertyChanged(_WindowMinHeightChangedArgs);
            }
        }

        /// <summary>
        /// Flag to determine Whether to Show Recommendation On StartUp
        /// </summary>
        public bool ShowRecommendationOnStartUp
        {
            get
            {
                return _ShowRecommendationOnStartUp;
            }
            set
            {
                // Compared with _DefaultShowRecommendationOnStartUp, the value read at load time.
                // The comparison decides whether Save is enabled and whether SavePreferences
                // writes the preference back.
                _ShowRecommendationOnStartUp = value;
                OnPropertyChanged(_ShowRecommendationChangedArgs);
            }
        }

        /// <summary>
        /// Flag to determine Whether Reset to initial Fit is selected or not
        /// </summary>
        public bool IsResetToInitialFit
        {
            get
            {
                return _IsResetToInitialFit;
            }
            set
            {
                _IsResetToInitialFit = value;
                OnPropertyChanged(_IsResetToInitialFitChangedArgs);
            }
        }

        /// <summary>
        /// The Title that appears in Pediatric Preferences "LocalPrefs" control 
        /// </summary>
        public ObjectName Title
        {
            get
            {
                return _Title;
            }
            set
            {
                // Written by UpdateTitle whenever the mode changes; in design mode it holds the
                // fixed design-time ObjectName instead of a resolved string.
                _Title = value;
                OnPropertyChanged(_TitleChangedArgs);
            }
        }

        /// <summary>
        /// Collection of Frequent Environments for Current Client Fitting Mode
        /// </summary>
        public ObservableCollection<Dictionary<string, Environment>> FrequentEnvironments { get; set; }
  
        /// <summary>
        /// These three properties read straight through to the defaults loaded in
        /// InitializeDefaults, so those objects must be non-null. The setters replace TargetRule on
        /// the shared defaults object and raise no change notice.
        /// </summary>
        public PreferenceEnum BabyFittingRules
        {
            get
            {
                return _BabyAgeGroupDefaults.TargetRule;
            }
            set
            {
                _BabyAgeGroupDefaults.TargetRule = value;

            }
        }

        public PreferenceEnum SchoolFittingRules
        {
            get
            {
                return _SchoolAgeGroupDefaults.TargetRule;
            }
            set
            {
                _SchoolAgeGroupDefaults.TargetRule = value;
            }
        }

        public PreferenceEnum TeenFittingRules
        {
            get
            {
                return _TeenAgeGroupDefaults.TargetRule;
            }
            set
            {
                _TeenAgeGroupDefaults.TargetRule = value;
            }
        }

        /// <summary>
        /// Program Names
        /// </summary>
        public ObservableCollection<ObjectName> ProgramNames
        {
            get
            {
                // When all three groups are loaded, the Baby list serves as the shared set of
                // names. Only when one of them is missing does it fall back to the current mode's
                // defaults, and it returns null if those are missing too.
                if (_BabyAgeGroupDefaults != null && _SchoolAgeGroupDefaults != null && _TeenAgeGroupDefaults != null)
                {
                    return _BabyAgeGroupDefaults.ProgramNames;
                }
                else if (CurrentAgeGroupDefaults != null)
                {
                    return CurrentAgeGroupDefaults.ProgramNames;
                }
                return null;
            }
        }

        /// <summary>
        /// Current Program Options
        /// </summary>
        public List<PreferenceEnum> CurrentProgramOptions
        {
            get
            {
                // Requires CurrentAgeGroupDefaults to be set, which happens in
                // UpdateCurrentClientFittingModeValue only when the session has a
                // ClientFittingMode list.
                return _CurrentAgeGroupDefaults.ProgramPreferences;
            }
        }


        /// <summary>
        /// Baby Program Options
        /// </summary>
        public List<PreferenceEnum>    BabyProgramOptions
        {
            // Like the other per-group lists below, this dereferences the group's defaults object
            // with no null check, relying on InitializeDefaults having loaded all three.
            get
            {
                return _BabyAgeGroupDefaults.ProgramPreferences;
            }
        }

        /// <summary>
        /// School Program Options
        /// </summary>
        public List<PreferenceEnum>    SchoolProgramOptions
        {
            get
            {
                return _SchoolAgeGroupDefaults.ProgramPreferences;
            }
        }


        /// <summary>
        /// Teen Program Options
        /// </summary>
        public List<PreferenceEnum>    TeenProgramOptions
        {
            get
            {
                return _TeenAgeGroupDefaults.ProgramPreferences;
            }
        }

        /// <summary>
        /// Baby Frequent Environments
        /// </summary>
        public List<Environment> BabyFrequentEnvironments
        {
            get
            {
                return _BabyAgeGroupDefaults.FrequentEnvironments;
            }
        }

        /// <summary>
        /// School Frequent Environments
        /// </summary>
        public List<Environment> SchoolFrequentEnvironments
        {
            get
            {
                return _SchoolAgeGroupDefaults.FrequentEnvironments;
            }
        }

        /// <summary>
        /// Teen Frequent Environments
        /// </summary>
        public List<Environment> TeenFrequentEnvironments
        {
            get
            {
                return _TeenAgeGroupDefaults.FrequentEnvironments;
            }
        }


        /// <summary>
        /// Baby Binaural HA Values
        /// </summary>
        public List<PreferenceBool>    BabyHearingInstrumentValues
        {
            get
            {
                return _BabyAgeGroupDefaults.HearingInstrumentOptions;
            }
        }

        /// <summary>
        /// School Binaural HA Values
        /// </summary>
        public List<PreferenceBool>    SchoolHearingInstrumentValues
        {
            get
            {
                return _SchoolAgeGroupDefaults.HearingInstrumentOptions;
            }
        }


        /// <summary>
        /// Teen Binaural HA Values
        /// </summary>
        public List<PreferenceBool>    TeenHearingInstrumentValues
        {
            get
            {
                return _TeenAgeGroupDefaults.HearingInstrumentOptions;
            }
        }

        #endregion // Reflected Properties


        #region Construction

        /// <summary>
        /// Adult-mode convenience constructor; it chains to the mode-based constructor and then
        /// assigns IsReadOnly false, which raises that property's change notice.
        /// </summary>
        public PediatricPreferencesViewModel(ISession session, IStringServiceManager strService)
            : this(session, strService, CyveZo.Fuse.Common.ClientFittingMode.Adult)
        {
            this.IsReadOnly = false;
        }

        /// <summary>
        /// Same as the Adult-mode constructor, but without a string service, so the base class and
        /// _StringService receive null.
        /// </summary>
        public PediatricPreferencesViewModel(ISession session)
            : this(session, null, CyveZo.Fuse.Common.ClientFittingMode.Adult)
        {          
        }

        /// <summary>
        /// Builds the view model from a PreferenceValue rather than a mode; the value goes through
        /// the CurrentClientFittingModeValue setter, which derives the mode from the value's ID.
        /// </summary>
        public PediatricPreferencesViewModel(ISession session, IStringServiceManager stringService, PreferenceValue clientFittingModeValue, ControlTemplate template = null, bool isLargeTemplate = false)
            : base(stringService)
        {

            if (session == null)
            {
                // ArgumentNullException's single-string constructor treats its argument as the
                // parameter name, so this text ends up in ParamName.
                throw new ArgumentNullException("You must provide a valid ISession instance.");
            }

            _Session = session;
            _StringService = stringService;

            // Design mode registers the tuple-based DesignTimeStringIDs with the base class, and
            // run time registers the numeric RunTimeStringIDs.
            if (base.IsInDesignMode == true)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            // Must precede the mode assignment because it creates the commands and loads the three
            // age group defaults. It also builds the frequent environment rows, which read those
            // defaults.
            InitializeViewModel();
            // Set before the mode so that, if the setter collapses IsExpanded, UpdateWindowHeight
            // already sizes for the correct template.
            _IsLargeTemplate = isLargeTemplate;
            this.CurrentClientFittingModeValue = clientFittingModeValue;
            this.SinglePreferenceTemplate = template;
            // Sets the heights even when the setter left IsExpanded alone, as it does for any
            // non-Adult mode.
            UpdateWindowHeight();
        }

        /// <summary>
        /// Creates the VM for the given fitting mode
        /// </summary>
        /// <param name="session"></param>
        public PediatricPreferencesViewModel(ISession session, IStringServiceManager stringService, ClientFittingMode currentFittingMode, ControlTemplate template = null, bool isLargeTemplate = false)
            : base(stringService)
        {

            if (session == null)
            {
                throw new ArgumentNullException("You must provide a valid ISession instance.");
            }

            // Same setup as the value-based constructor; only the way the mode is assigned below
            // differs.
            _Session = session;
            _StringService = stringService;

            if (base.IsInDesignMode == true)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }

            InitializeViewModel();
            _IsLargeTemplate = isLargeTemplate;
            _IsLargeTemplate = isLargeTemplate;
            // The setter looks the value up from the session list by the mode's name, and the
            // parse step then derives the same mode from it.
            this.CurrentClientFittingMode = currentFittingMode;
            this.SinglePreferenceTemplate = template;
            // The CurrentClientFittingMode setter never calls UpdateIsExpanded, so with this
            // constructor this call is what first sets the window heights.
            UpdateWindowHeight();
        }


        private void InitializeDesignFields()
        {
            base.AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            base.AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Creates the commands and populates this VM's fields from the session
        /// </summary>
        private void InitializeViewModel()
        {
            // Commands come first; InitializeFrequentEnvironments must follow InitializeDefaults
            // because it reads the three defaults that call loads.
            CreateCommands();
            InitializeDefaults();
            InitializeFrequentEnvironments();


        }

        /// <summary>
        /// Initialize defaults for Different Age Groups
        /// </summary>
        private void InitializeDefaults()
        {
            // One defaults object per age group, fetched from the session's pediatric preferences.
            // The group getters, IsModified, the DAI check, Save's can-execute and Cancel all work
            // on these same instances.
            _BabyAgeGroupDefaults = _Session.PediatricsPreferences.GetAgeGroupDefaults(ClientFittingMode.Baby);
            _SchoolAgeGroupDefaults = _Session.PediatricsPreferences.GetAgeGroupDefaults(ClientFittingMode.School);
            _TeenAgeGroupDefaults = _Session.PediatricsPreferences.GetAgeGroupDefaults(ClientFittingMode.Teen);

            // If the preference is missing or not a PreferenceBool, both flags stay false. Save
            // then treats the setting as changed only once the user turns it on.
            var showRecommendationPreference = _Session.FindPreference("RecommendPediatricFitting") as PreferenceBool;

            if (showRecommendationPreference != null)
            {
                _ShowRecommendationOnStartUp = showRecommendationPreference.Value;
                // This copy is the load-time baseline that CanExecuteSavePreferences and
                // SavePreferences compare the live flag against.
                _DefaultShowRecommendationOnStartUp = showRecommendationPreference.Value;
            }

            IsSaveRequested = false;
        }

        /// <summary>
        /// Create commands for the VM
        /// </summary>
        private void CreateCommands()
        {
            // The command evaluates the predicate itself, so Save is disabled while the view is
            // read-only or nothing differs from the loaded state.
            SaveCommand = new DelegateCommand(c => SavePreferences(c), c => CanExecuteSavePreferences());
            CancelCommand = new DelegateCommand(c => CancelPreferences(c));
            ApplyCommand = new DelegateCommand(c => ApplyPreferences(c));
        }


        /// <summary>
        /// Gets an environment from the age group's frequent environments
        /// </summary>
        /// <param name="fittingMode">ClientFittingMode enum</param>
        /// <param name="environmentCommon">A common instance of environments in the unique frequent environments</param>
        /// <returns>The matching environment of the fittingMode, or a dummy environment if none is found</returns>
        private Environment GetEnvironmentFromFrequentEnvironmentsForAgeGroup(ClientFittingMode fittingMode, Environment environmentCommon)
        {
            // Example: for School and a common environment with ID 7, it returns School's entry
            // with ID 7 if School has one. Otherwise it returns a names-only copy of the common
            // environment, so that row still has a School cell.
            Environment environment = null;

            List<Environment> ageGroupFreqEnvironments = null;
            switch (fittingMode)
            {
                case ClientFittingMode.Baby:
                    if (_BabyAgeGroupDefaults != null)
                    {
                        ageGroupFreqEnvironments = _BabyAgeGroupDefaults.FrequentEnvironments;
                    }
                    break;
                case ClientFittingMode.School:
                    if (_SchoolAgeGroupDefaults != null)
                    {
                        ageGroupFreqEnvironments = _SchoolAgeGroupDefaults.FrequentEnvironments;
                    }
                    break;
                case ClientFittingMode.Teen:
                    if (_TeenAgeGroupDefaults != null)
                    {
                        ageGroupFreqEnvironments = _TeenAgeGroupDefaults.FrequentEnvironments;
                    }
                    break;
                default:
                    // Modes other than the three age groups are served only when they are the
                    // current mode, from CurrentAgeGroupDefaults; otherwise the list stays null
                    // and a dummy is returned.
                    if (CurrentClientFittingMode == fittingMode && CurrentAgeGroupDefaults != null)
                    {
                        ageGroupFreqEnvironments = CurrentAgeGroupDefaults.FrequentEnvironments;
                    }
                    break;
            }

            if (ageGroupFreqEnvironments != null)
            {
                // Entries are matched by ID, not by position, so groups whose lists are in
                // different orders or lengths still line up row by row.
                environment = ageGroupFreqEnvironments.Find(ev => ev.ID == environmentCommon.ID);
            }

            // When environmentCommon is null, CreateDummyEnvironment returns null as well.
            if (environment == null)
            {
                environment = CreateDummyEnvironment(environmentCommon);
            }

            return environment;
        }

        /// <summary>
        /// Generate the list of Frequent Environments
        /// </summary>
        private void InitializeFrequentEnvironments()
        {
            this.FrequentEnvironments = new ObservableCollection<Dictionary<string, Environment>>();

            List<Environment> uniqueEnvironments = new List<Environment>();
            int environmentCount = 0;
            // The longest of the three lists becomes the row template. A later group replaces it
            // only with a strictly larger count, so ties go to Baby, then School; counts of 3, 5
            // and 5 pick School's list. If all three are empty, no rows are added. All three
            // defaults and their lists must be non-null here.
            if (environmentCount < _BabyAgeGroupDefaults.FrequentEnvironments.Count)
            {
                environmentCount = _BabyAgeGroupDefaults.FrequentEnvironments.Count;
                uniqueEnvironments = _BabyAgeGroupDefaults.FrequentEnvironments;
            }
            if (environmentCount < _SchoolAgeGroupDefaults.FrequentEnvironments.Count)
            {
                environmentCount = _SchoolAgeGroupDefaults.FrequentEnvironments.Count;
                uniqueEnvironments = _SchoolAgeGroupDefaults.FrequentEnvironments;
            }
            if (environmentCount < _TeenAgeGroupDefaults.FrequentEnvironments.Count)
            {
                environmentCount = _TeenAgeGroupDefaults.FrequentEnvironments.Count;
                uniqueEnvironments = _TeenAgeGroupDefaults.FrequentEnvironments;
            }

            //Adds to the list of FrequentEnvironments
            foreach (var env in uniqueEnvironments)   //go over every environment in the uniqueEnvironments (common instance of env)
            {

                // Each row maps the mode name ("Baby", "School", "Teen", from the enum's ToString)
                // to that group's environment for the same ID, so the view can bind one column per
                // group by key.
                Dictionary<string, Environment> environments = new Dictionary<string, Environment>();

                environments.Add(ClientFittingMode.Baby.ToString(), GetEnvironmentFromFrequentEnvironmentsForAgeGroup(ClientFittingMode.Baby, env));
                environments.Add(ClientFittingMode.School.ToString(), GetEnvironmentFromFrequentEnvironmentsForAgeGroup(ClientFittingMode.School, env));
                environments.Add(ClientFittingMode.Teen.ToString(), GetEnvironmentFromFrequentEnvironmentsForAgeGroup(ClientFittingMode.Teen, env));

                this.FrequentEnvironments.Add(environments);
            }
        }

        /// <summary>
        /// Create dummy environment that will be used for N/A Values
        /// </summary>
        /// <param name="environment"></param>
        /// <returns></returns>
        private Environment CreateDummyEnvironment(Environment environment)
        {
            Environment newEnvironment = null;

            // Returns null for null input. Otherwise the copy keeps the number and name, and each
            // feature carries only its name, which is what makes it usable as a not-applicable
            // placeholder cell.
            if (environment != null)
            {
                newEnvironment = new Environment(environment.Number);

                newEnvironment.Features = new Features();
                newEnvironment.Name = environment.Name;
                foreach (var item in environment.Features)
                {
                    Feature feature = new Feature();
                    feature.Name = item.Value.Name;
                    // Keyed by the feature name's StringValue, mirroring how the source
                    // environment's features are enumerated as key and value pairs.
                    newEnvironment.Features.Add(feature.Name.StringValue, feature);
                }
            }

            return newEnvironment;
        }

        /// <summary>
        /// Shows a warning for every age group with more than two DAI values selected
        /// </summary>
        /// <returns>True if the selection can be saved</returns>
        private bool IsOkayToSave()
        {
            Boolean isOkayToSave = true;

            // All three groups are checked before any dialog, so a single warning can list every
            // offending group.
            bool babyMoreThanTwoDAI = IsMoreThanTwoDAISelected(ClientFittingMode.Baby);
            bool schoolMoreThanTwoDAI = IsMoreThanTwoDAISelected(ClientFittingMode.School);
            bool teenMoreThanTwoDAI = IsMoreThanTwoDAISelected(ClientFittingMode.Teen);

            if (babyMoreThanTwoDAI == true || schoolMoreThanTwoDAI == true || teenMoreThanTwoDAI == true)
            {
                StringBuilder msg = new StringBuilder();
                // The header ID matches RunTimeStringIDs.MoreThanTwoDAIError, and 6866 to 6868
                // match the Baby, School and Teen labels. For example, if School and Teen both
                // exceed two, the text is the header followed by the School and Teen lines.
                msg.AppendLine(this.GetString("6885").ToString());
                if (babyMoreThanTwoDAI == true)
                {
                    msg.AppendLine(this.GetString("6866").ToString());
                }
                if (schoolMoreThanTwoDAI == true)
                {
                    msg.AppendLine(this.GetString("6867").ToString());
                }
                if (teenMoreThanTwoDAI == true)
                {
                    msg.AppendLine(this.GetString("6868").ToString());
                }

                MessageBoxDialog.ShowGeneralMessage(msg.ToString(), this.GetString("6876"), MessageBoxButtonOptions.OK, DialogImages.Warning);  //6876 - Warning
                // A refused save returns to SavePreferences, which then skips persisting and
                // leaves the window open.
                isOkayToSave = false;
            }
           
            return isOkayToSave;
        }

        /// <summary>
        /// Pops a confirmation dialog to check if the modifications should be abandoned
        /// </summary>
        /// <returns>True if yes is selected</returns>
        private bool IsOkayToClose()
        {
            Boolean isOkayToClose = true;

            // Returns true without asking unless IsCancel is set. With IsCancel set, it asks only
            // when some group still reports changes and returns true only for Yes.
            if (this.IsCancel == true)
            {
                bool babyIsModified = this.IsModified(ClientFittingMode.Baby);
                bool schoolIsModified = this.IsModified(ClientFittingMode.School);
                bool teenIsModified = this.IsModified(ClientFittingMode.Teen);

                if (babyIsModified || schoolIsModified || teenIsModified)
                {
                    //ask if user wants to close and abandon changes
                    string message = this.GetString("3006").ToString(); //you’ll lose changes….
                    string title = this.GetString("6876").ToString();  //6876 - Warning

                    MessageBoxButtonOptions confirm = MessageBoxDialog.ShowGeneralMessage(message, title, MessageBoxButtonOptions.YesNo, DialogImages.Question);
                    isOkayToClose = confirm == MessageBoxButtonOptions.Yes;
                }

            }
            return isOkayToClose;
        }

        /// <summary>
        /// Based on the fitting mode, check if any values is changed
        /// </summary>
        public bool IsModified(ClientFittingMode fittingMode)
        {
            bool isModified = false;

            // Age groups whose defaults were not loaded count as unmodified. Any other mode, such
            // as Adult, is checked only when it is the current mode, using
            // CurrentAgeGroupDefaults; otherwise the result is false.
            switch (fittingMode)
            {
                case ClientFittingMode.Baby:
                    if (_BabyAgeGroupDefaults != null)
                    {
                        isModified = _BabyAgeGroupDefaults.IsModified();
                    }
                    break;

                case ClientFittingMode.School:
                    if (_SchoolAgeGroupDefaults != null)
                    {
                        isModified = _SchoolAgeGroupDefaults.IsModified();
                    }
                    break;
                case ClientFittingMode.Teen:
                    if (_TeenAgeGroupDefaults != null)
                    {
                        isModified = _TeenAgeGroupDefaults.IsModified();
                    }
                    break;

                default:
                    if (this.CurrentClientFittingMode == fittingMode && CurrentAgeGroupDefaults != null)
                    {
                        isModified = CurrentAgeGroupDefaults.IsModified();
                    }
                    break;
            }

            return isModified;
        }

        /// <summary>
        /// Based on the fitting mode, check if more than two DAI values are selected in HearingInstrument and Program 2 Options
        /// </summary>
        public bool IsMoreThanTwoDAISelected(ClientFittingMode fittingMode)
        {
            bool isMoreThanTwoDAI = false;

            // Same dispatch as IsModified: missing groups and non-current other modes report
            // false, so they never block a save.
            switch (fittingMode)
            {
                case ClientFittingMode.Baby:
                    if (_BabyAgeGroupDefaults != null)
                    {
                        isMoreThanTwoDAI = _BabyAgeGroupDefaults.IsMorethanTwoDaiSelected();
                    }
                    break;

                case ClientFittingMode.School:
                    if (_SchoolAgeGroupDefaults != null)
                    {
                        isMoreThanTwoDAI = _SchoolAgeGroupDefaults.IsMorethanTwoDaiSelected();
                    }
                    break;
                case ClientFittingMode.Teen:
                    if (_TeenAgeGroupDefaults != null)
                    {
                        isMoreThanTwoDAI = _TeenAgeGroupDefaults.IsMorethanTwoDaiSelected();
                    }
                    break;

                default:
                    if (this.CurrentClientFittingMode == fittingMode && CurrentAgeGroupDefaults != null)
                    {
                        isMoreThanTwoDAI = CurrentAgeGroupDefaults.IsMorethanTwoDaiSelected();
                    }
                    break;
            }

            return isMoreThanTwoDAI;
        }

        public void SetCurrentClientFittingMode(ClientFittingMode currentFittingMode)
        {
            // Skips the setter when the mode is unchanged, so the title, lookups and change
            // notices are not repeated.
            if (currentFittingMode != this.CurrentClientFittingMode)
                this.CurrentClientFittingMode = currentFittingMode;
        }
        #endregion  // Construction




        #region Command Methods

        /// <summary>
        /// Check whether Save button can be enabled or not
        /// </summary>
        /// <returns>True if any of the AgeGroupDefaults or the recommendation preference is modified, otherwise false.</returns>
        private bool CanExecuteSavePreferences()
        {
            Boolean canSave = false;

            // Read-only always disables Save. Otherwise Save is enabled when any loaded group
            // reports changes or the recommendation flag differs from its load-time value; groups
            // that are null are ignored.
            if (this.IsReadOnly == false)
            {
                if ((_BabyAgeGroupDefaults != null && _BabyAgeGroupDefaults.IsModified()) ||
                    (_SchoolAgeGroupDefaults != null && _SchoolAgeGroupDefaults.IsModified()) ||
                    (_TeenAgeGroupDefaults != null && _TeenAgeGroupDefaults.IsModified()) ||
                     _DefaultShowRecommendationOnStartUp != _ShowRecommendationOnStartUp)
                {
                    canSave = true;
                }
            }

            return canSave;
        }

        /// <summary>
        /// Stores the recommendation preference if changed. When Save is clicked and the selection is valid,
        /// save the preferences and close the window.
        /// </summary>
        /// <param name="parameter">Commmand parameter that is non-null only when Save button is clicked.</param>
        private void SavePreferences(object parameter)
        {
            // Set first and unconditionally, so callers see a save request even when validation
            // fails or no window is passed.
            this.IsSaveRequested = true;

            // Written only when the flag differs from the load-time baseline.
            // _DefaultShowRecommendationOnStartUp keeps its load-time value after this write.
            if (_DefaultShowRecommendationOnStartUp != _ShowRecommendationOnStartUp)
            {
                var showRecommendationPreference = _Session.FindPreference("RecommendPediatricFitting") as PreferenceBool;

                if (showRecommendationPreference != null)
                {
                    // The live preference value changes immediately, before the DAI check below,
                    // so it is updated in the session even if the save is refused.
                    showRecommendationPreference.Value = ShowRecommendationOnStartUp;

                    // The value is also written as the User default, the same source
                    // that is saved to config below. The entry is added when it is absent.
                    if (showRecommendationPreference.DefaultValues.ContainsKey(SourcePreference.User))
                    {
                        showRecommendationPreference.DefaultValues[SourcePreference.User] = ShowRecommendationOnStartUp;
                    }
                    else
                    {
                        showRecommendationPreference.DefaultValues.Add(SourcePreference.User, ShowRecommendationOnStartUp);
                    }                    
                }
            }

            // Without a window parameter the method stops here, having touched only the
            // recommendation preference in memory.
            if (parameter != null)
            {
                IsModifiedClose = true;

                if (IsOkayToSave())
                {
                    // Persists the pediatric defaults through the static Session.Instance rather
                    // than the injected _Session. ConfigMan then saves the User source, which now
                    // holds the recommendation default written above.
                    CyveZo.Fuse.Domain.Session.Instance.PediatricsPreferences.SavePreferences();
                    ConfigMan.Instance.SavePreferences(SourcePreference.User);

                    // Reached only after both saves return; a refused DAI check leaves the window
                    // open.
                    CloseWindow(parameter as Window);
                }
            }
        }

        /// <summary>
        /// Marks the window as closed with modifications and closes it.
        /// </summary>
        /// <param name="parameter">Commmand parameter that is non-null only when Apply button is clicked.</param>
        private void ApplyPreferences(object parameter)
        {
            // Writes nothing to storage; the edits remain in the defaults objects, and
            // IsModifiedClose reports that the window closed with changes kept.
            if (parameter != null)
            {
                IsModifiedClose = true;

                CloseWindow(parameter as Window);
            }
        }

        /// <summary>
        /// Rollback any changes made to the managed PediatricAgeGroupDefaults
        /// </summary>
        public void CancelPreferences()
        {
            // Public route for rolling back without closing anything, since a null parameter skips
            // the close step.
            CancelPreferences(null);
        }

        /// <summary>
        /// Rollback any changes made to the managed PediatricAgeGroupDefaults
        /// </summary>
        /// <param name="parameter">Commmand parameter that is non-null only when Cancel button is clicked.</param>
        private void CancelPreferences(object parameter)
        {
            // Only groups that report changes are rolled back. The recommendation flag and the
            // selected mode are left as they are.
            IsCancel = true;
            if (_BabyAgeGroupDefaults != null && _BabyAgeGroupDefaults.IsModified())
            {
                _BabyAgeGroupDefaults.CancelChanges();
            }

            if (_SchoolAgeGroupDefaults != null && _SchoolAgeGroupDefaults.IsModified())
            {
                _SchoolAgeGroupDefaults.CancelChanges();
            }

            if (_TeenAgeGroupDefaults != null && _TeenAgeGroupDefaults.IsModified())
            {
                _TeenAgeGroupDefaults.CancelChanges();
            }

            if (parameter != null)
            {
                // IsModifiedClose becomes false only on this windowed path; the public overload
                // leaves it unchanged.
                IsModifiedClose = false;
                CloseWindow(parameter as Window);
            }
        }

        /// <summary>
        /// Close the window.
        /// </summary>
        /// <param name="window">Window containing the pediatric preferences control</param>
        private void CloseWindow(Window window)
        {
            // A command parameter that is not a Window arrives here as null through the as-casts
            // in the callers, and then nothing is closed.
            if (window != null)
            {
                window.Close();
            }
        }

        #endregion  // Command Methods


        #region Helpers

      

        /// <summary>
        /// Find the value for 'CurrentClientFittingModeValue' and store it
        /// </summary>
        private void UpdateCurrentClientFittingModeValue()
        {
            // Skipped entirely when the session has no ClientFittingMode list, which leaves both
            // the value and CurrentAgeGroupDefaults as they were.
            if (this.ClientFittingModeValues != null)
            {
                // Takes the first entry whose ID equals the mode name, or null if none matches. In
                // the setters, a null result makes the following parse keep the current mode.
                _CurrentClientFittingModeValue = this.ClientFittingModeValues.FirstOrDefault(f => f.ID.Equals(_CurrentClientFittingMode.ToString()));
                // Refetched on every mode change through the property, so CurrentAgeGroupDefaults
                // raises its notice even when the same object comes back.
                this.CurrentAgeGroupDefaults = _Session.PediatricsPreferences.GetAgeGroupDefaults(_CurrentClientFittingMode);
            }
        }

        /// <summary>
        /// Update title based on the mode
        /// </summary>
        private void UpdateTitle()
        {
            // Modes outside the four cases keep the previous title. Design mode uses the tuple's
            // fixed ObjectName, and run time resolves the string ID through the base class.
            switch (this.CurrentClientFittingMode)
            {
                case ClientFittingMode.Adult:
                    if (base.IsInDesignMode)
                    {
                        this.Title = DesignTimeStringIDs.AdultMode.Item2;
                    }
                    else
                    {
                        this.Title = base.GetString(RunTimeStringIDs.AdultMode);
                    }
                    break;
                case ClientFittingMode.Baby:
                    if (base.IsInDesignMode)
                    {
                        this.Title = DesignTimeStringIDs.BabyMode.Item2;
                    }
                    else
                    {
                        this.Title = base.GetString(RunTimeStringIDs.BabyMode);
                    }
                    break;
                case ClientFittingMode.School:
                    if (base.IsInDesignMode)
                    {
                        this.Title = DesignTimeStringIDs.SchoolMode.Item2;
                    }
                    else
                    {
                        this.Title = base.GetString(RunTimeStringIDs.SchoolMode);
                    }
                    break;
                case ClientFittingMode.Teen:
                    if (base.IsInDesignMode)
                    {
                        this.Title = DesignTimeStringIDs.TeenMode.Item2;
                    }
                    else
                    {
                        this.Title = base.GetString(RunTimeStringIDs.TeenMode);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates current fitting mode
        /// </summary>
        private void UpdateCurrentClientFittingMode()
        {
            // Adult only seeds the out variable; the field is written only when the ID parses.
            // Enum.TryParse without the ignoreCase argument is case-sensitive and also accepts
            // numeric text.
            var fittingMode = ClientFittingMode.Adult;
            if (this.CurrentClientFittingModeValue != null && this.CurrentClientFittingModeValue.ID != null && Enum.TryParse(this.CurrentClientFittingModeValue.ID, out fittingMode))
            {
                // Writes the field, not the property, so the mode setter and its lookups are not
                // re-entered from inside the setters.
                this._CurrentClientFittingMode = fittingMode;
                UpdateTitle();
            }
            
        }

        /// <summary>
        /// Controls the expanding of preferences
        /// </summary>
        private void UpdateIsExpanded()
        {
            // Only ever collapses the section; switching from Adult to another mode does not
            // expand it.
            if (this.CurrentClientFittingMode == ClientFittingMode.Adult)
                this.IsExpanded = false;
        }

        /// <summary>
        /// Updates the window height accordingly
        /// </summary>
        private void UpdateWindowHeight()
        {
            // Large template: minimum 350 with height 300 collapsed or 600 expanded. Small
            // template: minimum 150 with height 200 or 600. Each assignment raises its own notice,
            // the minimum before the height.
            if (_IsLargeTemplate)
            {
                if (!IsExpanded)
                {
                    WindowMinHeight = 350;
                    WindowHeight = 300;
                }
                else
                {
                    WindowMinHeight = 350;
                    WindowHeight = 600;
                }
            }
            else
            {
                if (!IsExpanded)
                {
                    WindowMinHeight = 150;
                    WindowHeight = 200;
                }
                else
                {
                    WindowMinHeight = 150;
                    WindowHeight = 600;
                }
            }
        }

        #endregion  // Helpers


        #region Property Change Reporting

        /// <summary>
        /// Event raised when a public property is modified
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared names for reuse
        /// </summary>
        static readonly System.ComponentModel.PropertyChangedEventArgs _IsCurrentAgeGroupDefaultsChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("CurrentAgeGroupDefaults");
        static readonly System.ComponentModel.PropertyChangedEventArgs _IsCurrentClientFittingModeChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("CurrentClientFittingMode");
        static readonly System.ComponentModel.PropertyChangedEventArgs _IsCurrentClientFittingModeValueChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("CurrentClientFittingModeValue");
        static readonly System.ComponentModel.PropertyChangedEventArgs _IsReadOnlyChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("IsReadOnly");
        static readonly System.ComponentModel.PropertyChangedEventArgs _IsExpandedChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("IsExpanded");
        static readonly System.ComponentModel.PropertyChangedEventArgs _WindowHeightChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("WindowHeight");
        static readonly System.ComponentModel.PropertyChangedEventArgs _WindowMinHeightChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("WindowMinHeight");
        static readonly System.ComponentModel.PropertyChangedEventArgs _ShowRecommendationChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("ShowRecommendationOnStartUp");
        static readonly System.ComponentModel.PropertyChangedEventArgs _IsResetToInitialFitChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("IsResetToInitialFit");
        static readonly System.ComponentModel.PropertyChangedEventArgs _TitleChangedArgs = new System.ComponentModel.PropertyChangedEventArgs("Title");

        /// <summary>
        /// Fires PropertyChanged when a public property is modified
        /// </summary>
        /// <param name="eventArgs">Arguments for the event (property name)</param>
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // Every setter passes one of the static argument objects above, so each name string
            // there must match its public property for bindings to refresh.
            if (PropertyChanged != null) PropertyChanged(this, eventArgs);
        }

        #endregion  // Property Change Reporting



        #region StringIDs
        /// <summary>
        /// String IDs to support bindings against the design-time data
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each tuple pairs a string key with an ObjectName of id -1 that carries designer-only
            /// text; UpdateTitle reads Item2 of the mode tuples directly.
            /// </summary>
            public static readonly Tuple<string, ObjectName> WinTitle = new Tuple<string, ObjectName>("WinTitle", new ObjectName(-1, "Pediatric Preferences"));
            public static readonly Tuple<string, ObjectName> Program1 = new Tuple<string, ObjectName>("Program1", new ObjectName(-1, "Program 1"));
            public static readonly Tuple<string, ObjectName> Program2 = new Tuple<string, ObjectName>("Program2", new ObjectName(-1, "Program 2"));
            public static readonly Tuple<string, ObjectName> Program3 = new Tuple<string, ObjectName>("Program3", new ObjectName(-1, "Program 3"));
            public static readonly Tuple<string, ObjectName> Program4 = new Tuple<string, ObjectName>("Program4", new ObjectName(-1, "Program 4"));
            public static readonly Tuple<string, ObjectName> FittingRule = new Tuple<string, ObjectName>("FittingRule", new ObjectName(-1, "FittingRule"));
            public static readonly Tuple<string, ObjectName> Defaults = new Tuple<string, ObjectName>("Defaults", new ObjectName(-1, "Defaults"));
            public static readonly Tuple<string, ObjectName> Baby = new Tuple<string, ObjectName> ("Baby", new ObjectName(-1, " Baby [0 - 4 Years]"));
            public static readonly Tuple<string, ObjectName> School = new Tuple<string, ObjectName>("School", new ObjectName(-1, "School [5 - 8 Years]"));
            public static readonly Tuple<string, ObjectName> Teen = new Tuple<string, ObjectName>("Teen", new ObjectName(-1, "Teen [9 - 16 Years]"));
            public static readonly Tuple<string, ObjectName> Adult = new Tuple<string, ObjectName>("Adult", new ObjectName(-1, "Adult"));
            public static readonly Tuple<string, ObjectName> DefaultTargetRule = new Tuple<string, ObjectName>("DefaultTargetRule", new ObjectName(-1, "Default Target Rule:"));
            public static readonly Tuple<string, ObjectName> Programs = new Tuple<string, ObjectName>("Programs", new ObjectName(-1, "Program Settings"));
            public static readonly Tuple<string, ObjectName> Environment = new Tuple<string, ObjectName>("Environment", new ObjectName(-1, "Program Environment"));
            public static readonly Tuple<string, ObjectName> HearingInstrument = new Tuple<string, ObjectName>("HearingInstrument", new ObjectName(-1, "HearingInstrument"));
            public static readonly Tuple<string, ObjectName> AutoProgram = new Tuple<string, ObjectName>("AutoProgram", new ObjectName(-1, "AutoProgram"));
            public static readonly Tuple<string, ObjectName> BTBProgram = new Tuple<string, ObjectName>("BTBProgram", new ObjectName(-1, "BTBProgram"));
            public static readonly Tuple<string, ObjectName> SASProgram = new Tuple<string, ObjectName>("SASProgram", new ObjectName(-1, "SAS Program"));


            /// <summary>
            /// The four *Mode tuples are the titles UpdateTitle shows for Baby, School, Teen and
            /// Adult while in design mode.
            /// </summary>
            public static readonly Tuple<string, ObjectName> BabyMode = new Tuple<string, ObjectName>("BabyMode", new ObjectName(-1, "Change to Baby [0 - 4 Years]"));
            public static readonly Tuple<string, ObjectName> SchoolMode = new Tuple<string, ObjectName>("SchoolMode", new ObjectName(-1, "Change to School [5 - 8 Years]"));
            public static readonly Tuple<string, ObjectName> TeenMode = new Tuple<string, ObjectName>("TeenMode", new ObjectName(-1, "Change to Teen [9 - 16 Years]"));
            public static readonly Tuple<string, ObjectName> AdultMode = new Tuple<string, ObjectName>("AdultMode", new ObjectName(-1, "Change to Adult"));
            public static readonly Tuple<string, ObjectName> Apply = new Tuple<string, ObjectName>("Apply", new ObjectName(-1, "Apply"));
            public static readonly Tuple<string, ObjectName> Enabled = new Tuple<string, ObjectName>("Enabled", new ObjectName(-1, "Enabled"));
            public static readonly Tuple<string, ObjectName> Disabled = new Tuple<string, ObjectName>("Disabled", new ObjectName(-1, "Disabled"));
            public static readonly Tuple<string, ObjectName> SelectFittingMode = new Tuple<string, ObjectName>("SelectFittingMode", new ObjectName(-1, "Select Fitting Mode"));
            public static readonly Tuple<string, ObjectName> UpdateBaby = new Tuple<string, ObjectName>("UpdateBaby", new ObjectName(-1, " Would you like to change the Fitting Mode to Baby [0 - 4 Years Old]"));
            public static readonly Tuple<string, ObjectName> UpdateSchool = new Tuple<string, ObjectName>("UpdateSchool", new ObjectName(-1, "Would you like to change the Fitting Mode to School [5 - 8 Years]"));
            public static readonly Tuple<string, ObjectName> UpdateTeen = new Tuple<string, ObjectName>("UpdateTeen", new ObjectName(-1, "Would you like to change the Fitting Mode to Teen [9 - 16 Years]"));
            public static readonly Tuple<string, ObjectName> UpdateAdult = new Tuple<string, ObjectName>("AdultMode", new ObjectName(-1, "Change to Adult"));
            public static readonly Tuple<string, ObjectName> FollowUp1 = new Tuple<string, ObjectName>("FollowUp1", new ObjectName(-1, "Based on the client's age Talrelio proposes to change the Fitting Mode"));
            public static readonly Tuple<string, ObjectName> FollowUp2 = new Tuple<string, ObjectName>("FollowUp1", new ObjectName(-1, "Choose how the Fitting Mode defaults will be applied?"));
            public static readonly Tuple<string, ObjectName> FollowUp3 = new Tuple<string, ObjectName>("FollowUp1", new ObjectName(-1, "Reset to Initial Fit"));
            public static readonly Tuple<string, ObjectName> FollowUp4 = new Tuple<string, ObjectName>("FollowUp1", new ObjectName(-1, "Keep current Fine-tuning and apply the fitting mode defaults. Hearing instrument options and Programing Options will be adjusted."));
            public static readonly Tuple<string, ObjectName> FollowUp5 = new Tuple<string, ObjectName>("FollowUp1", new ObjectName(-1, "Show Fitting Mode Defaults"));
            public static readonly Tuple<string, ObjectName> FollowUp6 = new Tuple<string, ObjectName>("FollowUp1", new ObjectName(-1, "Hide Fitting Mode Defaults"));            
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1, "Save"));
            public static readonly Tuple<string, ObjectName> NotApplicable = new Tuple<string, ObjectName>("NotApplicable", new ObjectName(-1, "N/A"));
            public static readonly Tuple<string, ObjectName> MoreThanTwoDAIError = new Tuple<string, ObjectName>("MoreThanTwoDAIError", new ObjectName(-1, "MoreThanTwoDAIError"));
            public static readonly Tuple<string, ObjectName> PrefShowInStartUp = new Tuple<string, ObjectName>("PrefShowInStartUp", new ObjectName(-1, "Show recommendation for Fitting Mode Selection"));
        }

        /// <summary>
        /// String IDs to support bindings against the run-time data
        /// </summary>
        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// IDs resolved through the string service at run time. IsOkayToSave and IsOkayToClose
            /// use several of the same values as literals: 6885, 6866 to 6868, 6876 and 3006.
            /// </summary>
            public const string WinTitle = "6876";
            public const string Program1 = "6786";
            public const string Program2 = "6787";
            public const string Program3 = "6788";
            public const string Program4 = "6789";
            public const string FittingRule = "6916";
            public const string Defaults = "3912";
            public const string Baby = "6866";
            public const string School = "6867";
            public const string Teen = "6868";
            public const string Adult = "5807";
            public const string DefaultTargetRule = "835";
            public const string Programs = "6928";
            public const string Environment = "6929";
            public const string HearingInstrument = "6881";
            public const string AutoProgram = "5429";
            public const string BTBProgram = "3859";
            public const string SASProgram = "3860";
            public const string Apply = "6116";
            public const string Enabled = "6883";
            public const string Disabled = "6884";
            /// <summary>
            /// These four mode IDs are what UpdateTitle passes to GetString at run time for the
            /// Adult, Baby, School and Teen titles.
            /// </summary>
            public const string AdultMode = "6914";
            public const string BabyMode = "6898";
            public const string SchoolMode = "6900";
            public const string TeenMode = "6899";
            public const string FollowUp1 = "6903";
            public const string FollowUp2 = "6904";
            public const string FollowUp3 = "6905";
            public const string FollowUp4 = "6906";
            public const string FollowUp5 = "6907";
            public const string FollowUp6 = "6927";
            public const string UpdateBaby = "6909";
            public const string UpdateSchool = "6910";
            public const string UpdateTeen = "6911";
            public const string UpdateAdult = "6926";
            public const string SelectFittingMode = "6908";
            public const string MoreThanTwoDAIError = "6885";
            public const string PrefShowInStartUp = "6888";
            public const string Save = "2184";
            public const string Cancel = "2190";
            public const string NotApplicable = "2881";
            public const string LostChangesConfirmation = "3006";
        }

        #endregion
    }
}
