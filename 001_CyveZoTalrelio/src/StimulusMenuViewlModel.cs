using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Provides a view model (i.e. -- a data wrapper) class that a view (in Talrelio's case --
    /// a XAML-derived WPF UI) can use so that Views don't have to "know" about PreferenceEnums
    /// or how related Domain Services Commands and internal framework data should be rendered
    /// in the UI.  Commonly provided functionality includes:
    /// - Exposing related DomainService Commands
    /// - Merging data "presentable" in a UI (i.e. -- exposing a strongly typed code-based object as a string)
    /// - Exposing methods that are significant for a given UI section
    /// 
    /// See the Passive View Supervising Controller MVP pattern for more details.
    /// </summary>
    public class StimulusMenuViewlModel : INotifyPropertyChanged
    {
        private PreferenceEnum _Preference;
        private MenuCommands _MenuCommands;
        private ISession _Session;
        private ObservableCollection<CommandViewModel> _Stimuli = new ObservableCollection<CommandViewModel>();

        /// <summary>
        /// Constructor for the StimulusMenuViewlModel
        /// </summary>
        /// <param name="pref">A reference to the Domain Service's Stimulus Preference enum</param>
        /// <param name="menuCommands">A reference to the Domain Service's Command Manager</param>
        /// <param name="session">A reference to the Current Domain Service Session</param>
        public StimulusMenuViewlModel(PreferenceEnum pref, MenuCommands menuCommands, ISession session)
        {
            if (pref == null)
            {
                throw new System.ArgumentNullException("You must provide a valid Preference instance to use this class.");
            }
            if (menuCommands == null)
            {
                throw new System.ArgumentNullException("You must provide a valid MenuCommands instance to use this class.");
            }
            if (session == null)
            {
                throw new System.ArgumentNullException("You must provide a valid Session instance to use this class.");
            }

            _Preference = pref;
            _MenuCommands = menuCommands;
            _Session = session;

            // The list is built before the selection is marked. The session handler is attached
            // only after both steps, so it never sees a half-built list.
            GetStimuli();
            SetCurrentStimulus();
            _Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
        }

        /// <summary>
        /// The ObservableCollection including CommandViewModels for the "Stimulus" Preference
        /// </summary>
        public ObservableCollection<CommandViewModel> Stimuli
        {
            get
            {
                return _Stimuli;
            }
            private set
            {
                _Stimuli = value;
                this.OnPropertyChanged(_StimuliEventArgs);
            }
        }

        private void GetStimuli()
        {
            // Clearing lets this be rerun without duplicating entries.
            Stimuli.Clear();

            // There is one entry per preference value. All entries share the same command and
            // carry the preference and value, so the command knows which stimulus was picked.
            foreach (PreferenceValue val in _Preference.Values)
            {
                ObjectName header = val.Name;
                ICommand setPreferenceCommand = _MenuCommands.View_SetStimulus;
                CommandViewModel stim = new CommandViewModel(header , setPreferenceCommand, _Preference, val);
                Stimuli.Add(stim);
            }
        }

        private void SetCurrentStimulus()
        {
            StimulusTypes currentStim = _Session.StimulusType;
            foreach (CommandViewModel cm in Stimuli)
            {
                // Each value ID must parse as a StimulusTypes name or number, or Enum.Parse
                // throws. Every entry is recomputed, so a previously selected entry is cleared.
                cm.IsSelected = ((StimulusTypes)System.Enum.Parse(typeof(StimulusTypes), cm.PreferenceValue.ID)) == currentStim;
            }
        }

        void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other session properties are ignored. Only the selection marks change, and the list
            // itself is not rebuilt.
            if (e.PropertyName == "StimulusType")
            {
                SetCurrentStimulus();
            }
        }

        #region INotifyPropertyChanged Interface Implementation

        /// <summary>
        /// These are shared event args, so raising the change does not allocate each time.
        /// </summary>
        private static readonly PropertyChangedEventArgs _StimuliEventArgs =
            new PropertyChangedEventArgs("Stimuli");

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default handler for the INotifyPropertyChanged Interface implementation.
        /// </summary>
        /// <param name="eventArgs"></param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // This is null when nothing is subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, eventArgs);
            }
        }

        #endregion
    }
}
