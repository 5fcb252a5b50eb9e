/*
 * Holds one preference id and the list of values chosen for it, which the service appends to,
 * trims from index 0 once it exceeds the sample size, and groups by SelectedValue to test
 * thresholds. The Values property carries a Newtonsoft converter attribute parameterised with the
 * interface and AutomatedPreferenceValue.
 */
using Newtonsoft.Json;
using CyveZo.Fuse3.AutomatedPreference.Interfaces.Models;
using CyveZo.XPlatform.Json;
using System.Collections.Generic;

namespace CyveZo.Fuse3.AutomatedPreference.Models
{
    /// <summary>
    /// Items model
    /// </summary>
    public class AutomatedPreferencesItemModel : IAutomatedPreferencesItemModel
    {
        #region FIELD LEVEL VARIABLES

        private string _PreferenceId;
        /// <summary>
        /// Kept oldest first, because the service adds at the end and removes at index 0.
        /// </summary>
        private List<IAutomatedPreferenceValue> _Values;

        #endregion



        #region PROPERTIES

        /// <summary>
        /// PreferenceId
        /// </summary>
        public string PreferenceId
        {
            get => _PreferenceId;
            set => _PreferenceId = value;
        }

        /// <summary>
        /// Values
        /// </summary>
        [JsonConverter(typeof(ListConcreteTypeJsonConverter<IAutomatedPreferenceValue, AutomatedPreferenceValue>))]
        public List<IAutomatedPreferenceValue> Values
        {
            get => _Values;
            set => _Values = value;
        }

        #endregion PROPERTIES

        #region CONSTRUCTORS

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="preferenceId">PreferenceId</param>
        /// <param name="values">Values</param>
        public AutomatedPreferencesItemModel(string preferenceId, List<IAutomatedPreferenceValue> values)
        {
            _PreferenceId = preferenceId;
            // Stores the given list itself rather than a copy, so the service's later Add and
            // RemoveAt calls change that same list.
            _Values = values;
        }

        #endregion CONSTRUCTORS
    }
}
