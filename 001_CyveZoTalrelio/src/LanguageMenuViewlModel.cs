/*
 * Builds one menu entry per language preference value and marks the entry whose ID equals the
 * session's Language string. Unlike the coupler menu, entries get no callback, so selection is
 * refreshed only when the session raises a "Language" change. The constructor subscribes to that
 * event after filling the list and marking the initial choice. While marking, the selection pass
 * may write the language back into the session when it differs from the string service manager's
 * language.
 */
using System;

using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CyveZo.Fuse.Config;

namespace CyveZo.Talrelio
{
    public class LanguageMenuViewlModel : INotifyPropertyChanged
    {
        private PreferenceEnum _Preference;
        private MenuCommands _MenuCommands;
        private ISession _Session;
        private ObservableCollection<CommandViewModel> _Languages = new ObservableCollection<CommandViewModel>();

        public LanguageMenuViewlModel(PreferenceEnum pref, MenuCommands menuCommands, ISession session)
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

            // Same order rule as the coupler menu: Languages must be filled before the selection
            // pass reads it, and the subscription comes last.
            GetLanguages();
            SetCurrentLanguage();
            _Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
        }

        public ObservableCollection<CommandViewModel> Languages
        {
            get
            {
                return _Languages;
            }
            // Raises PropertyChanged only when the whole collection is replaced; item changes go
            // through the collection's CollectionChanged.
            private set
            {
                _Languages = value;
                OnPropertyChanged(_LanguagesEventArgs);
            }
        }

        private void GetLanguages()
        {
            Languages.Clear();
            foreach (PreferenceValue value in _Preference.Values)
            {
                CommandViewModel languageCommandViewModel = new CommandViewModel(value.Name, _MenuCommands.View_SetLanguage, _Preference, value);
                Languages.Add(languageCommandViewModel);
            }
        }

        private void SetCurrentLanguage()
        {
            // The language is identified by a plain string compared directly with each entry's
            // PreferenceValue.ID.
            string currentLanguage = _Session.Language;

            foreach (CommandViewModel vm in Languages)
            {
                if (vm.PreferenceValue.ID == currentLanguage)
                {
                    vm.IsSelected = true;
                    // Only the matching entry reaches this write, and only when the session value
                    // differs from ConfigMan's StrServiceManager language; when they already agree
                    // the session is left untouched.
                    if (currentLanguage != ConfigMan.Instance.StrServiceManager.Language)
                    {
                        _Session.Language = currentLanguage;
                    }
                }
                else
                {
                    vm.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Listens for changes to the Language.
        /// </summary>
        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Filters the session's events down to the one property this menu shows.
            if (e.PropertyName == "Language")
            {
                SetCurrentLanguage();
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

        private static readonly PropertyChangedEventArgs _LanguagesEventArgs = new PropertyChangedEventArgs("Languages");

        #endregion
    }
}
