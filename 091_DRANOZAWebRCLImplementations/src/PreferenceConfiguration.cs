/*
 * Decides which preferences and preference groups the web preference UI may show, and supplies the
 * XML map that lays them out. Availability mostly comes from boolean flags in the preference
 * service. Some cases also check the configuration manager or the host type, and unknown ids and
 * groups are treated as available. GetPreferenceUIMap loads the map from the first location where
 * it exists: common application data, then the DataPath folder, then an embedded WPF resource. It
 * then prunes the pediatric target rule when that feature is off.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.XPlatform.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace DRANOZA.Web.RCLImplementations;

public class PreferenceConfiguration : IPreferenceConfiguration
{
    private const string PIN_CODE_GROUP = "PinCode";
    private const string WEB_UPDATES_GROUP = "WebUpdates";
    private const string REMOTE_FINE_TUNING_GROUP = "RemoteFineTuneGroup";
    private const string REMOTE_FIRMWARE_UPDATE_GROUP = "RemoteFirmwareUpdateGroup";
    private const string AUTOMATED_PREFERENCES_GROUP = "AutomatedPreferences";
    private const string PREFERENCE_UI_MAP_FILE_NAME = "PreferenceUIMap.xml";
    private readonly IConfigMan _ConfigMan;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IPreferenceService _PreferenceService;
    /// <summary>
    /// Holds the most recently loaded map. RemovePreferenceById edits it in place, so a load must
    /// come first.
    /// </summary>
    private XElement _PreferencesRootSectionsXElement;
    public PreferenceConfiguration(IConfigMan configMan,
                                   IFittingAPIHostHandler hostHandler,
                                   IPreferenceService preferenceService)
    {
        _ConfigMan = configMan;
        _HostHandler = hostHandler;
        _PreferenceService = preferenceService;
    }

    public bool IsPreferenceEnabledAsync(string preferenceId)
    {
        return true;
    }

    public bool IsPreferenceAvailableAsync(string preferenceId)
    {
        // Without a preference service every preference is unavailable, even ids the default
        // branch would allow.
        if (_PreferenceService == null)
        {
            return false;
        }
        switch (preferenceId)
        {
            // Most ids read a differently named flag; for example, EnableWebUpdates is available
            // only when EnableUpdates is true.
            case "EnableWebUpdates":
                return _PreferenceService.GetValue<bool>("EnableUpdates");
            case "Bimodal":
                return _PreferenceService.GetValue<bool>("ShowBimodalFitting");
            case "EnableFirmwareUpdates":
                return _PreferenceService.GetValue<bool>("ShowFirmwareUpdates");
            case "OfflineFirmwareUpdateJallerix":
                return _PreferenceService.GetValue<bool>("OfflineFirmwareUpdateJallerix");
            case "DFSGainClampingEnabled":
                return _PreferenceService.GetValue<bool>("IsDFSGainClampingPreferenceVisibleToUser");
            case "PreferFitting":
                return false;
            case "PediatricTargetRule":
                return _PreferenceService.GetValue<bool>("PediatricsJallerix");
            case "SNS":
                // SNS needs remote services allowed by the configuration manager, where a null
                // manager counts as not allowed, plus at least one of the RFU or RFT flags.
                var rfuPreference = _PreferenceService.GetValue<bool>("AllowRFU");
                var rftPreference = _PreferenceService.GetValue<bool>("AllowRFT");
                return (_ConfigMan?.AllowRemoteServices()??false) && (rfuPreference || rftPreference);
            case "RemDriverType":
                // Available only on a Noah host, when the preference exists, AutoremJallerix is
                // true and it has at least one value. A null Values list counts as none. This is
                // the same condition under which ConditionalPreferenceProvider loads it.
                if(_HostHandler?.Host is INoahHost)
                {
                    var remDriverType = _PreferenceService.GetPreference("RemDriverType");
                    if(remDriverType != null)
                    {
                        if(_PreferenceService?.GetValue<bool>("AutoremJallerix") ?? false)
                            return remDriverType.Values?.Count > 0;                        
                    }
                    return false;
                }
                return false;
            case "BinauralCorrection":
                return _PreferenceService.GetValue<bool>("ShowBinauralCorrection");
            case "InSituForCustom":
                return _PreferenceService.GetValue<bool>("ShowInSituForCustom");
            case "VideoDevice":
                return _PreferenceService.GetValue<bool>("ShowVideoDevice");
            case "MicrophoneDevice":
                return _PreferenceService.GetValue<bool>("ShowMicrophoneDevice");
            default:
                return true;
        }        
    }

    public bool IsPreferenceGroupAvailableAsync(string preferenceGroupId)
    {
        if (_PreferenceService == null)
        {
            return false;
        }
        switch (preferenceGroupId)
        {
            case PIN_CODE_GROUP:
                return true;
            case WEB_UPDATES_GROUP:
                return _ConfigMan.AllowWebUpdates;
            case REMOTE_FINE_TUNING_GROUP:
                var rftPreference = _PreferenceService.GetValue<bool>("AllowRFT");
                // Remote fine tuning needs both remote services and the AllowRFT flag; AllowRFU
                // alone does not enable the group.
                return _ConfigMan.AllowRemoteServices() && rftPreference;
            case REMOTE_FIRMWARE_UPDATE_GROUP:
                return false;
            case AUTOMATED_PREFERENCES_GROUP:
                var showAutomatedPreferencesPreference = _PreferenceService.GetPreference("ShowPreferenceOptimization");
                // The non-short-circuit | still reads the flag when the preference is missing. The
                // group shows when ShowPreferenceOptimization is absent or true.
                var preferenceValue = showAutomatedPreferencesPreference == null | _PreferenceService.GetValue<bool>("ShowPreferenceOptimization");
                return preferenceValue;
            default:
                return true;
        }
    }

    public bool CanDisplayUpdates()
    {
        return _ConfigMan.AllowWebUpdates || _PreferenceService.GetValue<bool>("ShowFirmwareUpdates");
    }
    public XElement GetPreferenceUIMap()
    {
        // The first candidate file sits under the common application data folder, in the path
        // AssemblyInfo builds for the current version.
        var assmInfo = new AssemblyInfo((Assembly)null);

        var customTargetRuleBase = assmInfo.GetDataPath(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), true, true, false, AssemblyInfo.VersionType.Current, true);
        var customTargetRulePath = Path.Combine(customTargetRuleBase, PREFERENCE_UI_MAP_FILE_NAME);

        // The first file found wins. For example, when both folders hold a map, the common
        // application data copy is read and the embedded resource is never touched.
        if (!File.Exists(customTargetRulePath))
        {
            var dataPath = _ConfigMan.GetApplicationPreference("DataPath");
            var fili = Path.Combine(dataPath, PREFERENCE_UI_MAP_FILE_NAME);
            if (!File.Exists(fili))
            {
                _PreferencesRootSectionsXElement = LoadPreferenceUIMapResource();
            }
            else
                _PreferencesRootSectionsXElement = XElement.Load(fili);

        }
        else
        {
            _PreferencesRootSectionsXElement = XElement.Load(customTargetRulePath);
        }
        // Pruning runs after every load, so a map from any of the three sources loses the
        // pediatric rule when the flag is off.
        HandlePediatricPreference();
        return _PreferencesRootSectionsXElement;
    }
    /// <summary>
    /// The pack URI needs the Preferences assembly to be loadable; a null stream would fail in
    /// XElement.Load. A method of its own, so WPF is loaded only when the map is read from it.
    /// </summary>
    private static XElement LoadPreferenceUIMapResource()
    {
        var file = Application.GetResourceStream(new System.Uri("pack://application:,,,/CyveZo.Fuse2.Preferences;component/Resources/PreferenceUIMap.xml"));

        return XElement.Load(file.Stream);
    }
    private void HandlePediatricPreference()
    {
        // Removal depends on FittingRulesPediatricsJallerix, while availability of
        // PediatricTargetRule reads PediatricsJallerix, so either flag can hide it.
        var pediatricPreferenceIsEnabled = _PreferenceService.GetValue<bool>("FittingRulesPediatricsJallerix");
        if (!pediatricPreferenceIsEnabled)
        {
            RemovePreferenceById("PediatricTargetRule");
        }
    }

    private void RemovePreferenceById(string preferenceId)
    {
        // An element matches when any of its attributes, its trimmed text or any attribute of a
        // direct child equals the id, ignoring case. XElement.Value joins all descendant text, so
        // a parent whose only text is the id also matches.
        var descendantElementsToDelete =
            _PreferencesRootSectionsXElement.Descendants()
            .Where(e => e.Attributes().Any(a => (a.Value?.Trim() ?? string.Empty).Equals(preferenceId, System.StringComparison.OrdinalIgnoreCase))
                        || (e.Value ?? string.Empty).Trim().Equals(preferenceId, System.StringComparison.OrdinalIgnoreCase)
                        ||
                        e.Elements().Any(child => child.Attributes()
                        .Any(a => (a.Value?.Trim() ?? string.Empty).Equals(preferenceId, System.StringComparison.OrdinalIgnoreCase))))
            .ToList();

        // Matches are collected with ToList first, so removal does not alter the sequence being
        // enumerated. A match nested in another match is detached from its already removed parent,
        // which leaves the map unchanged.
        foreach (var descendantElementToDelete in descendantElementsToDelete)
        {
            descendantElementToDelete.Remove();
        }
    }
}
