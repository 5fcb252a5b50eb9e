/*
 * Builds the paired right/left accessory feature controls for the current fitting session and
 * writes user changes back to the devices. Initialize first detaches and clears any previous
 * pairs. It then gathers each side's accessory features from the active product's programs,
 * records which sides are available, decides which feature IDs are mix-in shared, and builds one
 * CombinedFeature per feature ID. Each side's control gets one change handler, chosen by its type
 * and by the mix-in list; handlers write to all programs, to one environment program, or as a
 * mix-in shared value, and mirror to the opposite side when the UI is linked. Dispose must see the
 * same mix-in list the attach step used so it removes the same handlers.
 */
using Prism;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.UI.FeaturesModels;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    /// <summary>
    /// Bindable so the view can observe the side availability flags, the region context and the
    /// combined feature collection; disposing only removes handlers and empties the collection, so
    /// the same instance can be initialized again afterwards.
    /// </summary>
    public sealed class CombinedFeaturesManager : BindableBase, IDisposable
    {
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIFeaturesHandler _FeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosHandler;
        private readonly IEventAggregator _EventAggregator;
        private readonly IStringServiceManager _StringService;
        private readonly IControlsExtendedFactory _ControlsExtendedFactory;
        /// <summary>
        /// Built once in the constructor and reused on every Initialize; it appends the codec bass
        /// boost pair, and its static IsAccessoryFeature check keeps the features it handles out of
        /// the generic pairing.
        /// </summary>
        private AccessoriesFeaturesManager _AccessoryFeaturesManager;
        private AccessoriesContext _RegionContext;
        /// <summary>
        /// Each flag is true when GetAccessoriesFeatures returned a list for that side;
        /// CreateFeaturesList reads these flags, so they must be set before features are built.
        /// </summary>
        private bool _IsRightProgramAvailable;
        private bool _IsLeftProgramAvailable;

        public AccessoriesContext RegionContext
        {
            get { return _RegionContext; }
            set { SetProperty(ref _RegionContext, value); }
        }

        public bool IsRightProgramAvailable
        {
            get { return _IsRightProgramAvailable; }
            set { SetProperty(ref _IsRightProgramAvailable, value); }
        }
        public bool IsLeftProgramAvailable
        {
            get { return _IsLeftProgramAvailable; }
            set { SetProperty(ref _IsLeftProgramAvailable, value); }
        }

        /// <summary>
        /// This class only clears and refills the collection and never replaces it, so bindings to
        /// it stay attached across re-initialization.
        /// </summary>
        private ObservableCollection<CombinedFeature> _CombinedFeatures = new ObservableCollection<CombinedFeature>();
        public ObservableCollection<CombinedFeature> CombinedFeatures
        {
            get { return _CombinedFeatures; }
            set { SetProperty(ref _CombinedFeatures, value); }
        }

        /// <summary>
        /// IDs of features that take the mix-in shared handler instead of the plain ones; taken
        /// from one side only, and left in place by Dispose so detaching picks the same handlers
        /// that attaching chose.
        /// </summary>
        public List<string> MixInSharedFeatureIds { get; private set; } = new List<string>();

        /// <summary>
        /// Environment IDs that pick the single program receiving codec bass boost and mute writes:
        /// 10 when navigating TVStreamers or MultiMiniMicroMics, 11 for every other navigation
        /// item.
        /// </summary>
        private const short STREAMING_ACCESSORIES_PROGRAM_ENVIRONMENT_ID = 10;
        private const short PHONE_ACCESSORIES_PROGRAM_ENVIRONMENT_ID = 11;
        /// <summary>
        /// Slider index at which the paired mute feature is written as true; every other index
        /// writes false.
        /// </summary>
        private const short SLIDER_MUTE_INDEX_TRUE = 6;

        /// <summary>
        /// Only features with these IDs are taken from the programs; plain CodecBassBoost is listed
        /// but dropped in GetAccessoriesFeatures and enters only through
        /// AddCodecBassBoostFeatureIfNeeded.
        /// </summary>
        private static readonly List<string> _ACCESSORIES_FEATURE_IDS = new List<string>
            {
                "CodecBassBoost",
                "SAS.StreamingBalance",
                "SAS.MicStreamingBalance",
                "SAS.RemoteControlMute.Sas",
                "SM.StreamingSMMicBalance",
                "SM.MicStreamingSMMicBalance",
                "SM.RemoteControlMute.Sm.Mic",
                "BTB.StreamingBTBPhoneBalance",
                "BTB.MicStreamingBTBPhoneBalance",
                "BTB.RemoteControlMute.Btb.Phone",
                "iPhone.MicBalance",
                "iPhone.RemoteControlMute",
                "CodecBassBoostSas",
                "CodecBassBoostSm",
                "CodecBassBoostBtb",
                "CodecBassBoostPhone"
            };

        /// <summary>
        /// Maps each mic balance feature to the mute feature written alongside it, for example a
        /// change of SAS.MicStreamingBalance also sets SAS.RemoteControlMute.Sas.
        /// </summary>
        private static readonly Dictionary<string, string> _ACCESSORIES_P6_MIC_TO_MUTE_FEATURE_IDS = new Dictionary<string, string>
            {
                { "SAS.MicStreamingBalance", "SAS.RemoteControlMute.Sas" },
                { "SM.MicStreamingSMMicBalance", "SM.RemoteControlMute.Sm.Mic" },
                { "BTB.MicStreamingBTBPhoneBalance", "BTB.RemoteControlMute.Btb.Phone" },
                { "iPhone.MicBalance", "iPhone.RemoteControlMute" }
            };

        public CombinedFeaturesManager(IFittingAPIFeaturesHandler featuresHandler, IFittingAPISessionPropertiesHandler sessionHandler,
                                        IFittingAPICrosBiCrosHandler crosHandler, ICyveZoLogger logger, IEventAggregator eventAggregator,
                                        IStringServiceManager stringService, IControlsExtendedFactory controlsExtendedFactory)
        {
            _StringService = stringService;
            _EventAggregator = eventAggregator;
            _Logger = logger;
            _FeaturesHandler = featuresHandler;
            _SessionHandler = sessionHandler;
            _CrosHandler = crosHandler;
            _ControlsExtendedFactory = controlsExtendedFactory;

            // The accessory helper gets the same handlers as this class, so both read and write
            // the same session.
            _AccessoryFeaturesManager = new AccessoriesFeaturesManager(_Logger, _StringService, _FeaturesHandler, _SessionHandler, _ControlsExtendedFactory);
        }

        /// <summary>
        /// Returns null when there is no product or when the product sits on the CROS transmitter
        /// side, which marks that side unavailable; otherwise returns a list, empty if the product
        /// has no programs, so the side still counts as available.
        /// </summary>
        private IList<IFeature>? GetAccessoriesFeatures(IActiveProduct? activeProduct)
        {
            if (activeProduct == null || _SessionHandler.GetCrosTxSide() == activeProduct.EarSide)
            {
                return null;
            }

            List<IFeature> accessoryFeatures = new List<IFeature>();
            List<IFeature>? programFeatures = null;

            if (activeProduct.AllPrograms != null)
            {
                // Features are deduplicated by ID across programs, so the first program carrying
                // an ID supplies that side's instance.
                foreach (var program in activeProduct.AllPrograms)
                {
                    programFeatures = program.Features.Where(f => _ACCESSORIES_FEATURE_IDS.Contains(f.FeatureID)).ToList<IFeature>();
                    if (programFeatures != null && programFeatures.Count > 0)
                    {
                        foreach (var feature in programFeatures)
                        {
                            // CodecBassBoost is skipped here; for a Palpatine6 product the
                            // environment program's instance is added below instead.
                            if (feature?.FeatureID != "CodecBassBoost" && accessoryFeatures.FirstOrDefault(f => f.FeatureID == feature.FeatureID) == null)
                            {
                                accessoryFeatures.Add(feature);
                            }
                        }
                    }
                    // Runs once for each program, not once per product.
                    AddCodecBassBoostFeatureIfNeeded(activeProduct, accessoryFeatures);
                }
            }
            return accessoryFeatures;
        }

        public void Initialize(AccessoriesContext regionContext)
        {
            // Detaches handlers from the previous pairs while MixInSharedFeatureIds still holds
            // the IDs they were attached under; rebuilding that list first would make Dispose
            // remove the wrong handlers.
            Dispose();
            RegionContext = regionContext;
            var lefftFeatures = GetAccessoriesFeatures(_SessionHandler.LeftActiveProduct);
            var rightFeatures = GetAccessoriesFeatures(_SessionHandler.RightActiveProduct);
            // The flags must be set before InitializeFeatures because CreateFeaturesList skips a
            // side whose flag is false.
            IsRightProgramAvailable = rightFeatures != null;
            IsLeftProgramAvailable = lefftFeatures != null;
            InitializeFeatures(rightFeatures, lefftFeatures);
        }

        private void InitializeFeatures(IList<IFeature>? rightFeatures, IList<IFeature>? leftFeatures)
        {
            CombinedFeatures?.Clear();
            MixInSharedFeatureIds?.Clear();
            // Nothing is built when neither side has features, or when accessories are defeatured
            // unless CROS runs with a forced transmitter side; the collection and mix-in list are
            // already empty at that point.
            if ((rightFeatures == null && leftFeatures == null) || (AccessoriesHelper.AreAccessoriesDefeatured(_SessionHandler) && !_CrosHandler.IsCrosWithForcedTxSide()))
            {
                return;
            }
            // The mix-in list is filled before handlers are attached because AttachEventToFeature
            // picks each handler from it.
            SetMixInSharedList(rightFeatures, leftFeatures);
            CreateFeaturesList(rightFeatures, leftFeatures);

            foreach (CombinedFeature combinedFeature in CombinedFeatures)
            {
                AttachEventToFeature(combinedFeature.RightFeature);
                AttachEventToFeature(combinedFeature.LeftFeature);
            }
        }

        /// <summary>
        /// Event handlers are void, so the async work is run through Await here.
        /// </summary>
        private void SliderFeature_OnFeatureIndexChanged(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            SliderFeature_OnFeatureIndexChangedAsync(sender, side, newIndex).Await();
        }

        private async Task SliderFeature_OnFeatureIndexChangedAsync(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            // CodecBassBoost is written only to the program whose environment matches the current
            // navigation; every other slider is written to all programs on that side.
            if (sender?.FeatureID == "CodecBassBoost")
            {
                short selectedEnvironmentId = GetEnvironmentIdForCurrentNavigation();
                // Falls back to program index -1 when the product, its programs or a matching
                // environment program is missing, and that -1 is passed on unchanged.
                int selectedProgramIndex = _SessionHandler.GetActiveProduct(side)?.AllPrograms?.FirstOrDefault(p => p.EnvironmentId == selectedEnvironmentId)?.ProgramIndex ?? -1;
                await _FeaturesHandler.SetFeatureOnProgram(side, selectedProgramIndex, sender.FeatureID, sender.FeatureValue, true);

                if (RegionContext.IsUILinked)
                {
                    SingleSideSliderFeature sliderFeatureOppositeSide = GetOppositeSideFeature(sender, side) as SingleSideSliderFeature;
                    // The value is mirrored only if the opposite control has a value, sits at a
                    // different index and offers a value with the same FeatureValueId; once both
                    // sides hold the same index, a further change event on either side stops here
                    // instead of bouncing back.
                    if (sliderFeatureOppositeSide != null && sliderFeatureOppositeSide.FeatureValue != null && sliderFeatureOppositeSide.FeatureValueIndex != newIndex && sliderFeatureOppositeSide.FeatureValues != null && sliderFeatureOppositeSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (sender.FeatureValue as FeatureValue)?.FeatureValueId) != null)
                    {
                        sliderFeatureOppositeSide.FeatureValueIndex = newIndex;
                        // The opposite write reuses the program index found for the sender's side.
                        await _FeaturesHandler.SetFeatureOnProgram(sliderFeatureOppositeSide.Side, selectedProgramIndex, sender.FeatureID, sender.FeatureValue, true);
                    }
                }
            }
            else
            {
                await _FeaturesHandler.SetFeatureOnAllPrograms(side, sender.FeatureID, sender.FeatureValue, true);

                if (RegionContext.IsUILinked)
                {
                    SingleSideSliderFeature sliderFeatureOppositeSide = GetOppositeSideFeature(sender, side) as SingleSideSliderFeature;
                    if (sliderFeatureOppositeSide != null && sliderFeatureOppositeSide.FeatureValue != null && sliderFeatureOppositeSide.FeatureValueIndex != newIndex && sliderFeatureOppositeSide.FeatureValues != null && sliderFeatureOppositeSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (sender.FeatureValue as FeatureValue)?.FeatureValueId) != null)
                    {
                        sliderFeatureOppositeSide.FeatureValueIndex = newIndex;
                        await _FeaturesHandler.SetFeatureOnAllPrograms(sliderFeatureOppositeSide.Side, sender.FeatureID, sender.FeatureValue, true);
                    }
                }
            }
        }

        private SingleSideFeature GetOppositeSideFeature(SingleSideFeature singleFeature, EarSide side)
        {
            SingleSideFeature feature = null;
            // Pairs are matched by FeatureID, so a sender with no pair in CombinedFeatures yields
            // null and nothing is mirrored.
            CombinedFeature combinedFeature = CombinedFeatures.FirstOrDefault(cf => cf.FeatureID == singleFeature?.FeatureID);
            if (combinedFeature != null)
            {
                // A Left sender gets the right control; Right or any other side gets the left
                // control.
                feature = side == EarSide.Left ? combinedFeature.RightFeature : combinedFeature.LeftFeature;
            }
            return feature;
        }

        private short GetEnvironmentIdForCurrentNavigation()
        {
            short selectedEnvironmentId = -1;
            // Example: navigation ID TVStreamers gives 10; a null navigation item or any other ID
            // gives 11.
            selectedEnvironmentId =
                RegionContext.CurrentNavigationItem?.NavigationID == "TVStreamers" ||
                RegionContext.CurrentNavigationItem?.NavigationID == "MultiMiniMicroMics"
                ? STREAMING_ACCESSORIES_PROGRAM_ENVIRONMENT_ID
                : PHONE_ACCESSORIES_PROGRAM_ENVIRONMENT_ID;
            return selectedEnvironmentId;
        }

        private void AccesoriesFeature_OnFeatureIndexChanged(SingleSideAccessoriesFeature sender, EarSide side, int newIndex)
        {
            if (sender?.Feature != null)
            {
                // For a mic balance feature the mute feature is written first, to the environment
                // program, before the balance value goes to all programs.
                if (_ACCESSORIES_P6_MIC_TO_MUTE_FEATURE_IDS.ContainsKey(sender.Feature.FeatureID))
                {
                    SetAccessoryMuteFeature(sender, side, newIndex).Await();
                }
                _FeaturesHandler.SetFeatureOnAllPrograms(side, sender.FeatureID, sender.FeatureValue, true).Await();

                if (RegionContext.IsUILinked)
                {
                    SingleSideAccessoriesFeature accessoriesFeatureOppositeSide = GetOppositeSideFeature(sender, side) as SingleSideAccessoriesFeature;
                    // This mirror does not check that the opposite control offers the same value
                    // ID; it only needs a value and a different index.
                    if (accessoriesFeatureOppositeSide != null && accessoriesFeatureOppositeSide.FeatureValue != null && accessoriesFeatureOppositeSide.FeatureValueIndex != newIndex)
                    {
                        accessoriesFeatureOppositeSide.FeatureValueIndex = newIndex;
                        _FeaturesHandler.SetFeatureOnAllPrograms(accessoriesFeatureOppositeSide.Side, sender.FeatureID, sender.FeatureValue, true).Await();

                        if (_ACCESSORIES_P6_MIC_TO_MUTE_FEATURE_IDS.ContainsKey(sender.Feature.FeatureID))
                        {
                            // On the opposite side the mute follows the balance write, the reverse
                            // of the order used on the sender's side.
                            SetAccessoryMuteFeature(sender, accessoriesFeatureOppositeSide.Side, newIndex).Await();
                        }
                    }
                }
            }
        }

        private async Task SetAccessoryMuteFeature(SingleSideAccessoriesFeature sender, EarSide side, int newIndex)
        {
            short selectedEnvironmentId = GetEnvironmentIdForCurrentNavigation();
            int selectedProgramIndex = _SessionHandler.GetActiveProduct(side)?.AllPrograms?.FirstOrDefault(p => p.EnvironmentId == selectedEnvironmentId)?.ProgramIndex ?? -1;
            if (_ACCESSORIES_P6_MIC_TO_MUTE_FEATURE_IDS.TryGetValue(sender.Feature.FeatureID, out var muteFeatureId))
            {
                // Example: a new index of 6 writes mute true; index 5 writes false.
                var isMute = newIndex == SLIDER_MUTE_INDEX_TRUE;
                await _FeaturesHandler.SetFeatureOnProgram(side, selectedProgramIndex, muteFeatureId, isMute, true);
            }
        }

        private void AttachEventToMixInFeature(SingleSideFeature feature)
        {
            // Only accessory controls get the mix-in handler here; a control of any other type
            // passed in is left without one.
            if (feature is SingleSideAccessoriesFeature singleAccessoryFeature)
            {
                singleAccessoryFeature.OnFeatureIndexChanged += MixInShared_FeatureValueIndexChanged;
            }
        }

        private void MixInShared_FeatureValueIndexChanged(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            MixInShared_FeatureValueIndexChangedAsync(sender, side, newIndex).Await();
        }

        private async Task MixInShared_FeatureValueIndexChangedAsync(SingleSideSliderFeature sender, EarSide side, int newIndex)
        {
            // Only features whose IsMixInFeature flag is true are written; others are ignored even
            // though the handler was attached to them by ID.
            if (sender?.Feature?.IsMixInFeature == true)
            {
                await _FeaturesHandler.SetMixInStreamingSharedValue(sender.Feature, side, sender.FeatureValue);
                if (RegionContext.IsUILinked)
                {
                    SingleSideSliderFeature sliderFeatureOppositeSide = GetOppositeSideFeature(sender, side) as SingleSideSliderFeature;
                    if (sliderFeatureOppositeSide != null && sliderFeatureOppositeSide.FeatureValue != null && sliderFeatureOppositeSide.FeatureValueIndex != newIndex && sliderFeatureOppositeSide.FeatureValues != null && sliderFeatureOppositeSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (sender.FeatureValue as FeatureValue)?.FeatureValueId) != null)
                    {
                        sliderFeatureOppositeSide.FeatureValueIndex = newIndex;
                        await _FeaturesHandler.SetMixInStreamingSharedValue(sender.Feature, sliderFeatureOppositeSide.Side, sender.FeatureValue);
                    }
                }
            }
        }

        private void AddCodecBassBoostFeatureIfNeeded(IActiveProduct activeProduct, List<IFeature> allAccessoryFeatures)
        {
            // Only Palpatine6 products get a CodecBassBoost feature; for other products it never
            // reaches the list.
            if (IsPalpatine6Product(activeProduct))
            {
                short navigatingToEnvironmentId = GetEnvironmentIdForCurrentNavigation();
                var codecFeatureFromStreamingProgram = activeProduct.AllPrograms?.FirstOrDefault(p => p.EnvironmentId == navigatingToEnvironmentId)?.Features?.FirstOrDefault(f => f.FeatureID == "CodecBassBoost");
                // The feature is added only when the environment program holds it as a concrete
                // Feature, since its value is assigned here.
                if (codecFeatureFromStreamingProgram is Feature codecFeature)
                {
                    var codecFeatureFromNavigationProgram = activeProduct.AllPrograms?.FirstOrDefault(p => p.EnvironmentId == navigatingToEnvironmentId)?.Features?.FirstOrDefault(f => f.FeatureID == "CodecBassBoost");
                    if (codecFeatureFromNavigationProgram is IFeature iFeature)
                    {
                        codecFeature.FeatureValue = iFeature?.FeatureValue;
                        allAccessoryFeatures.Add(codecFeature);
                    }
                }
            }
        }

        private bool IsPalpatine6Product(IActiveProduct? activeProduct)
        {
            // False when the product or its product store is missing.
            return activeProduct?.ProductStore != null && activeProduct.ProductStore.AlgoPackage == AlgoPackage.Palpatine6;
        }

        private void SetMixInSharedList(IList<IFeature>? rightFeatures, IList<IFeature>? leftFeatures)
        {
            // Only one side's list is read, the right when it is not null, otherwise the left; an
            // empty right list yields an empty mix-in list even if the left has mix-in features.
            IList<IFeature>? features = rightFeatures ?? leftFeatures;
            MixInSharedFeatureIds.Clear();
            if (features != null && features.Any())
            {
                var mixInFeatureIds = features.Where(feature => feature != null && feature.IsMixInFeature).Select(feature => feature.FeatureID);
                if (mixInFeatureIds != null)
                {
                    MixInSharedFeatureIds.AddRange(mixInFeatureIds);
                }
            }
        }

        private void AttachEventToFeature(SingleSideFeature feature)
        {
            if (feature != null)
            {
                // The accessory type is tested first, so a control of that type never reaches the
                // slider branch.
                if (feature is SingleSideAccessoriesFeature)
                {
                    if (MixInSharedFeatureIds?.Contains(feature.FeatureID) == true)
                    {
                        AttachEventToMixInFeature(feature);
                    }
                    else if (feature is SingleSideAccessoriesFeature singleAccessoryFeature)
                    {
                        singleAccessoryFeature.OnFeatureIndexChanged += AccesoriesFeature_OnFeatureIndexChanged;
                    }
                }
                else if (feature is SingleSideSliderFeature)
                {
                    var sliderFeature = feature as SingleSideSliderFeature;
                    if (MixInSharedFeatureIds?.Contains(sliderFeature.FeatureID) == true)
                    {
                        sliderFeature.OnFeatureIndexChanged += MixInShared_FeatureValueIndexChanged;
                    }
                    else
                    {
                        sliderFeature.OnFeatureIndexChanged += SliderFeature_OnFeatureIndexChanged;
                    }
                }
            }
        }

        private void CreateFeaturesList(IList<IFeature>? rightFeatures, IList<IFeature>? leftFeatures)
        {
            // Builds into a fresh collection that OrderFeatures then copies into CombinedFeatures.
            CombinedFeatures?.Clear();

            ObservableCollection<CombinedFeature> combinedFeatures = new ObservableCollection<CombinedFeature>();

            if (rightFeatures == null && leftFeatures == null)
            {
                return;
            }

            // The right side is built first, so each pair is created when its right control is
            // seen and the left control joins it; features found only on the left are appended
            // after the right ones.
            CreateFeaturesList(combinedFeatures, IsRightProgramAvailable, rightFeatures, EarSide.Right);
            CreateFeaturesList(combinedFeatures, IsLeftProgramAvailable, leftFeatures, EarSide.Left);

            // The codec bass boost pair is added by the accessory manager from both sides' lists,
            // after the generic pairs.
            _AccessoryFeaturesManager.AddAccessoryFeature(combinedFeatures, FeatureRestrictionType.CodecBassBoost, rightFeatures, leftFeatures);

            OrderFeatures(combinedFeatures);
        }

        private void CreateFeaturesList(ObservableCollection<CombinedFeature> combinedFeatures, bool isProgramAvailable, IList<IFeature>? features, EarSide side)
        {
            try
            {
                // A side whose flag is false, whose list is null, or whose side is EarSide.None
                // adds nothing.
                if (isProgramAvailable && features != null && side != EarSide.None)
                {
                    foreach (IFeature feature in features)
                    {
                        // Row collection strings and features the accessory manager claims are
                        // left out of the generic pairing.
                        if (feature != null && feature.DataType != FeatureDataType.RowCollectionString && !AccessoriesFeaturesManager.IsAccessoryFeature(feature))
                        {
                            AddToCombinedFeatures(combinedFeatures, feature, side);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops only this side's loop and is logged; pairs already added
                // stay.
                CyveZoLogger.Instance.LogException(e);
            }
        }

        private void AddToCombinedFeatures(ObservableCollection<CombinedFeature> combinedFeatures, IFeature feature, EarSide side)
        {
            // One pair per FeatureID: the first side seen creates it and the other side's feature
            // is handed to the same pair.
            CombinedFeature combinedFeature = combinedFeatures?.FirstOrDefault(cf => cf.FeatureID == feature.FeatureID);
            if (combinedFeature == null)
            {
                combinedFeature = new CombinedFeature(_Logger, _StringService, _FeaturesHandler, _SessionHandler, _EventAggregator);
                combinedFeatures.Add(combinedFeature);
            }
            combinedFeature.ChangeFeatureOnCombinedManager(side, feature, false);
        }

        private void OrderFeatures(ObservableCollection<CombinedFeature> combinedFeatures)
        {
            foreach (CombinedFeature combinedFeature in combinedFeatures)
            {
                if (combinedFeature != null)
                {
                    // Pairs whose ID is already in CombinedFeatures are skipped, so existing
                    // entries keep their position and build order decides the rest.
                    CombinedFeature feature = CombinedFeatures?.FirstOrDefault(cf => cf.FeatureID == combinedFeature.FeatureID);
                    if (feature == null)
                    {
                        _Logger.Log(" **** CombinedFeatures adding one " + combinedFeature.FeatureID, Category.Info);
                        CombinedFeatures.Add(combinedFeature);
                    }
                }
            }
        }

        private void DetachEventFromMixInFeature(SingleSideFeature feature)
        {
            SingleSideAccessoriesFeature singleAccessoryFeature = feature as SingleSideAccessoriesFeature;
            // Called only for accessory controls whose ID is in the mix-in list, matching
            // AttachEventToMixInFeature.
            singleAccessoryFeature.OnFeatureIndexChanged -= MixInShared_FeatureValueIndexChanged;
        }

        /// <summary>
        /// Branches the same way as AttachEventToFeature so the same handler is removed; this
        /// depends on MixInSharedFeatureIds being unchanged since attach.
        /// </summary>
        private void DetachEventFromFeature(SingleSideFeature feature)
        {
            if (feature != null)
            {
                if (feature is SingleSideAccessoriesFeature)
                {
                    if (MixInSharedFeatureIds.Contains(feature.FeatureID))
                    {
                        DetachEventFromMixInFeature(feature);
                    }
                    else
                    {
                        SingleSideAccessoriesFeature singleAccessoryFeature = feature as SingleSideAccessoriesFeature;
                        singleAccessoryFeature.OnFeatureIndexChanged -= AccesoriesFeature_OnFeatureIndexChanged;
                    }
                }
                else if (feature is SingleSideSliderFeature)
                {
                    var sliderFeature = feature as SingleSideSliderFeature;
                    if (MixInSharedFeatureIds.Contains(feature.FeatureID))
                    {
                        sliderFeature.OnFeatureIndexChanged -= MixInShared_FeatureValueIndexChanged;
                    }
                    else
                    {
                        sliderFeature.OnFeatureIndexChanged -= SliderFeature_OnFeatureIndexChanged;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Handlers are removed before the collection is cleared, since afterwards the pairs
            // can no longer be reached; MixInSharedFeatureIds is left as it is.
            foreach (CombinedFeature combinedFeature in CombinedFeatures)
            {
                DetachEventFromFeature(combinedFeature.RightFeature);
                DetachEventFromFeature(combinedFeature.LeftFeature);
            }
            _CombinedFeatures?.Clear();
        }
    }
}
