using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// This Class contains all the necessary properties and commands
    /// for a Talk Over Control.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class requires a TalkOver module.
    /// </para>
    /// </remarks>
    internal class TalkOverViewModel : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Local cache of the FUSE session.
        /// </summary>
        private Domain.Session _Session = null;
        /// <summary>
        /// Local cache of the Configuration Manager.
        /// </summary>
        private IConfigMan _ConfigMan = null;

        private Domain.Interfaces.IInSituCommunication _LeftProgram = null;
        private Domain.Interfaces.IInSituCommunication _RightProgram = null;

        private static readonly PropertyChangedEventArgs _DisplayNameArgs = new PropertyChangedEventArgs("DisplayName");
        private static readonly PropertyChangedEventArgs _ToolTipArgs = new PropertyChangedEventArgs("ToolTip");
        private static readonly PropertyChangedEventArgs _CurrentMicGainArgs = new PropertyChangedEventArgs("CurrentMicGain");
        private static readonly PropertyChangedEventArgs _SliderMinEventArgs = new PropertyChangedEventArgs("SliderMin");
        private static readonly PropertyChangedEventArgs _SliderMaxEventArgs = new PropertyChangedEventArgs("SliderMax");
        private static readonly PropertyChangedEventArgs _SliderTickFrequencyEventArgs = new PropertyChangedEventArgs("SliderTickFrequency");
        private static readonly PropertyChangedEventArgs _ButtonStyleArgs = new PropertyChangedEventArgs("ButtonStyle");
        private static readonly PropertyChangedEventArgs _SliderStyleArgs = new PropertyChangedEventArgs("SliderStyle");
        private static readonly PropertyChangedEventArgs _IsTalkOverEnabledEventArgs = new PropertyChangedEventArgs("IsTalkOverEnabled");
        private static readonly PropertyChangedEventArgs _IsKeyShortCutVisibleEventArgs = new PropertyChangedEventArgs("IsKeyShortCutVisible");

        private ObjectName _DisplayName;
        private ObjectName _ToolTip;
        /// <summary>
        /// This starting gain is what StartTalkOver and the Set*Program methods send to the aids
        /// until the slider moves it.
        /// </summary>
        private double _CurrentMicGain = LocalConstants.DefaultMicGain;
        private double _SliderMin;
        private double _SliderMax;
        /// <summary>
        /// This defaults to one tick per unit of gain, while SliderMin and SliderMax start at 0
        /// until the caller sets them.
        /// </summary>
        private double _SliderTickFrequency = 1;
        private Style _ButtonStyle;
        private Style _SliderStyle;
        private bool _IsTalkOverEnabled;
        private bool _IsKeyShortCutVisible = true;

        /// <summary>
        /// Constants specific to this class.
        /// </summary>
        private static class LocalConstants
        {
            public const double DefaultMicGain = .3d;
        }

        /// <summary>
        /// Strings specific to this class.
        /// </summary>
        private static class LocalStrings
        {
            public const string TalkOver = "5751";
            public const string TalkOverWithShortcut = "5884";
            public const string TalkOverToolTip = "7911";
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The constructor for this class.
        /// </summary>
        /// <param name="session">The FUSE session.</param>
        /// <param name="configMan">The configuration manager.</param>
        public TalkOverViewModel(Domain.Session session, IConfigMan configMan)
        {
            if (session == null)
            {
                throw new ArgumentNullException("You must provide a Session instance to use this class.");
            }
            if (configMan == null)
            {
                throw new ArgumentNullException("You must provide a ConfigMan instance to use this class.");
            }

            // Cache the session so we can eventually get modules from it.
            _Session = session;
            _ConfigMan = configMan;

            // The display name and tooltip are looked up once here. Only the display name is
            // looked up again, when IsKeyShortCutVisible changes.
            GetDisplayName();
            GetToolTip();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the DisplayName for this TalkOver parameter. This is 
        /// determined from the configuration file language dictionary
        /// and is based on the HA/MC/RIC that is being used.
        /// </summary>
        public ObjectName DisplayName
        {
            get { return _DisplayName; }
            private set
            {
                if (_DisplayName != value)
                {
                    _DisplayName = value;
                    OnPropertyChanged(_DisplayNameArgs);
                }
            }
        }

        /// <summary>
        /// Gets the ToolTip for this TalkOver parameter. This is 
        /// determined from the configuration file language dictionary
        /// and is based on the HA/MC/RIC that is being used.
        /// </summary>
        public ObjectName ToolTip
        {
            get { return _ToolTip; }
            private set
            {
                if (_ToolTip != value)
                {
                    _ToolTip = value;
                    OnPropertyChanged(_ToolTipArgs);
                }
            }
        }

        /// <summary>
        /// Sets/Gets the gain value determined for the microphone.
        /// </summary>
        public double CurrentMicGain
        {
            get { return _CurrentMicGain; }
            set
            {
                // The equality check avoids redundant writes to the aids and repeated
                // notifications when the slider reports the same value.
                if (_CurrentMicGain != value)
                {
                    _CurrentMicGain = value;

                    // The gain is pushed to each connected aid whether or not talk-over is active,
                    // so a later enable uses the current slider value.
                    if (_LeftProgram != null)
                    {
                        _LeftProgram.MicGain = value;
                    }
                    if (_RightProgram != null)
                    {
                        _RightProgram.MicGain = value;
                    }

                    OnPropertyChanged(_CurrentMicGainArgs);
                }
            }
        }

        /// <summary>
        /// This is the minimum value for the talk-over control slider.
        /// </summary>
        public double SliderMin
        {
            get
            {
                return _SliderMin;
            }
            set
            {
                // No range check is made, and CurrentMicGain is not clamped to SliderMin or
                // SliderMax.
                _SliderMin = value;
                OnPropertyChanged(_SliderMinEventArgs);
            }
        }
        /// <summary>
        /// This is the maximum value for the talk-over control slider.
        /// </summary>
        public double SliderMax
        {
            get
            {
                return _SliderMax;
            }
            set
            {
                _SliderMax = value;
                OnPropertyChanged(_SliderMaxEventArgs);
            }
        }
        /// <summary>
        /// This is the chosen frequency identifier for each tick mark on the caller's slider.
        /// </summary>
        public double SliderTickFrequency
        {
            get
            {
                return _SliderTickFrequency;
            }
            set
            {
                _SliderTickFrequency = value;
                OnPropertyChanged(_SliderTickFrequencyEventArgs);
            }
        }
        /// <summary>
        /// Used to get/set the Talk Over control's button style.
        /// </summary>
        public Style ButtonStyle
        {
            get { return _ButtonStyle; }
            set
            {
                if (_ButtonStyle != value)
                {
                    _ButtonStyle = value;
                    OnPropertyChanged(_ButtonStyleArgs);
                }
            }
        }
        /// <summary>
        /// Used to get/set the Talk Over control's slider style.
        /// </summary>
            public Style SliderStyle
        {
                get { return _SliderStyle; }
                set
                {
                    if (_SliderStyle != value)
                    {
                        _SliderStyle = value;
                        OnPropertyChanged(_SliderStyleArgs);
                    }
                }
            }

            /// <summary>
            /// Use to check if Talk overs are enabled.
            /// </summary>
            public bool IsTalkOverEnabled
            {
                get
                {
                    return _IsTalkOverEnabled;
                }
                private set
                {
                    // PropertyChanged is raised even when the value is unchanged.
                    _IsTalkOverEnabled = value;
                    OnPropertyChanged(_IsTalkOverEnabledEventArgs);
                }
            }

            /// <summary>
            /// Used to show/hide key shorcuts key label. 
            /// </summary>
            public bool IsKeyShortCutVisible
            {
                get
                {
                    return _IsKeyShortCutVisible;
                }
                set
                {
                    _IsKeyShortCutVisible = value;
                    // The display name is refreshed before this property's notification.
                    // DisplayName raises its own change only when the looked-up value differs.
                    GetDisplayName();
                    OnPropertyChanged(_IsKeyShortCutVisibleEventArgs);
                }
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// Sets the display name for this parameter, with or without the key shortcut.
            /// </summary>
            private void GetDisplayName()
            {
                // IsKeyShortCutVisible starts as true, so the first display name is the shortcut
                // variant.
                if (IsKeyShortCutVisible)
                    DisplayName = _ConfigMan.StrServiceManager.GetString(LocalStrings.TalkOverWithShortcut);
                else
                    DisplayName = _ConfigMan.StrServiceManager.GetString(LocalStrings.TalkOver);
            }
            /// <summary>
            /// Sets the tool tip for this parameter.
            /// </summary>
            private void GetToolTip()
            {
                ToolTip = _ConfigMan.StrServiceManager.GetString(LocalStrings.TalkOverToolTip);
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Starts or stops a Talk Over operation.
            /// </summary>
            public void ToggleTalkOver()
            {
                if (IsTalkOverEnabled)
                {
                    StopTalkOver();
                }
                else
                {
                    StartTalkOver();
                }
            }
            /// <summary>
            /// Starts a Talk Over operation.
            /// </summary>
            public void StartTalkOver()
            {
                // With no aid connected, this returns and IsTalkOverEnabled stays false.
                // ToggleTalkOver therefore keeps calling StartTalkOver until a program is set.
                if (_LeftProgram == null && _RightProgram == null)
                {
                    return;
                }

                // Either side may be absent, and talk-over still starts on the side that is
                // present.
                if (_LeftProgram != null)
                {
                    // Gain is written before the microphone is enabled, so each aid opens its
                    // microphone at the slider value.
                    _LeftProgram.MicGain = _CurrentMicGain;
                    _LeftProgram.MicEnable = true;
           }
           
                if (_RightProgram != null)
                {
                    _RightProgram.MicGain = _CurrentMicGain;
                    _RightProgram.MicEnable = true;
                }

                IsTalkOverEnabled = true;
            }
            /// <summary>
            /// Stops an active Talk Over operation.
            /// </summary>
            public void StopTalkOver()
            {
                // With no aid connected, the state is left unchanged.
                if (_LeftProgram == null && _RightProgram == null)
                {
                    return;
                }

                if (_LeftProgram != null)
                {
                    // Only the microphone is switched off. The gain stays on the aid for the next
                    // start.
                    _LeftProgram.MicEnable = false;
                }

                if (_RightProgram != null)
                {
                    _RightProgram.MicEnable = false;
                }

                IsTalkOverEnabled = false;
            }

            /// <summary>
            /// This method sets the left hearing program used to provide 
            /// the hearing aid programming interface (this is typically
            /// set by the Insitu module).
            /// </summary>
            /// <param name="program">The IInSituCommunication interface
            /// for the left hearing aid.</param>
            public void SetLeftProgram(Domain.Interfaces.IInSituCommunication program)
            {
                if (program == null)
                {
                    throw new ArgumentNullException("You must provide an IInSituCommunication instance.");
                }

                // The microphone on the program being replaced is switched off first so that aid
                // does not stay open after it is dropped.
                if (_LeftProgram != null)
                {
                    _LeftProgram.MicEnable = false;
                }

                _LeftProgram = program;
                // The new program receives the current gain but its microphone is not enabled
                // here.
                _LeftProgram.MicGain = _CurrentMicGain;
                // Talk-over is reported off after a program change. The next ToggleTalkOver
                // therefore calls StartTalkOver, which enables every connected side.
                IsTalkOverEnabled = false;
            }

            /// <summary>
            /// This method sets the right hearing program used to provide 
            /// the hearing aid programming interface (this is typically
            /// set by the Insitu module).
            /// </summary>
            /// <param name="program">The IInSituCommunication interface
            /// for the right hearing aid.</param>
            public void SetRightProgram(Domain.Interfaces.IInSituCommunication program)
            {
                if (program == null)
                {
                    throw new ArgumentNullException("You must provide an IInSituCommunication instance.");
                }

                if (_RightProgram != null)
                {
                    _RightProgram.MicEnable = false;
                }

                _RightProgram = program;
                _RightProgram.MicGain = _CurrentMicGain;
                IsTalkOverEnabled = false;
            }
            #endregion

            #region Overrides
            /// <summary>
            /// This event is triggered when a property in this class is changed.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// This method is called in the property setters of this class
            /// to raise the OnPropertyChanged event.
            /// </summary>
            /// <param name="eventArgs">The PropertyChangedEventArgs providing
            /// information on the property that has changed.</param>
            protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            {
                // A direct call to the event itself is better than a standard C# 
                // coding practice, because the order in which the members of the 
                // delegate are called is not defined, that if there is more than 
                // one member in the delegate that some may have unhandled exceptions
                // and others may not based on race conditions.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, eventArgs);
                }
            }
            #endregion
        }
    }
