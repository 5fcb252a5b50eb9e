/*
 * Wraps one WebUpdate as a bindable view model. The constructor copies display fields, formats the
 * size and release date, and picks a starting state from whether the download is complete or in
 * progress. It then subscribes to the update's four events. Download progress and completion are
 * passed through Dispatcher.Invoke into Progress, State, IsQueuedForInstall and IsInstallEnabled,
 * which raise PropertyChanged. Update begin and complete, and download complete, are re-raised
 * through this class's own public events. Download, Execute and CancelUpdate pass straight through
 * to the wrapped update.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using static CyveZo.Fuse.Library.WebUpdateService.WebUpdateService;

namespace WebUpdater
{
    public class WebUpdateVM : INotifyPropertyChanged
    {
        // private properties
        private WebUpdate _WebUpdateBase;
        private int _Progress;
        private DownloadState _State;
        private bool _IsInstallEnabled;
        /// <summary>
        /// Collapsed unless the constructor is given AppMode.Install, which sets the field directly
        /// to Visible.
        /// </summary>
        private Visibility _IsInstallVisible = Visibility.Collapsed;
        private bool _IsQueuedForInstall;

        private delegate void UpdateCompleteDelegate();
        private delegate void UpdateProgressDelegate(string updateID, int percentComplete);

        #region public_properties

        public string Name { get; set; }

        public string Description { get; set; }

        public string DownloadSize { get; set; }
        public bool IsCritical { get; set; }

        public string ReleaseDate { get; set; }

        /// <summary>
        /// Reads and writes the wrapped update's value directly, so Execute(true) replacing it is
        /// visible here afterwards.
        /// </summary>
        public string CommandLineArgs
        {
            get { return _WebUpdateBase.CommandLineArgs; }
            set { _WebUpdateBase.CommandLineArgs = value; }
        }

        public int Progress
        {
            get { return _Progress; }
            private set { _Progress = value; OnPropertyChanged("Progress"); }
        }

        public DownloadState State
        {
            get { return _State; }
            set { _State = value; OnPropertyChanged("State"); }
        }

        public bool IsInstallEnabled
        {
            get { return _IsInstallEnabled; }
            set { _IsInstallEnabled = value; OnPropertyChanged("IsInstallEnabled"); }
        }

        public Visibility IsInstallVisible
        {
            get { return _IsInstallVisible; }
            set { _IsInstallVisible = value; }
        }

        public bool IsQueuedForInstall
        {
            get { return _IsQueuedForInstall; }
            set { _IsQueuedForInstall = value; OnPropertyChanged("IsQueuedForInstall"); }
        }

        #endregion

        public WebUpdateVM(WebUpdate wu, AppMode mode)
        {
            _WebUpdateBase = wu;
            Name = wu.UpdateName;
            Description = wu.Description;
            IsCritical = wu.IsCritical;

            if (mode == AppMode.Install)
            {
                _IsInstallVisible = Visibility.Visible;
            }

            // en-US is the fallback culture for both the size parse and the date parse below.
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
            Double number;
            string downloadPath;
            // The size string is read as an en-US float and divided by 1024, so "2048" becomes
            // "2.0 MB"; the "0.0" output format follows the current culture. A value that does not
            // parse is shown unchanged.
            if (Double.TryParse(wu.DownloadSize, System.Globalization.NumberStyles.Float, culture, out number))
            {
                string downloadSize = (number / 1024).ToString("0.0");
                DownloadSize = String.Format("{0} MB", downloadSize);
            }
            else
            {
                DownloadSize = wu.DownloadSize;
            }

            DateTime releaseDate;
            // Tries the current culture first, then en-US; if both fail, ReleaseDate stays null.
            if(DateTime.TryParse(wu.StartDate, out releaseDate))
            {
                ReleaseDate = releaseDate.Date.ToShortDateString();
            }
            else if(DateTime.TryParse(wu.StartDate, culture, DateTimeStyles.None, out releaseDate))
            {
                ReleaseDate = releaseDate.Date.ToShortDateString();
            }

            // Install starts enabled only for a non-critical update whose download is already
            // complete; critical updates start disabled.
            if (wu.IsCritical == false && wu.IsDownloadComplete(out downloadPath) == true)
            {
                IsInstallEnabled = true;
            }
            else
            {
                IsInstallEnabled = false;
            }

            //determine startup state for each update
            if (wu.IsDownloadComplete(out downloadPath) == true)
            {
                // A completed download is checked before an in-progress one, so it wins if both
                // report true.
                IsQueuedForInstall = true;
                this.State = DownloadState.Downloaded;
                this.Progress = 100;

                // Also sets the install-ready flag on the shared UpdaterSession singleton, so the
                // session knows at least one update can be installed.
                UpdaterSession.Instance.SetInstallReadyFlag(true);
            }
            else if (wu.IsDownloadInProgress() == true)
            {
                this.State = DownloadState.Downloading;
            }
            else
            {
                this.State = DownloadState.NotDownloaded;
            }

            // Subscribed after the initial state is set, so any event from the update moves the
            // state on from that starting point.
            _WebUpdateBase.OnDownloadProgressChanged += new EventHandler<WebUpdateProgressArgs>(WebUpdateBase_OnDownloadProgressChanged);
            _WebUpdateBase.OnDownloadComplete += new EventHandler<WebUpdateCompleteArgs>(WebUpdateBase_OnDownloadComplete);
            _WebUpdateBase.OnUpdateBegin += new EventHandler<WebUpdateArgs>(WebUpdateBase_OnUpdateBegin);
            _WebUpdateBase.OnUpdateComplete += new EventHandler<WebUpdateCompleteArgs>(WebUpdateBase_OnUpdateComplete);
        }

        #region public_events_so_we_can_use_them_in_other_places

        public event EventHandler<WebUpdateArgs> OnUpdateBegin;
        public event EventHandler<WebUpdateCompleteArgs> OnUpdateComplete;
        public event EventHandler<WebUpdateCompleteArgs> OnDownloadComplete;

        #endregion

        #region public methods

        public void Download(bool runSilent, bool runBackground, string path)
        {
            // State becomes Downloading after the wrapped Download call returns, not before.
            _WebUpdateBase.Download(runSilent, runBackground, path);
            this.State = DownloadState.Downloading;
        }

        public bool IsDownloadComplete()
        {
            string downloadPath;
            return _WebUpdateBase.IsDownloadComplete(out downloadPath);
        }

        /// <summary>
        /// With runSilent true, the stored arguments are replaced by "/qn" for this and every later
        /// run. With false, whatever CommandLineArgs already holds is used.
        /// </summary>
        public void Execute(bool runSilent)
        {
            if (runSilent == true)
            {
                _WebUpdateBase.CommandLineArgs = "/qn";
            }

            _WebUpdateBase.Execute();

        }

        public void CancelUpdate()
        {
            this._WebUpdateBase.CancelUpdate();
        }

        //Update the View - Push Update Progress to UI Thread  
        private void PushProgressToUIThread(string updateID, int percentComplete)
        {
            // Takes a lock on this instance so the progress and state pushes do not interleave.
            lock (this)
            {
                Progress = percentComplete;
            }
        }

        //Update the View - Push Update State to UI Thread
        private void PushStateToUIThread()
        {
            lock (this)
            {
                // Matches the constructor's completed-download branch, except that it leaves
                // Progress as it is and does not touch UpdaterSession.
                State = DownloadState.Downloaded;
                IsQueuedForInstall = true;

                if (IsCritical == false)
                {
                    IsInstallEnabled = true;
                }
            }
        }

        #endregion

        #region update_event_handlers

        private void WebUpdateBase_OnDownloadProgressChanged(object sender, WebUpdateProgressArgs e)
        {
            // Invoke is synchronous, so the raising thread waits until Progress is set.
            Dispatcher.CurrentDispatcher.Invoke(new UpdateProgressDelegate(PushProgressToUIThread), e.ID, e.PercentCompleted);
        }

        private void WebUpdateBase_OnDownloadComplete(object sender, WebUpdateCompleteArgs e)
        {
            Dispatcher.CurrentDispatcher.Invoke(new UpdateCompleteDelegate(PushStateToUIThread));
            // Raised after the state push returns, so subscribers already see State as Downloaded.
            OnDownloadComplete(sender, e);
        }

        private void WebUpdateBase_OnUpdateBegin(object sender, WebUpdateArgs e)
        {
            OnUpdateBegin(sender, e);
        }

        private void WebUpdateBase_OnUpdateComplete(object sender, WebUpdateCompleteArgs e)
        {
            OnUpdateComplete(sender, e);
        }

        #endregion

        // create the OnPropertyChanged method to raise the event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by each notifying setter with the property's name; it does nothing when there are
        /// no subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
