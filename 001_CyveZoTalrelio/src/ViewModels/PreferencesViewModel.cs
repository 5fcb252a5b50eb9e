using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio.ViewModels
{
    /// <summary>
    /// The preferences dialog's model: the session's named preferences, edited in place. OK saves
    /// them to the user's and the machine's preference files, Cancel puts back the values the
    /// dialog opened with. The four frequent-environment slots (the fitting's programs) hold four
    /// different environments.
    /// </summary>
    public class PreferencesViewModel : INotifyPropertyChanged, IDisposable
    {
        private static readonly string[] FrequentEnvironmentIDs =
        {
            PreferenceIDs.FrequentEnvironments1, PreferenceIDs.FrequentEnvironments2,
            PreferenceIDs.FrequentEnvironments3, PreferenceIDs.FrequentEnvironments4
        };

        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        private readonly ICommand _CloseCommand;
        private readonly Dictionary<Preference, object> _OriginalValues = new Dictionary<Preference, object>();
        private readonly List<PreferenceEnum> _EnvironmentSlots = new List<PreferenceEnum>();
        private PreferenceEnum _LastChangedSlot;

        public PreferencesViewModel(ISession session, IStringServiceManager strManager, ICommand closeCommand)
        {
            _Session = session;
            _StringServiceManager = strManager;
            _CloseCommand = closeCommand;

            Preferences = (_Session.Preferences ?? new CyveZo.Fuse.Domain.Preferences()).Where(p => p != null && p.Name != null).ToList();
            foreach (Preference pref in _Session.Preferences ?? new CyveZo.Fuse.Domain.Preferences())
            {
                _OriginalValues[pref] = pref.Value;
            }

            EnvironmentsPref = _Session.FindPreference(PreferenceIDs.FrequentEnvironments);
            foreach (string id in FrequentEnvironmentIDs)
            {
                if (_Session.FindPreference(id) is PreferenceEnum slot)
                {
                    _EnvironmentSlots.Add(slot);
                    slot.PropertyChanged += OnEnvironmentSlotChanged;
                }
            }

            OkCommand = new DelegateCommand(() => Save());
            CancelCommand = new DelegateCommand(() =>
            {
                CancelChanges();
                _CloseCommand?.Execute(false);
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The preferences the dialog lists (those with a name to show).
        /// </summary>
        public List<Preference> Preferences { get; private set; }

        /// <summary>
        /// The environments the frequent-environment slots choose from; null where the product
        /// line has none, so the slots have no rules to follow.
        /// </summary>
        public Preference EnvironmentsPref { get; private set; }

        public ICommand OkCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// A preference's value differs from the one the dialog opened with.
        /// </summary>
        public bool IsDirty
        {
            get { return _OriginalValues.Any(pair => !Equals(pair.Key.Value, pair.Value)); }
        }

        /// <summary>
        /// Puts back the values the dialog opened with.
        /// </summary>
        public void CancelChanges()
        {
            foreach (KeyValuePair<Preference, object> pair in _OriginalValues)
            {
                if (!Equals(pair.Key.Value, pair.Value))
                {
                    pair.Key.SetValue(pair.Value);
                }
            }
            NotifyChange(nameof(IsDirty));
        }

        /// <summary>
        /// The slot chosen last keeps its environment; another slot holding the same one takes the
        /// first environment no other slot holds.
        /// </summary>
        public void ApplyFrequentEnvironmentsProgramSlotRules()
        {
            PreferenceEnum kept = _LastChangedSlot;
            if (kept == null || kept.Value == null)
            {
                return;
            }
            foreach (PreferenceEnum slot in _EnvironmentSlots.Where(s => s != kept && s.Value != null && s.Value.ID == kept.Value.ID))
            {
                PreferenceValue free = slot.Values.FirstOrDefault(v => !_EnvironmentSlots.Any(s => s.Value != null && s.Value.ID == v.ID));
                if (free != null)
                {
                    slot.Value = free;
                }
            }
            _LastChangedSlot = kept;
        }

        private void OnEnvironmentSlotChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Preference.PropertyKeyNames.Value)
            {
                _LastChangedSlot = sender as PreferenceEnum;
            }
        }

        private void Save()
        {
            ConfigMan.Instance.SavePreferences(SourcePreference.User | SourcePreference.Machine);
            foreach (Preference pref in _OriginalValues.Keys.ToList())
            {
                _OriginalValues[pref] = pref.Value;
            }
            _CloseCommand?.Execute(true);
        }

        private void NotifyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            foreach (PreferenceEnum slot in _EnvironmentSlots)
            {
                slot.PropertyChanged -= OnEnvironmentSlotChanged;
            }
            _EnvironmentSlots.Clear();
        }
    }
}
