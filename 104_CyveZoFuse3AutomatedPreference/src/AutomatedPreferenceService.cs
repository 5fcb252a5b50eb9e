using Newtonsoft.Json;
using CyveZo.Fuse3.AutomatedPreference.Interfaces;
using CyveZo.Fuse3.AutomatedPreference.Interfaces.Models;
using CyveZo.Fuse3.AutomatedPreference.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.AutomatedPreference
{
    /// <summary>
    /// Provider class to provide Automated Preferences Service
    /// </summary>
    public class AutomatedPreferenceService : IAutomatedPreferenceService
    {
        #region FIELD LEVEL VARIABLES



        private IAutomatedPreferencesModel _AutomatedPreferencesModel;

        private int _SessionId;

        private bool _Encrypt;

        private int _SampleSize;
        private int _MinimumSessionCount;
        private int _Percentage;

        #endregion FIELD LEVEL VARIABLES



        #region PUBLIC PROPERTIES

        /// <summary>
        /// Product brand associated
        /// </summary>
        public string Brand { get; private set; }

        /// <summary>
        /// File path to save Automated Preferences
        /// </summary>
        public string FilePath { get; private set; }

        #endregion PUBLIC PROPERTIES



        #region CONSTRUCTORS

        /// <summary>
        /// Constructor
        /// </summary>
        public AutomatedPreferenceService(bool encrypt) => _Encrypt = encrypt;

        #endregion CONSTRUCTORS



        #region INITIALIZE

        /// <summary>
        /// Service initialize
        /// </summary>
        /// <param name="brand">brand</param>
        /// <param name="filePath">File path to save AutomatedPreferences</param>
        /// <returns>awaitable</returns>
        public Task Initialize(string brand, string filePath, int sampleSize, int minimumSessionCount, int percentage)
        {
            FilePath = filePath;
            Brand = brand;
            _SampleSize = sampleSize;
            _MinimumSessionCount = minimumSessionCount;
            _Percentage = percentage;

            // The service is only usable once this load has finished, because until then the model
            // can be null and the public methods would skip it or throw.
            return LoadAutomatedPreferences(string.Empty);
        }

        #endregion INITIALIZE



        #region PUBLIC METHODS

        /// <summary>
        /// Adds SelectedValue to AutomatedPreferences.
        /// </summary>
        /// <param name="preferenceId">Preference id</param>
        /// <param name="valueId">Id of the selected value</param>
        public void AddToAutomatedPreferences(string preferenceId, string valueId)
        {
            if (_AutomatedPreferencesModel != null && _AutomatedPreferencesModel.Items != null)
            {
                var item = _AutomatedPreferencesModel.Items.FirstOrDefault(item => item.PreferenceId == preferenceId);

                if (item == null)
                {
                    item = new AutomatedPreferencesItemModel(preferenceId, new List<IAutomatedPreferenceValue>());
                    _AutomatedPreferencesModel.Items.Add(item);
                }

                if (item.Values != null)
                {
                    // The session id is incremented on every added value, not once per session, so
                    // two preferences picked in the same session receive different ids. The
                    // constructor of AutomatedPreferenceValue receives the id but does not store
                    // it.
                    item.Values.Add(new AutomatedPreferenceValue(valueId, _SessionId++));
                    // Values is kept as a sliding window of at most _SampleSize entries in
                    // insertion order. Index 0 is always the oldest entry, and that is the one
                    // removed. With a sample size of 10, the 11th pick drops the 1st.
                    if (item.Values.Count > _SampleSize)
                    {
                        RemoveOldestEntry(preferenceId);
                    }
                }
            }
        }

        /// <summary>
        /// Get AutomatedPreferencesItemModel for provided preferenceId
        /// </summary>
        /// <param name="preferenceId">Preference id</param>
        /// <returns>IAutomatedPreferencesItemModel</returns>
        public IAutomatedPreferencesItemModel? GetAutomatedPreferencesItemModel(string preferenceId)
            => _AutomatedPreferencesModel?.Items?.FirstOrDefault(i => i.PreferenceId == preferenceId);

        /// <summary>
        /// Get all PreferenceIds where THRESHOLD is reached.
        /// </summary>
        /// <returns>Preference ids</returns>
        public List<string> GetThresholdReachedPreferences()
        {
            var preferenceIds = new List<string>();

            // This throws if called before Initialize has completed, or if a loaded file has null
            // Items.
            foreach (var automatedPreferencesItem in _AutomatedPreferencesModel!.Items)
            {
                if (IsThresholdReached(automatedPreferencesItem.PreferenceId))
                {
                    preferenceIds.Add(automatedPreferencesItem.PreferenceId);
                }
            }

            return preferenceIds;
        }

        /// <summary>
        /// If threshold is met, return true.
        /// Threshold is met if sessioncount is reached and the most selected value reaches the percentage.
        /// </summary>
        /// <param name="preferenceId">Preference id</param>
        /// <returns>Is threshold reached</returns>
        public bool IsThresholdReached(string preferenceId)
        {
            // Find preference
            var preference = GetAutomatedPreferencesItemModel(preferenceId);

            if (preference != null)
            {
                // Every recorded value counts as one session for this preference, so the window
                // size is the denominator.
                var sessionCount = preference.Values.Count;

                var valueGrouping = GetValueGrouping(preference);

                // Check againt session count
                if (sessionCount >= _MinimumSessionCount && IsPercentageReached(valueGrouping!.Count(), sessionCount))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If threshold is met, return true.
        /// Threshold is met if sessioncount is reached and the value reaches the percentage.
        /// </summary>
        /// <param name="preferenceId">Preference id</param>
        /// <param name="valueId">Value id</param>
        /// <returns>Is threshold reached</returns>
        public bool IsThresholdReached(string preferenceId, ref string valueId)
        {
            // Find preference
            var preference = GetAutomatedPreferencesItemModel(preferenceId);

            if (preference != null)
            {
                var sessionCount = preference.Values.Count;

                // New value inserted
                if (sessionCount == _MinimumSessionCount)
                {
                    var valueGrouping = GetValueGrouping(preference);

                    // Check againt session count
                    if (IsPercentageReached(valueGrouping!.Count(), sessionCount))
                    {
                        valueId = valueGrouping!.Key;
                        return true;
                    }
                }
                else if (sessionCount > _MinimumSessionCount)
                {
                    // If valueId has never been recorded for this preference, the result is null
                    // and the method returns false.
                    var valueGrouping = GetValueGrouping(preference, valueId);

                    if (valueGrouping != null && IsPercentageReached(valueGrouping.Count(), sessionCount))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Save Automated Preferences
        /// </summary>
        /// <param name="encryptionKey">The encryption key</param>
        /// <returns>awaitable</returns>
        public async Task SaveAutomatedPreferences(string encryptionKey)
        {
            // The encryption key and _Encrypt are not used by this method, so the file is always
            // written as indented plain JSON.
            var automatedPreferencesString = JsonConvert.SerializeObject(_AutomatedPreferencesModel, CreateJsonSettings());
            try
            {
                // Any write failure is swallowed, so a failed save leaves only the in-memory state
                // and the caller is never told.
                await File.WriteAllTextAsync(FilePath, automatedPreferencesString);
            }
            catch { }
        }

        /// <summary>
        /// Is preferences changed
        /// </summary>
        /// <returns>Is preferences changed</returns>
        public bool GetIsPreferencesChanged()
            => _AutomatedPreferencesModel.IsPreferencesChanged;

        /// <summary>
        /// Sets 'IsPreferencesChanged'
        /// </summary>
        /// <param name="isPreferencesChanged">Is preferences changed</param>
        /// <returns>awaitable</returns>
        public Task SetIsPreferencesChanged(bool isPreferencesChanged)
        {
            _AutomatedPreferencesModel.IsPreferencesChanged = isPreferencesChanged;
            return SaveAutomatedPreferences(string.Empty);
        }

        #endregion PUBLIC METHODS



        #region PRIVATE METHODS

        /// <summary>
        /// Loads Automated Preferences from disk
        /// Inits new if it not exists
        /// </summary>
        /// <param name="encryptionKey">The encryption key</param>
        /// <returns>awaitables</returns>
        private async Task LoadAutomatedPreferences(string encryptionKey)
        {
            if (File.Exists(FilePath))
            {
                var json = await File.ReadAllTextAsync(FilePath);
                // A missing file or a "null" literal leaves the model null and falls through to a
                // fresh model. Malformed JSON throws out of Initialize.
                _AutomatedPreferencesModel = JsonConvert.DeserializeObject<AutomatedPreferencesModel>(json, CreateJsonSettings());
            }

            if (_AutomatedPreferencesModel == null)
            {
                InitializeAutomatedPreferencesModel();
            }

            // The stored SessionCount is advanced once per load. It acts as the starting point for
            // _SessionId, so ids keep rising across runs. For example, a stored value of 4 gives a
            // first id of 5. It is written back on the next save.
            _SessionId = _AutomatedPreferencesModel.SessionCount + 1;
            _AutomatedPreferencesModel.SessionCount = _SessionId;
        }

        /// <summary>
        /// Initialize model
        /// </summary>
        private void InitializeAutomatedPreferencesModel()
        {
            if (_AutomatedPreferencesModel == null)
            {
                // The fresh model takes the brand set in Initialize, which is why Brand must be
                // assigned before the load.
                _AutomatedPreferencesModel = new AutomatedPreferencesModel(new List<IAutomatedPreferencesItemModel>(), 0, Brand);
            }
        }

        /// <summary>
        /// Remove the oldest entry (0) in values
        /// </summary>
        /// <param name="preferenceId">Preference id</param>
        private void RemoveOldestEntry(string preferenceId)
        {
            // Only the first item with a matching id is trimmed, which matches the item that
            // AddToAutomatedPreferences appended to.
            var item = _AutomatedPreferencesModel.Items.Where(i => i.PreferenceId == preferenceId)?.FirstOrDefault();
            item?.Values?.RemoveAt(0);
        }

        /// <summary>
        /// Create json settings
        /// </summary>
        /// <returns>JsonSerializerSettings</returns>
        private JsonSerializerSettings CreateJsonSettings()
            => new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };

        #region LINQ

        /// <summary>
        /// Get a ValueGrouping by counts
        /// </summary>
        /// <param name="item">item</param>
        /// <returns>IGrouping<string, IAutomatedPreferenceValue></returns>
        private IGrouping<string, IAutomatedPreferenceValue>? GetValueGrouping(IAutomatedPreferencesItemModel? item)
        {
            if (item == null)
                return null;

            var values = item.Values;

            if (values == null)
                return null;

            var valueGrouping = values.GroupBy(i => i.SelectedValue);

            if (valueGrouping == null)
                return null;

            // Both null checks after GroupBy never fire, because LINQ never returns null. An empty
            // Values list still makes First throw.
            var orderedValueGrouping = valueGrouping.OrderByDescending(grp => grp.Count());
            if (orderedValueGrouping == null)
                return null;

            return orderedValueGrouping.First();
        }

        /// <summary>
        /// Get a specific ValueGrouping by specific valueId
        /// </summary>
        /// <param name="item">item</param>
        /// <returns>IGrouping<string, IAutomatedPreferenceValue></returns>
        private IGrouping<string, IAutomatedPreferenceValue>? GetValueGrouping(IAutomatedPreferencesItemModel? item, string valueId)
        {
            if (item == null)
                return null;

            var values = item.Values;

            if (values == null)
                return null;

            var valueGrouping = values.GroupBy(i => i.SelectedValue);

            if (valueGrouping == null)
                return null;

            return valueGrouping.FirstOrDefault(grp => grp.Key == valueId);
        }

        /// <summary>
        /// Get the last MINIMUMSESSIONCOUNT automatedpreferencesvalues
        /// </summary>
        /// <param name="values">Values</param>
        /// <returns>List<IAutomatedPreferenceValue></returns>
        private List<IAutomatedPreferenceValue>? GetLastAutomatedPreferenceValues(List<IAutomatedPreferenceValue>? values)
        {
            if (values != null && values.Count > _MinimumSessionCount)
            {
                // This keeps only the most recent _MinimumSessionCount entries. For example, with
                // 7 values and a minimum of 5, it skips 2.
                return values.Skip(values.Count - _MinimumSessionCount).ToList();
            }

            return values;
        }
        #endregion


        /// <summary>
        /// Calculates threshold count
        /// </summary>
        /// <returns>Threshold count</returns>
        int GetThresholdCount()
            => (_MinimumSessionCount * _Percentage) / 100;

        /// <summary>
        /// Checks if percentage is reached
        /// </summary>
        /// <param name="count">Value count</param>
        /// <param name="totalCount">Total count</param>
        /// <returns>Is percentage reached</returns>
        bool IsPercentageReached(int count, int totalCount)
            => (count * 100) / totalCount >= _Percentage;

        #endregion PRIVATE METHODS
    }
}
