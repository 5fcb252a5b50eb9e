using Newtonsoft.Json;
using CyveZo.Fuse3.AutomatedPreference.Interfaces.Models;
using CyveZo.XPlatform.Json;
using System.Collections.Generic;

namespace CyveZo.Fuse3.AutomatedPreference.Models
{
    /// <summary>
    /// Automated preferences model
    /// </summary>
    public class AutomatedPreferencesModel : IAutomatedPreferencesModel
    {
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Items
        /// </summary>
        [JsonConverter(typeof(ListConcreteTypeJsonConverter<IAutomatedPreferencesItemModel, AutomatedPreferencesItemModel>))]
        public List<IAutomatedPreferencesItemModel> Items { get; set; }

        /// <summary>
        /// Session count
        /// </summary>
        public int SessionCount { get; set; }

        /// <summary>
        /// Brand
        /// </summary>
        public string Brand { get; set; }

        /// <summary>
        /// Is preferences changed
        /// </summary>
        public bool IsPreferencesChanged { get; set; }

        #endregion PUBLIC PROPERTIES



        #region CONSTRUCTORS

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="items">Items</param>
        /// <param name="sessionCount">Session count</param>
        /// <param name="brand">Brand</param>
        public AutomatedPreferencesModel(List<IAutomatedPreferencesItemModel> items, int sessionCount, string brand)
        {
            Items = items;
            SessionCount = sessionCount;
            Brand = brand;
        }

        #endregion CONSTRUCTORS
    }
}
