using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Interaction logic for TalkOver.xaml
    /// </summary>
    public partial class TalkOver : UserControl
    {
        #region [Dependency properties]
        /// <summary>
        /// Every dependency property shares one change callback, which switches on the registered
        /// name, so a property registered here must also get a matching case there or its value
        /// never reaches the view model.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(TalkOver), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDependencyPropertyChanged)));

        public static readonly DependencyProperty SliderStyleProperty =
            DependencyProperty.Register("SliderStyle", typeof(Style), typeof(TalkOver), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDependencyPropertyChanged)));

        /// <summary>
        /// Defaults to true, and the callback does not run for a default value, so the view model
        /// only learns of this flag once it is set explicitly.
        /// </summary>
        public static readonly DependencyProperty IsKeyboardShortcutVisibleProperty =
            DependencyProperty.Register("IsKeyboardShortcutVisible", typeof(bool), typeof(TalkOver), new UIPropertyMetadata(true, new PropertyChangedCallback(OnDependencyPropertyChanged)));
        #endregion

        #region [private members]
        /// <summary>
        /// Created as a field initializer, so the view model already exists before
        /// InitializeComponent and before any property setter on this control can run.
        /// </summary>
        private TalkOverViewModel _ViewModel = new TalkOverViewModel(CyveZo.Fuse.Domain.Session.Instance, CyveZo.Fuse.Config.ConfigMan.Instance);
        #endregion

        #region [public members]
        /// <summary>
        /// Raised when the talk over is started.
        /// </summary>
        public event EventHandler StartTalkOverEvent;
        /// <summary>
        /// Raised when the talk over is stopped.
        /// </summary>
        public event EventHandler StopTalkOverEvent;

        /// <summary>
        /// Left ear communication.
        /// </summary>
        private IInSituCommunication _LeftProgram = null;
        /// <summary>
        /// Right ear communication.
        /// </summary>
        private IInSituCommunication _RightProgram = null;
        #endregion

        #region [Constructor]
        /// <summary>
        /// Initializes the window
        /// </summary>
        public TalkOver()
        {
            InitializeComponent();
        }
        #endregion

        #region [Accessors]

        /// <summary>
        /// True if the talkover is playing.
        /// </summary>
        public bool IsTalkOverEnabled { get { return _ViewModel.IsTalkOverEnabled; } }
        /// <summary>
        /// Header text form Configuration
        /// </summary>
        public ObjectName DisplayName { get { return _ViewModel.DisplayName; } }
        /// <summary>
        /// ToolTip text from configuration
        /// </summary>
        public ObjectName ToolTip { get { return _ViewModel.ToolTip; } }
        /// <summary>
        /// The curreent Mic Gain.
        /// </summary>
        public double CurrentMicGain
        {
            get
            {
                return _ViewModel.CurrentMicGain;
            }
            set
            {
                _ViewModel.CurrentMicGain = value;
            }
        }
        /// <summary>
        /// Set the Left ear communication.
        /// </summary>
        public IInSituCommunication LeftProgram
        {
            get
            {
                return _LeftProgram;
            }
            set
            {
                _LeftProgram = value;
                // The control keeps its own reference and also hands the same value to the view
                // model; the getter returns only the local copy, not whatever the view model
                // holds.
                _ViewModel.SetLeftProgram(value);
            }
        }
        /// <summary>
        /// Set the Right ear communication.
        /// </summary>
        public IInSituCommunication RightProgram
        {
            get
            {
                return _RightProgram;
            }
            set
            {
                _RightProgram = value;
                // The right side is paired the same way as the left: local field for the getter,
                // view model for the behaviour.
                _ViewModel.SetRightProgram(value);
            }
        }
        /// <summary>
        /// Talkover Slider Minimum
        /// </summary>
        public double Minimum
        {
            get { return _ViewModel.SliderMin; }
            set { _ViewModel.SliderMin = value; }
        }
        
        /// <summary>
        /// Talkover Slider Maximum
        /// </summary>
        public double Maximum
        {
            get { return _ViewModel.SliderMax; }
            set { _ViewModel.SliderMax = value; }
        }
        
        /// <summary>
        /// Talkover Slider Tick Frequency
        /// </summary>
        public double TickFrequency
        {
            get { return _ViewModel.SliderTickFrequency; }
            set { _ViewModel.SliderTickFrequency = value; }
        }
        
        /// <summary>
        /// The current style of the Talk Over button.
        /// </summary>
        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        /// <summary>
        /// The current style of the Talk Over Slider.
        /// </summary>
        public Style SliderStyle
        {
            get { return (Style)GetValue(SliderStyleProperty); }
            set { SetValue(SliderStyleProperty, value); }
        }

        /// <summary>
        /// True if the keyboard shortcut is visible.
        /// </summary>
        public bool IsKeyboardShortcutVisible
        {
            get { return (bool)GetValue(IsKeyboardShortcutVisibleProperty); }
            set { SetValue(IsKeyboardShortcutVisibleProperty, value); }
        }
        #endregion

        #region [Overrides]
        /// <summary>
        /// Sets the view model as the data context of the grid.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The context is set on the inner grid rather than on the control itself, so a
            // DataContext given to this control from outside still flows to the control while the
            // grid binds to the view model.
            Grid.DataContext = _ViewModel;
        }
        #endregion

        #region [Methods]
        /// <summary>
        /// Toggles the talk over on or off.
        /// </summary>
        public void ToggleTalkOver()
        {
            // The view model decides the new state; the event raised afterwards follows whatever
            // state the toggle leaves behind, not the state before the click.
            _ViewModel.ToggleTalkOver();
            if (_ViewModel.IsTalkOverEnabled)
            {
                OnStartTalkOver();
                // Returning here keeps exactly one of the two events raised per toggle.
                return;
            }
            OnStopTalkOver();
        }

        /// <summary>
        /// Starts the talk over.
        /// </summary>
        public void StartTalkOver()
        {
            // Raises the start event even if talk over was already running, so listeners may see
            // repeated start events.
            _ViewModel.StartTalkOver();
            OnStartTalkOver();
        }

        /// <summary>
        /// Stops the talk over.
        /// </summary>
        public void StopTalkOver()
        {
            // Likewise raises the stop event whether or not talk over was running.
            _ViewModel.StopTalkOver();
            OnStopTalkOver();
        }
        #endregion

        #region [Event Handlers]
        /// <summary>
        /// Raises the StartTalkOverEvent.
        /// </summary>
        private void OnStartTalkOver()
        {
            // Reads the delegate twice, so a handler removed on another thread between the check
            // and the call could make this throw.
            if (this.StartTalkOverEvent != null)
                this.StartTalkOverEvent(this, new EventArgs());
        }
        /// <summary>
        /// Raises the StopTalkOverEvent.
        /// </summary>
        private void OnStopTalkOver()
        {
            if (this.StopTalkOverEvent != null)
                this.StopTalkOverEvent(this, new EventArgs());
        }

        #endregion

        #region [Events]
        /// <summary>
        /// Click event handler.  Toggles the stat of the 
        /// Talk Over on or off.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void TalkOverButton_Click(object sender, RoutedEventArgs e)
        {
            this.ToggleTalkOver();
        }
        /// <summary>
        /// Property changed event handler for the TalkOver user control.
        /// </summary>
        /// <param name="d">Object who's property changed.</param>
        /// <param name="e">The property changed event arguments.</param>
        private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Convert the object to a TalkOvre.
            TalkOver owner = d as TalkOver;
            // The callback is only registered for this type, but a null owner is still ignored
            // rather than thrown on.
            if (owner != null)
            {
                // Decide what to do based on the property that changed.
                switch (e.Property.Name)
                {
                    case "SliderStyle":
                        owner._ViewModel.SliderStyle = e.NewValue as Style;
                        break;
                    case "ButtonStyle":
                        owner._ViewModel.ButtonStyle = e.NewValue as Style;
                        break;
                    case "IsKeyboardShortcutVisible":
                        // The cast is unboxed because the property is registered as bool, so
                        // NewValue is never null here.
                        owner._ViewModel.IsKeyShortCutVisible = (bool)(e.NewValue);
                        break;
                }

            }
        } 
        #endregion
    }
}
