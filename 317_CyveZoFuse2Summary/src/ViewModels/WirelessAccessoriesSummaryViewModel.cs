/*
 * Builds the accessory table for the wireless summary: a header row and one row per paired
 * accessory that AccessoriesHelper reports as supported, showing its name, its type and its
 * auto-streaming status. Initialize registers the string IDs and subscribes to three fitting
 * events. InitializeAsync then builds the table, and each of those events rebuilds it from scratch
 * through GenerateTable. Names come from different sources. Legacy streamers read either the
 * active product's streamer names or the semicolon-separated display name of program slot 6,
 * indexed by a running channel counter. LE and BLE accessories use their BLE device name.
 */
using Prism.Events;

using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using Import_ObjectName = CyveZo.XPlatform.Common.ObjectName;
using Import_EarSide = CyveZo.XPlatform.Common.EarSide;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class WirelessAccessoriesSummaryViewModel : BaseViewModel
    {
        /// <summary>
        /// Program slot read for legacy streamer names on instruments that are not next-gen; its
        /// display name holds one name per streamer, separated by ';'.
        /// </summary>
        private const int STREAMING_ACCESSORIES_PROGRAM_INDEX = 6;

        /// <summary>
        /// Registered by AddStrings in Initialize and looked up with GetString while the table is
        /// built.
        /// </summary>
        internal static class StringIDs
        {
            public const string RemoteControl = "3867";
            public const string PhoneClip = "3868";
            public const string TvStreamer = "6850";
            public const string SpouseMicrophone = "6747";
            public const string SpouseMicrophone2 = "9261";
            public const string SmartDevice = "8119";
            public const string SpouseMicMicro = "9014";
            public const string SpouseMicPro = "9015";
            public const string ApolloTVStreamer = "10933";
            public const string ApolloSpouseMic = "11113";

            public const string On = "257";
            public const string Off = "5952";

            public const string Name = "3003";
            public const string Type = "9150";
            public const string AutoStreaming = "11124";
            public const string Dash = " - ";
        }

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private readonly IFittingAPIAccessoriesHandler _AccessoriesHandler;
        private readonly IEventAggregator _EventAggregator;


        /// <summary>
        /// Column titles for the table, rebuilt on every GenerateTable call.
        /// </summary>
        private AccessoryListModel _Header;
        private List<AccessoryListModel> _Rows;

        public AccessoryListModel Header
        {
            get { return _Header; }
            set { SetProperty(ref _Header, value); }
        }

        public List<AccessoryListModel> Rows
        {
            get { return _Rows; }
            set { SetProperty(ref _Rows, value); }
        }

        public WirelessAccessoriesSummaryViewModel(IStringServiceManager stringService,
            IFittingAPIAccessoriesHandler accessories,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            IEventAggregator eventAggregator)
            : base(stringService)
        {
            _AccessoriesHandler = accessories;
            _SessionHandler = sessionHandler;
            _ProgramsHandler = programsHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            _EventAggregator = eventAggregator;
        }

        /// <summary>
        /// Removes the three handlers that Initialize subscribed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            UnsubscribeFromEvents();
        }

        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(StringIDs));
            SubscribeToEvents();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await GenerateTable();
        }

        #region Event handlers

        /// <summary>
        /// The event arguments are not used; every event causes a full rebuild of Header and Rows.
        /// </summary>
        private Task OnFittingDataChanged(EventArgs args)
        {
            return GenerateTable();
        }

        /// <summary>
        /// The ear side carried by the event is ignored, so a completed initial fit on either side
        /// rebuilds the whole table.
        /// </summary>
        private void OnInitialFitCompleted(Fuse3.Shared.Common.EventArgs<EarSide> args)
        {
            OnFittingDataChanged(args).Await();
        }

        private void OnFittingDataEvent(EventArgs args)
        {
            OnFittingDataChanged(args).Await();
        }

        #endregion //Event handlers

        private async Task GenerateTable()
        {
            // Rows are replaced with a fresh list rather than cleared, so the Rows setter raises a
            // change notification; the list is filled before it is assigned.
            Header = new AccessoryListModel(GetString(StringIDs.Name), GetString(StringIDs.Type), GetString(StringIDs.AutoStreaming), AccessoryListType.None);

            var rows = new List<AccessoryListModel>();
            // Counts legacy streamers already handled, so the n-th legacy streamer reads name
            // index n. For example, with TV, Apollo_TVStreamer and SpouseMicrophone paired in that
            // order, TV reads index 0, Apollo_TVStreamer uses its BLE name and leaves the counter
            // alone, and SpouseMicrophone reads index 1.
            int streamerChannel = 0;

            // Only show paired accessories that are supported by the active products
            List<FuseAccessory> accessoriesList = _AccessoriesHandler.Accessories
                                                                     ?.Where(acc => (acc.IsPaired && AccessoriesHelper.IsSupportedAccessory(_SessionHandler, _CrosBiCrosHandler, acc))).ToList();

            // A null Accessories collection yields a null list, which falls back to an empty one
            // here, so Rows becomes an empty list instead of failing.
            foreach (var acc in accessoriesList ?? new List<FuseAccessory>())
            {
                // when updating the list type, also update the list element type in wirelessSummaryPage.xaml
                var accListType = (acc.Type == FuseAccessoryType.PhoneClip ||
                                   acc.Type == FuseAccessoryType.RemoteControl) ?
                                   AccessoryListType.UnNamedAccessory : AccessoryListType.NamedAccessory;

                Import_ObjectName accName = new Import_ObjectName(-1, string.Empty);
                // * Accessory type (Phone clip 1, Phone clip 2, TV Streamer, Spouse microphone... etc)
                GetAccesoryTypeToNameStrings().TryGetValue(acc.Type, out Import_ObjectName accType);
                // The name is read with the current counter value before the increment below, so
                // the first legacy streamer uses index 0.
                accName = await GetAccessoryDeviceName(acc, streamerChannel);
                // Make sure the correct channel gets fetched from the streamers - it's fetched from
                // program 6 in the supported order as displayed in fitSoft's User Interface
                if (IsLegacyStreamer(acc))
                {
                    streamerChannel++;
                }

                // * Auto-streaming status (only next-gen LE accessories, if the active product supports auto-streaming)
                Import_ObjectName autoStreamingStatus;
                // Only Apollo_TVStreamer and Apollo_MultiMic show On/Off; every other type shows the dash.
                if (IsNewGenLETypeAccessory(acc)
                    && IsAutoStreamSupportedForAccessory(acc))
                {
                    autoStreamingStatus = acc.IsAutoStreamingOn ? GetString(StringIDs.On) : GetString(StringIDs.Off);
                }
                else
                {
                    autoStreamingStatus = GetString(StringIDs.Dash);
                }
                var accessoryListModel = new AccessoryListModel(accName, accType, autoStreamingStatus, accListType);
                rows.Add(accessoryListModel);
            }
            Rows = rows;
        }

        /// <summary>
        /// Gets the active side from the accessories handler and checks a product flag only when
        /// that side is monaural. Any other side, or a product store that is not a Product, gives
        /// false.
        /// </summary>
        private bool IsAutoStreamSupportedForAccessory(FuseAccessory acc)
        {
            bool isSupport = false;

            Import_EarSide activeSide = _AccessoriesHandler.GetActiveSide();

            if (activeSide.IsMonaural())
            {
                var prod = _SessionHandler.GetActiveProduct(activeSide).ProductStore as Product;
                if (prod != null)
                {
                    // Apollo_MultiMic checks the MM flag; every other type that reaches this
                    // line checks the TV flag.
                    isSupport = (acc.Type == FuseAccessoryType.Apollo_MultiMic) ? prod.IsAutoStreamingMMSupported : prod.IsAutoStreamingTVSupported;
                }
            }

            return isSupport;
        }

        /// <summary>
        /// Builds a fresh map on every call, which GenerateTable does once per accessory. The three
        /// BLE types all map to the same SmartDevice string.
        /// </summary>
        private Dictionary<FuseAccessoryType, Import_ObjectName> GetAccesoryTypeToNameStrings()
        {

            Dictionary<FuseAccessoryType, Import_ObjectName> accessoryTypeToStringConversionDictionary = new Dictionary<FuseAccessoryType, Import_ObjectName>();
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.RemoteControl, GetString(StringIDs.RemoteControl));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.PhoneClip, GetString(StringIDs.PhoneClip));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.TV, GetString(StringIDs.TvStreamer));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.SpouseMicrophone, GetString(StringIDs.SpouseMicrophone));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.SpouseMicrophone2, GetString(StringIDs.SpouseMicrophone2));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.BLE, GetString(StringIDs.SmartDevice));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.SimpleBLE, GetString(StringIDs.SmartDevice));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.BleGenericCentral, GetString(StringIDs.SmartDevice));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.SpouseMicrophone2Pro, GetString(StringIDs.SpouseMicPro));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.SpouseMicrophone2Micro, GetString(StringIDs.SpouseMicMicro));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.Apollo_TVStreamer, GetString(StringIDs.ApolloTVStreamer));
            accessoryTypeToStringConversionDictionary.Add(FuseAccessoryType.Apollo_MultiMic, GetString(StringIDs.ApolloSpouseMic));
            return accessoryTypeToStringConversionDictionary;
        }

        /// <summary>
        /// Picks the name source by accessory type. Legacy streamers read the entry at
        /// streamerChannel, either from the active product's streamer names or, for other
        /// instruments, from slot 6's display name split on ';'. For example, a display name of
        /// "A;B" with channel 1 gives "B". LE and BLE types use BleDeviceName. PhoneClip,
        /// RemoteControl and any other type get an empty name. The result always has ID -1.
        /// </summary>
        private async Task<Import_ObjectName> GetAccessoryDeviceName(FuseAccessory fAcc, int streamerChannel)
        {
            string accName = string.Empty;
            // For a binaural fitting the names are read from the left side; any other side is used
            // as it is.
            Import_EarSide activeSide = _SessionHandler.GetActiveProductSide().IsBinaural() ? Import_EarSide.Left : _SessionHandler.GetActiveProductSide();

            if (IsLegacyStreamer(fAcc))
            {
                if (IsNextGenHI(activeSide))
                {
                    var actProduct = _SessionHandler.GetActiveProduct(activeSide) as ActiveProduct;
                    // If the product is not an ActiveProduct, the null-conditional makes accName
                    // null instead of empty.
                    accName = actProduct?.GetStreamersNames()[streamerChannel];
                }
                else
                {
                    // ConfigureAwait(false) affects only the rest of this method; GenerateTable's
                    // own await still resumes on its captured context.
                    var programSlot = await _ProgramsHandler.GetProgramSlot(activeSide, STREAMING_ACCESSORIES_PROGRAM_INDEX).ConfigureAwait(false);
                    // When the slot or its display name is null, the name stays empty.
                    if (programSlot?.ProgramDisplayName != null)
                    {
                        accName = programSlot?.ProgramDisplayName.Split(';')[streamerChannel];
                    }
                }
            }
            else if (IsNewGenLETypeAccessory(fAcc) || IsBleTypeAccessory(fAcc))
            {
                accName = fAcc.BleDeviceName;
            }
            return new Import_ObjectName(-1, accName);
        }


        /// <summary>
        /// True only when the active product is an ActiveProduct with a non-null, empty
        /// AccessoryPrograms list. None or any other product gives false.
        /// </summary>
        public bool IsNextGenHI(Import_EarSide activeSide) => ((activeSide != Import_EarSide.None) && _SessionHandler.GetActiveProduct(activeSide) is ActiveProduct { AccessoryPrograms: not null } prod) ? !prod.AccessoryPrograms.Any() : false;

        /// <summary>
        /// A null accessory counts as not legacy, so it never advances the channel counter.
        /// </summary>
        private bool IsLegacyStreamer(FuseAccessory fAcc) => fAcc != null && _LegacyStreamerTypes.Contains(fAcc.Type);
        private bool IsBleTypeAccessory(FuseAccessory accessory) => accessory.Type == FuseAccessoryType.BLE || accessory.Type == FuseAccessoryType.SimpleBLE || accessory.Type == FuseAccessoryType.BleGenericCentral;
        /// <summary>
        /// These two are the only types that can show On or Off in the auto-streaming column.
        /// </summary>
        private bool IsNewGenLETypeAccessory(FuseAccessory accessory) => accessory.Type == FuseAccessoryType.Apollo_TVStreamer || accessory.Type == FuseAccessoryType.Apollo_MultiMic;
        /// <summary>
        /// Each of these types takes one streamer channel index in GenerateTable. Apollo_TVStreamer
        /// is not in the list and is named through BLE instead.
        /// </summary>
        private static readonly List<FuseAccessoryType> _LegacyStreamerTypes = new List<FuseAccessoryType>()
        {
            FuseAccessoryType.TV,
            FuseAccessoryType.SpouseMicrophone,
            FuseAccessoryType.SpouseMicrophone2,
            FuseAccessoryType.SpouseMicrophone2Pro,
            FuseAccessoryType.SpouseMicrophone2Micro
        };

        /// <summary>
        /// With no aggregator nothing is subscribed, and the table is built only by
        /// InitializeAsync.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnInitialFitCompleted);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnFittingDataEvent);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnFittingDataEvent);
            }
        }

        private void UnsubscribeFromEvents()
        {
            if (_EventAggregator != null)
            {
                _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnInitialFitCompleted);
                _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnFittingDataEvent);
                _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnFittingDataEvent);
            }
        }
    }
}
