using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Interaction logic for ManualControl.xaml
    /// </summary>
    public partial class ManualControl : UserControl, INotifyPropertyChanged
    {
        private ManualControlViewModel _ViewModel;
        private Boolean _ManualDuration;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ManualControl()
        {
            // The view model is created before InitializeComponent because the style property
            // callbacks dereference _ViewModel as soon as a style is assigned.
            _ViewModel = new ManualControlViewModel(Session.Instance, ConfigMan.Instance.StrServiceManager);

            InitializeComponent();

            // Subscribed after InitializeComponent; the initial IsEnabled value raises no change,
            // so ToneFillBrush keeps the view model's own value until IsEnabled first changes.
            IsEnabledChanged += ManualControl_IsEnabledChanged;
        }

        #region Events

        /// <summary>
        /// The event that is triggered when the keyboard shortcut is active.
        /// </summary>
        public event EventHandler<ChangeEventArgs<Boolean>> IsKeyboardShortCutVisibleChanged;

        /// <summary>
        /// The event that defines patient response events.
        /// </summary>
        public event EventHandler<ToneResponseEventArgs> PatientResponse;

        /// <summary>
        /// The event that is triggered when the manual control is loaded and focus to it.
        /// </summary>
        public event EventHandler<ChangeEventArgs<Boolean>> IsActiveChanged;

        #endregion Events

        #region DependencyProperties
        /// <summary>
        /// Each style property is stored on the control and forwarded to the view model by its
        /// change callback; the metadata makes a change re-arrange and re-render the control.
        /// </summary>
        public static readonly DependencyProperty UpButtonStyleProperty = DependencyProperty.Register("UpButtonStyle", typeof(Style), typeof(ManualControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnUpButtonStyleChanged));

        /// <summary>
        /// The style of the up button.
        /// </summary>
        public Style UpButtonStyle
        {
            get { return (Style)GetValue(UpButtonStyleProperty); }
            set { SetValue(UpButtonStyleProperty, value); }
        }

        private static void OnUpButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for ManualControl, so the cast should not fail, but
            // it is guarded anyway; a value that is not a Style reaches the view model as null.
            var target = d as ManualControl;
            if (target != null)
            {
                var style = e.NewValue as Style;
                target._ViewModel.UpButtonStyle = style;
            }
        }

        public static readonly DependencyProperty DownButtonStyleProperty = DependencyProperty.Register("DownButtonStyle", typeof(Style), typeof(ManualControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnDownButtonStyleChanged));

        /// <summary>
        /// The style of the down button.
        /// </summary>
        public Style DownButtonStyle
        {
            get { return (Style)GetValue(DownButtonStyleProperty); }
            set { SetValue(DownButtonStyleProperty, value); }
        }

        private static void OnDownButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ManualControl;
            if (target != null)
            {
                var style = e.NewValue as Style;
                target._ViewModel.DownButtonStyle = style;
            }
        }
        public static readonly DependencyProperty LeftButtonStyleProperty = DependencyProperty.Register("LeftButtonStyle", typeof(Style), typeof(ManualControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnLeftButtonStyleChanged));

        /// <summary>
        /// The style of the left button.
        /// </summary>
        public Style LeftButtonStyle
        {
            get { return (Style)GetValue(LeftButtonStyleProperty); }
            set { SetValue(LeftButtonStyleProperty, value); }
        }

        private static void OnLeftButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ManualControl;
            if (target != null)
            {
                var style = e.NewValue as Style;
                target._ViewModel.LeftButtonStyle = style;
            }
        }
        public static readonly DependencyProperty RightButtonStyleProperty = DependencyProperty.Register("RightButtonStyle", typeof(Style), typeof(ManualControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnRightButtonStyleChanged));

        /// <summary>
        /// The style of the right button.
        /// </summary>
        public Style RightButtonStyle
        {
            get { return (Style)GetValue(RightButtonStyleProperty); }
            set { SetValue(RightButtonStyleProperty, value); }
        }

        private static void OnRightButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ManualControl;
            if (target != null)
            {
                var style = e.NewValue as Style;
                target._ViewModel.RightButtonStyle = style;
            }
        }
        public static readonly DependencyProperty MarkButtonStyleProperty = DependencyProperty.Register("MarkButtonStyle", typeof(Style), typeof(ManualControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnMarkButtonStyleChanged));

        /// <summary>
        /// The style of the mark button.
        /// </summary>
        public Style MarkButtonStyle
        {
            get { return (Style)GetValue(MarkButtonStyleProperty); }
            set { SetValue(MarkButtonStyleProperty, value); }
        }

        private static void OnMarkButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ManualControl;
            if (target != null)
            {
                var style = e.NewValue as Style;
                target._ViewModel.MarkButtonStyle = style;
            }
        }
        public static readonly DependencyProperty ShowShortcutsCheckBoxStyleProperty = DependencyProperty.Register("ShowShortcutsCheckBoxStyle", typeof(Style), typeof(ManualControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnShowShortcutsCheckBoxStyleChanged));

        /// <summary>
        /// The style of the show shortcuts check box.
        /// </summary>
        public Style ShowShortcutsCheckBoxStyle
        {
            get { return (Style)GetValue(ShowShortcutsCheckBoxStyleProperty); }
            set { SetValue(ShowShortcutsCheckBoxStyleProperty, value); }
        }

        private static void OnShowShortcutsCheckBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ManualControl;
            if (target != null)
            {
                var style = e.NewValue as Style;
                // This property is forwarded under a different name on the view model:
                // ShowKeyShortCutCheckBoxStyle.
                target._ViewModel.ShowKeyShortCutCheckBoxStyle = style;
            }
        }
        public static readonly DependencyProperty ComboBoxStyleProperty = DependencyProperty.Register("ComboBoxStyle", typeof(Style), typeof(ManualControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnComboBoxStyleChanged));

        /// <summary>
        /// The style of the combo box.
        /// </summary>
        public Style ComboBoxStyle
        {
            get { return (Style)GetValue(ComboBoxStyleProperty); }
            set { SetValue(ComboBoxStyleProperty, value); }
        }

        private static void OnComboBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ManualControl;
            if (target != null)
            {
                var style = e.NewValue as Style;
                target._ViewModel.ComboBoxStyle = style;
            }
        }

        #endregion DependencyProperties

        #region Properties

        /// <summary>
        /// The in situ controller.
        /// </summary>
        public IInSituController Controller
        {
            // The controller is not stored on the control; reading and writing go straight to the
            // view model.
            get { return _ViewModel.Controller; }
            set { _ViewModel.Controller = value; }
        }

        /// <summary>
        /// Enables/Disables the keyboard shortcut on the local device.
        /// </summary>
        public Boolean ShowKeyShortCut
        {
            // This value is held by the view model, which raises ShortCutVisibleChanged when it
            // changes, and that change is forwarded through IsKeyboardShortCutVisibleChanged.
            get { return _ViewModel.ShowKeyShortCut; }
            set { _ViewModel.ShowKeyShortCut = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Init view model.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // In the designer the Grid gets no DataContext and no view model events are
            // subscribed, so bindings and forwarded events stay inactive there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Grid.DataContext = _ViewModel;
                // When the view model reports the tone stopped, the progress timer is stopped and
                // cleared, whichever way the tone ended.
                _ViewModel.ToneStopped += ViewModelToneStopped;
                _ViewModel.ShortCutVisibleChanged += ViewModel_ShortCutVisibleChanged;
                _ViewModel.PatientResponse += ViewModelPatientResponse;
                _ViewModel.IsActiveChanged += ViewModelIsActiveChanged;
            }
        }

        /// <summary>
        /// Start the selected tone.
        /// </summary>
        public void StartTone()
        {
            // With no duration selected, or when Play cannot execute, nothing starts and both the
            // timer and _ManualDuration keep their earlier state.
            if (_ViewModel.SelectedToneDuration == null)
                return;
            if (!_ViewModel.Play.CanExecute(null))
                return;
            // A selected duration of -1 marks a held tone: it plays until the button is released,
            // so the progress timer gets a fixed length of 6 rather than one taken from the
            // selection.
            if (_ViewModel.SelectedToneDuration.Value == -1)
            {
                _ManualDuration = true;
                Timer.Duration = 6;
            }
            else
            {
                _ManualDuration = false;
                // A timed tone gets half a unit of slack on the timer, so a selection of 2 runs
                // the timer for 2.5.
                Timer.Duration = _ViewModel.SelectedToneDuration.Value + .5;
            }
            // The timer is started before Play executes, so the progress display is already
            // running when the tone starts.
            Timer.Start();

            _ViewModel.Play.Execute(null);
        }

        /// <summary>
        /// Stop the selected tone.
        /// </summary>
        public void StopTone()
        {
            // Only a held tone stops on release; a timed tone keeps playing after the button is
            // let go and ends through TimerCompleted instead.
            if (_ManualDuration)
                if (_ViewModel.Stop.CanExecute(null))
                    _ViewModel.Stop.Execute(null);
        }

        /// <summary>
        /// Register a response to a tone.
        /// </summary>
        public void MarkResponse()
        {
            // The command is executed without a CanExecute check, unlike Play and Stop.
            _ViewModel.MarkResponse.Execute(null);
        }

        /// <summary>
        /// Method that fired events when the keyboard shortcut is active.
        /// </summary>
        /// <param name="e"></param>
        private void OnKeyboardShortcutVisibleChange(ChangeEventArgs<Boolean> e)
        {
            if (IsKeyboardShortCutVisibleChanged != null)
                IsKeyboardShortCutVisibleChanged(this, e);
        }

        /// <summary>
        /// Method that fired events on tone response.
        /// </summary>
        /// <param name="e"></param>
        private void OnPatientResponse(ToneResponseEventArgs e)
        {
            if (PatientResponse != null)
                PatientResponse(this, e);
        }

        /// <summary>
        /// Method that fired events when user has selected the manual control panel.
        /// </summary>
        /// <param name="e"></param>
        private void OnIsActiveChanged(ChangeEventArgs<Boolean> e)
        {
            if (IsActiveChanged != null)
                IsActiveChanged(this, e);
        }

        /// <summary>
        /// Change tone fill brush if the manual control panel has been enabled/disabled.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void ManualControl_IsEnabledChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Boolean && (Boolean)e.NewValue)
            {
                // The tone fill uses the ConnectedSolidBrush resource when one is found and falls
                // back to green otherwise.
                var brush = TryFindResource("ConnectedSolidBrush") as Brush;
                if (brush == null)
                    brush = Brushes.Green;
                _ViewModel.ToneFillBrush = brush;
            }
            else
            {
                // Any value other than true, including a non-Boolean, greys the tone out.
                _ViewModel.ToneFillBrush = Brushes.DarkGray;
            }
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Forwards a change of the keyboard shortcut visibility.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        public void ViewModel_ShortCutVisibleChanged(object sender, ChangeEventArgs<Boolean> e)
        {
            // The event args are passed on unchanged and the sender becomes this control.
            OnKeyboardShortcutVisibleChange(e);
        }

        /// <summary>
        /// Method welcomed on tone response.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void ViewModelPatientResponse(object sender, ToneResponseEventArgs e)
        {
            // The host gets the view model's response args, with this control as the sender.
            OnPatientResponse(e);
        }

        /// <summary>
        /// Stop and clear progress timer.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void ViewModelToneStopped(object sender, ToneEventArgs e)
        {
            // Stop comes before Clear so the timer is halted before its progress is reset.
            Timer.Stop();
            Timer.Clear();
        }

        /// <summary>
        /// It's welcomed on user selects (left click) the manual control.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void ViewModelIsActiveChanged(object sender, ChangeEventArgs<Boolean> e)
        {
            OnIsActiveChanged(e);
        }

        /// <summary>
        /// Start tone when user presses button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void ToneButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown tunnels, so it runs before the Button handles the press, and it
            // fires for every mouse button, not only the left one.
            StartTone();
        }

        /// <summary>
        /// Stop tone when user releases button.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void ToneButtonMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing any mouse button over the tone button ends a held tone.
            StopTone();
        }

        /// <summary>
        /// When timer is completed, notify view model that the tone has stopped.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void TimerCompleted(Object sender, CompletedEventArgs e)
        {
            // Any status other than Finished is ignored here, so the tone is not stopped from this
            // handler in that case.
            if (e.Status != CompletionStatus.Completed)
                return;
            // A held tone is left alone here because releasing the button stops it through
            // StopTone.
            if (!_ManualDuration)
                if (_ViewModel.Stop.CanExecute(null))
                {
                    _ViewModel.Stop.Execute(null);
                    // Clear runs only when Stop could execute, so the progress display stays as it
                    // is if stopping was refused.
                    Timer.Clear();
                }
        }

        #endregion Event Handlers

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property change event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method handling property change events.
        /// </summary>
        /// <param name="eventArgs">Event args.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        #endregion INotifyPropertyChanged Members
    }
}
