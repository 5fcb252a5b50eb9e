using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.StringService
{
    /// <summary>
    /// Builds a per-type map from enum values to localized names, using [Description] string IDs.
    /// Each map is built once and cached for the life of this helper.
    /// </summary>
    internal class EnumDescriptionHelpers
    {
        #region Private Members

        private IStringServiceManager _StringManager;

        /// <summary>
        /// Gets the descriptions cache.
        /// </summary>
        private IDictionary<Type, IDictionary<Enum, ObjectName>> _DescriptionsCache;
        /// <summary>
        /// Created on first use. Access is not synchronized, so concurrent first calls may each
        /// build their own dictionary.
        /// </summary>
        private IDictionary<Type, IDictionary<Enum, ObjectName>> DescriptionsCache
        {
            get
            {
                if (_DescriptionsCache == null)
                {
                    _DescriptionsCache = new Dictionary<Type, IDictionary<Enum, ObjectName>>();
                }
                
                return _DescriptionsCache;
            }
        }
        #endregion Private Members

        #region Public Methods

        public EnumDescriptionHelpers(IStringServiceManager stringManager)
        {
            _StringManager = stringManager;
        }

        /// <summary>
        /// Gets a list of descriptions for the specified enumerated type.
        /// OBSOLETE: This is an outdated convention, and is no longer encouraged for use in Fuse3.
        /// </summary>
        /// <param name="type">The enumerated type.</param>
        /// <returns>A list of descriptions for the specified enumerated type.</returns>
        public IList<ObjectName> Descriptions(Type type)
        {
            return new List<ObjectName>(GetDescriptions(type).Values);
        }

        /// <summary>
        /// Gets the description of the specified enumerated value.
        /// </summary>
        /// <param name="en">The enumerated value.</param>
        /// <returns>The description of the specified enumerated value.</returns>
        public ObjectName Description(Enum en)
        {
            if (en == null)
            {
                return null;
            }
            // The indexer throws KeyNotFoundException for a value that is not a declared field,
            // such as a combined flags value or a cast integer.
            return GetDescriptions(en.GetType())[en];
        }
        #endregion Public Methods

        #region Private Methods

        private IDictionary<Enum, ObjectName> GetDescriptions(Type type)
        {
            IDictionary<Enum, ObjectName> descriptions;
            // Reflection runs only on a cache miss. After that, later string reloads do not
            // refresh the cached names for the type.
            if (!DescriptionsCache.TryGetValue(type, out descriptions))
            {
                // Enum members are the public static literal fields. This filter also keeps the
                // lookup working for any type passed in that has constants.
                var fields = type.GetFields().Where(f => f.IsLiteral);
                descriptions = new Dictionary<Enum, ObjectName>();
                foreach (var f in fields)
                {
                    Enum value = (Enum)f.GetValue(null);
                    System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])f.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                    if (attributes != null && attributes.Length > 0)
                    {
                        // The StringID's in the DescriptionAttribute are integer's, but they are encapsulated in strings.
                        descriptions[value] = _StringManager.GetString(attributes[0].Description);
                    }
                    else
                    {
                        // Just put the enum's string value there since no stringID can be found.
                        descriptions[value] = new ObjectName(-1, value.ToString());
                    }
                }
                // This writes to the backing field directly. That works because the
                // DescriptionsCache getter above has already created it.
                _DescriptionsCache[type] = descriptions;
            }
            return descriptions;
        }

        #endregion Private Methods
    }
}
