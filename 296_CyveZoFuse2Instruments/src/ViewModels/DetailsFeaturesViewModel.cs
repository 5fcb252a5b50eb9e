/*
 * Builds the left and right feature lists for a hearing-instrument details tab and opens a demo
 * dialog for the feature the user picks. When the instruments change, OnInstrumentsChanged filters
 * each side's marketing features through GetFilteredMarketingFeatures. If both sides have
 * features, FilteredBinauralMarketingFeatures also drops the paired-only entries that one side
 * lacks. FeatureSelectedCommand runs ShowFeatureDemo with the side that was clicked. That method
 * matches the shown features against demo details built lazily from the configuration, awaits the
 * dialog, and then clears both selections.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.DataModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public class DetailsFeaturesViewModel : TabItemViewModel
    {
        /// <summary>
        /// Passed as the dialog's Width and Height parameters in ShowFeatureDemo.
        /// </summary>
        private const int FEATUREDEMO_DIALOG_WIDTH = 800;

        private const int FEATUREDEMO_DIALOG_HEIGHT = 600;

        /// <summary>
        /// String-service IDs resolved through GetString. FEATURES is also handed to the base
        /// constructor, and Initialize passes this whole type to AddStrings.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string FEATURE_DEMO_PLAYER = "9489";
            public const string FEATURE_DEMO = "11274";
            public const string FEATURES = "2887";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
            public const string BiModalInstrument = "11410";
        }

        public ICommand FeatureSelectedCommand { get; set; }

        /// <summary>
        /// Feature IDs that FilteredBinauralMarketingFeatures keeps on a side only when the other
        /// side's list also contains them.
        /// </summary>
        private readonly List<string> _MARIE_MARKETING_FEATURES = new List<string> { "Bass5", "MaRIE" };

        /// <summary>
        /// Cache backing FeatureDemoDetails; it stays null until first read and is then built once
        /// per view model.
        /// </summary>
        private List<FeatureDemoDetails> _FeatureDemoDetails;

        private ObservableCollection<MarketingFeature> _LeftFeatures;

        private ObservableCollection<MarketingFeature> _RightFeatures;

        private MarketingFeature _LeftSelectedFeature;

        private MarketingFeature _RightSelectedFeature;

        /// <summary>
        /// Set only when just one side has features and the other side has no product. It names the
        /// empty side when the fitted product is bimodal-dedicated, and is EarSide.None otherwise.
        /// </summary>
        private EarSide _DedicatedBimodalSide;

        /// <summary>
        /// Gets the collection of featureDemo strings for tooltips and popup for video
        /// </summary>
        private List<FeatureDemoDetails> FeatureDemoDetails
        {
            // If Config is null or returns no features, an empty list is cached and later reads
            // never retry the configuration.
            get
            {
                // Each configured feature contributes one entry that copies its explanation
                // header, text and video source.
                if (_FeatureDemoDetails == null)
                {
                    _FeatureDemoDetails = new List<FeatureDemoDetails>();

                    List<MarketingFeature> allMarketingFeatures = Config?.GetAllMarketingFeatures();
                    if (allMarketingFeatures != null)
                    {
                        allMarketingFeatures.ForEach(feature =>
                        {
                            _FeatureDemoDetails.Add(new FeatureDemoDetails
                            {
                                FeatureName = feature.ExplanationHeader,
                                FeatureExplanation = feature.ExplanationText,
                                VideoSource = feature.VideoSource
                            });
                        });
                    }
                }

                return _FeatureDemoDetails;
            }
        }

        public ObservableCollection<MarketingFeature> LeftFeatures
        {
            get
            {
                return _LeftFeatures;
            }
            set
            {
                SetProperty(ref _LeftFeatures, value);
            }
        }

        public ObservableCollection<MarketingFeature> RightFeatures
        {
            get
            {
                return _RightFeatures;
            }
            set
            {
                SetProperty(ref _RightFeatures, value);
            }
        }

        public MarketingFeature LeftSelectedFeature
        {
            get
            {
                return _LeftSelectedFeature;
            }
            set
            {
                SetProperty(ref _LeftSelectedFeature, value);
            }
        }

        public MarketingFeature RightSelectedFeature
        {
            get
            {
                return _RightSelectedFeature;
            }
            set
            {
                SetProperty(ref _RightSelectedFeature, value);
            }
        }

        public EarSide DedicatedBimodalSide
        {
            get
            {
                return _DedicatedBimodalSide;
            }
            set
            {
                SetProperty(ref _DedicatedBimodalSide, value);
            }
        }

        public override void Initialize()
        {
            // The guard makes repeat calls do nothing, so the base initialization and string
            // registration run once.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));
                IsInitialized = true;
            }
        }

        public DetailsFeaturesViewModel(
            IConfigMan config,
            IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService) : base(config, RunTimeStringIDs.FEATURES, stringServiceManager, cyvezoDialogService)
        {
            // The command parameter is the ear side as a nullable EarSide; a null parameter makes
            // ShowFeatureDemo do nothing.
            FeatureSelectedCommand = new DelegateCommand<EarSide?>(async p => await ShowFeatureDemo(p));
        }

        protected override void OnInstrumentsChanged()
        {
            // Both lists are cleared first, so if neither side yields features, both stay null and
            // the view shows nothing.
            RightFeatures = null;
            LeftFeatures = null;

            var rightFilteredFeatures = GetFilteredMarketingFeatures(EarSide.Right);
            var leftFilteredFeatures = GetFilteredMarketingFeatures(EarSide.Left);

            // Both sides need a non-null, non-empty list for the binaural path; otherwise only the
            // side that has features is populated.
            if (rightFilteredFeatures != null && rightFilteredFeatures.Any() && leftFilteredFeatures != null && leftFilteredFeatures.Any())
            {
                // FilteredBinauralMarketingFeatures removes items from the list passed first.
                // Right is trimmed against left, then left against the already trimmed right, and
                // the outcome is the same either way. Example: right has Bass5 and left does not,
                // so Bass5 is removed from right only.
                RightFeatures = FilteredBinauralMarketingFeatures(rightFilteredFeatures, leftFilteredFeatures);
                LeftFeatures = FilteredBinauralMarketingFeatures(leftFilteredFeatures, rightFilteredFeatures);
            }
            else if (rightFilteredFeatures != null && rightFilteredFeatures.Any())
            {
                RightFeatures = new ObservableCollection<MarketingFeature>(rightFilteredFeatures);

                // Only a missing product on the opposite side leads to the bimodal check; if that
                // side has a product with no listed features, DedicatedBimodalSide is left
                // unchanged.
                if (RegionContext.LeftProduct.Product == null)
                {
                    DedicatedBimodalSide = RegionContext.RightProduct.Product.IsBimodalDedicatedProduct() ?
                    EarSide.Left :
                    EarSide.None;
                }
            }
            else if (leftFilteredFeatures != null && leftFilteredFeatures.Any())
            {
                LeftFeatures = new ObservableCollection<MarketingFeature>(leftFilteredFeatures);

                if (RegionContext.RightProduct.Product == null)
                {
                    DedicatedBimodalSide = RegionContext.LeftProduct.Product.IsBimodalDedicatedProduct() ?
                    EarSide.Right :
                    EarSide.None;
                }
            }
        }

        /// <summary>
        /// Returns null for a side that IsMonaural rejects, or when the region context or product
        /// is missing. Otherwise it keeps only features with a non-blank ExplanationTextID.
        /// </summary>
        private List<MarketingFeature> GetFilteredMarketingFeatures(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            List<MarketingFeature> currentMarketingFeatures = side == EarSide.Right ? RegionContext?.RightProduct?.MarketingFeatures : RegionContext?.LeftProduct?.MarketingFeatures;

            var filteredMarketingFeatures = currentMarketingFeatures?
                .Where(mf => !string.IsNullOrWhiteSpace(mf.ExplanationTextID))
                .ToList();

            if (filteredMarketingFeatures != null && filteredMarketingFeatures.Any())
            {
                //This is a temporal fix until Marie rule is finished.
                //It allows all marketing features to be displayed, but it prevents MaRIE from checking if Low frequency order is 0.
                //Also, FreqLow.Level rule only exists for our matrix products. Not able to filter out for other instruments.

                if (filteredMarketingFeatures.Any(rf => rf.FeatureID == "MaRIE"))
                {
                    // Only the first feature whose NeededID is FreqLow.Level is removed, and only
                    // when a MaRIE feature is in the same list.
                    var mariePrerequisite = filteredMarketingFeatures.FirstOrDefault(rf => rf.NeededID == "FreqLow.Level");
                    if (mariePrerequisite != null)
                    {
                        filteredMarketingFeatures.Remove(mariePrerequisite);
                    }
                }
            }

            return filteredMarketingFeatures;
        }

        /// <summary>
        /// Mutates origFeatures in place and wraps it in a new ObservableCollection. A listed ID
        /// stays only if both lists contain it or origFeatures never had it.
        /// </summary>
        private ObservableCollection<MarketingFeature> FilteredBinauralMarketingFeatures(
            List<MarketingFeature> origFeatures,
            List<MarketingFeature> otherSideFeatures)
        {
            foreach (string maRIEFeature in _MARIE_MARKETING_FEATURES)
            {
                if (origFeatures.Any(rf => rf.FeatureID == maRIEFeature) &&
                    !otherSideFeatures.Any(rf => rf.FeatureID == maRIEFeature))
                {
                    var marieItem = origFeatures.FirstOrDefault(rf => rf.FeatureID == maRIEFeature);
                    // This repeats the outer condition, so the item found is always removed.
                    if (marieItem != null && otherSideFeatures.FirstOrDefault(rf => rf.FeatureID == maRIEFeature) == null)
                    {
                        origFeatures.Remove(marieItem);
                    }
                }
            }

            return new ObservableCollection<MarketingFeature>(origFeatures);
        }

        /// <summary>
        /// Shows the dialog only when the side's list is non-empty, a feature on that side is
        /// selected, its StringID parses as a long, and it has an ExplanationTextID. In every other
        /// case nothing opens and the selections are kept.
        /// </summary>
        private async Task ShowFeatureDemo(EarSide? side)
        {
            if (side != null)
            {
                ObservableCollection<MarketingFeature> items = null;
                MarketingFeature selectedFeature = null;

                if (side.Value == EarSide.Left)
                {
                    // The left list is taken even if empty; the check before opening the dialog
                    // filters that case out the same way the right branch does.
                    items = LeftFeatures;
                    selectedFeature = LeftSelectedFeature;
                }
                else if (side.Value == EarSide.Right)
                {
                    if (RightFeatures != null && RightFeatures.Any())
                    {
                        items = RightFeatures;
                        selectedFeature = RightSelectedFeature;
                    }
                }

                // Runs on every command invocation, even when no dialog follows, and it touches
                // the shared cached entries.
                FeatureDemoDetails.ForEach(demo => demo.CanShowMore = true);

                if (items != null && items.Any() && selectedFeature != null)
                {
                    FeatureDemoDetailsContext dialogContext = new FeatureDemoDetailsContext
                    {
                        Items = FeatureDemoDetails
                                .Where(f =>
                                {
                                    // Demo entries are matched by turning their numeric StringID
                                    // into a string and comparing it with the shown features'
                                    // StringID. Entries with no match on the chosen side are left
                                    // out, and the rest are sorted by display text.
                                    string featureId = f.FeatureName.StringID.ToString();
                                    MarketingFeature feature = items.FirstOrDefault(i => i.StringID == featureId);
                                    return feature != null;
                                })
                                .OrderBy(p => p.FeatureName.StringValue)
                                .ToList()
                    };

                    long id;
                    // The same StringID is parsed back to a long to pick the initially selected
                    // entry. SelectedItem is null if no demo entry has that ID.
                    if (long.TryParse(selectedFeature.StringID, out id) && !string.IsNullOrEmpty(selectedFeature.ExplanationTextID))
                    {
                        dialogContext.SelectedItem = dialogContext.Items.FirstOrDefault(f => f.FeatureName.StringID == id);

                        // Features with a video source get the player title; all others get the
                        // plain demo title.
                        ObjectName title = selectedFeature.VideoSource != null ? GetString(RunTimeStringIDs.FEATURE_DEMO_PLAYER) : GetString(RunTimeStringIDs.FEATURE_DEMO);
                        var parameters = new DialogParameters
                        {
                            {"Title", title },
                            {"DialogContext", dialogContext },
                            {"Height", FEATUREDEMO_DIALOG_HEIGHT },
                            {"Width", FEATUREDEMO_DIALOG_WIDTH }
                        };

                        // If there is no dialog service, a None result stands in so the selections
                        // are still cleared below.
                        IDialogResult dialogResult = await (CyveZoDialogService?.ShowDialogAsync("FeatureDemoPlayer", parameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

                        await DeselectFeatures(dialogResult);
                    }
                }
            }
        }

        /// <summary>
        /// Clears both sides' selections whatever the dialog result was, and completes
        /// synchronously.
        /// </summary>
        private Task DeselectFeatures(IDialogResult dialogResult)
        {
            if (LeftSelectedFeature != null)
            {
                LeftSelectedFeature = null;
            }

            if (RightSelectedFeature != null)
            {
                RightSelectedFeature = null;
            }

            return Task.CompletedTask;
        }
    }
}
