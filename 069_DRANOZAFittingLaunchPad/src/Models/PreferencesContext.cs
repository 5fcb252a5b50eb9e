/*
 * Holds preferences keyed by Id and a section map built from an XML element, with a Refresh
 * callback left for callers to set.
 */
using System.Xml.Linq;
using DRANOZA.Fitting.Preferences;

namespace DRANOZA.Fitting.LaunchPad.Models;

public class PreferencesContext
{
    public Dictionary<string, Preference> Preferences { get; } = new Dictionary<string, Preference>();

    internal Dictionary<string, List<PrefSection>> Map { get; private set; } = new Dictionary<string, List<PrefSection>>();

    public Action Refresh { get; set; } = default!;

    public void AddPreferences(List<Preference> preferences)
    {
        foreach (var preference in preferences)
        {
            // Entries without an Id are skipped; a repeated Id replaces the earlier entry.
            if (preference.Id != null)
                Preferences[preference.Id] = preference;
        }
    }

    public void AddUIMap(XElement preferenceUIXML)
    {
        Map = PreferenceUIMapConverter.ConvertXML_To_Dictionary(preferenceUIXML);
    }
}
