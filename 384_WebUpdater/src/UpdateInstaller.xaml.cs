/*
 * Installs a given list of downloaded updates one after another in a progress window. Each item is
 * executed only after the previous one raises OnUpdateComplete. That event is marshalled to the
 * dispatcher, where PushStateToUIThread advances the index, updates progress and status, and
 * starts the next item. After the last item it clears the install-ready flag and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using static CyveZo.Fuse.Library.WebUpdateService.WebUpdateService;


namespace WebUpdater
{
    public partial class UpdateInstaller : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shown until the first completion arrives; after that, progress is recomputed from the
        /// index.
        /// </summary>
        private int _Progress = 20;
        private int _TotalUpdateCount;
        private int _CurrentUpdateIndex;
        private List<WebUpdateVM> _UpdateList;
        private string _Status;
        private bool _CloseButtonEnabled;
        private FlowDirection _currentFlowDirection;

        /// <summary>
        /// An empty list starts nothing and leaves the status unset.
        /// </summary>
        public UpdateInstaller(List<WebUpdateVM> updateList)
        {
            DataContext = this;

            if (UpdaterSession.Instance.IsRightToLeft)
            {
                CurrentFlowDirection = FlowDirection.RightToLeft;
            }

            TitleHeader = UpdaterSession.Instance.StringService.GetString("3610");
            StatusContent = UpdaterSession.Instance.StringService.GetString("3611");
            CloseButtonContent = UpdaterSession.Instance.StringService.GetString("3608");
            InstallationComplete = UpdaterSession.Instance.StringService.GetString("3612");

            _UpdateList = updateList;
            InitializeComponent();

            _TotalUpdateCount = updateList.Count;
            _CurrentUpdateIndex = 0;


            // The handler is attached before Execute so that a completion raised at once still
            // advances the sequence.
            if (_UpdateList.Count > 0)
            {
                _UpdateList[_CurrentUpdateIndex].OnUpdateComplete += new EventHandler<WebUpdateCompleteArgs>(UpdateInstaller_OnUpdateComplete);
                Status = GetStatus();
                _UpdateList[_CurrentUpdateIndex].Execute(false);
            }
        }

        /// <summary>
        /// Fills the localized pattern with a 1-based position and the total, so index 1 of 3 gives
        /// 2 and 3. A null or malformed pattern makes Format throw, and the English fallback is
        /// used.
        /// </summary>
        private string GetStatus()
        {
            string status = string.Empty;

            try
            {
                status = string.Format(StatusContent.StringValue, (_CurrentUpdateIndex + 1), _TotalUpdateCount);
            }
            catch
            {
                status = string.Format("Installing {0} of {1}...", (_CurrentUpdateIndex + 1), _TotalUpdateCount);
            }

            return status;
        }

        /// <summary>
        /// Runs on the UI thread once per finished item. With 4 items, the first completion sets
        /// the index to 1, progress to 25, and starts item 1. After the fourth, the index equals
        /// the total, so progress becomes 100 and the window closes.
        /// </summary>
        private void PushStateToUIThread()
        {
            lock (this)
            {
                _CurrentUpdateIndex++;

                if (_CurrentUpdateIndex == _TotalUpdateCount)
                {
                    this.Progress = 100;
                    this.Status = InstallationComplete.StringValue;
                    this.CloseButtonEnabled = true;
                    // Clearing it stops UpdateDetails from counting a ready install or enabling
                    // its install button.
                    UpdaterSession.Instance.SetInstallReadyFlag(false);
                    this.Close();
                }
                else
                {
                    this.Progress = (_CurrentUpdateIndex * 100) / _TotalUpdateCount;
                    this.Status = GetStatus();
                    _UpdateList[_CurrentUpdateIndex].OnUpdateComplete += new EventHandler<WebUpdateCompleteArgs>(UpdateInstaller_OnUpdateComplete);
                    _UpdateList[_CurrentUpdateIndex].Execute(false);
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Raised by the executing update, possibly off the UI thread; Invoke moves the index and
        /// progress bookkeeping onto the dispatcher and blocks until it is done.
        /// </summary>
        void UpdateInstaller_OnUpdateComplete(object sender, WebUpdateCompleteArgs e)
        {
            this.Dispatcher.Invoke(new UpdateCompleteDelegate(PushStateToUIThread));
        }

        #region Properties
        public string Status
        {
            get { return _Status; }
            private set
            {
                _Status = value;
                this.OnPropertyChanged("Status");
            }
        }
        public int Progress
        {
            get { return _Progress; }
            private set
            {
                _Progress = value;
                this.OnPropertyChanged("Progress");
            }
        }
        public bool CloseButtonEnabled
        {
            get { return _CloseButtonEnabled; }
            set
            {
                _CloseButtonEnabled = value;
                this.OnPropertyChanged("CloseButtonEnabled");
            }
        }

        public FlowDirection CurrentFlowDirection
        {
            get { return _currentFlowDirection; }
            set
            {
                _currentFlowDirection = value;
                this.OnPropertyChanged("CurrentFlowDirection");
            }
        }
        public ObjectName TitleHeader { get; set; }
        public ObjectName StatusContent { get; set; }
        public ObjectName InstallationComplete { get; set; }
        public ObjectName CloseButtonContent { get; set; }
        #endregion

        private delegate void UpdateCompleteDelegate();

        #region INotifyProperty Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
