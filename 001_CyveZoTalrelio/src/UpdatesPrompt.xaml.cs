/*
 * Handles the three buttons of a prompt about available updates, and each handler ends by closing
 * the dialog. Details and Install all both start WebUpdater.exe from the BinPath application
 * preference, with the config file name as the first argument. Details adds the string service
 * manager's current language, and Install all adds an automatic-install switch. Snooze starts
 * nothing: it stores a reminder date in the user preferences and saves them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Domain;

namespace CyveZo.Talrelio
{
    ///----------------------------------------------------------------------
    /// <summary> 
    /// 
    ///  Prompt to Show and Alert the User to check for updates
    /// 
    /// 
    /// </summary>
    ///----------------------------------------------------------------------       
    public partial class UpdatesPrompt
    {
        /// <summary>
        /// Internal class to hold onto localized string ids
        /// </summary>
        private static class LocalStrings
        {
            /// <summary>
            /// Update Available
            /// </summary>
            public const string Header = "3614";
            /// <summary>
            /// Updates to Fuse are available
            /// </summary>
            public const string SubHeader = "3615";
            /// <summary>
            /// Details
            /// </summary>
            public const string Details = "3616";
            /// <summary>
            /// Install all
            /// </summary>
            public const string InstallAll = "3617";
            /// <summary>
            /// 1 Day
            /// </summary>
            public const string OneDay = "3618";
            /// <summary>
            /// 2 Days
            /// </summary>
            public const string TwoDays = "3619";
            /// <summary>
            /// 3 Days
            /// </summary>
            public const string ThreeDays = "3620";
            /// <summary>
            /// Snooze
            /// </summary>
            public const string Snooze = "3621";
        }

        /// <summary>
        /// Set once in the constructor and read only by the Details handler, which passes its
        /// Language on to the updater.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        #region Construction and Destruction

        /// <summary>
        /// Default constructor.
        /// 
        /// 
        /// </summary>
        /// <param name="strManager"></param>
        public UpdatesPrompt(IStringServiceManager strManager)
        {
            // A null manager is rejected at construction, so the Details handler can rely on it
            // being present.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            _StringServiceManager = strManager;

            // Registers this dialog's string ids under its name before the XAML is loaded.
            WinSession.Instance.AddStrings("UpdatesPrompt", typeof(LocalStrings));
            InitializeComponent();
        }

        #endregion

        #region Events

        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The path is plain concatenation, so BinPath must not end in a separator; a
                // BinPath of X gives X\WebUpdater.exe.
                var webUpdaterLocation = ConfigMan.Instance.GetAppPreference("BinPath") + @"\WebUpdater.exe";

                var parameters = " /language=" + _StringServiceManager.Language;
                // The argument string is the config file name followed by the language, e.g.
                // "CyveZo.Fuse.Config.dll.config /language=<lang>".
                var configLocation = "CyveZo.Fuse.Config.dll.config" + parameters;
                Logger.LogData("Starting WebUpdater: " + webUpdaterLocation + " " + configLocation);
                Process.Start(webUpdaterLocation, configLocation);
            }
            catch (Exception ex)
            {
                // A failed launch, such as a missing executable, is only logged, and the dialog
                // still closes below.
                Logger.LogData("Error Launching WebUpdater. " + ex.Message);
            }

            Close();
        }

        private void btnInstallAll_Click(object sender, RoutedEventArgs e)
        {
            // Passes /autoinstall where Details passes the language switch.
            Process.Start(ConfigMan.Instance.GetAppPreference("BinPath") + @"\WebUpdater.exe", "CyveZo.Fuse.Config.dll.config /autoinstall");

            Close();
        }

        private void btnSnooze_Click(object sender, RoutedEventArgs e)
        {
            //save the snooze date
            //get the snooze amount
            var datePreference = Session.Instance.Preferences.FirstOrDefault(p => p.ID == "UpdatesReminderDate");

            TimeSpan snoozeAmount;

            try
            {
                // Each combo item's Tag holds a day count as text, parsed with invariant culture;
                // a Tag of "3" gives a three-day TimeSpan. No selection, a null Tag or a
                // non-numeric Tag all throw into the catch below.
                var intsnooze = int.Parse((cbxSnoozeAmount.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                snoozeAmount = new TimeSpan(intsnooze, 0, 0, 0);
            }
            catch
            {
                Logger.LogData("Could not parse snooze amount.");
                // Any parse failure falls back to one day.
                snoozeAmount = new TimeSpan(1, 0, 0, 0);
            }

            // The date is today plus the snooze, written with the current culture's short date
            // format. It is saved to the user preference source so it is kept after the dialog
            // closes.
            datePreference.SetValue(DateTime.Today.Date.Add(snoozeAmount).ToShortDateString());
            ConfigMan.Instance.SavePreferences(SourcePreference.User);

            Close();
        }

        #endregion
    }
}
