using CyveZo.Fuse3.AutomatedPreference.Interfaces.Models;

namespace CyveZo.Fuse3.AutomatedPreference.Models
{
    /// <summary>
    /// Values model
    /// </summary>
    public class AutomatedPreferenceValue : IAutomatedPreferenceValue
    {
        #region PUBLIC PROPERTIES

        /// <summary>
        /// SelectedValue
        /// </summary>
        public string SelectedValue { get; set; }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="valueId">ValueId</param>
        public AutomatedPreferenceValue(string valueId, int sessionId) =>
            SelectedValue = valueId;

        #endregion CONSTRUCTORS
    }
}
