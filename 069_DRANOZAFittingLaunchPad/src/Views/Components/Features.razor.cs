/*
 * Builds a grouped feature comparison for the left and right products held in a cascaded context.
 * On init it subscribes one refresh handler to two selection events, loads the features once and
 * clears the loading flag. Each event shows the loading state, reloads the features and re-renders
 * through InvokeAsync. Loading fetches marketing features for each selected product that isn't
 * legacy, then walks the catalog's groups and marks per feature which side supports it. Dispose
 * removes both subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.ProductCatalog.Interfaces;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    public partial class Features : ComponentBase, IDisposable
    {
        [Inject]
        public IProductCatalog ProductCatalog { get; set; }

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }

        [CascadingParameter]
        public InstrumentsContext Context { get; set; }

        private List<MarketingFeaturesGroup> _Features = new List<MarketingFeaturesGroup>();

        private bool _IsLoading = true;

        protected override async Task OnInitializedAsync()
        {
            // Subscribing before the first await means a selection change during the initial load
            // also triggers a refresh.
            Context.ProductSelectionChanged += RefreshFeatures;
            Context.ReceiverSelectionChanged += RefreshFeatures;

            await PopulateFeaturesAsync();
            _IsLoading = false;
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // The initial load clears the flag when it ends, also with an empty list; here it is
            // cleared once the list holds at least one group, and the extra render then swaps the
            // placeholder for the table.
            if (_IsLoading && _Features.Any())
            {
                _IsLoading = false;
                StateHasChanged();
            }
        }

        private async ValueTask RefreshFeatures()
        {
            _IsLoading = true;
            // InvokeAsync runs StateHasChanged on the component's dispatcher, so the placeholder
            // renders before the reload starts even when the event is raised elsewhere.
            await InvokeAsync(StateHasChanged);

            await PopulateFeaturesAsync();

            _IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        private async Task PopulateFeaturesAsync()
        {
            // If either selected product is legacy, the list is emptied and nothing is shown, even
            // for the other side.
            if ((Context.LeftProduct != null && Context.LeftProduct.IsLegacy()) || (Context.RightProduct != null && Context.RightProduct.IsLegacy()))
            {
                _Features.Clear();
                return;
            }

            // A missing product keeps an empty list, so a single selection still yields rows with
            // only its side marked supported.
            var leftFeatures = new List<MarketingFeature>(0);
            var rightFeatures = new List<MarketingFeature>(0);

            if (Context.LeftProduct != null && !Context.LeftProduct.IsLegacy())
            {
                var features = await ProductCatalog.GetMarketingFeatures(Context.LeftProduct!);
                leftFeatures = [.. new List<MarketingFeature>(features)];
            }

            if (Context.RightProduct != null && !Context.RightProduct.IsLegacy())
            {
                var features = await ProductCatalog.GetMarketingFeatures(Context.RightProduct!);
                rightFeatures = [.. new List<MarketingFeature>(features)];
            }

            PopulateFeatureGroups(EarSide.Right, rightFeatures, leftFeatures);
        }

        private void PopulateFeatureGroups(EarSide side, List<MarketingFeature> rightFeatures, List<MarketingFeature> leftFeatures)
        {
            // Clearing first makes each call rebuild the list rather than append to the previous
            // result.
            _Features.Clear();
            var featureGroups = ProductCatalog.GetMarketingFeatureGroups();

            foreach (var groupName in featureGroups.Keys)
            {
                var catalogFeatures = new List<CatalogFeature>();

                // Example: a group lists ids 1, 2, 3; right has 1, left has 1 and 3. Rows are made
                // for 1 (both sides) and 3 (left only), and 2 is skipped.
                foreach (var featureId in featureGroups[groupName])
                {
                    if ((rightFeatures != null && rightFeatures.Any(f => f.FeatureId == featureId)) ||
                        (leftFeatures != null && leftFeatures.Any(f => f.FeatureId == featureId)))
                    {
                        bool leftSupported = leftFeatures != null && leftFeatures.Any(f => f.FeatureId == featureId);
                        bool rightSupported = rightFeatures != null && rightFeatures.Any(f => f.FeatureId == featureId);

                        // The right side's entry supplies the row's display data; the left entry
                        // is used only when right lacks the id.
                        var mktFeature = rightFeatures?.FirstOrDefault(f => f?.FeatureId == featureId)
                            ?? leftFeatures?.FirstOrDefault(f => f?.FeatureId == featureId);

                        if (mktFeature != null)
                        {
                            catalogFeatures.Add(new CatalogFeature(mktFeature, leftSupported, rightSupported));
                        }
                    }
                }

                // Each catalog group is added even with no matching features, so it yields an
                // empty group.
                _Features.Add(new MarketingFeaturesGroup(groupName, catalogFeatures));
            }
        }

        public void Dispose()
        {
            // The same handler is removed from both events, so the context no longer calls into a
            // disposed component.
            Context.ProductSelectionChanged -= RefreshFeatures;
            Context.ReceiverSelectionChanged -= RefreshFeatures;
        }
    }
}
