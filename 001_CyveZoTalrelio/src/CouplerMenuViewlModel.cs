/*
 * Builds one selectable menu entry per coupler preference value and keeps the entry matching the
 * session's coupler type marked as selected. The constructor fills Couplers, marks the current
 * entry, then subscribes to the session so later CouplerType changes re-run the same selection
 * pass. Each entry also calls that pass back after its command runs, so selection is refreshed
 * both from the session event and from the menu itself.
 */
using System;

using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CyveZo.Talrelio
{
    public class CouplerMenuViewlModel : INotifyPropertyChanged
    {
        private PreferenceEnum _Preference;
        private MenuCommands _MenuCommands;
        private ISession _Session;
        private ObservableCollection<CommandViewModel> _Couplers = new ObservableCollection<CommandViewModel>();

        public CouplerMenuViewlModel(PreferenceEnum pref, MenuCommands menuCommands, ISession session)
        {
            if (pref == null)
            {
                throw new ArgumentNullException("You must provide a valid Preference instance to use this class.");
            }

            if (menuCommands == null)
            {
                throw new ArgumentNullException("You must provide a valid MenuCommands instance to use this class.");
            }

            if (session == null)
            {
                throw new ArgumentNullException("You must provide a valid Session instance to use this class.");
            }

            _Preference = pref;
            _MenuCommands = menuCommands;
            _Session = session;

            // Order matters: the selection pass walks Couplers, so the list must be filled first;
            // subscribing last keeps session events from arriving before the list exists.
            GetCouplers();
            SetCurrentCoupler();
            _Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
        }


        public ObservableCollection<CommandViewModel> Couplers
        {
            get
            {
                return _Couplers;
            }
            // Only replacing the whole collection raises this PropertyChanged; Clear and Add in
            // GetCouplers change the same instance and are reported through the collection's own
            // CollectionChanged instead.
            private set
            {
                _Couplers = value;
                OnPropertyChanged(_CouplersEventArgs);
            }
        }

        private void GetCouplers()
        {
            Couplers.Clear();
            foreach (PreferenceValue value in _Preference.Values)
            {
                CommandViewModel couplerCommandViewModel = new CommandViewModel(value.Name, _MenuCommands.View_SetCoupler, _Preference, value);
                // The callback lets the entry refresh selection after its command runs, whether or
                // not the session raises a CouplerType change.
                couplerCommandViewModel.CommandCallback = new Action(SetCurrentCoupler);
                Couplers.Add(couplerCommandViewModel);
            }
        }

        /// <summary>
        /// Matches by ID rather than by reference, so a PreferenceValue instance from the session
        /// selects the entry with the same ID; non-matching entries are cleared, so if none
        /// matches, nothing ends up selected.
        /// </summary>
        private void SetCurrentCoupler()
        {
            PreferenceValue prefValue = _Session.CouplerType;

            foreach (CommandViewModel vm in Couplers)
            {
                if (vm.PreferenceValue.ID == prefValue.ID)
                {
                    vm.IsSelected = true;
                }
                else
                {
                    vm.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Listens for changes to the coupler type.
        /// </summary>
        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other session properties are ignored; the name is compared as a literal string.
            if (e.PropertyName == "CouplerType")
            {
                SetCurrentCoupler();
            }
        }
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _CouplersEventArgs = new PropertyChangedEventArgs("Couplers");

        #endregion
    }
}
