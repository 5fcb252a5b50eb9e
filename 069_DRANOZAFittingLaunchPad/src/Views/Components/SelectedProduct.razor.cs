/*
 * Code-behind for a Blazor component that shows the instrument chosen for one ear, lets the user
 * pick its receiver, and draws an audiogram chart through a JavaScript module. OnInitialized
 * captures the chart id and the session's products. OnParametersSetAsync compares the product,
 * image and CROS state with the previous pass to decide whether to render, then defaults the
 * receiver and flags a recommended one. OnAfterRenderAsync imports the module on first render and
 * redraws the chart when the context reports product changes. SetReceiver pushes new fitting
 * ranges to the chart, and DisposeAsync tears the chart down.
 */
using System.Linq.Expressions;
using DRANOZA.Fitting.Computations;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Layouts.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Fitting.LaunchPad.Views.Components;

public partial class SelectedProduct : BaseWebComponent, IAsyncDisposable
{
    /// <summary>
    /// Cutoff in Hz: when extended bandwidth is defeatured, GetFittingRanges drops every range at
    /// or above it.
    /// </summary>
    private const int FREQ_8K = 8000;

    [Parameter]
    public string RootCSS { get; set; } = string.Empty;

    [CascadingParameter] public InstrumentsContext Context { get; set; }

    [CascadingParameter] public HomeContext HomeContext { get; set; }

    [Parameter] public EarSide Side { get; set; }

