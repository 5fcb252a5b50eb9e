/*
 * Presents one of several recalculation prompts as a titled list of options, each tied to a
 * PopUpDialogResults value. The PopupDialogs kind passed to the constructor decides, in design or
 * run-time mode, which strings fill WindowTitle, Description and Question and which options are
 * added, one of them preselected. OKCommand closes the window with the result of the checked
 * option, CancelCommand closes it with null, and ShowCancelCommand hides Cancel for the
 * frequent-environments prompt. Dispose releases the commands, the option list and the registered
 * run-time strings.
 */
using System;
using static CyveZo.Fuse3.Shared.Common.ListExtentions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using Cyvezo.Fuse.UI.Popups.Models.Options;
using Cyvezo.Fuse.UI.Popups.ViewModels;

using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.Popups.ViewModels
{
    /// <summary>
    /// One view model serves several prompts; the PopupDialogs value given at construction fixes
    /// which texts and choices it shows for its whole lifetime.
    /// </summary>
    public class OptionsViewModel : PopupBaseViewModel
    {
        #region String IDs
        /// <summary>
        /// IDs looked up through GetString after AddStrings registers this class; the Common
        /// entries are shared by the experience-level, in-situ and gain-target prompts.
        /// </summary>
        internal class RunTimeStringIDs
        {
            // Experience Level PopUp
            public const string ExperienceLevelTitle = "3291"; // Patient Experience Level
            public const string ExperienceLevelDescription = "3292"; // Changes to the Patient Experience level will be reflected on the target curves.
            
            // In Situ PopUp
            public const string InsituTitle = "7546"; // In-Situ Audiometry
            public const string InsituDescription = "7733"; // The target curves will be updated to reflect changes to the patient's audiogram.
            
            // Common PopUps
            public const string RecalculateQuestion = "3293"; // Do you also want to recalculate the gain curves?
            public const string TargetAndGains = "3294"; // Yes, recalculate target and gain curves
            public const string TargetOnly = "3295"; // No, recalculate target curves only
            public const string OK = "2197"; // OK
            public const string Cancel = "2190"; // Cancel

            //Apply frequently environments PopUp
            public const string FrequemntEnvironmentsTitle = "8638"; // Recalculate programs
            public const string FrequemntEnvironmentsQuestion = "8639"; // Do you want to refit hearing instrument(s) with the changed frequently used environments?
            public const string YesApplySettingsAndRefit = "8640"; // Yes, Apply the settings and refit
            public const string NoDoNotChangeFitting = "8641"; // No, Don't change my fitting
            //Apply gain to all programs PopUp
            public const string ApplyGainTargetsTitle = "8912";
            public const string ApplyGainTargetsDescription = "8913";
        }

        /// <summary>
        /// Design-mode texts; each key is paired with the label the designer shows.
        /// </summary>
        internal class DesignTimeStringIDs
        {
            // Experience Level PopUp
            public static readonly Tuple<string, ObjectName> ExperienceLevelTitle = new Tuple<string, ObjectName>("ExperienceLevelTitle", new ObjectName(-1L, "Patient Experience Level"));
            public static readonly Tuple<string, ObjectName> ExperienceLevelDescription = new Tuple<string, ObjectName>("ExperienceLevelDescription", new ObjectName(-1L, "Changes to the Patient Experience level will be reflected on the target curves."));

            // In Situ PopUp
            public static readonly Tuple<string, ObjectName> InsituTitle = new Tuple<string, ObjectName>("InsituTitle", new ObjectName(-1L, "In-Situ Audiometry"));
            public static readonly Tuple<string, ObjectName> InsituDescription = new Tuple<string, ObjectName>("InsituDescription", new ObjectName(-1L, "The target curves will be updated to reflect changes to the patient's audiogram."));

            // Common PopUps
            public static readonly Tuple<string, ObjectName> RecalculateQuestion = new Tuple<string, ObjectName>("RecalculateQuestion", new ObjectName(-1L, "Do you also want to recalculate the gain curves?"));
            public static readonly Tuple<string, ObjectName> TargetAndGains = new Tuple<string, ObjectName>("TargetAndGains", new ObjectName(-1L, "Yes, recalculate target and gain curves"));
            public static readonly Tuple<string, ObjectName> TargetOnly = new Tuple<string, ObjectName>("TargetOnly", new ObjectName(-1L, "No, recalculate target curves only"));

            //Apply frequently environments PopUp
            public static readonly Tuple<string, ObjectName> FrequemntEnvironmentsTitle = new Tuple<string, ObjectName>("FrequemntEnvironmentsTitle", new ObjectName(-1L, "Recalculate programs"));
            public static readonly Tuple<string, ObjectName> FrequemntEnvironmentsQuestion = new Tuple<string, ObjectName>("FrequemntEnvironmentsQuestion", new ObjectName(-1L, "Do you want to refit hearing instrument(s) with the changed frequently used environments?"));
            public static readonly Tuple<string, ObjectName> YesApplySettingsAndRefit = new Tuple<string, ObjectName>("YesApplySettingsAndRefit", new ObjectName(-1L, "Yes, Apply the settings and refit."));
            public static readonly Tuple<string, ObjectName> NoDoNotChangeFitting = new Tuple<string, ObjectName>("NoDoNotChangeFitting", new ObjectName(-1L, "No, Don't change my fitting"));

            public static readonly Tuple<string, ObjectName> OK = new Tuple<string, ObjectName>("OK", new ObjectName(-1L, "OK"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));
        }
        #endregion // String IDs

        #region Public Dependency Properties
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(OptionsViewModel));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(ObjectName), typeof(OptionsViewModel));
        public static readonly DependencyProperty QuestionProperty = DependencyProperty.Register("Question", typeof(ObjectName), typeof(OptionsViewModel));
        /// <summary>
        /// Radio-style choices: each Option carries display text, a PopUpDialogResults value and an
        /// IsChecked flag that ExecuteOK reads.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register("Options", typeof(ObservableCollection<Option>), typeof(OptionsViewModel));
        public static readonly DependencyProperty OKCommandProperty = DependencyProperty.Register("OKCommand", typeof(DelegateCommand), typeof(OptionsViewModel));
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(DelegateCommand), typeof(OptionsViewModel));
        /// <summary>
        /// Bound to show or hide the cancel button; InitializeCommands sets it once from the popup
        /// kind.
        /// </summary>
        public static readonly DependencyProperty ShowCancelCommandProperty = DependencyProperty.Register("ShowCancelCommandProperty", typeof(bool), typeof(OptionsViewModel));

        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        public ObjectName Description
        {
            get { return (ObjectName)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public ObjectName Question
        {
            get { return (ObjectName)GetValue(QuestionProperty); }
            set { SetValue(QuestionProperty, value); }
        }

        public ObservableCollection<Option> Options
        {
            get { return (ObservableCollection<Option>)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public DelegateCommand OKCommand
        {
            get { return (DelegateCommand)GetValue(OKCommandProperty); }
            set { SetValue(OKCommandProperty, value); }
        }

        public DelegateCommand CancelCommand
        {
            get { return (DelegateCommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public bool ShowCancelCommand
        {
            get { return (bool)GetValue(ShowCancelCommandProperty); }
            set { SetValue(ShowCancelCommandProperty, value); }
        }
        #endregion // Public Dependency Properties

        #region Private Properties
        private readonly ISession _Session;
        /// <summary>
        /// Readonly: chosen once in the constructor and read by InitializeCommands and by both
        /// initialization switches.
        /// </summary>
        private readonly PopupDialogs _CurrentPopupDialog;
        #endregion // Private Properties

        #region Construction
        /// <summary>
        /// Constructor for the designer: null session, string service and close command, with the
        /// experience-level layout.
        /// </summary>
        public OptionsViewModel()
            : this(null, null, null, PopupDialogs.ExperienceLevel)
        { }

        public OptionsViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand, PopupDialogs popup)
            : base(stringService, closeCommand)
        {
            _Session = session;
            _CurrentPopupDialog = popup;

            // Runs before the field setup, so both commands and ShowCancelCommand exist even when
            // the run-time switch closes the window at once.
            InitializeCommands();

            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();
        }
        #endregion // Construction

        private void InitializeRunTimeFields()
        {
            // Strings must be registered before any InitializeRunTime method calls GetString, and
            // Options is created here because each of those methods adds to it.
            AddStrings(typeof(RunTimeStringIDs));
            Options = new ObservableCollection<Option>();

            // Each case fills the bound texts and Options; a case that sets no Question leaves it
            // null.
            switch (_CurrentPopupDialog)
            {
                case PopupDialogs.ExperienceLevel:
                    InitializeRunTimeExperienceLevel();
                    break;
                case PopupDialogs.InSituRecalculate:
                    InitializeRunTimeInSitu();
                    break;
                case PopupDialogs.TargetMultiplyer:
                    InitializeRunTimeMultiplyer();
                    break;
                case PopupDialogs.FrequentEnvironments:
                    InitializeRunTimeFrequentEnvironments();
                    break;
                // An unhandled popup kind closes the window straight away with a null result and
                // leaves Options empty.
                default:
                    CloseWindow(null);
                    break;
            }
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            Options = new ObservableCollection<Option>();

            switch (_CurrentPopupDialog)
            {
                // In the designer both kinds show the experience-level texts.
                case PopupDialogs.ExperienceLevel:
                case PopupDialogs.TargetMultiplyer:
                    InitializeDesignExperienceLevel();
                    break;
                case PopupDialogs.InSituRecalculate:
                    InitializeDesignInSitu();
                    break;
                // Other kinds leave the designer with empty texts and no options.
                default:
                    break;
            }
        }

        void InitializeCommands()
        {
            // The command parameter is ignored; each command only calls its Execute method.
            OKCommand = new DelegateCommand(c => { ExecuteOK(); });
            CancelCommand = new DelegateCommand(c => { ExecuteCancel(); });

            // Only the frequent-environments prompt hides Cancel, so the user must pick one of its
            // two answers; every other kind shows it.
            ShowCancelCommand = (_CurrentPopupDialog != PopupDialogs.FrequentEnvironments);
        }

        private void InitializeRunTimeFrequentEnvironments()
        {
            // This prompt puts its question in Description and leaves Question unset.
            WindowTitle = GetString(RunTimeStringIDs.FrequemntEnvironmentsTitle);
            Description = GetString(RunTimeStringIDs.FrequemntEnvironmentsQuestion);

            Options.Add(new Option(GetString(RunTimeStringIDs.YesApplySettingsAndRefit), PopUpDialogResults.YesApplySettingsAndRefit));
            // Keeping the current fitting is preselected, so pressing OK without a change returns
            // NoDoNotChangeFitting.
            Options.Add(new Option(GetString(RunTimeStringIDs.NoDoNotChangeFitting), PopUpDialogResults.NoDoNotChangeFitting) { IsChecked = true });
        }
        
        private void InitializeDesignFrequentEnvironments()
        {
            WindowTitle = DesignTimeStringIDs.FrequemntEnvironmentsTitle.Item2;
            Question = DesignTimeStringIDs.FrequemntEnvironmentsQuestion.Item2;

            Options.Add(new Option(DesignTimeStringIDs.YesApplySettingsAndRefit.Item2, PopUpDialogResults.YesApplySettingsAndRefit));
            Options.Add(new Option(DesignTimeStringIDs.NoDoNotChangeFitting.Item2, PopUpDialogResults.NoDoNotChangeFitting) { IsChecked = true });
        }
        
        /// <summary>
        /// Offers the same two choices as the experience-level and in-situ prompts, with its own
        /// title and description.
        /// </summary>
        private void InitializeRunTimeMultiplyer()
        {
            WindowTitle = GetString(RunTimeStringIDs.ApplyGainTargetsTitle);
            Description = GetString(RunTimeStringIDs.ApplyGainTargetsDescription);
            Question = GetString(RunTimeStringIDs.RecalculateQuestion);

            // Recalculating both targets and gains is preselected, so OK without a change returns
            // RecalculateTargetAndGains.
            Options.Add(new Option(GetString(RunTimeStringIDs.TargetAndGains), PopUpDialogResults.RecalculateTargetAndGains) { IsChecked = true });
            Options.Add(new Option(GetString(RunTimeStringIDs.TargetOnly), PopUpDialogResults.RecalculateTarget));
        }

        /// <summary>
        /// Differs from the in-situ prompt only in title and description; both share the question
        /// and the two recalculation choices.
        /// </summary>
        private void InitializeRunTimeExperienceLevel()
        {
            WindowTitle = GetString(RunTimeStringIDs.ExperienceLevelTitle);
            Description = GetString(RunTimeStringIDs.ExperienceLevelDescription);
            Question = GetString(RunTimeStringIDs.RecalculateQuestion);
            
            Options.Add(new Option(GetString(RunTimeStringIDs.TargetAndGains), PopUpDialogResults.RecalculateTargetAndGains) { IsChecked = true });
            Options.Add(new Option(GetString(RunTimeStringIDs.TargetOnly), PopUpDialogResults.RecalculateTarget));
        }
        
        /// <summary>
        /// Designer twin of the run-time experience-level setup; it reads Item2 of each tuple
        /// instead of calling GetString.
        /// </summary>
        private void InitializeDesignExperienceLevel()
        {
            WindowTitle = DesignTimeStringIDs.ExperienceLevelTitle.Item2;
            Description = DesignTimeStringIDs.ExperienceLevelDescription.Item2;
            Question = DesignTimeStringIDs.RecalculateQuestion.Item2;

            Options.Add(new Option(DesignTimeStringIDs.TargetAndGains.Item2, PopUpDialogResults.RecalculateTargetAndGains) { IsChecked = true });
            Options.Add( new Option(DesignTimeStringIDs.TargetOnly.Item2, PopUpDialogResults.RecalculateTarget));
        }

        private void InitializeRunTimeInSitu()
        {
            WindowTitle = GetString(RunTimeStringIDs.InsituTitle);
            Description = GetString(RunTimeStringIDs.InsituDescription);
            Question = GetString(RunTimeStringIDs.RecalculateQuestion);
           
            Options.Add(new Option(GetString(RunTimeStringIDs.TargetAndGains), PopUpDialogResults.RecalculateTargetAndGains) { IsChecked = true });
            Options.Add(new Option(GetString(RunTimeStringIDs.TargetOnly), PopUpDialogResults.RecalculateTarget));
        }

        private void InitializeDesignInSitu()
        {
            WindowTitle = DesignTimeStringIDs.InsituTitle.Item2;
            Description = DesignTimeStringIDs.InsituDescription.Item2;
            Question = DesignTimeStringIDs.RecalculateQuestion.Item2;

            Options.Add(new Option(DesignTimeStringIDs.TargetAndGains.Item2, PopUpDialogResults.RecalculateTargetAndGains) { IsChecked = true });
            Options.Add(new Option(DesignTimeStringIDs.TargetOnly.Item2, PopUpDialogResults.RecalculateTarget));
        }

        /// <summary>
        /// Example: if the second option, built with RecalculateTarget, is checked, its Result text
        /// parses back to PopUpDialogResults.RecalculateTarget and CloseWindow receives it. With no
        /// option checked nothing happens and the window stays open; if several are checked,
        /// FirstOrDefault takes the first in list order.
        /// </summary>
        private void ExecuteOK()
        {
            if (Options != null)
            {
                Option checkedOption = Options.FirstOrDefault(p => p.IsChecked);
                if(checkedOption != null)
                {
                    // Enum.Parse throws ArgumentException when Result is not a name or value of
                    // PopUpDialogResults.
                    PopUpDialogResults result = (PopUpDialogResults) Enum.Parse(typeof (PopUpDialogResults), checkedOption.Result);
                    CloseWindow(result);
                }
            }
        }

        /// <summary>
        /// A null result tells the caller the prompt was cancelled rather than answered with an
        /// option.
        /// </summary>
        private void ExecuteCancel()
        {
            CloseWindow(null);
        }

        public override void RevertChanges()
        {
        }

        /// <summary>
        /// Drops the command references, disposes the options, then unregisters the run-time
        /// strings.
        /// </summary>
        public override void Dispose()
        {
            DisposeCommands();
            DisposeLists();
            RemoveStrings(typeof(RunTimeStringIDs));
        }
     
        private void DisposeLists()
        {
            // DisposeList comes from the statically imported ListExtentions; Options is non-null
            // here because both initialization paths create it.
            Options.DisposeList();
        }

        private void DisposeCommands()
        {
            // Setting the dependency properties to null detaches the commands from their bindings
            // and releases the lambdas that capture this instance.
            OKCommand = null;
            CancelCommand = null;
        }
    }
}
