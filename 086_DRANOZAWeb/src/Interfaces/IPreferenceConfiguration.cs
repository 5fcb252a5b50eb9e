/*
 * Synchronous lookups of preference and preference-group state by id string, an XML map for the
 * preferences UI, and a flag for whether updates may be shown.
 */
using System.Xml.Linq;

namespace DRANOZA.Web.Interfaces
{
    public interface IPreferenceConfiguration
    {
        bool IsPreferenceEnabledAsync(string preferenceId);
        bool IsPreferenceAvailableAsync(string preferenceId);
        bool IsPreferenceGroupAvailableAsync(string preferenceGroupId);
        XElement GetPreferenceUIMap();
        bool CanDisplayUpdates();
    }
}
