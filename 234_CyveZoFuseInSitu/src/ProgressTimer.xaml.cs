/*
 * Wraps a ProgressTimerViewModel in a user control: the timing, orientation and template
 * properties and the Start, Stop and Clear methods forward straight to one view model that the
 * control creates itself. Once the control is initialized, that view model becomes the data
 * context of the element named Grid, and its Progress and Completed events are raised again from
 * the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.InSitu
{
	public partial class ProgressTimer : UserControl
	{
        /// <summary>
        /// Created with the control and never replaced, so the forwarded properties work before
        /// initialization, though the view model's events are only passed on after OnInitialized
        /// subscribes.
        /// </summary>
        private ProgressTimerViewModel _ViewModel = new ProgressTimerViewModel();
        public ProgressTimer()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        public double MaximumTime
        {
            get { return _ViewModel.MaximumTime; }
            set { _ViewModel.MaximumTime = value; }
        }

        public double StepSize
        {
            get { return _ViewModel.StepSize; }
            set { _ViewModel.StepSize = value; }
        }

        public double Duration
        {
            get { return _ViewModel.Duration; }
            set { _ViewModel.Duration = value; }
        }

        public Orientation Orientation
        {
            get { return _ViewModel.Orientation; }
            set { _ViewModel.Orientation = value; }
        }

        public DataTemplate ActiveTemplate
        {
            get { return this._ViewModel.ActiveTemplate; }
            set { this._ViewModel.ActiveTemplate = value; }
        }

        public DataTemplate InActiveTemplate
        {
            get { return this._ViewModel.InActiveTemplate; }
            set { this._ViewModel.InActiveTemplate = value; }
        }

        public event EventHandler<CompletedEventArgs> Completed;
        public event EventHandler<ProgressEventArgs> Progress;

        public void Start()
        {
            _ViewModel.Start();
        }

        public void Stop()
        {
            _ViewModel.Stop();
        }

        public void Clear()
        {
            _ViewModel.Clear();
        }

        #region members

        protected override void OnInitialized(EventArgs e)
        {
            // Subscribes once per control; the handlers raise each event again with this control
            // as sender, so listeners never receive the view model as sender.
            base.OnInitialized(e);
            Grid.DataContext = _ViewModel;
            _ViewModel.Progress += new EventHandler<ProgressEventArgs>(_ViewModel_Progress);
            _ViewModel.Completed += new EventHandler<CompletedEventArgs>(_ViewModel_Completed);
        }

        private void OnProgress(double duration)
        {
            
            if (Progress != null)
                Progress(this, new ProgressEventArgs(duration));
        }

        private void OnCompleted(double duration, CompletionStatus reason)
        {
            // Completed carries both the elapsed duration and the status reported by the view
            // model, copied into new arguments.
            if (Completed != null)
                Completed(this, new CompletedEventArgs(duration, reason));
        }

        private void _ViewModel_Completed(object sender, CompletedEventArgs e)
        {
            this.OnCompleted(e.ProgressedDuration, e.Status);
        }

        private void _ViewModel_Progress(object sender, ProgressEventArgs e)
        {
            OnProgress(e.ProgressedDuration);
        } 
        #endregion

	}
}
