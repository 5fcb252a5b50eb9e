/*
 * Keeps a UI copy of the patient's frequent-environment slots in step with the session.
 * Construction and each HostLoaded event rebuild the collection from session preferences. Each
 * rebuild then runs one update pass that forces slots after an off slot, or after a Default slot
 * 0, to off, sets each slot's IsEnabled, and writes the values back to the patient. A user change
 * first marks the edited slot temporary or restores its original source, then runs the same pass.
 * While a pass runs, _UpdateFrequentEnvironmentsInProgress makes change calls return early, and
 * _IsInitializing keeps the first write-back from calling the patient's
 * UpdateFrequentEnvironments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomControls.FrequentEnvironments;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DomainSupport;


namespace CyveZo.Fuse.UI.CustomControls
{
    public class FrequentEnvironmentsViewModel : BaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Requires a session with a patient. The collection is built before HostLoaded is
        /// subscribed, and the first pass runs with _IsInitializing set.
        /// </summary>
        public FrequentEnvironmentsViewModel()
        {
            if (Session.Instance == null)
            {
                throw new Exception("Session cannot be null");
            }
            if (Session.Instance.Patient == null)
            {
                throw new Exception("Patient cannot be null");
            }
            _Session = Session.Instance;
            Initialize();

            _Session.HostLoaded += new EventHandler(OnHostLoaded);
        }
        #endregion

        #region Members
        private ISession _Session;
        /// <summary>
        /// True while a rebuild or update pass runs; any ChangeFrequentEnvironment call arriving
        /// meanwhile returns without starting another pass.
        /// </summary>
        private bool _UpdateFrequentEnvironmentsInProgress;
        /// <summary>
        /// Set only inside Initialize; while true, UpdatePatientFrequentEnvironments skips the
        /// patient-level update call.
        /// </summary>
        private bool _IsInitializing;
        private SourcePreference _OriginalSource = SourcePreference.Platform;

        #endregion

        #region Indexers
        public ObservableCollection<FrequentEnvironment> FrequentEnvironments
        {
            get;
            set;
        }
        #endregion

        #region Methods
        protected void SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Entry point from the control's selection handler: adjust the edited slot's source, then
        /// re-run the full pass over all slots.
        /// </summary>
        internal void ChangeFrequentEnvironment(object objectFrequentEnvironment)
        {
            if (_UpdateFrequentEnvironmentsInProgress)
            {
                return;
            }

            SetChangedProgramID(objectFrequentEnvironment);
            UpdateFrequentEnvironments();
        }

        /// <summary>
        /// Returns without change unless there is an item, at least one active product side, a
        /// patient and a slot list. DefaultValue is the baseline stored by
        /// CacheOriginalEnvironments. Moving away from it while the patient slot keeps its original
        /// source marks the UI preference Temp. Moving back to it while the source differs restores
        /// the original source.
        /// </summary>
        private void SetChangedProgramID(object objectFrequentEnvironment)
        {
            if (objectFrequentEnvironment == null || (_Session.ActiveProductLeft == null && _Session.ActiveProductRight == null) || _Session.Patient == null || _Session.Patient.FrequentEnvironments == null)
            {
                return;
            }

            FrequentEnvironment frequentEnvironment = objectFrequentEnvironment as FrequentEnvironment;
            if (frequentEnvironment != null && frequentEnvironment.EnvironmentPreference != null && frequentEnvironment.EnvironmentPreference.Value != null)
            {
                int programIndex = frequentEnvironment.ProgramIndex;
                // ProgramIndex must address an existing patient slot. The same number indexes the
                // UI collection, because InitializeFrequentEnvironmentsCollection adds one item
                // per patient slot in order.
                if (programIndex < 0 || programIndex >= _Session.Patient.FrequentEnvironments.Count) return;
                if (_Session.Patient.FrequentEnvironments[programIndex] != null && _Session.Patient.FrequentEnvironments[programIndex].Source == _Session.Patient.FrequentEnvironments[programIndex].OriginalSource && frequentEnvironment.EnvironmentPreference.DefaultValue != frequentEnvironment.EnvironmentPreference.Value)
                {
                    ((Preference)this.FrequentEnvironments[programIndex].EnvironmentPreference).Source = SourcePreference.Temp;
                }
                else if (_Session.Patient.FrequentEnvironments[programIndex].Source != _Session.Patient.FrequentEnvironments[programIndex].OriginalSource && frequentEnvironment.EnvironmentPreference.DefaultValue == frequentEnvironment.EnvironmentPreference.Value)
                {
                    // the value was changed back to the default, set the source back to whatever it came in as
                    ((Preference)this.FrequentEnvironments[programIndex].EnvironmentPreference).Source = _Session.Patient.FrequentEnvironments[programIndex].OriginalSource;
                }
            }
        }

        private void UpdateFrequentEnvironments()
        {
            if (this.FrequentEnvironments == null || this.FrequentEnvironments.Count == 0)
            {
                return;
            }

            // Set before any value is rewritten and cleared in the finally, even if the pass
            // throws.
            _UpdateFrequentEnvironmentsInProgress = true;
            try
            {
                // find the off program
                FrequentEnvironment off = this.FrequentEnvironments.FirstOrDefault(e => (e.EnvironmentPreference.Value != null && e.EnvironmentPreference.Value.ID == "None"));
                // Position of the first slot already set to None, or Count when none is, meaning
                // no slot lies past an off slot yet.
                int firstInactive = this.FrequentEnvironments.Count;
                if (off != null)
                {
                    // all environments are after "Off"
                    firstInactive = this.FrequentEnvironments.IndexOf(off);
                }
                int inactiveCount = 0;
                int defaultCount = 0;
                for (int index = 0; index < this.FrequentEnvironments.Count; index++)
                {
                    FrequentEnvironment environment = this.FrequentEnvironments[index];
                    if (environment == null || environment.EnvironmentPreference == null || environment.EnvironmentPreference.Value == null)
                    {
                        continue;
                    }
                    // find an off program
                    PreferenceValue offValue = environment.EnvironmentPreference.Values.FirstOrDefault(p => p.ID == "None");
                    // offValue is this slot's own None entry from its Values, or null when it has
                    // none. The None count and a Default choice in slot 0 drive the rules below.
                    if (environment.EnvironmentPreference.Value.ID == "None")
                    {
                        inactiveCount++;
                    }
                    else if (index == 0 && environment.EnvironmentPreference.Value.ID == "Default")
                    {
                        defaultCount++;
                    }
                    // Example: values A, B, None, C give firstInactive 2. Slots 0 to 2 are left
                    // alone; slot 3 lies past the off slot, so it is set to its None entry,
                    // inactiveCount becomes 2 and the slot is disabled. If slot 0 is Default
                    // instead, every later slot is forced to its None entry and disabled.
                    if (index > 0 && this.FrequentEnvironments[index].EnvironmentPreference.Value != offValue)
                    {
                        // only allow one default program and off to be assigned after the first - see limitations on Frequent Environments UI
                        if (defaultCount > 0 || index > firstInactive || inactiveCount > 2)
                        {
                            this.FrequentEnvironments[index].EnvironmentPreference.Value = offValue;
                            inactiveCount++;
                            // Only the first forced slot moves firstInactive, so later slots keep
                            // comparing against the earliest off position.
                            if (firstInactive == this.FrequentEnvironments.Count)
                            {
                                // set to the new first inactive location
                                firstInactive = index;
                            }
                        }
                    }
                    bool IsProgramEnabled = true;
                    // A slot is disabled after a Default slot 0, once more than one None has been
                    // counted, or past the first off slot; in the example above, the None in slot
                    // 2 stays enabled.
                    if ((defaultCount > 0 && index > 0) || inactiveCount > 1 || index > firstInactive)
                    {
                        IsProgramEnabled = false;
                    }
                    if (this.FrequentEnvironments[index].IsEnabled != IsProgramEnabled)
                    {
                        this.FrequentEnvironments[index].IsEnabled = IsProgramEnabled;
                    }
                }
                // update the session
                UpdatePatientFrequentEnvironments();
            }
            finally
            {
                _UpdateFrequentEnvironmentsInProgress = false;
            }
        }

        /// <summary>
        /// Copies each UI value into the patient slot whose index is parsed from the preference ID,
        /// which Clone sets to the slot number; an item whose ID does not parse is skipped.
        /// </summary>
        private void UpdatePatientFrequentEnvironments()
        {
            foreach (FrequentEnvironment environment in this.FrequentEnvironments)
            {
                int index = -1;
                SourcePreference environmentsource = SourcePreference.Platform;
                if (environment != null && int.TryParse(((Preference)environment.EnvironmentPreference).ID, out index))
                {
                    if (this._Session.Patient != null && this._Session.Patient != null && this._Session.Patient.FrequentEnvironments != null && this._Session.Patient.FrequentEnvironments.Count > index && this._Session.Patient.FrequentEnvironments[index] != null)
                    {
                        // The patient slot's source is read before the slot is overwritten, so a
                        // Temp mark from an earlier edit carries over to the new value.
                        environmentsource = this._Session.Patient.FrequentEnvironments[index].Source;
                    } 
                   
                    _Session.Patient.FrequentEnvironments[index] = environment.EnvironmentPreference.Value;

                    // if source of fe environment is set to ApplicationSet, set patient property as well so the data service can treat its source correctly
                    if (environmentsource == SourcePreference.Temp || ((Preference)environment.EnvironmentPreference).Source == SourcePreference.Temp )
                    {
                        _Session.Patient.FrequentEnvironments[index].Source = SourcePreference.Temp;
                    }
                }
            }

            if (!_IsInitializing)
                // do not got into the data service when initializing this collection
            {
                _Session.Patient.UpdateFrequentEnvironments();
            }
        }

        private PreferenceEnum GetPreferenceEnum(string prefID)
        {
            return _Session.FindPreference(prefID) as PreferenceEnum;
        }

        /// <summary>
        /// Called by the control after load: clears the session's change tracking, then makes each
        /// slot's current value its DefaultValue, giving SetChangedProgramID a new baseline to
        /// compare edits against.
        /// </summary>
        internal void CacheOriginalEnvironments()
        {
            _Session.ClearFrequentEnvironmentsChanges();
            foreach (FrequentEnvironment environment in from fe in this.FrequentEnvironments
                                                        where fe.EnvironmentPreference != null && !(fe.EnvironmentPreference.DefaultValue == fe.EnvironmentPreference.Value)
                                                        select fe)
            {
                environment.EnvironmentPreference.DefaultValue = environment.EnvironmentPreference.Value;
            }
        }

        internal bool FrequentEnvironmentsProcessed()
        {
            // True when no slot's value has a Temp source, including when the collection is empty;
            // the control only stores a new baseline in that case.
            return this.FrequentEnvironments.FirstOrDefault(fe => fe.EnvironmentPreference != null && fe.EnvironmentPreference.Value.Source == SourcePreference.Temp) == null;
        }

        /// <summary>
        /// Builds a per-slot preference from the session's template. ID is the slot index as text,
        /// Values and DefaultValue come from the template, and a null patient value falls back to
        /// the default.
        /// </summary>
        private PreferenceEnum Clone(PreferenceEnum original, PreferenceValue value, int index)
        {
            PreferenceEnum newPreference = new PreferenceEnum();

            ((Preference)newPreference).ID = index.ToString();
            newPreference.Values = original.Values;
            newPreference.DefaultValue = original.DefaultValue;

            newPreference.Value = (value != null) ? value : original.DefaultValue;
            return newPreference;
        }

        /// <summary>
        /// Both flags are set around the first build, so population and the first pass neither
        /// re-enter the change path nor call the patient's UpdateFrequentEnvironments.
        /// </summary>
        private void Initialize()
        {
            _UpdateFrequentEnvironmentsInProgress = true;
            _IsInitializing = true;
            try
            {
                this.FrequentEnvironments = new ObservableCollection<FrequentEnvironment>();

                // initialize frequent environments
                InitializeFrequentEnvironmentsCollection();
                UpdateFrequentEnvironments();
            }
            finally
            {
                _UpdateFrequentEnvironmentsInProgress = false;
                _IsInitializing = false;
            }
        }

        /// <summary>
        /// Rebuilds one FrequentEnvironment per patient slot, in slot order, from the session
        /// template and the patient's current value; any failure is rethrown wrapped with the
        /// original exception as inner exception.
        /// </summary>
        private void InitializeFrequentEnvironmentsCollection()
        {
            try
            {
                this.FrequentEnvironments.Clear();
                for (int index = 0; index < _Session.Patient.FrequentEnvironments.Count; index++)
                {
                    PreferenceEnum environment = _Session.GetFrequentEnvironment(index);
                    this.FrequentEnvironments.Add(new FrequentEnvironment(Clone(environment, _Session.Patient.FrequentEnvironments[index], index), index));
                }

                if (this.FrequentEnvironments != null && this.FrequentEnvironments.Count > 0 && this.FrequentEnvironments[0].EnvironmentPreference != null)
                {
                    // Stays Platform when the list is empty or slot 0 has no preference.
                    this._OriginalSource = ((Preference)FrequentEnvironments[0].EnvironmentPreference).Source;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception populating frequent environments", ex);
            }
        }

        /// <summary>
        /// Rebuilds and re-runs the pass when the host loads. Unlike Initialize, _IsInitializing
        /// stays false here, so the result reaches the patient's UpdateFrequentEnvironments.
        /// </summary>
        private void OnHostLoaded(object sender, EventArgs e)
        {
            _UpdateFrequentEnvironmentsInProgress = true;
            try
            {
                InitializeFrequentEnvironmentsCollection();
                UpdateFrequentEnvironments();
            }
            finally
            {
                _UpdateFrequentEnvironmentsInProgress = false;
            }
        }

        /// <summary>
        /// Hides rather than overrides the base Dispose, so it runs only through a
        /// FrequentEnvironmentsViewModel reference, as the control holds; unsubscribing stops the
        /// session from calling OnHostLoaded on a disposed model.
        /// </summary>
        public new void Dispose()
        {
            _Session.HostLoaded -= new EventHandler(OnHostLoaded);
            base.Dispose();
        }

        #endregion
    }
}
