using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    ///     When we want to display the raw <see cref="PreferenceValue" /> data in views,
    ///     we often face the need to have both the translated preference string (if any) and the preference value
    ///     in the same class and as the DataContext of a view.<br />
    ///     By having this class instead of modifying the <see cref="PreferenceValue" /> itself, we ensure that we leave the preferences
    ///     system untouched, which seems reasonable.
    /// </summary>
    public class PreferenceValueWithName
    {
        public PreferenceValue PreferenceValue { get; set; }

        public ObjectName Name { get; set; }

        /// <summary>
        /// Lookup order is the string ID first, then DefaultValue used as a key, and finally the
        /// raw value Id under the ID -1.
        /// </summary>
        public PreferenceValueWithName(PreferenceValue preferenceValue, IStringServiceManager stringService)
        {
            PreferenceValue = preferenceValue;
            if (!string.IsNullOrEmpty(preferenceValue.NameId?.Id))
            {
                Name = stringService.GetString(preferenceValue.NameId.Id);
            }
            else if (!string.IsNullOrEmpty(preferenceValue.NameId?.DefaultValue))
            {
                Name = stringService.GetString(preferenceValue.NameId.DefaultValue);
            }
            else
            {
                // A null NameId ends up here, so each value always gets a display name.
                Name = new ObjectName(-1, preferenceValue.Id);
            }
        }

        public override string ToString()
        {
            return Name.ToString();
        }
    }
}
