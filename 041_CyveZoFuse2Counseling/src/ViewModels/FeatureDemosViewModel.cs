/*
 * Builds a sorted list of feature demo entries from the marketing features of the right and left
 * active fitting products. The list feeds a view that can open a player dialog for one entry or
 * navigate back to the main content. Initialize registers the strings, creates both commands and
 * then calls UpdateCounselList. UpdateCounselList collects features through
 * PopulateMarketingFeaturesFromProduct into one shared list that drops duplicate feature IDs.
 * ShowMore passes the whole list and the chosen entry to the "FeatureDemoPlayer" dialog.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using System.Windows.Input;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.UICommon.DataModels;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Counseling.ViewModels
{
    public class FeatureDemosViewModel : BaseViewModel, IRegionMemberLifetime
    {
        /// <summary>
        /// Sent to the dialog as its Height and Width parameters in ShowMore.
        /// </summary>
        private const double DIALOG_PARAMETER_HEIGHT = 600.0;
        private const double DIALOG_PARAMETER_WIDTH = 800.0;

        private readonly IRegionManager _RegionManager;
        private readonly IConfigMan _ConfigMan;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        private ObservableCollection<FeatureDemoDetails> _CounselList;
        private ICommand _ShowMoreCommand;
        private ICommand _CloseCommand;

        public ObservableCollection<FeatureDemoDetails> CounselList
        {
            get { return this._CounselList; }
            set { SetProperty(ref _CounselList, value); }
        }

        public ICommand ShowMoreCommand
        {
            get { return this._ShowMoreCommand; }
            set { SetProperty(ref _ShowMoreCommand, value); }
        }

        public ICommand CloseCommand
        {
            get { return this._CloseCommand; }
            set { SetProperty(ref _CloseCommand, value); }
        }


        #region Design Time StringIDs
        /// <summary>
        /// Registered by Initialize only in design mode, in place of RunTimeStringIDs.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> FeatureDemosTitle = new Tuple<string, ObjectName>("FeatureDemos", new ObjectName(-1L, "FeatureDemos"));
        }
        #endregion

        #region Run Time StringIDs
        /// <summary>
        /// Registered outside design mode; ShowMore looks up dialog titles through these constants
        /// with GetString.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string FeatureDemosTitle = "8374";
            public const string FeatureDemoPlayer = "9489";
            public const string FeatureDemo = "11274";
            public const string ShowMore = "9059";
        }
        #endregion


        /// <summary>
        /// Passes null for every service; with no session handler, UpdateCounselList finds no
        /// products and produces an empty list.
        /// </summary>
        public FeatureDemosViewModel() : this(null, null, null, null, null)
        {

        }

        public FeatureDemosViewModel(ICyveZoDialogService cyvezoDialogService, IConfigMan configMan, IRegionManager regionManager, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionHandler) : base(stringService, cyvezoDialogService)
        {
            this._SessionHandler = sessionHandler;
            this._ConfigMan = configMan;
            this._RegionManager = regionManager;
        }

        /// <summary>
        /// False tells Prism to remove this view from its region when it is deactivated, so each
        /// visit builds a new view model and list.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        public override void Initialize()
        {
            // The guard makes repeated calls do nothing, so the commands and list are built once
            // per instance.
            if (!IsInitialized)
            {
                base.Initialize();

                if (IsInDesignMode)
                {
                    AddStrings(typeof(DesignTimeStringIDs));
                }
                else
                {
                    AddStrings(typeof(RunTimeStringIDs));
                }

                // The command parameter is the entry the user picked.
                ShowMoreCommand = new DelegateCommand<FeatureDemoDetails>(p => ShowMore(p));
                CloseCommand = new DelegateCommand(Close);

                UpdateCounselList();

                IsInitialized = true;
            }
        }

        private Task ShowMore(FeatureDemoDetails counselingDetails)
        {
            // The dialog gets a copy of the current entries plus the selection, so it can move
            // between entries.
            FeatureDemoDetailsContext context = new FeatureDemoDetailsContext()
            {
                Items = this.CounselList.ToList(),
                SelectedItem = counselingDetails
            };
            // Entries with a video source get the player title; all others get the plain demo
            // title.
            ObjectName title = counselingDetails.VideoSource != null ? GetString(RunTimeStringIDs.FeatureDemoPlayer) : GetString(RunTimeStringIDs.FeatureDemo);

            IDialogParameters parameters = new DialogParameters()
            {
                { "Title", title },
                { "DialogContext", context },
                { "Width", DIALOG_PARAMETER_WIDTH },
                { "Height", DIALOG_PARAMETER_HEIGHT}
            };

            // Without a dialog service, no dialog opens and a completed task is returned.
            return this.CyveZoDialogService?.ShowDialogAsync("FeatureDemoPlayer", parameters) ?? Task.CompletedTask;
        }

        private void UpdateCounselList()
        {
            var featureDemos = new List<FeatureDemoDetails>();
            var productMarketingFeatures = new List<MarketingFeature>();
            
            // Right goes first: duplicates are dropped by FeatureID, so when both sides share a
            // feature, the right product's instance is kept.
            PopulateMarketingFeaturesFromProduct(_SessionHandler?.RightActiveProduct?.ProductStore as Product, productMarketingFeatures);
            PopulateMarketingFeaturesFromProduct(_SessionHandler?.LeftActiveProduct?.ProductStore as Product, productMarketingFeatures);
            
            if (productMarketingFeatures.Any())
            {
                productMarketingFeatures.ForEach((feature) =>
                {
                    featureDemos.Add(new FeatureDemoDetails()
                    {
                        FeatureName = feature.ExplanationHeader,
                        FeatureExplanation = feature.ExplanationText,
                        VideoSource = feature.VideoSource,
                        CanShowMore = true,
                    });
                });
            }

            // Assigning a new collection raises the change notification through SetProperty; with
            // no features the view gets an empty collection.
            CounselList = new ObservableCollection<FeatureDemoDetails>(featureDemos.OrderBy(f => f.FeatureName.StringValue));
        }

        private void PopulateMarketingFeaturesFromProduct(Product product, List<MarketingFeature> marketingFeatures)
        {
            if (product != null)
            {
                // Features are loaded from configuration only when the product has none yet.
                if (null == product.MarketingFeatures || product.MarketingFeatures.Count == 0)
                {
                    _ConfigMan.PopulateMarketingFeatures(product);
                }

                List<MarketingFeature> productMarketingFeatures = product.MarketingFeatures;
                if (null != productMarketingFeatures)
                {
                    // Filtering removes from the product's own list, so the entry also disappears
                    // from product.MarketingFeatures.
                    if (productMarketingFeatures.Any(rf => rf.FeatureID == "MaRIE"))
                    {
                        productMarketingFeatures = FilterNotAvailableForMaRIEFeatures(productMarketingFeatures);
                    }

                    // Blanking VideoPath changes the feature objects held by the product itself,
                    // not copies.
                    if (product.ClassifierHandles == ClassifierHandleTypes.Receiver)
                    {
                        // no video/audio for EO1 and EO2 when fitting a receiver
                        foreach (var mf in productMarketingFeatures.Where(mf => mf?.FeatureID == "EnvironmentalOptimizer" || mf?.FeatureID == "EnvironmentalOptimizer2"))
                        {
                            mf.VideoPath = string.Empty;
                        }
                    }
                    foreach (MarketingFeature marketingFeature in productMarketingFeatures)
                    {
                        // Features without an ExplanationTextID are skipped. For example, if the
                        // right product gives A and B and the left gives B and C, the result is A,
                        // B from the right, and C.
                        if (!marketingFeatures.Exists(mf => mf.FeatureID == marketingFeature.FeatureID) && 
                            !string.IsNullOrEmpty(marketingFeature.ExplanationTextID))
                        {
                            marketingFeatures.Add(marketingFeature);
                        }
                    }
                }
            }
        }

        private List<MarketingFeature> FilterNotAvailableForMaRIEFeatures(List<MarketingFeature> productMarketingFeatures)
        {
            // Null or empty input is returned as it came in, and only the first feature with the
            // matching NeededID is removed.
            if (productMarketingFeatures != null && productMarketingFeatures.Any())
            {
                if (productMarketingFeatures.Any(rf => rf.FeatureID == "MaRIE"))
                {
                    var rm = productMarketingFeatures.FirstOrDefault(rf => rf.NeededID == "FreqLow.Level");
                    if (rm != null)
                    {
                        productMarketingFeatures.Remove(rm);
                    }
                }
            }

            return productMarketingFeatures;
        }

        private void Close()
        {
            // Navigating the main content region away replaces this view; because KeepAlive is
            // false, this instance is then discarded.
            this._RegionManager.NavigateTo("MainSystemContentView").In("MainSystemContent", null);
        }
    }
}
