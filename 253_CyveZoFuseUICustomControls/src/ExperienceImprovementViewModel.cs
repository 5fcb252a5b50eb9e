/*
 * Backs a consent dialog. The parameterless constructor takes the shared session and string
 * service, and the full constructor registers the runtime string IDs and wires two commands. The
 * yes/no answer starts from a registry flag. OK passes the bound answer to data logging. The
 * agreement command looks up a session preference by ID and, when that preference has a non-empty
 * default value, hands the value to Process.Start while a wait cursor is shown.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.DataServiceSupport;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class ExperienceImprovementViewModel : BaseNotifyViewModel
    {
        #region Members
        /// <summary>
        /// Holds the preference list that LaunchPreference searches; it is assigned once in the
        /// constructor and cannot be null after it.
        /// </summary>
        private ISession _Session;

        private DelegateCommand _OkCommand;
        private DelegateCommand _LaunchAgreementWebsiteCommand;
        #endregion

        #region Constructors
        /// <summary>
        /// Used by the dialog's XAML code-behind; the constructor body never reads the source, rule
        /// or template arguments, so only the session, string service and close command matter
        /// here.
        /// </summary>
        public ExperienceImprovementViewModel()
            : this(Session.Instance, ConfigMan.Instance.StrServiceManager, ParameterSource.Preference, default(FittingRuleTypes), null, null)
        {
        }
        public ExperienceImprovementViewModel(ISession session, IStringServiceManager stringService, ParameterSource source, FittingRuleTypes rule, ControlTemplate template, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            // Checked first because LaunchPreference dereferences the session without its own null
            // test.
            if (session == null)
            {
                throw new ArgumentNullException("session", "Session can not be null");
            }
            _Session = session;
            AddStrings(typeof(RunTimeStringIDs));
            this.OkCommand = new DelegateCommand(p => this.ExecuteOk());
            this.LaunchAgreementWebsiteCommand = new DelegateCommand(p => LaunchAgreementWebsite());
            // The answer is yes when the registry flag is true or absent, so the field's true
            // initializer only matters until this line runs.
            IsAnswerYes = WindowsRegistryUtility.IsDataServiceCanRunFlagTrueOrUndefined();
        }
        #endregion
        #region Commands

        public DelegateCommand OkCommand
        {
            get
            {
                return this._OkCommand;
            }
            set
            {
                _OkCommand = value;
            }
        }

        public DelegateCommand LaunchAgreementWebsiteCommand
        {
            get
            {
                return _LaunchAgreementWebsiteCommand;
            }
            set
            {
                _LaunchAgreementWebsiteCommand = value;
            }
        }
        #endregion
             
        #region Indexer - Bindings
        private bool _IsAnswerYes = true;
        public bool IsAnswerYes
        {
            get
            {
               return _IsAnswerYes;
            }
            set
            { 
                // The lambda names IsAnswerYes for the change notification without a string
                // literal.
                this.ChangeAndNotifyPropertyChanged(ref _IsAnswerYes, value, () => IsAnswerYes);
            }
        }
        #endregion

        #region Methods
        private void LaunchAgreementWebsite()
        {
            LaunchPreference("ExperienceImprovementAgreement");
        }

        /// <summary>
        /// The cast to PreferenceString throws if the matched preference is another type; that
        /// exception, like a failing Process.Start, lands in the catch and becomes a log line.
        /// </summary>
        private void LaunchPreference(string prefId)
        {
            try
            {
                // The wait cursor is set inside the try, so the finally always restores the arrow,
                // even when the lookup or the launch throws.
                Mouse.SetCursor(Cursors.Wait);
                PreferenceString agreementWebsitePref = (PreferenceString)this._Session.Preferences.Find(pref => pref.ID == prefId);
                string agreementWebsite = string.Empty;

                if (agreementWebsitePref != null)
                {
                    // Only DefaultValue is read, so the launch target is the preference's default
                    // and not any current value.
                    agreementWebsite = agreementWebsitePref.DefaultValue;
                }

                // A missing preference and an empty default both end here with a log line and no
                // process.
                if ((string.IsNullOrEmpty(agreementWebsite)))
                {
                    Logger.LogData(string.Format("Preference ID '{0}' is not set in market data", prefId), false);
                }
                else
                {
                    Logger.LogData(string.Format("Launching '{0}'", agreementWebsite), false);
                    // Process.Start with a single string goes through the shell, so a URL opens in
                    // its registered handler.
                    Process.Start(agreementWebsite);
                }
            }
            catch (Exception exception)
            {
                Logger.LogData("Can't Start new Process!  " + exception.Message, false);
            }
            finally
            {
                Mouse.SetCursor(Cursors.Arrow);
            }
        }

        /// <summary>
        /// Passes the answer as it stands when OK is pressed, which may differ from the
        /// registry-derived starting value.
        /// </summary>
        private void ExecuteOk()
        {
            DataServiceUtility.StartDataLogging(this.IsAnswerYes);
        }
        #endregion

        #region String IDs
        /// <summary>
        /// String-service keys for the dialog's text, registered by the constructor through
        /// AddStrings.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string ExperienceImprovement = "8952";
            public const string ExperienceImprovementProgram = "8964";
            public const string HeaderMessage = "8953";
            public const string Question = "8955";
            public const string Yes = "8956";
            public const string No = "8957";
            public const string Next = "5767";
            public const string BodyMessageP1 = "8954";
            public const string BodyMessageP2 = "8958";
            public const string BodyMessageP3 = "8959";
            public const string BodyMessageP4 = "8961";
            public const string BodyMessageP5 = "8962";
            public const string BodyMessageP6 = "8963";
            public const string LinkMessage = "8960";

        }
        #endregion
    }
}
