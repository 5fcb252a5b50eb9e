using System.Collections.Generic;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    ///     When we want to display the raw <see cref="Preference" /> data in views,
    ///     we often face the need to have both the translated preference string (if any) and the preference value
    ///     in the same class and as the DataContext of a view.<br />
    ///     By having this class instead of modifying the <see cref="Preference" /> itself, we ensure that we leave the preferences
    ///     system untouched, which seems reasonable.
    /// </summary>
    public class PreferenceWithName
    {
        public Preference Preference { get; set; }

        public List<PreferenceValueWithName> PreferenceValuesWithNames { get; set; } = new List<PreferenceValueWithName>();

        public ObjectName Name { get; set; }

        public PreferenceWithName(Preference preference, IStringServiceManager stringService)
        {
            Preference = preference;
            // When there is no ID the DefaultValue is used as the lookup key. A null NameId
            // yields a null lookup key here instead of being dereferenced.
            Name = string.IsNullOrEmpty(preference.NameId?.Id)
                           ? stringService.GetString(preference.NameId?.DefaultValue)
                           : stringService.GetString(preference.NameId?.Id);

            // With null Values the list is left empty instead of throwing.
            preference.Values?.ForEach(pv => { PreferenceValuesWithNames.Add(new PreferenceValueWithName(pv, stringService)); });
        }
    }
}
