/*
 * Wraps one FuseAccessory as a bindable view model for an accessory card. The constructor
 * classifies the accessory, fills its display text through SetDeviceInfo and starts a background
 * UpdateDeviceName that reads streamer names from the session. Legacy streamers keep their names
 * in a per-channel array shared with the session, and Channel indexes that array. Instruments with
 * accessory programs store the array as one ';'-joined program display name, while others keep it
 * on the active product; IsNextGenHI picks between the two. The edit command refreshes the names
 * and opens the EditNameView dialog; on OK the new name is written into its slot, and on None the
 * last stored name is restored.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System;
using Unity.Resolution;

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    public class WirelessAccessory : BaseViewModel
    {
        #region Constants and Fields

        /// <summary>
        /// Program slot whose display name carries the ';'-joined legacy streamer names on
        /// instruments that have accessory programs.
        /// </summary>
        private const int STREAMING_ACCESSORIES_PROGRAM_INDEX = 6;

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        private readonly ICyveZoLogger _Logger;

        private readonly IStringServiceManager _StringService;

        private readonly IFittingAPIProgramsHandler _ProgramsHandler;

        private readonly ICyveZoDialogService _DialogService;

        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;

        private FuseAccessory _Accessory;

        private bool _IsAutoStreamSupported;

        /// <summary>
        /// Names for every streamer channel as last read from the session, indexed by Channel; null
        /// until a read succeeds.
        /// </summary>
        private string[] _SessionStreamerNames;

        private ObjectName _InfoIconToolTip;

        private PairingState _PairingStateVisual = PairingState.Unpaired;

        private bool _IsValid;

        private string _DeviceName;

        /// <summary>
        /// Name last read from or written to the session; OnEditNameClosed copies it back into
        /// DeviceName when the dialog closes with None.
        /// </summary>
        private string _SetToSessionDeviceName;

        private FuseAccessoryType _AccessoryType;

        private AccessoryCardPopup _AccessoryCardPopup;

        /// <summary>
        /// Slot of this streamer in SessionStreamerNames, or -1 for accessories outside
        /// LegacyStreamerTypes.
        /// </summary>
        private int _Channel;

        private ObjectName _ChannelDisplay;

        private ObjectName _DeviceDisplayType;

        private string _SerialNumber;

        private string _Version;

        private WirelessAccessoryType _WirelessAccessoryType;

        private AccessoriesContext _RegionContext;

        #endregion

        #region Properties
        public FuseAccessory Accessory => _Accessory;

        public bool IsAutoStreamSupported
        {
            get => _IsAutoStreamSupported;

            set => SetProperty(ref _IsAutoStreamSupported, value);
        }

        public string[] SessionStreamerNames
        {
            get => _SessionStreamerNames;
            set => SetProperty(ref _SessionStreamerNames, value);
        }

        public ObjectName InfoIconToolTip
        {
            get => _InfoIconToolTip;

            set => SetProperty(ref _InfoIconToolTip, value);
        }

        public PairingState PairingStateVisual
        {
            get => _PairingStateVisual;

            set => SetProperty(ref _PairingStateVisual, value);
        }

        public bool IsValid
        {
            get => _IsValid;

            set => SetProperty(ref _IsValid, value);
        }

        public string DeviceName
        {
            get => _DeviceName;

            set => SetProperty(ref _DeviceName, value);
        }

        public string SetToSessionDeviceName
        {
            get => _SetToSessionDeviceName;

            set => SetProperty(ref _SetToSessionDeviceName, value);
        }

        public FuseAccessoryType AccessoryType
        {
            get => _AccessoryType;

            set => SetProperty(ref _AccessoryType, value);
        }

        public AccessoryCardPopup AccessoryCardPopup
        {
            get => _AccessoryCardPopup;

            set => SetProperty(ref _AccessoryCardPopup, value);
        }

        public int Channel
        {
            get => _Channel;

            set => SetProperty(ref _Channel, value);
        }

        public ObjectName ChannelDisplay
        {
            get => _ChannelDisplay;

            set => SetProperty(ref _ChannelDisplay, value);
        }

        public ObjectName DeviceDisplayType
        {
            get => _DeviceDisplayType;

            set => SetProperty(ref _DeviceDisplayType, value);
        }

        public string SerialNumber
        {
            get => _SerialNumber;

            set => SetProperty(ref _SerialNumber, value);
        }

        /// <summary>
        /// Set only inside SetDeviceInfo, during construction, so it raises no change notification.
        /// </summary>
        public ObjectName VersionLabel { get; private set; }

        public string Version
        {
            get => _Version;

            set => SetProperty(ref _Version, value);
        }

        public WirelessAccessoryType WirelessAccessoryType
        {
            get => _WirelessAccessoryType;

            set => SetProperty(ref _WirelessAccessoryType, value);
        }
        public AccessoriesContext RegionContext
        {
            get => _RegionContext;

            set => SetProperty(ref _RegionContext, value);
        }

        public ICommand OpenEditDeviceNameCommand { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// index is used only as the channel of a legacy streamer; other accessory types ignore it.
        /// </summary>
        public WirelessAccessory(FuseAccessory accessory, IStringServiceManager stringService, AccessoriesContext regionContext, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIAccessoriesHandler accessoriesHandler, ICyveZoLogger logger, IFittingAPIProgramsHandler programsHandler, ICyveZoDialogService dialogService, int index = 0) : base(stringService, dialogService)
        {
            // Registers the StringIDs constants before SetDeviceInfo resolves them through
            // GetString.
            AddStrings(typeof(StringIDs));
            _RegionContext = regionContext;
            _Accessory = accessory;
            _SessionHandler = sessionHandler;
            _Logger = logger;
            _StringService = stringService;
            _ProgramsHandler = programsHandler;
            _AccessoriesHandler = accessoriesHandler;

            // Non-streamers get -1, which has no entry in GetChannelDisplayName, so their
            // ChannelDisplay ends up empty.
            Channel = AccessoryTypes.LegacyStreamerTypes.Contains(accessory.Type) ? index : -1;
            AccessoryType = _Accessory.Type;
            IsValid = accessory.IsValid;
            PairingStateVisual = accessory.IsPaired ? PairingState.Paired : PairingState.Unpaired;

            // New-gen LE accessories split into a TV streamer (Apollo_TVStreamer only) and a
            // spouse mic (every other new-gen type); the rest split on LegacyStreamerTypes.
            WirelessAccessoryType = AccessoriesHelper.IsNewGenLETypeAccessory(accessory)
                ? (accessory.Type == FuseAccessoryType.Apollo_TVStreamer) ? WirelessAccessoryType.BleTvStreamer :  WirelessAccessoryType.BleSpouseMic
                : AccessoryTypes.LegacyStreamerTypes.Contains(accessory.Type)
                    ? WirelessAccessoryType.LegacyStreamer
                    : WirelessAccessoryType.LegacyNonStreamer;

            // The popup calls back into OnAutoStreamingUpdated when auto streaming is changed on
            // the card.
            AccessoryCardPopup = new AccessoryCardPopup(stringService, RegionContext, this, _SessionHandler) { AutoStreamingUpdated = OnAutoStreamingUpdated};
            
            // Must run before UpdateDeviceName, because SetDeviceName falls back to the text of
            // DeviceDisplayType for non-BLE accessories.
            SetDeviceInfo();

            // Not awaited, so DeviceName and SessionStreamerNames are filled in some time after
            // the constructor returns.
            Task.Run(async () => await UpdateDeviceName()).ConfigureAwait(false);

            OpenEditDeviceNameCommand = new DelegateCommand(() => OnOpenEditDeviceName().Await());
        }

        /// <summary>
        /// Decides whether deviceName is free for this streamer. A name in another channel counts
        /// as taken only when the streamer at the same position in the session's streamer list is
        /// paired, and this channel's own name is ignored. Example: names ["TV","Den","Car"],
        /// Channel 1, streamers 0 and 2 paired gives taken {TV, Car}, so "Den" or "Office" pass and
        /// "TV" fails. The comparison is exact and case-sensitive.
        /// </summary>
        public bool IsNewDeviceNameValid(string deviceName)
        {
            List<string> otherTakenStreamerNames = new();
            List<FuseAccessory> sessionStreamers = _SessionHandler.Accessories.Where(acc => AccessoryTypes.LegacyStreamerTypes.Contains(acc.Type))?.ToList();

            // Without both lists nothing can be checked, so the name is rejected.
            if (sessionStreamers == null || SessionStreamerNames == null)
            {
                return false;
            }
            
            for (int i = 0; i < SessionStreamerNames.Length; i++)
            {
                // A null entry counts as unpaired, so its name stays available.
                bool isPaired = sessionStreamers[i]?.IsPaired ?? false;
                if (i != Channel && isPaired)
                {
                    otherTakenStreamerNames.Add(SessionStreamerNames[i]);
                }
            }

            return !otherTakenStreamerNames.Contains(deviceName);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Pushes the accessory's changed auto streaming setting to the accessories handler.
        /// </summary>
        private void OnAutoStreamingUpdated()
        {
            _AccessoriesHandler.UpdateAutoStreamingForBleAccessory(_Accessory);
        }

        /// <summary>
        /// Re-reads the session names first so the dialog starts from the stored name, then passes
        /// this instance to the dialog as its context.
        /// </summary>
        private async Task OnOpenEditDeviceName()
        {
            await UpdateDeviceName().ConfigureAwait(false);

            IDialogParameters parameters = new DialogParameters
                { { "Title", GetString(StringIDs.EditAccessoryName) }, { "DialogContext", this } };

            // Without a dialog service a new DialogResult is used; its Result is None, so
            // OnEditNameClosed reverts the name.
            var result = await (CyveZoDialogService?.ShowDialogAsync("EditNameView", parameters) ??
                                Task.FromResult<IDialogResult>(new DialogResult()));

            await OnEditNameClosed(result);
        }

        /// <summary>
        /// None restores the last stored name; OK stores DeviceName and writes it into this
        /// channel's slot of a freshly read name array; any other result leaves both names as they
        /// are.
        /// </summary>
        private async Task OnEditNameClosed(IDialogResult result)
        {
            if (result.Result == ButtonResult.None)
            {
                DeviceName = SetToSessionDeviceName;
            }
            else if (result.Result == ButtonResult.OK)
            {
                SetToSessionDeviceName = DeviceName;

                if (IsNextGenHI())
                {
                    // The array is re-read just before the write, so names held by the other
                    // channels keep their current session values.
                    GetStreamerNextGenDeiceNamesFromSession();
                    SessionStreamerNames![Channel] = SetToSessionDeviceName;
                    UpdateStreamerNextGenDeviceNamesToSession();
                }
                else
                {
                    await GetStreamerPrevGenDeviceNamesFromSession();
                    SessionStreamerNames![Channel] = SetToSessionDeviceName;
                    UpdateStreamerPrevGenDeviceNamesToSession();
                }
            }
        }

        /// <summary>
        /// Writes the whole name array to the product of each ear in use: both ears in a binaural
        /// session, otherwise only the connected side. Nothing is written when DeviceName is empty.
        /// </summary>
        private void UpdateStreamerNextGenDeviceNamesToSession()
        {
            if (string.IsNullOrEmpty(DeviceName))
            {
                return;
            }

            if (_SessionHandler.IsBinaural)
            {
                UpdateStreamerNamesNextGenForSide(EarSide.Left);
                UpdateStreamerNamesNextGenForSide(EarSide.Right);
            }
            else
            {
                UpdateStreamerNamesNextGenForSide(_SessionHandler.GetConnectedSide());
            }
        }

        private void UpdateStreamerNamesNextGenForSide(EarSide side)
        {
            // Sides for which IsMonaural is false, such as None, are skipped.
            if (side.IsMonaural())
            {
                ActiveProduct productOfSide = _SessionHandler.GetActiveProduct(side) as ActiveProduct;
                productOfSide.SetStreamersNameArray(SessionStreamerNames);
            }
        }

        private void UpdateStreamerPrevGenDeviceNamesToSession()
        {
            if (string.IsNullOrEmpty(DeviceName))
            {
                return;
            }

            // Cloned so the session write leaves SessionStreamerNames itself unchanged. Example:
            // ["TV","Den","Car"] with Channel 1 and DeviceName "Office" gives "TV;Office;Car".
            string[] names = (string[])SessionStreamerNames!.Clone();
            names[Channel] = DeviceName;
            string updatedNames = string.Join(";", names);
            _ProgramsHandler?.SetProgramDisplayName(
                GetActiveMonauralSide(),
                STREAMING_ACCESSORIES_PROGRAM_INDEX,
                updatedNames);
        }

        /// <summary>
        /// Fills the display fields derived from the accessory type and Channel; unknown types and
        /// channels get an ObjectName with id -1 and empty text.
        /// </summary>
        private void SetDeviceInfo()
        {
            if (_Accessory == null)
            {
                return;
            }

            // Only new-gen LE accessories show a serial number; every other type gets null.
            SerialNumber = AccessoriesHelper.IsNewGenLETypeAccessory(_Accessory) ? GetAccessorySerialNumber() : null;
            VersionLabel = GetString(StringIDs.VersionLabel);
            DeviceDisplayType = GetAccessoryStringIds().TryGetValue(_Accessory.Type, out var stringId)
                ? GetString(stringId)
                : new ObjectName(-1, string.Empty);
            InfoIconToolTip = AccessoriesHelper.IsNewGenLETypeAccessory(_Accessory)
                ? GetString(StringIDs.ApolloTvStreamerInfoTooltip)
                : new ObjectName(-1, string.Empty);
            ChannelDisplay = GetChannelDisplayName().TryGetValue(Channel, out var displayByKey)
                ? GetString(displayByKey)
                : new ObjectName(-1, string.Empty);
            SetIsAutoStreamSupported();
        }

        /// <summary>
        /// True when the active product has no accessory programs, and also when the product or its
        /// program list is missing; only a non-empty AccessoryPrograms makes it false.
        /// </summary>
        public bool IsNextGenHI()
        {
            return (_SessionHandler.GetActiveProduct(GetActiveMonauralSide()) as ActiveProduct)?.AccessoryPrograms?.Any() != true;
        }

        /// <summary>
        /// Only new-gen LE accessories on a monaural active side with a Product store get a value:
        /// the TV streamer reads the TV flag and all others the MM flag. Otherwise
        /// IsAutoStreamSupported keeps its earlier value, which is false at first.
        /// </summary>
        private void SetIsAutoStreamSupported()
        {
            // The side comes from the accessories handler here, not from GetActiveMonauralSide, so
            // a binaural side returns early instead of mapping to Left.
            EarSide activeSide = _AccessoriesHandler.GetActiveSide();

            if (!activeSide.IsMonaural()) return;

            if ((_SessionHandler.GetActiveProduct(activeSide) as ActiveProduct)?.ProductStore is Product productStore && AccessoriesHelper.IsNewGenLETypeAccessory(Accessory))
            {
                IsAutoStreamSupported = (_Accessory.Type == FuseAccessoryType.Apollo_TVStreamer)
                    ? productStore.IsAutoStreamingTVSupported
                    : productStore.IsAutoStreamingMMSupported;
            }

        }

        /// <summary>
        /// Picks the side whose product holds the streamer names: the connected side in New mode,
        /// the active product side in Normal mode and None in other modes. A binaural result is
        /// narrowed to Left, and anything neither monaural nor binaural becomes None.
        /// </summary>
        private EarSide GetActiveMonauralSide()
        {
            EarSide activeSide = EarSide.None;

            if (_SessionHandler.Mode == FittingMode.New)
            {
                activeSide = _SessionHandler.GetConnectedSide();
            }
            else if (_SessionHandler.Mode == FittingMode.Normal)
            {
                activeSide = _SessionHandler.GetActiveProductSide();
            }

            activeSide = activeSide.IsMonaural() ?
                activeSide :
                activeSide.IsBinaural() ?
                    EarSide.Left :
                    EarSide.None;

            return activeSide;
        }


        /// <summary>
        /// Next-gen reads are synchronous, so a completed task is returned for them.
        /// </summary>
        private Task GetStreamerSessionNames()
        {
            if (IsNextGenHI())
            {
                GetStreamerNextGenDeiceNamesFromSession();
                return Task.CompletedTask;
            }

            return GetStreamerPrevGenDeviceNamesFromSession();
        }

        /// <summary>
        /// Reads the ';'-joined name list from the streaming program slot; "TV;;Car" gives three
        /// entries with an empty middle one. When the slot has no display name it falls back to the
        /// product's name array, and when there is no programs handler SessionStreamerNames is left
        /// as it was.
        /// </summary>
        private async Task GetStreamerPrevGenDeviceNamesFromSession()
        {
            if (_ProgramsHandler != null)
            {
                IUIProgramSlot programSlot = await _ProgramsHandler.GetProgramSlot(GetActiveMonauralSide(), STREAMING_ACCESSORIES_PROGRAM_INDEX)
                    .ConfigureAwait(false);

                if (programSlot?.ProgramDisplayName != null)
                {
                    SessionStreamerNames = programSlot?.ProgramDisplayName.Split(';');
                }
                else
                {
                    GetStreamerNextGenDeiceNamesFromSession();
                }
            }
        }

        /// <summary>
        /// Sets SessionStreamerNames to null when no ActiveProduct exists for the side.
        /// </summary>
        private void GetStreamerNextGenDeiceNamesFromSession()
        {
            ActiveProduct product = _SessionHandler.GetActiveProduct(GetActiveMonauralSide()) as ActiveProduct;

            SessionStreamerNames = product?.GetStreamersNames();
        }

        /// <summary>
        /// Clears DeviceName first, so a failed lookup leaves it empty rather than stale.
        /// </summary>
        private void SetDeviceName()
        {
            DeviceName = string.Empty;

            if (AccessoryTypes.LegacyStreamerTypes.Contains(_Accessory.Type))
            {
                // Only a successful read updates SetToSessionDeviceName; a missing array or slot
                // is logged and leaves it unchanged.
                if (SessionStreamerNames != null && SessionStreamerNames[Channel] != null)
                {
                    DeviceName = SessionStreamerNames[Channel] ?? string.Empty;
                    SetToSessionDeviceName = DeviceName;
                }
                else
                {
                    _Logger.Log($"WirelessAccessory: The session streamer names not set for {_Accessory.Type}",
                        Category.Error);
                }
            }
            else
            {
                // BLE, new-gen LE and simple BLE accessories show their own BLE name; other types
                // show the type text set by SetDeviceInfo.
                DeviceName = AccessoriesHelper.IsBleTypeAccessory(_Accessory) 
                             || AccessoriesHelper.IsNewGenLETypeAccessory(_Accessory) 
                             || AccessoriesHelper.IsSimpleBleType(_Accessory)
                    ? _Accessory.BleDeviceName
                    : DeviceDisplayType?.StringValue;
            }
        }

        /// <summary>
        /// Only legacy streamers need the session name array; every other type takes its name from
        /// the accessory or its type.
        /// </summary>
        private async Task UpdateDeviceName()
        {
            if (AccessoryTypes.LegacyStreamerTypes.Contains(_Accessory.Type))
            {
                await GetStreamerSessionNames().ConfigureAwait(false);
            }

            SetDeviceName();
        }

        /// <summary>
        /// 0 and -1 mean no serial number and yield null. Other negative values are printed as
        /// their unsigned 32-bit reinterpretation, so -2 becomes "4294967294"; the invariant
        /// culture keeps the text independent of the UI culture.
        /// </summary>
        private string GetAccessorySerialNumber()
        {
            if (_Accessory == null || _Accessory.SerialNumber == 0 || _Accessory.SerialNumber == -1)
            {
                return null;
            }

            return _Accessory.SerialNumber > 0
                ? _Accessory.SerialNumber.ToString(CultureInfo.InvariantCulture)
                : ((uint)_Accessory.SerialNumber).ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Maps accessory types to label ids, with some types sharing a label, such as StreamerPro
        /// and BLE; a new dictionary is built on each call.
        /// </summary>
        private Dictionary<FuseAccessoryType, string> GetAccessoryStringIds()
        {
            return new Dictionary<FuseAccessoryType, string>()
            {
                { FuseAccessoryType.RemoteControl, StringIDs.RemoteControl },
                { FuseAccessoryType.SAS, StringIDs.TVStreamer2 },
                { FuseAccessoryType.StreamerPro, StringIDs.MobileDevice },
                { FuseAccessoryType.PhoneClip, StringIDs.PhoneClip },
                { FuseAccessoryType.BLE, StringIDs.MobileDevice },
                { FuseAccessoryType.SpouseMicrophone, StringIDs.SpouseMiniMic },
                { FuseAccessoryType.SpouseMicrophone2, StringIDs.SpouseMiniMic },
                { FuseAccessoryType.SpouseMicrophone2Pro, StringIDs.SpouseMultiMic },
                { FuseAccessoryType.SpouseMicrophone2Micro, StringIDs.SpouseMicroMic },
                { FuseAccessoryType.Apollo_TVStreamer, StringIDs.TVStreamer3 },
                { FuseAccessoryType.Apollo_MultiMic, StringIDs.MultiMicPlus }
            };
        }
        /// <summary>
        /// Only channels 0 to 2 have labels; -1 and any higher channel get none.
        /// </summary>
        private Dictionary<int, string> GetChannelDisplayName()
        {
            return new Dictionary<int, string>()
            {
                { 0, StringIDs.Channel1 },
                { 1, StringIDs.Channel2 },
                { 2, StringIDs.Channel3 }
            };
        }
        #endregion

        public override void Dispose() => base.Dispose();

        #region Domain Types
        /// <summary>
        /// Ids registered by AddStrings in the constructor and resolved through GetString.
        /// </summary>
        private static class StringIDs
        {
            public const string Add = "3871";
            public const string Cancel = "2190";
            public const string Remove = "3876";
            public const string Retry = "2199";
            public const string SearchingRemote = "3873";
            public const string SearchingBTB = "3874";
            public const string SearchingStreamer = "3875";
            public const string RemoteNotFound = "3901";
            public const string BTBNotFound = "3902";
            public const string StreamerNotFound = "3903";
            public const string Channel1 = "7003";
            public const string Channel2 = "7004";
            public const string Channel3 = "7002";
            public const string BLEInfoFlyOut = "8279";
            public const string SerialNumberLabel = "7632";
            public const string VersionLabel = "6730";
            public const string TVStreamer3 = "10933";
            public const string SpouseMiniMic = "10003";
            public const string SpouseMultiMic = "10006";
            public const string SpouseMicroMic = "10007";
            public const string RemoteControl = "10000";
            public const string TVStreamer2 = "10001";
            public const string PhoneClip = "10002";
            public const string MobileDevice = "10005";
            public const string ApolloTvStreamerInfoTooltip = "11046";
            public const string Paired = "11050";
            public const string RemoveAccessory = "10927";
            public const string EditAccessoryName = "11066";
            public const string MultiMicPlus = "11113";
        }
        #endregion
    }
}
