/*
 * Turns a preferences UI XML tree into a cached dictionary from tab name to the preference
 * sections shown on that tab. ConvertXML_To_Dictionary fills the shared static map on the first
 * call that finds it empty. Each top-level child element becomes one tab, keyed through GetTabId
 * from its StringID attribute. Every preferenceList element under a tab becomes one PrefSection,
 * whose groups are built from PreferenceID and group child elements, and GetGroupName supplies the
 * labels for named groups.
 */
using System.Xml.Linq;

namespace DRANOZA.Fitting.LaunchPad.Models;
internal static class PreferenceUIMapConverter
{
    public const string STRING_ID = "StringID";
    public const string PREFERENCE_LIST_STRING = "preferenceList";
    public const string PREFERENCE_GROUP_STRING = "PreferenceGroup";
    public const string GROUP_ID_STRING = "GroupID";
    public const string PREFERENCE_ID_STRING = "PreferenceID";
    public const string AUTOMATION_ID = "AutomationID";
    public const string DEFAULT_ENVIRONMENT_PROGRAMS_STRING = "DefaultEnvironmentPrograms";
    public const string PL_CODE_STRING = "PLCode";
    public const string PIN_CODE_STRING = "PinCode";
    public const string WEB_UPDATES_STRING = "WebUpdates";
    public const string REMOTE_FINE_TUNING_GROUP_STRING = "RemoteFineTuneGroup";
    public const string REMOTE_FIRMWARE_UPDATE_GROUP_STRING = "RemoteFirmwareUpdateGroup";
    public const string PROXY_SETTINGS = "ProxySettings";
    public const string AUTOMATED_PREFERENCES_GROUP_STRING = "AutomatedPreferences";
    /// <summary>
    /// Tab and group names: GetTabId returns them as dictionary keys, and GetGroupName matches
    /// group ids against them.
    /// </summary>
    public const string AutomatedPreferences = "AutomatedPreferences";
    public const string Clinic = "Clinic";
    public const string DefaultEnvironmentPrograms = "DefaultEnvironmentPrograms";
    public const string Machine = "Machine";
    public const string PinCode = "PinCode";
    public const string Proxy = "Proxy";
    public const string ProxySettings = "ProxySettings";
    public const string RemoteFineTuneGroup = "RemoteFineTuneGroup";
    public const string RemoteFirmwareUpdateGroup = "RemoteFirmwareUpdateGroup";
    public const string UserPreferences = "UserPreferences";
    public const string WebUpdates = "WebUpdates";
    /// <summary>
    /// Shared by all callers and filled once; after that, every call returns this same instance.
    /// </summary>
    private static readonly Dictionary<string, List<PrefSection>> _PreferencesUIMap = [];

    internal static Dictionary<string, List<PrefSection>> ConvertXML_To_Dictionary(XElement preferenceUIXML)
    {
        // Later calls skip parsing and ignore their argument. If the first XML had no child
        // elements, the map stays empty and the next call parses again.
        if (_PreferencesUIMap.Count==0)
        {
            InitializePreferenceTabs(preferenceUIXML);
        }
        return _PreferencesUIMap;

    }
    private static void InitializePreferenceTabs(XElement preferencesRootSectionsXElement)
    {
        foreach(var preferencesSectionXElement in preferencesRootSectionsXElement.Elements())
        {
            var tabId = GetTabId(preferencesSectionXElement.Attribute(STRING_ID)!.Value);
            // Add throws if two sections resolve to the same tab id, including two sections with
            // unknown StringID values, since both map to the empty string.
            _PreferencesUIMap.Add(tabId,GetPreferenceSectionsFromXElement(preferencesSectionXElement));
        }
        return;
    }

    private static List<PrefSection> GetPreferenceSectionsFromXElement(XElement preferenceSectionXElement)
    {
        var sections = new List<PrefSection>();
        // Descendants searches all depths, so each nested preferenceList element also yields a
        // section, in document order.
        foreach (var preferenceListsXElementSingle in preferenceSectionXElement.Descendants(PREFERENCE_LIST_STRING))
        {
            sections.Add(GetPreferenceSectionFromXElement(preferenceListsXElementSingle));

        }
        return sections;
    }

    private static PrefSection GetPreferenceSectionFromXElement(XElement preferencesListsXElementI)
    {
        var prefSection = new PrefSection(new());
        foreach(var preferenceXElement in preferencesListsXElementI.Elements()) 
        {
            if (preferenceXElement.Name.ToString() == PREFERENCE_ID_STRING)
            {
                // Consecutive bare PreferenceID elements share one unnamed group with an empty Id.
                // A new unnamed group starts only when there are no groups yet or the last group
                // is named. Example: PreferenceID A, PreferenceID B, group G holding C,
                // PreferenceID D yields ("", [A, B]), (G, [C]), ("", [D]).
                if (prefSection.Groups.Count == 0 || prefSection.Groups.Last().Id != "")
                {
                    prefSection.Groups.Add(new("", new(), ""));
                }
                prefSection.Groups.Last().Preferences.Add(preferenceXElement.Value);
            }
            else
            {
                // Any element other than PreferenceID is taken as a named group and must carry a
                // GroupID attribute; without one, reading Value throws.
                var groupId = preferenceXElement.Attribute(GROUP_ID_STRING)!.Value;
                string groupName = GetGroupName(groupId);
                prefSection.Groups.Add(new(groupId,new(),groupName));
                foreach (var preferenceXElementI in preferenceXElement.Elements())
                {
                    prefSection.Groups.Last().Preferences.Add(preferenceXElementI.Value);    
                }
            }
        }

        return prefSection;
    }
    /// <summary>
    /// Maps a known numeric StringID to a tab name; any other value gives the empty string.
    /// </summary>
    private static string GetTabId(string value)
    {
        return value switch
        {
            _ when value == "3116" => UserPreferences,
            _ when value == "3117" => Machine,
            _ when value == "3154" => Clinic,
            _ when value == "10587" => ProxySettings,
            _ when value == "11003" => WebUpdates,
            _ => string.Empty
                
        };
    }
    /// <summary>
    /// Unknown group ids get an empty name rather than an error.
    /// </summary>
    private static string GetGroupName(string value)
    {
        return value switch
        {
            _ when value == DefaultEnvironmentPrograms => "3925",
            _ when value == RemoteFineTuneGroup => "9519",
            _ when value == PinCode => "10064",
            _ when value == AutomatedPreferences => "10830",
            _ when value == WebUpdates => "3573",
            _ => string.Empty
        };
    }
}