    [Parameter] public Tooltip RecommendedTooltip { get; set; }

    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }

    [Inject] public IJSRuntime JSRuntime { get; set; }

    [Inject] public IReceiverRecommendation ReceiverRecommendation { get; set; }

    public string CatalogOrderProductUrl { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        _ChartId = A.Id(Element.Chart, "audiogram", Side);
        // The session is read once here, so later session changes are not seen by this component.
        _SessionInfo = HomeContext.Session?[Side];

        _LeftSessionProduct = HomeContext.Session?[EarSide.Left]?.Product;
        _RightSessionProduct = HomeContext.Session?[EarSide.Right]?.Product;
    }

    private Product _PreviousProduct;

    private Product _LeftSessionProduct;
    private Product _RightSessionProduct;
    /// <summary>
    /// Resolved from the context on every access, so it follows product changes made elsewhere;
    /// null when this side has no instrument.
    /// </summary>
    private Product Product => Side == EarSide.Left ? Context?.LeftProduct : Context?.RightProduct;
    private IJSObjectReference? _ComponentsJs;
    private bool _ShouldRender = true;
    private ISessionInfo? _SessionInfo;
    private string _ChartId = string.Empty;
    private string _RecommendedReceiverId = string.Empty;
    private ProductImageInfo? _ImageInfo;
    private ProductImageInfo? _PreviousImageInfo;
    private bool _CrosFitting;
    private bool _PreviousCrosFitting;

    protected override async Task OnParametersSetAsync()
    {
        SetProductImage();
        var isCrosFittedTransmitter = IsCrosFittedTransmitter();

        _CrosFitting = IsCrosFitting();
        // Any difference from the previous pass forces a render; a null Product also renders,
        // because Product?.Equals yields null, which is not true.
        _ShouldRender = Product?.Equals(_PreviousProduct) != true
                        || _ImageInfo?.Equals(_PreviousImageInfo) != true
                        || _CrosFitting != _PreviousCrosFitting;

        // Snapshots are stored on every pass, so the next call compares against this one.
        _PreviousProduct = Product;
        _PreviousImageInfo = _ImageInfo;
        _PreviousCrosFitting = _CrosFitting;

        if (_ShouldRender && Product != null)
        {
            // The old recommended-receiver tooltip is disposed before the recommendation is
            // recomputed and its id may change.
            await ClearRecommendedTooltip();

            // Keeps a receiver already chosen; stays null when the product has no receivers.
            Product.CurrentReceiver ??= Product.Receivers.FirstOrDefault();

            var recommendedReceiver = ReceiverRecommendation?.GetRecommendedReceiver(Product, _SessionInfo?.Audiogram?.AirConduction);
            if (recommendedReceiver != null)
            {
                // A side acting as the CROS transmitter never shows a recommendation.
                recommendedReceiver.IsRecommended = !isCrosFittedTransmitter;
            }
        }
    }

    private void SetProductImage()
    {
        if (Product != null)
        {
            // With no product the previous image info is kept rather than cleared.
            _ImageInfo = new ProductImageInfo(Product, Side);
        }
    }

    private bool IsCrosFittedTransmitter()
    {
        if (IsBinaural() && (Product?.SupportsCrosTransmitter() ?? false) && IsCrosFitting())
        {
            // When the session still holds the same products, its saved CROS/BiCROS mode decides;
            // otherwise any qualifying CROS pair counts as a transmitter.
            if (_SessionInfo != null && !SessionProductsAreDifferent())
            {
                return _SessionInfo?.CrosBiCrosMode == CrosBiCrosModes.Transmitter;
            }

            return true;
        }

        return false;
    }

    private bool SessionProductsAreDifferent()
    {
        // True when either side's context product differs from the one captured at initialization.
        return _RightSessionProduct != Context.RightProduct || _LeftSessionProduct != Context.LeftProduct;
    }

    /// <summary>
    /// IsBinaural is checked first, so both products are non-null before their CROS support is
    /// queried.
    /// </summary>
    private bool IsCrosFitting() =>
        IsBinaural()
        && Context.RightProduct.SupportsCrosBiCros()
        && Context.LeftProduct.SupportsCrosBiCros()
        && (Context.RightProduct.SupportsCrosTransmitter() || Context.LeftProduct.SupportsCrosTransmitter());

    private bool IsBinaural() => Context.RightProduct != null && Context.LeftProduct != null;

    private bool IsExtendedBandwidthDefeatured => Product is { AlgoPackage: >= AlgoPackage.Dooku1 } && Product.HasFrequencySet(FrequencySet.U32);

    /// <summary>
    /// Blazor consults this before each re-render; false skips it.
    /// </summary>
    protected override bool ShouldRender() => _ShouldRender;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && JSRuntime != null)
        {
            // The module is imported once and kept for chart, tooltip and disposal calls.
            _ComponentsJs = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/DRANOZA.Web.CommonComponents/js/components.js");
        }

        // The chart is redrawn only after the context reports a product change.
        if (Context.ProductsHaveChanged())
        {
            await ShowAudiogramChart();
        }

        // Reset so another render needs a new change in OnParametersSetAsync or a SetReceiver
        // call.
        _ShouldRender = false;
    }

    private bool IsBimodalFitting()
    {
        var product = Product;
        return product != null && product.SupportsDedicatedBimodal();
    }

    private bool IsSupportingBiModalSide(EarSide side)
    {
        var otherProduct = side == EarSide.Left ? Context.RightProduct : Context.LeftProduct;
        var product = side == EarSide.Left ? Context.LeftProduct : Context.RightProduct;

        // True only when this side is empty and the opposite side's product supports dedicated
        // bimodal fitting.
        return product == null && otherProduct != null && otherProduct.SupportsDedicatedBimodal();
    }

    private async Task ShowAudiogramChart()
    {
        // Nothing is drawn until the module has been imported.
        if (_ComponentsJs != null)
        {
            var chartInfo = new AudiogramChartInfo()
            {
                Side = Side,
                ElementId = _ChartId,
                XLabel = Lang["2836"],
                YLabel = Lang["9893"]
            };

            chartInfo.Audiograms.Add(
                new AudiogramData
                {
                    Audiogram = (_SessionInfo?.Audiogram as Audiogram) ?? new Audiogram(Side),
                    FittingRanges = GetFittingRanges()
                });

            await _ComponentsJs.InvokeVoidAsync("makeAudiogramChart", chartInfo);
        }
    }

    /// <summary>
    /// Get fitting ranges of the current receiver, check extended bandwidth defeatured and filter out inappropriate ranges
    /// </summary>
    private IEnumerable<FittingRange> GetFittingRanges()
    {
        if (Product == null || Product.CurrentReceiver == null)
        {
            return Enumerable.Empty<FittingRange>();
        }
        if (IsExtendedBandwidthDefeatured)
        {
            // Example: ranges at 6000 and 8000 Hz leave only 6000; the filter is applied lazily.
            return Product.CurrentReceiver.FittingRanges.Where(f => f.Frequency < FREQ_8K);
        }
        return Product.CurrentReceiver.FittingRanges;
    }

    private async Task UnselectInstrument()
    {
        // Only this side's product is cleared, but the change is announced even when it was
        // already null.
        if (Side == CyveZo.XPlatform.Common.EarSide.Left && Context.LeftProduct != null)
        {
            Context.LeftProduct = null;
        }

        if (Side == CyveZo.XPlatform.Common.EarSide.Right && Context.RightProduct != null)
        {
            Context.RightProduct = null;
        }

        await Context.NotifyProductSelectionChanged();
    }

    private async Task SetReceiver(DeviceConfiguration selectedReceiver)
    {
        if (Product != null)
        {
            // Matched by Power; becomes null when no receiver has the chosen configuration.
            Product.CurrentReceiver = Product.Receivers.FirstOrDefault(r => r.Power == selectedReceiver);
            SetProductImage();

            // Forces the next render so the new image and receiver selection show.
            _ShouldRender = true;
            if (_ComponentsJs != null)
            {
                // Updates the existing chart's ranges in place instead of rebuilding it.
                await _ComponentsJs.InvokeVoidAsync("setFittingRanges", _ChartId, GetFittingRanges());
            }

            await Context.NotifyReceiverSelectionChanged();
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_ComponentsJs != null)
        {
            // The chart is disposed through the module before the module reference itself is
            // released.
            await _ComponentsJs.InvokeVoidAsync("disposeAudiogram", _ChartId);
            await _ComponentsJs.DisposeAsync();
        }

        GC.SuppressFinalize(this);
    }

    private string GetRecommendedReceiverId(Element element)
    {
        var recommendedReceiver = Product?.Receivers?.FirstOrDefault(r => r.IsRecommended);
        // The id is stored so ClearRecommendedTooltip can later dispose this tooltip; it is empty
        // when no receiver is flagged.
        _RecommendedReceiverId = recommendedReceiver != null ? A.Id(element, $"{Lang[recommendedReceiver.ShortNameId]}-recommended", Side) : string.Empty;
        return _RecommendedReceiverId;
    }

    private ValueTask ClearRecommendedTooltip() =>
        _ComponentsJs != null && _RecommendedReceiverId != string.Empty
            ? _ComponentsJs.InvokeVoidAsync("disposeTooltip", _RecommendedReceiverId)
            : ValueTask.CompletedTask;
}
