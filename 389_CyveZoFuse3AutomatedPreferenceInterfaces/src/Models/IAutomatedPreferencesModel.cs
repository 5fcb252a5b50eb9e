using System.Collections.Generic;

namespace CyveZo.Fuse3.AutomatedPreference.Interfaces.Models
{
    /// <summary>
    /// The stored automated preferences of one brand.
    /// </summary>
    public interface IAutomatedPreferencesModel
    {
        List<IAutomatedPreferencesItemModel> Items { get; set; }

        int SessionCount { get; set; }

        string Brand { get; set; }

        bool IsPreferencesChanged { get; set; }
    }

    /// <summary>
    /// The values recorded for one preference, oldest first.
    /// </summary>
    public interface IAutomatedPreferencesItemModel
    {
        string PreferenceId { get; set; }

        List<IAutomatedPreferenceValue> Values { get; set; }
    }

    /// <summary>
    /// One recorded choice of a preference value.
    /// </summary>
    public interface IAutomatedPreferenceValue
    {
        string SelectedValue { get; set; }
    }
}
