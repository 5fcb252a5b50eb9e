/*
 * Base view model for an in-situ control panel. It tracks whether a tone is active, relays tone
 * start and stop notifications from the current controller, and keeps the keyboard-shortcut
 * setting in step with a session preference. It also fetches localized captions from the string
 * service. The constructor requires both services, and derived classes call Load to read the
 * preference and fill the captions. Changes are reported through PropertyChanged and through typed
 * old/new change events.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.InSitu
{
    public class ControlPanelViewModelBase : INotifyPropertyChanged
    {
        private IInSituController _Controller;
        private bool _IsActive;
        /// <summary>
        /// Starts as true while _IsActive starts as false, so the two are opposites before IsActive
        /// is ever set.
        /// </summary>
        private bool _IsIdle = true;
        private bool _ShowKeyShortCut;
        private Style _ShowKeyShortCutCheckBoxStyle;
        private Style _ComboBoxStyle;

        private ObjectName _ToneButtonCaption;
        /// <summary>
        /// Used until a caller assigns another brush.
        /// </summary>
        private Brush _ToneFillBrush = Brushes.DarkGray;
        private ObjectName _ShowShortCutCaption;
        /// <summary>
        /// String-service keys passed to GetString; which tone key is used depends on
        /// ShowKeyShortCut.
        /// </summary>
        private class LocalStrings
        {
            public const string Tone = "5757";
            public const string ToneWithShortCut = "5882";
            public const string ShowKeyShortCut = "5761";
        }

        private class LocalConstants
        {
            public const int DefaultMaxIntensity = 130;
            public const int DefaultMinIntensity = 0;
            public const int IntensityStepSize = 5;
        }

        /// <summary>
        /// Throws ArgumentNullException if either argument is null, so Session and StringSvcMgr are
        /// non-null from then on.
        /// </summary>
        public ControlPanelViewModelBase(ISession session, IStringServiceManager stringSvcMagr)
        {
            if (session == null)
            {
                throw new ArgumentNullException("You must provide a Session instance to use this class.");
            }

            if (stringSvcMagr == null)
            {
                throw new ArgumentNullException("You must provide a IStringServiceManager instance to use this class.");
            }

            Session = session;
            StringSvcMgr = stringSvcMagr;
        }

        /// <summary>
        /// Re-raised from the current Controller with the same arguments, but with this view model
        /// as the sender.
        /// </summary>
        public event EventHandler<ToneEventArgs> ToneStarted;
        public event EventHandler<ToneEventArgs> ToneStopped;
        public event EventHandler<ChangeEventArgs<bool>> ShortCutVisibleChanged;
        public event EventHandler<ChangeEventArgs<bool>> IsActiveChanged;

        protected ISession Session { get; private set; }
        protected IStringServiceManager StringSvcMgr { get; private set; }

        public IInSituController Controller
        {
            get { return _Controller; }
            set
            {
                // Handlers are removed from the old controller before it is replaced, so its tone
                // events stop reaching this object. Assigning the same instance does nothing,
                // which avoids attaching the handlers twice.
                if (value != _Controller)
                {
                    if (_Controller != null)
                    {
                        _Controller.ToneStarted -= ControllerToneStarted;
                        _Controller.ToneStopped -= ControllerToneStopped;
                    }

                    _Controller = value;
                    if (_Controller != null)
                    {
                        _Controller.ToneStarted += ControllerToneStarted;
                        _Controller.ToneStopped += ControllerToneStopped;
                    }

                    OnPropertyChanged(_ControllerEventArgs);
                }
            }
        }

        public bool IsActive
        {
            get { return _IsActive; }
            protected set
            {
                // Example: going from false to true sets IsIdle to false and raises its change,
                // then raises the IsActive change, then IsActiveChanged(false, true). Assigning
                // the current value raises nothing.
                if (value != _IsActive)
                {
                    var oldValue = _IsActive;
                    var newValue = value;
                    _IsActive = value;
                    IsIdle = !value;
                    OnPropertyChanged(_IsActiveEventArgs);
                    OnIsActiveChanged(oldValue, newValue);
                }
            }
        }

        public bool IsIdle
        {
            get { return _IsIdle; }
            // Only IsActive calls this setter. It has no equality check, so it raises a change on
            // every call.
            private set
            {
                _IsIdle = value;
                OnPropertyChanged(_IsIdleEventArgs);
            }
        }

        public bool ShowKeyShortCut
        {
            get { return _ShowKeyShortCut; }
            set
            {

                // The order matters: the value is stored, saved to the preference and used to
                // rebuild the captions, because ToneButtonCaption depends on it. Only after that
                // are ShortCutVisibleChanged and PropertyChanged raised, so listeners see the
                // updated captions.
                if (value != _ShowKeyShortCut)
                {
                    var oldValue = _ShowKeyShortCut;
                    var newValue = value;
                    _ShowKeyShortCut = value;
                    SetShowKeyboardShortCutsPref(_ShowKeyShortCut);
                    GetCaptions();
                    OnShortCutEvent(oldValue, newValue);
                    OnPropertyChanged(_ShowKeyShortCutEventArgs);

                }
            }
        }

        public Style ShowKeyShortCutCheckBoxStyle
        {
            get { return _ShowKeyShortCutCheckBoxStyle; }
            set
            {
                _ShowKeyShortCutCheckBoxStyle = value;
                OnPropertyChanged(ShowKeyShortCutCheckBoxStyleArgs);
            }
        }

        public Style ComboBoxStyle
        {
            get { return _ComboBoxStyle; }
            set
            {
                _ComboBoxStyle = value;
                OnPropertyChanged(_ComboBoxStyleEventArgs);
            }
        }

        public ObjectName ToneButtonCaption
        {
            get { return _ToneButtonCaption; }
            private set
            {
                _ToneButtonCaption = value;
                OnPropertyChanged(_ToneButtonCaptionEventArgs);
            }
        }

        public Brush ToneFillBrush
        {
            get { return _ToneFillBrush; }
            set
            {
                _ToneFillBrush = value;
                OnPropertyChanged(_ToneFillBrushEventArgs);
            }
        }

        public ObjectName ShowShortCutCaption
        {
            get { return _ShowShortCutCaption; }
            private set
            {
                _ShowShortCutCaption = value;
                OnPropertyChanged(_ShowShortCutCaptionEventArgs);
            }
        }

        protected virtual void Load()
        {
            // When the stored preference equals the current value, the setter does nothing and no
            // captions are fetched. The explicit GetCaptions call that follows makes sure captions
            // are filled in either case.
            GetShowKeyboardShortCutsPref();
            this.GetCaptions();
        }

        private void GetShowKeyboardShortCutsPref()
        {
            // If the preference is missing or is not of type BOOL, ShowKeyShortCut is left as it
            // is.
            Preference preference = Session.Preferences.FirstOrDefault(p => p.ID == "ShowInSituKeyboardShortCuts");
            if (preference != null && preference.Type == PreferenceDataType.BOOL)
            {
                var boolValue = false;
                // TryParse accepts "True" or "False" in any letter case. Any other text falls to
                // the else branch and turns the shortcut off.
                if (Boolean.TryParse(preference.Value.ToString(), out boolValue))
                {
                    ShowKeyShortCut = boolValue;
                }

                else
                {
                    ShowKeyShortCut = false;
                }
            }
        }

        private void SetShowKeyboardShortCutsPref(bool showKeyboardShortCut)
        {
            // This is called from the ShowKeyShortCut setter, so during Load the parsed value
            // equals the new one and nothing is written back.
            Preference preference = Session.Preferences.FirstOrDefault(p => p.ID == "ShowInSituKeyboardShortCuts");
            var boolValue = false;
            if (preference != null && Boolean.TryParse(preference.Value.ToString(), out boolValue))
            {
                // The value is written only when it differs from the stored one.
                if (showKeyboardShortCut != boolValue)
                {
                    preference.SetValue(showKeyboardShortCut);
                }
            }

            else
            {
                // Reached when the preference is missing or its value does not parse; nothing is
                // saved and a log entry is written instead.
                Logger.LogData("In-Situ SetShowKeyboardShortCutsPref can be saved.", false);
            }
        }

        /// <summary>
        /// An override that does not call the base method stops ShortCutVisibleChanged from being
        /// raised; the same applies to the other virtual On methods.
        /// </summary>
        protected virtual void OnShortCutEvent(bool oldValue, bool newValue)
        {
            if (this.ShortCutVisibleChanged != null)
            {
                ShortCutVisibleChanged(this, new ChangeEventArgs<bool>(oldValue, newValue));
            }
        }

        protected virtual void OnIsActiveChanged(bool oldValue, bool newValue)
        {
            if (this.IsActiveChanged != null)
            {
                IsActiveChanged(this, new ChangeEventArgs<bool>(oldValue, newValue));
            }
        }

        /// <summary>
        /// ShowShortCutCaption is refreshed on every call. ToneButtonCaption uses the
        /// ToneWithShortCut key when ShowKeyShortCut is true and the Tone key otherwise.
        /// </summary>
        protected virtual void GetCaptions()
        {
            if (StringSvcMgr != null)
            {
                ShowShortCutCaption = StringSvcMgr.GetString(LocalStrings.ShowKeyShortCut);
                if (ShowKeyShortCut)
                {
                    ToneButtonCaption = StringSvcMgr.GetString(LocalStrings.ToneWithShortCut);
                }

                else
                {
                    ToneButtonCaption = StringSvcMgr.GetString(LocalStrings.Tone);
                }
            }
        }

        protected virtual void OnToneStarted(ToneEventArgs e)
        {
            if (this.ToneStarted != null)
            {
                ToneStarted(this, e);
            }
        }

        protected virtual void OnToneStopped(ToneEventArgs e)
        {
            if (this.ToneStopped != null)
            {
                ToneStopped(this, e);
            }
        }

        /// <summary>
        /// Handles the controller's tone events and passes the arguments on through the virtual On
        /// methods, so derived classes can intercept them.
        /// </summary>
        private void ControllerToneStopped(object sender, ToneEventArgs e)
        {
            OnToneStopped(e);
        }

        private void ControllerToneStarted(object sender, ToneEventArgs e)
        {
            OnToneStarted(e);
        }

        #region === INotifyPropertyChanged ==========
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected so that derived classes can raise changes for their own properties.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, eventArgs);
            }
        }
        #endregion

        /// <summary>
        /// These cached arguments are shared by every instance, and each string must match its
        /// property name for bindings to update.
        /// </summary>
        private static readonly PropertyChangedEventArgs _ControllerEventArgs = new PropertyChangedEventArgs("Controller");
        private static readonly PropertyChangedEventArgs _IsActiveEventArgs = new PropertyChangedEventArgs("IsActive");
        private static readonly PropertyChangedEventArgs _IsIdleEventArgs = new PropertyChangedEventArgs("IsIdle");
        private static readonly PropertyChangedEventArgs _ShowKeyShortCutEventArgs = new PropertyChangedEventArgs("ShowKeyShortCut");
        private static readonly PropertyChangedEventArgs ShowKeyShortCutCheckBoxStyleArgs = new PropertyChangedEventArgs("ShowKeyShortCutCheckBoxStyle");
        private static readonly PropertyChangedEventArgs _ComboBoxStyleEventArgs = new PropertyChangedEventArgs("ComboBoxStyle");
        private static readonly PropertyChangedEventArgs _ToneButtonCaptionEventArgs = new PropertyChangedEventArgs("ToneButtonCaption");
        private static readonly PropertyChangedEventArgs _ToneFillBrushEventArgs = new PropertyChangedEventArgs("ToneFillBrush");
        private static readonly PropertyChangedEventArgs _ShowShortCutCaptionEventArgs = new PropertyChangedEventArgs("ShowShortCutCaption");
    }
}
