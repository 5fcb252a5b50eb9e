/*
 * Builds the accessory toolbar's item lists and opens accessory web pages.
 * CreateItemsForToolBarTypes takes a parent item and looks up its child types in
 * _ToolBarItemFamilies. For each child it creates an item with a localized name and the flags from
 * SetItemProperties. It keeps the item only if the session reports a matching paired accessory,
 * found through _ToolBarTypeToFuseAccessoryType. OpenInDefaultBrowser joins the "WebLaunchSite"
 * preference with a per-type suffix from _ToolBarTypeUrlSuffix and hands the URL to the shell. The
 * lookup tables are static and shared by every instance, and the code only reads them;
 * per-instance state is the four injected services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    public class ToolBarItemsManager
    {
        private readonly IStringServiceManager _StringService;
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Source of the session's accessory list; its Accessories may be null, which both pairing
        /// checks treat as nothing paired.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        #region URL Suffix
        private const string MULTI_MIC_WEB_SUFFIX = @"/hearing-aids/accessories/multi-mic";
        private const string STREAMER_WEB_SUFFIX = @"/hearing-aids/accessories/tv-hearing-aid";
        private const string REMOTE_CONTROLS_WEB_SUFFIX = @"/hearing-aids/accessories/remote-control-2";
        private const string PHONE_CLIP_WEB_SUFFIX = @"/hearing-aids/accessories/phone-hearing-aid";
        private const string MICRO_MIC_WEB_SUFFIX = @"/hearing-aids/accessories/micro-mic";
        #endregion

        #region Root Items
        /// <summary>
        /// Leaf types that share one multi-mic place: CreateItemsForToolBarTypes keeps at most one
        /// of them per list. MicroMic is not in this list, so it can appear next to one of them.
        /// </summary>
        private static readonly List<AccessoryToolBarItemType> multiMicTypes = new List<AccessoryToolBarItemType>()
        {
                AccessoryToolBarItemType.SpouseMic,
                AccessoryToolBarItemType.SpouseMic2,
                AccessoryToolBarItemType.SpouseMic2Pro
        };

        #endregion

        #region Static Collections
        /// <summary>
        /// Only leaf types have a suffix. Family types, ParentItem and UserGuides are absent, so
        /// GetUrlSuffixForItem returns an empty string for them and nothing is opened.
        /// </summary>
        private static readonly Dictionary<AccessoryToolBarItemType, string> _ToolBarTypeUrlSuffix = new Dictionary<AccessoryToolBarItemType, string>()
        {
            {AccessoryToolBarItemType.StreamerTwo, STREAMER_WEB_SUFFIX},
            {AccessoryToolBarItemType.SpouseMic, MULTI_MIC_WEB_SUFFIX},
            {AccessoryToolBarItemType.SpouseMic2, MULTI_MIC_WEB_SUFFIX},
            {AccessoryToolBarItemType.SpouseMic2Pro, MULTI_MIC_WEB_SUFFIX},
            {AccessoryToolBarItemType.RemoteControl, REMOTE_CONTROLS_WEB_SUFFIX},
            {AccessoryToolBarItemType.PhoneClip, PHONE_CLIP_WEB_SUFFIX},
            {AccessoryToolBarItemType.MicroMic, MICRO_MIC_WEB_SUFFIX}
        };

        /// <summary>
        /// Accessory types each toolbar type stands for. A family maps to the union of its members,
        /// e.g. StreamerFamily to SAS and Apollo_TVStreamer, so it is shown when either is paired.
        /// ParentItem and UserGuides have no entry; UserGuides is handled separately in
        /// ShouldAddToolBarItem.
        /// </summary>
        private static readonly Dictionary<AccessoryToolBarItemType, List<FuseAccessoryType>> _ToolBarTypeToFuseAccessoryType = new Dictionary<AccessoryToolBarItemType, List<FuseAccessoryType>>()
        {
            {AccessoryToolBarItemType.StreamerFamily, new List<FuseAccessoryType>() { FuseAccessoryType.SAS, FuseAccessoryType.Apollo_TVStreamer } },
            {AccessoryToolBarItemType.StreamerTwo, new List<FuseAccessoryType>() { FuseAccessoryType.SAS } },
            {AccessoryToolBarItemType.MultiMicFamily, new List<FuseAccessoryType>() { FuseAccessoryType.SpouseMicrophone2Micro, FuseAccessoryType.SpouseMicrophone, FuseAccessoryType.SpouseMicrophone2, FuseAccessoryType.SpouseMicrophone2Pro } },
            {AccessoryToolBarItemType.SpouseMic, new List<FuseAccessoryType>() { FuseAccessoryType.SpouseMicrophone } },
            {AccessoryToolBarItemType.SpouseMic2, new List<FuseAccessoryType>() { FuseAccessoryType.SpouseMicrophone2 } },
            {AccessoryToolBarItemType.SpouseMic2Pro, new List<FuseAccessoryType>() { FuseAccessoryType.SpouseMicrophone2Pro } },
            {AccessoryToolBarItemType.MicroMic, new List<FuseAccessoryType>() { FuseAccessoryType.SpouseMicrophone2Micro } },
            {AccessoryToolBarItemType.PhoneClipFamily, new List<FuseAccessoryType>() { FuseAccessoryType.PhoneClip } },
            {AccessoryToolBarItemType.PhoneClip, new List<FuseAccessoryType>() { FuseAccessoryType.PhoneClip } },
            {AccessoryToolBarItemType.RemoteControlFamily, new List<FuseAccessoryType>() { FuseAccessoryType.RemoteControl } },
            {AccessoryToolBarItemType.RemoteControl, new List<FuseAccessoryType>() { FuseAccessoryType.RemoteControl } },
            {AccessoryToolBarItemType.Apollo_TVStreamer, new List<FuseAccessoryType>() { FuseAccessoryType.Apollo_TVStreamer } }
        };

        /// <summary>
        /// Child types per parent, in the order they are visited. ParentItem lists the four
        /// families, each family lists its leaves, and UserGuides lists itself; leaf types are not
        /// keys.
        /// </summary>
        private static readonly Dictionary<AccessoryToolBarItemType, List<AccessoryToolBarItemType>> _ToolBarItemFamilies = new Dictionary<AccessoryToolBarItemType, List<AccessoryToolBarItemType>>()
        {
            {AccessoryToolBarItemType.UserGuides, new List<AccessoryToolBarItemType>() {AccessoryToolBarItemType.UserGuides}},
            {AccessoryToolBarItemType.ParentItem, new List<AccessoryToolBarItemType>() {AccessoryToolBarItemType.StreamerFamily, AccessoryToolBarItemType.MultiMicFamily, AccessoryToolBarItemType.PhoneClipFamily, AccessoryToolBarItemType.RemoteControlFamily}},
            {AccessoryToolBarItemType.StreamerFamily, new List<AccessoryToolBarItemType>() { AccessoryToolBarItemType.StreamerTwo, AccessoryToolBarItemType.Apollo_TVStreamer}},
            {AccessoryToolBarItemType.MultiMicFamily, new List<AccessoryToolBarItemType>() {AccessoryToolBarItemType.MicroMic, AccessoryToolBarItemType.SpouseMic, AccessoryToolBarItemType.SpouseMic2, AccessoryToolBarItemType.SpouseMic2Pro}},
            {AccessoryToolBarItemType.RemoteControlFamily, new List<AccessoryToolBarItemType>() {AccessoryToolBarItemType.RemoteControl}},
            {AccessoryToolBarItemType.PhoneClipFamily, new List<AccessoryToolBarItemType>() {AccessoryToolBarItemType.PhoneClip}}
        };
        #endregion

        public ToolBarItemsManager(IStringServiceManager stringServiceManager, IPreferenceService preferenceService, ICyveZoLogger logger, IFittingAPISessionPropertiesHandler sessionHandler)
        {
            _StringService = stringServiceManager;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _SessionHandler = sessionHandler;
        }

        #region Public Methods

        /// <summary>
        /// Precondition: toolBarItem is non-null and its type is a key of _ToolBarItemFamilies, as
        /// the list looked up for it is iterated without a null check. Children are visited in
        /// table order, so that order decides which multi-mic is kept.
        /// </summary>
        public List<AccessoryToolBarItem> CreateItemsForToolBarTypes(AccessoryToolBarItem toolBarItem)
        {
            List<AccessoryToolBarItem> toolBarItems = new List<AccessoryToolBarItem>();

            List<AccessoryToolBarItemType> toolBarItemTypes = GetTypeListForToolBarItem(toolBarItem);

            foreach (AccessoryToolBarItemType itemType in toolBarItemTypes)
            {
                // The enum value's description serves as the string-service key for the display
                // name.
                AccessoryToolBarItem item = new AccessoryToolBarItem()
                {
                    AccessoryToolBarItemType = itemType,
                    ToolBarItemName = _StringService.GetString(itemType.GetDescription())

                };

                // Must run before the multi-mic check, which reads HasChildren; for SpouseMic,
                // SpouseMic2 and SpouseMic2Pro it sets HasChildren to false.
                SetItemProperties(item);

                // don't add multiple multi mics (parent tabs/options)
                if ((!item.HasChildren) && (multiMicTypes.Contains(item.AccessoryToolBarItemType)))
                {
                    // Compares only against items already accepted. With SpouseMic and SpouseMic2
                    // both paired, SpouseMic is added and SpouseMic2 skipped. If SpouseMic is
                    // unpaired, it is never added, so SpouseMic2 can still take the place.
                    if (toolBarItems.Any(item => multiMicTypes.Contains(item.AccessoryToolBarItemType)))
                    {
                        continue;
                    }
                }

                // Items without a paired accessory are left out, not shown disabled, even though
                // SetItemProperties marks every known type as enabled.
                if (ShouldAddToolBarItem(item))
                {
                    toolBarItems.Add(item);
                }
            }
            return toolBarItems;
        }

        /// <summary>
        /// Does nothing for null, for types without a URL suffix, or when the WebLaunchSite
        /// preference is empty.
        /// </summary>
        public void OpenInDefaultBrowser(AccessoryToolBarItem toolBarItem)
        {
            // null pointer protection
            if (toolBarItem != null)
            {
                string url = GetURLForToolItem(toolBarItem);

                if (string.IsNullOrWhiteSpace(url) == false)
                {
                    try
                    {
                        // UseShellExecute lets the OS open the URL with the default handler; with
                        // it false, the default on .NET Core, Process.Start would try to run the
                        // URL as a program.
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        // Launch failures are logged and swallowed, so the caller never sees an
                        // exception.
                        _Logger.Log($@"ToolBarItemsManager: Can't open {url} in default browser, error - {ex.Message}", Category.Error);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false for null. UserGuides is shown when any accessory of any type is paired;
        /// every other type is checked against its own accessory types.
        /// </summary>
        private bool ShouldAddToolBarItem(AccessoryToolBarItem item)
        {
            bool result = false;
            // null pointer protection
            if(item != null)
            {
                // user guides work different
                if (item.AccessoryToolBarItemType == AccessoryToolBarItemType.UserGuides)
                {
                    // user guides simply need to be visible if the HP has accessories paired - no matter what accessories are paired
                    result = _SessionHandler.Accessories?.Any(acc => acc.IsPaired) ?? false;
                }
                else
                {
                    // for non user guides, we check if the HP has the corresponding accessory type paired
                    result = ToolBarItemHasAccessoryPaired(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Logic to check if an accessory is available for a toolbar type depending on its fuse accessory types
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool ToolBarItemHasAccessoryPaired(AccessoryToolBarItem item)
        {
            // Reached through CreateItemsForToolBarTypes, only non-UserGuides children from
            // _ToolBarItemFamilies arrive here, and each of them has an entry in
            // _ToolBarTypeToFuseAccessoryType, so the list is non-null on that path.
            bool result = false;

            // null pointer protection
            if (item != null)
            {
                // get the list of the fuse accessory type for that tool bar item
                List<FuseAccessoryType> fuseAccessoryTypes = GetToolBarItemAccessoryTypeList(item.AccessoryToolBarItemType);

                // if the HP has that certain type of accessory paired, the tool bar item should be shown,
                // if she has at least one of the accessory types paired
                foreach (FuseAccessoryType accessoryType in fuseAccessoryTypes)
                {
                    // Null Accessories gives false for this type. The loop returns at the first
                    // paired type, e.g. for MultiMicFamily a paired SpouseMicrophone2Micro ends
                    // the check at its first entry.
                    result = _SessionHandler.Accessories?.Any(acc => acc.Type == accessoryType && acc.IsPaired) ?? false;
                    if (result == true)
                        return result;
                }
            }

            return result;
        }

        private List<FuseAccessoryType> GetToolBarItemAccessoryTypeList(AccessoryToolBarItemType itemType)
        {
            // Returns the table's own list instance, not a copy; callers only iterate it.
            if (!_ToolBarTypeToFuseAccessoryType.TryGetValue(itemType, out var result))
            {
                result = null;
            }
            return result;
        }

        #region URL
        private string GetURLForToolItem(AccessoryToolBarItem toolBarItem)
        {
            string result = string.Empty;
            // null pointer protection
            if(toolBarItem != null)
            {
                // The preference holds the site root and the suffix starts with a slash, so they
                // are joined as is: root R with MicroMic gives
                // R/hearing-aids/accessories/micro-mic. No URL is built when either part is empty.
                var baseurl = _PreferenceService.GetValue<string>("WebLaunchSite");
                if (!string.IsNullOrEmpty(baseurl))
                {
                    var urlSuffix=GetUrlSuffixForItem(toolBarItem.AccessoryToolBarItemType);
                    if(!string.IsNullOrEmpty(urlSuffix))
                        result = baseurl + urlSuffix;
                }
            }

            return result;
        }
        private string GetUrlSuffixForItem(AccessoryToolBarItemType itemType)
        {
            // Unmapped types give an empty string, which GetURLForToolItem treats as having no
            // URL.
            if (!_ToolBarTypeUrlSuffix.TryGetValue(itemType, out var result))
            {
                result = string.Empty;
            }
            return result;
        }
        #endregion

        #region Compose list of tool bar items
        private List<AccessoryToolBarItemType> GetTypeListForToolBarItem(AccessoryToolBarItem toolBarItem)
        {
            // Hands back the static list itself, so a change made by a caller would alter the
            // families for every instance.
            if (!_ToolBarItemFamilies.TryGetValue(toolBarItem.AccessoryToolBarItemType, out var result))
            {
                result = null;
            }
            return result;
        }

        private void SetItemProperties(AccessoryToolBarItem item)
        {
            // Family types and UserGuides get HasChildren true, leaves get false, and all of them
            // get IsEnabled true. ParentItem and any other type fall to default and keep the flags
            // the item already had.
            switch (item.AccessoryToolBarItemType)
            {
                case AccessoryToolBarItemType.StreamerFamily:
                case AccessoryToolBarItemType.RemoteControlFamily:
                case AccessoryToolBarItemType.MultiMicFamily:
                case AccessoryToolBarItemType.PhoneClipFamily:
                case AccessoryToolBarItemType.UserGuides:
                    item.HasChildren = true;
                    item.IsEnabled = true;
                    break;

                case AccessoryToolBarItemType.StreamerTwo:
                case AccessoryToolBarItemType.RemoteControl:
                case AccessoryToolBarItemType.SpouseMic:
                case AccessoryToolBarItemType.SpouseMic2:
                case AccessoryToolBarItemType.SpouseMic2Pro:
                case AccessoryToolBarItemType.MicroMic:
                case AccessoryToolBarItemType.PhoneClip:
                case AccessoryToolBarItemType.Apollo_TVStreamer:
                    item.HasChildren = false;
                    item.IsEnabled = true;
                    break;
                default:
                    return;
            }
        }
        #endregion

        #endregion

    } // ToolBarItemsManager


} // CyveZo.Fuse2.Accessories.Accessories.Models
