/*
 * Shows the non-test specifications of the left and right products in a shared
 * SpecificationsContext. It reads the "SpecType" preference once at startup, loads each product's
 * specifications from the catalog, picks one standard per product and filters that product's
 * receiver specifications to it. The component rebuilds the context whenever the cascaded
 * InstrumentsContext raises a product or receiver selection change. It unsubscribes from those
 * events on disposal.
 */
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.BleIdentifier;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    public partial class Specifications : ComponentBase, IDisposable
    {
        private const string SPEC_ANSI = "ANSI";
        private const string SPEC_IEC118_7 = "IEC118_7";
        private const string SPEC_IEC118_0 = "IEC118_0";
        private const string SPEC_IEC_118_1983 = "IEC118_0_1983";
        private const string PREF_IEC_118_7 = "IEC 118-7";
        private const string PREF_IEC_118_0 = "IEC 118-0";
        private const string PREF_IEC118_7 = "IEC118_7";
        private const string PREF_IEC118_0 = "IEC118_0";
        private const string PREF_IEC_118_0_1983 = "IEC 118-0:1983";
        private const string PREF_IEC118_0colon1983 = "IEC118_0:1983";
        private const string PREF_IEC118_0_1983 = "IEC118_0_1983";

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

        [Inject]
        public IPreferenceService PreferenceService { get; set; } = default!;

        [Inject]
        public IProductCatalog ProductCatalog { get; set; } = default!;

        [CascadingParameter]
        public InstrumentsContext Context { get; set; } = default!;

        /// <summary>
        /// Read only in OnInitializedAsync, so a later preference change is not seen until the
        /// component is created again.
        /// </summary>
        private string _PreferredSpecficationStandard = string.Empty;
        private string _CurrentSpecificationName = string.Empty;
        private SpecificationsContext _SpecificationsContext = new();
        private bool _IsLoading = true;

        /// <summary>
        /// Subscribing before the first populate means a selection change during loading triggers a
        /// full refresh.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            _PreferredSpecficationStandard = PreferenceService.GetValue<string>("SpecType") ?? string.Empty;
            Context.ProductSelectionChanged += RefreshSpecifications;
            Context.ReceiverSelectionChanged += RefreshSpecifications;
            return PopulateCurrentProductsSpecifications();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // The loading flag is only cleared once the context holds entries; the extra
            // StateHasChanged re-renders without the loading state.
            if (_IsLoading && _SpecificationsContext.Any())
            {
                _IsLoading = false;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Selection events may fire outside the renderer's context, so renders go through
        /// InvokeAsync. Rendering before the reload makes the loading state visible.
        /// </summary>
        private async ValueTask RefreshSpecifications()
        {
            _IsLoading = true;
            await InvokeAsync(StateHasChanged);
            await PopulateCurrentProductsSpecifications();
            _IsLoading = false;
            await InvokeAsync(StateHasChanged);
        }

        private async Task PopulateCurrentProductsSpecifications()
        {
            // Clearing first stops entries from a previous selection from surviving when both
            // sides now yield nothing.
            _SpecificationsContext.Clear();
            IEnumerable<Specification> leftSpecifications = [];
            IEnumerable<Specification> rightSpecifications = [];

            if (Context.LeftProduct is not null)
            {
                // Must be awaited before GetSpecifications reads the receiver's specification
                // list.
                await ProductCatalog.PopulateSpecifications(Context.LeftProduct);
                leftSpecifications = GetSpecifications(Context.LeftProduct);
            }

            if (Context.RightProduct is not null)
            {
                await ProductCatalog.PopulateSpecifications(Context.RightProduct);
                rightSpecifications = GetSpecifications(Context.RightProduct);
            }

            // A missing side is passed as an empty list; the context is built only if at least one
            // side has entries.
            if (leftSpecifications.Any() || rightSpecifications.Any())
            {
                _SpecificationsContext.CreateSpecificationsContext(leftSpecifications.ToList(), rightSpecifications.ToList(), Lang);
            }
        }
        private IEnumerable<Specification> GetSpecifications(Product product)
        {
            var specStandardForProduct = DetermineSpecificationStandard(product);
            // When both products are set, the right product's name overwrites the left's.
            _CurrentSpecificationName = GetSpecificationName(specStandardForProduct);
            return product.CurrentReceiver?.Specifications.Where(s => s.SpecType == specStandardForProduct && !s.IsTestMode) ?? [];
        }
        private string DetermineSpecificationStandard(Product product)
        {
            var supportedSpecStandard = GetSupportedSpecTypeBasedOnPreference(product.AlgoPackage == AlgoPackage.Dooku3);
            // ANSI is the first candidate only for a product with the default AlgoPackage when the
            // preference is "IEC118_0_1983".
            var specStandard = product.AlgoPackage == default(AlgoPackage) && _PreferredSpecficationStandard == PREF_IEC118_0_1983
            ? SPEC_ANSI : supportedSpecStandard;

            // When the candidate exists, the result is the supported standard if present and ANSI
            // otherwise; a missing candidate gives ANSI. Example: preference "IEC 118-0" on a
            // non-Dooku3 product gives IEC118_7, kept only if the receiver has a non-test IEC118_7
            // entry.
            if (product.CurrentReceiver?.Specifications.Any(s => s.SpecType == specStandard && !s.IsTestMode) == true)
            {
                specStandard = supportedSpecStandard;
                if (product.CurrentReceiver?.Specifications.Any(s => s.SpecType == specStandard && !s.IsTestMode) == false)
                {
                    // if the device does not have the supported specification,
                    // fall back to ANSI specification
                    specStandard = SPEC_ANSI;
                }
            }
            else
            {
                // if the device does not have the avaliable specification for the preferred spec,
                // fall back to ANSI specification
                specStandard = SPEC_ANSI;
            }

            return specStandard;
        }
        private string GetSpecificationName(string specStandard)
        {
            // Uses the preference value whose Id equals the standard and takes its NameId.Id as
            // the localization key; any missing link yields an empty name.
            return PreferenceService.GetPreference("SpecType")?.Values?
                .FirstOrDefault(v => v.Id == specStandard)?.NameId?.Id is string key ? Lang[key] ?? string.Empty : string.Empty;
        }
        private string GetSupportedSpecTypeBasedOnPreference(bool isDooku3Product)
        {
            // Spaced and underscored spellings map to the same standard. For example, "IEC
            // 118-0:1983" becomes IEC118_0 on a Dooku3 product and IEC118_0_1983 otherwise.
            // Unmatched values such as "ANSI" pass through unchanged.
            var specType = _PreferredSpecficationStandard switch
            {
                PREF_IEC_118_0 or SPEC_IEC118_0 => isDooku3Product ? SPEC_IEC118_0 : SPEC_IEC118_7,
                PREF_IEC_118_7 or SPEC_IEC118_7 => SPEC_IEC118_7,
                PREF_IEC_118_0_1983 or SPEC_IEC_118_1983 or PREF_IEC118_0colon1983
                    => isDooku3Product ? SPEC_IEC118_0 : SPEC_IEC_118_1983,
                _ => _PreferredSpecficationStandard,
            };
            return specType;
        }
        private bool SameProductsAndReceiversSelected()
        {
            return Context.SameProductsSelected() && SameReceivers();
        }
        private bool SameReceivers()
        {
            // Counts as the same receiver when either side has no product, so a single selection
            // never fails this check.
            return (Context.LeftProduct is null || Context.RightProduct is null) || Context.LeftProduct?.CurrentReceiver?.Equals(Context.RightProduct?.CurrentReceiver) == true;
        }

        public void Dispose()
        {
            // Detaching stops the shared context from calling into a disposed component.
            Context.ProductSelectionChanged -= RefreshSpecifications;
            Context.ReceiverSelectionChanged -= RefreshSpecifications;
        }
    }
}
