/*
 * Backs the ear-side selection for one catalog product, deciding which sides (left, right or both)
 * may be chosen from binaural compatibility with products already held in the shared
 * InstrumentsContext. OnParametersSet and OnProductSelected recompute the disabled sides when the
 * product parameter or the context selection changes, and CanFitBoth decides whether the product
 * may go on both ears. Choosing a side stores Clone results of the product in the context, raises
 * the context's selection notification, re-renders and logs each chosen side. The component
 * subscribes to the context event when initialized and unsubscribes in Dispose.
 */
#nullable disable
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using CyveZo.XPlatform.Common;
using Product = DRANOZA.Markets.Products.Product;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    public partial class CatalogProduct : ComponentBase, IDisposable
    {
        /// <summary>
        /// Localized text for when the product cannot go on both ears; only CanFitBoth sets it.
        /// </summary>
        private string _DisabledBothMessage = string.Empty;
        /// <summary>
        /// Localized text for the last incompatibility found; when both sides clash, the right-side
        /// check runs second and its message wins.
        /// </summary>
        private string _DisabledMessage = string.Empty;
        /// <summary>
        /// Sides this product cannot be placed on, restarted from EarSide.None on each recompute.
        /// </summary>
        private EarSide _DisabledSide;

        /// <summary>
        /// Governs the Both choice in SideDisabled, separately from _DisabledSide.
        /// </summary>
        private bool _DisableBoth;

        [CascadingParameter]
        public InstrumentsContext Context { get; set; }

        [Parameter]
        [EditorRequired]
        public Product Product { get; set; }

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; }

        [Inject]
        public IFittingStarter FittingStarter { get; set; }

        [Inject]
        public ILogger<CatalogProduct> Logger { get; set; }

        protected override void OnInitialized()
        {
            // Paired with the removal in Dispose; without it the context would keep calling a
            // disposed component.
            Context.ProductSelectionChanged += OnProductSelected;
        }

        protected override void OnParametersSet()
        {
            // With no product nothing is recomputed, so flags from the previous product remain.
            if (Product != null)
            {
                _DisabledSide = EarSide.None;
                _DisableBoth = false;
                // A clash with the left product disables the right side, since placing this
                // product on the right would pair it with the left one.
                if (Context.LeftProduct != null)
                {
                    var compatibilityResult = Product.GetBinauralCompatibilityWith(Context.LeftProduct);
                    if (compatibilityResult != Markets.Products.BinauralCompatibility.Compatible)
                    {
                        _DisabledSide = EarSide.Right;
                        _DisabledMessage = Lang[compatibilityResult.MessageStringId];
                    }
                }

                if (Context.RightProduct != null)
                {
                    var compatibilityResult = Product.GetBinauralCompatibilityWith(Context.RightProduct);
                    if (compatibilityResult != Markets.Products.BinauralCompatibility.Compatible)
                    {
                        _DisabledSide.Include(EarSide.Left);
                        _DisabledMessage = Lang[compatibilityResult.MessageStringId];
                    }
                }

                // Runs after _DisableBoth is reset above, because CanFitBoth can set the flag but
                // never clears it.
                CanFitBoth();
            }
        }

        /// <summary>
        /// Called by the context after any selection change; it checks each side's product against
        /// this one, treats an empty side as compatible and leaves _DisableBoth and the messages
        /// untouched.
        /// </summary>
        private ValueTask OnProductSelected()
        {
            _DisabledSide = EarSide.None;
            if (!IsBinaurallyCompatible(Context.LeftProduct))
            {
                _DisabledSide.Include(EarSide.Right);
            }

            if (!IsBinaurallyCompatible(Context.RightProduct))
            {
                _DisabledSide.Include(EarSide.Left);
            }

            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// If the chosen single side already holds an equal product, no case matches and the
        /// context is unchanged, yet notification, re-render and logging still run; Both has no
        /// such check and always overwrites both sides.
        /// </summary>
        private async ValueTask InvokeSideSelected(EarSide side)
        {
            if (Product != null && Context != null)
            {
                switch (side)
                {
                    case EarSide.Left when !SameProduct(Product, Context.LeftProduct):
                        // Stores the Clone result, then sets its family's FamilyGroup to a Clone
                        // of the source product's FamilyGroup, or null if the source has none.
                        Context.LeftProduct = Product.Clone() as Product;
                        if (Context?.LeftProduct?.Family != null)
                        {
                            Context.LeftProduct.Family.FamilyGroup =
                                Product?.Family?.FamilyGroup?.Clone() as Markets.Products.FamilyGroup;
                        }

                        break;
                    case EarSide.Right when !SameProduct(Product, Context.RightProduct):
                        Context.RightProduct = Product.Clone() as Product;
                        if (Context?.RightProduct?.Family != null)
                        {
                            Context.RightProduct.Family.FamilyGroup =
                                Product?.Family?.FamilyGroup?.Clone() as Markets.Products.FamilyGroup;
                        }

                        break;
                    case EarSide.Both:
                        Context.LeftProduct = Product.Clone() as Product;
                        if (Context.LeftProduct?.Family != null)
                        {
                            Context.LeftProduct.Family.FamilyGroup =
                                Product?.Family?.FamilyGroup?.Clone() as Markets.Products.FamilyGroup;
                        }

                        Context.RightProduct = Product.Clone() as Product;
                        if (Context.RightProduct?.Family != null)
                        {
                            Context.RightProduct.Family.FamilyGroup =
                                Product?.Family?.FamilyGroup?.Clone() as Markets.Products.FamilyGroup;
                        }

                        break;
                }

                // Notifying first lets subscribers, including OnProductSelected, recompute before
                // the re-render below.
                await Context.NotifyProductSelectionChanged();

                await InvokeAsync(StateHasChanged);

                LogSelectedProduct(side);
            }
        }

        /// <summary>
        /// Both recurses once per ear and None logs nothing; for example Both writes two lines,
        /// Left then Right, each read back from Context so the log shows what was stored.
        /// </summary>
        private void LogSelectedProduct(EarSide side)
        {
            if (side.IsNoEars())
            {
                return;
            }

            if (side.IsBinaural())
            {
                LogSelectedProduct(EarSide.Left);
                LogSelectedProduct(EarSide.Right);
            }
            else
            {
                var product = Context.GetProduct(side);
                // Uses the last entry of FirmwareImages; null when the list is empty.
                var firmware = product?.FirmwareImages.LastOrDefault();

                Logger.LogInformation(
                    $"CDI:: Selected product {side} Model={product?.ModelName}, Family={product?.Family?.FamilyName}, ProductId={product?.ProductId}, CDI={firmware?.Firmware}");
            }
        }

        private bool IsBinaurallyCompatible(Product existingSideProduct)
        {
            return existingSideProduct == null ||
                   existingSideProduct.GetBinauralCompatibilityWith(Product) == Markets.Products
                       .BinauralCompatibility.Compatible;
        }

        /// <summary>
        /// Relies on selectedProduct's Equals; every caller passes the component's Product first.
        /// </summary>
        private bool SameProduct(Product selectedProduct, Product product)
        {
            return selectedProduct.Equals(product);
        }

        private bool SideDisabled(EarSide side)
        {
            return side.IsBinaural() ? _DisableBoth : _DisabledSide.ContainsSide(side);
        }

        private bool SideChecked(EarSide side)
        {
            // A single side is checked only when the product is on that side and not the other;
            // the same product on both ears shows Both checked and neither Left nor Right.
            return side switch
                   {
                   EarSide.Left => SameProduct(Product, Context?.LeftProduct) &&
                                   !SameProduct(Product, Context?.RightProduct),
                   EarSide.Right => SameProduct(Product, Context?.RightProduct) &&
                                    !SameProduct(Product, Context?.LeftProduct),
                   EarSide.Both => SameProduct(Product, Context?.LeftProduct) &&
                                        SameProduct(Product, Context?.RightProduct),
                   _                 => false,
                   };
        }

        /// <summary>
        /// Compares the product with itself, so a product not binaurally compatible with its own
        /// kind cannot be fitted to both ears.
        /// </summary>
        private void CanFitBoth()
        {
            var compatibilityResult = Product.GetBinauralCompatibilityWith(Product);
            if (compatibilityResult != Markets.Products.BinauralCompatibility.Compatible)
            {
                _DisableBoth = true;
                _DisabledBothMessage = Lang[compatibilityResult.MessageStringId];
            }
        }

        public void Dispose()
        {
            Context.ProductSelectionChanged -= OnProductSelected;
        }
    }
}
