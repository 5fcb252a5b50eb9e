/*
 * Renders one patient session as a timeline entry, with one card for each group of fitting items
 * that share a creation time. OnInitializedAsync loads audiograms through the patient manager and
 * wraps each group in a SessionDataItem. It initializes each item's products and sets each side's
 * receiver and ear piece, and keeps only valid items in _SessionItems. BuildRenderTree lays out
 * each item's right and left product summaries, a Bootstrap collapse panel of details with empty
 * audiogram chart containers, and delete and launch buttons that raise the parent's callbacks.
 * After rendering, OnAfterRenderAsync imports a JavaScript module once and, when loading has
 * finished, asks it to draw a chart into each container; DisposeAsync releases those charts and
 * then the module.
 */
using System.Runtime.CompilerServices;
using DRANOZA.Markets.Products;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.Interfaces.Data;
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using DRANOZA.Patients.StandAlone;
using DRANOZA.ProductCatalog.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.PatientManager.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Web.PatientManager.Views.Components;

/// <summary>
/// Component displaying a patient's session.
/// </summary>
public class SessionItem : ComponentBase, IAsyncDisposable
{
    #region Fields

    /// <summary>
    /// Attribute used to scope the component styles.
    /// </summary>
    private const string ScopeAttribute = "b-nd8jivlouh";

    /// <summary>
    /// Sessions list.
    /// </summary>
    private List<SessionDataItem> _SessionItems = new List<SessionDataItem>();

    /// <summary>
    /// Reference to the JS components object.
    /// </summary>
    private IJSObjectReference? _ComponentsJs;

    /// <summary>
    /// Dictionary of collapse state index by the fitting item ticks.
    /// </summary>
    private Dictionary<long, bool> _CollapseStates = new();

    /// <summary>
    /// List of audiogram chart item identifiers.
    /// </summary>
    private List<string> _ChartIds = new();

    /// <summary>
    /// Audiograms.
    /// </summary>
    private Audiograms? _Audiograms;

    /// <summary>
    /// A flag indicating whether the last load sessions task is ongoing.
    /// </summary>
    private bool _IsLoadingSessions;

    #endregion
    #region Parameters

    /// <summary>
    /// Gets the patient session.
    /// </summary>
    [Parameter]
    public Session? Session { get; set; }

    /// <summary>
    /// Gets the patient associated to this session.
    /// </summary>
    [Parameter]
    public IPatient? Patient { get; set; }

    /// <summary>
    /// Gets the callback to raise when a delete session item is clicked in the embedded launch control.
    /// </summary>
    [Parameter]
    public EventCallback<SessionDataItem> DeleteSessionItemClicked { get; set; }

    /// <summary>
    /// Gets the callback to raise when the launch button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback<SessionDataItem> LaunchClicked { get; set; }

    #endregion
    #region Injected dependencies

    /// <summary>
    /// Gets the product catalog.
    /// </summary>
    [Inject]
    public IProductCatalog? ProductCatalog { get; set; }

    /// <summary>
    /// Gets the patients manager.
    /// </summary>
    [Inject]
    public DRANOZA.Patients.StandAlone.IPatientManager? PatientManager { get; set; }

    /// <summary>
    /// Gets the string localizer.
    /// </summary>
    [Inject]
    public IStringLocalizer<FittingLanguage>? Lang { get; set; }


    /// <summary>
    /// Gets the JS runtime.
    /// </summary>
    [Inject]
    public IJSRuntime? JSRuntime { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Configure the receiver properties.
    /// </summary>
    /// <param name="product">Product to configure.</param>
    /// <param name="side">Side of the product.</param>
    /// <param name="receiverConfig">Receiver configuration.</param>
    /// <param name="currentVentFeatureValue">Current vent feature value.</param>
    private async Task SetReceiverAsync(Product product, EarSide side, string receiverConfig, VentFeatureValueData? currentVentFeatureValue)
    {
        // Enum.TryParse accepts a member name or a numeric string and fails on null or unknown
        // text. When parsing fails, or when the product is null, the product is left exactly as it
        // was, including any receiver already set on it. Callers pass the product with a
        // null-forgiving operator, so a side without a product simply ends here without any
        // change.
        if (Enum.TryParse(receiverConfig, out DeviceConfiguration config) && product != null)
        {
            // Picks the first catalog receiver whose Power equals the parsed configuration. When
            // none matches, CurrentReceiver becomes null, and GetProductImageInfo later passes
            // that null on to the product image. This assignment happens even when no vent feature
            // value is given.
            product.CurrentReceiver = product.Receivers.FirstOrDefault(r => r.Power == config);
            // Receiver properties and the ear piece are only filled in when a receiver was found
            // and the fitted product carried a vent feature value; otherwise the receiver keeps
            // whatever ear pieces it already had and EarPiece is not touched.
            if (product.CurrentReceiver != null && currentVentFeatureValue != null)
            {
                // The catalog fills the chosen receiver's properties for this side before the ear
                // piece lookup below, because that lookup reads EarPieces from the same receiver.
                // ProductCatalog is dereferenced without a check; OnInitializedAsync, the caller,
                // already requires it to be non-null before getting here.
                await ProductCatalog!.PopulateReceiverProperties(product, product.CurrentReceiver.Power, side);
                // Selects the ear piece whose PropertyId equals the stored vent feature value id.
                // A null EarPieces list or no matching entry leaves EarPiece null.
                product.CurrentReceiver.EarPiece = product.CurrentReceiver.EarPieces?.FirstOrDefault(e => e.PropertyId == currentVentFeatureValue.FeatureValueId);
            }
        }
    }

    /// <summary>
    /// Create audiogram charts.
    /// </summary>
    /// <param name="sessionItem">Session item with data.</param>
    private async Task CreateAudiogramCharts(SessionDataItem sessionItem)
    {
        // Charts can only be requested once the JavaScript module has been imported in
        // OnAfterRenderAsync. Before that, or when the item has no audiogram set, the call does
        // nothing and a later render tries again.
        if (sessionItem.Audiograms != null && _ComponentsJs != null)
        {
            // Collects the left and right audiograms, in that order. Either entry may be null, and
            // a missing side is skipped, so an item with a one-sided audiogram produces a single
            // chart.
            Audiogram?[] audiograms = [sessionItem.Audiograms?[EarSide.Left], sessionItem.Audiograms?[EarSide.Right]];
            foreach (Audiogram? audiogram in audiograms)
            {
                if (audiogram != null)
                {
                    // The element id is built from the session id, the item's creation ticks, the
                    // "-audiogram" suffix and the audiogram's side. BuildRenderTree builds its
                    // empty chart containers from the same arguments, so the two must stay in step
                    // or the script will not find its target element.
                    string elementId = A.Id(Element.Chart, $"{sessionItem.SessionId}{sessionItem.CreateDate.Ticks}-audiogram", audiogram.Side);
                    // Each id handed to the script is recorded so that DisposeAsync can later ask
                    // the script to release that chart.
                    _ChartIds.Add(elementId);

                    // Chart description sent to the script: axis labels come from the localizer
                    // and the drawing size is fixed at 200 by 200 for every chart.
                    AudiogramChartInfo audiogramChartInfo = new AudiogramChartInfo()
                    {
                        Side = audiogram.Side,
                        ElementId = elementId,
                        XLabel = Lang!["2836"],
                        YLabel = Lang!["9893"],
                        ExplicitHeight = 200,
                        ExplicitWidth = 200
                    };
                    // Each chart carries exactly one audiogram, the one for this side, so left and
                    // right are always drawn separately.
                    audiogramChartInfo.Audiograms.Add(new AudiogramData() { Audiogram = audiogram });
                    // Drawing happens in the browser; the call is awaited, so the charts for one
                    // item are requested one after another rather than in parallel.
                    await _ComponentsJs!.InvokeVoidAsync("makeAudiogramChart", audiogramChartInfo);
                }
            }
        }
    }

    /// <summary>
    /// Get the pretty receiver name.
    /// </summary>
    /// <param name="product">Product on which we collect the receiver.</param>
    /// <param name="configName">Configuration name.</param>
    /// <returns>Formatted receiver name.</returns>
    private string GetCurrentConfigName(Product? product, string configName)
    {
        // Starts as an empty string so that every failure along the way returns empty text rather
        // than null.
        var name = string.Empty;

        // Parsing follows the same rules as in SetReceiverAsync, so a config string that selected
        // no receiver there also yields no name here.
        if (Enum.TryParse(configName, out DeviceConfiguration config))
        {
            // The product is dereferenced with a null-forgiving operator once the name parses;
            // both callers in BuildRenderTree only call this inside their non-null product branch,
            // so a change there must keep that guarantee.
            var receiver = product!.Receivers.FirstOrDefault(r => r.Power == config);
            // The receiver's FullNameId is used as a localizer key. No matching receiver, or a
            // null FullNameId, gives an empty name.
            name = receiver?.FullNameId != null ? Lang![receiver.FullNameId] : string.Empty;
        }

        // Example: a config string that is not a member of DeviceConfiguration skips the lookup
        // and returns the empty string set above.
        return name;
    }

    /// <summary>
    /// Check if the battery name id is valid.
    /// </summary>
    /// <param name="product">Product to check.</param>
    /// <returns>True if the battery name id is valid, otherwise false.</returns>
    private bool IsValidBatteryNameId(Product? product)
    {
        // A null product, or a product without a battery, has no name id to show.
        if ( product?.Battery == null)
        {
            return false;
        }

        // Null, empty and the text "0" all count as invalid; in each of those cases
        // BuildRenderTree shows the battery's BatterySize instead of a localized battery name.
        return !(string.IsNullOrEmpty(product.Battery.NameId) || product.Battery.NameId == "0");
    }

    /// <summary>
    /// Get the product image properties.
    /// </summary>
    /// <param name="sessionItem">Session item that has product.</param>
    /// <param name="product">Product from from which we collect the receiver.</param>
    /// <param name="side">Side to identify which product.</param>
    /// <returns>Product image info.</returns>
    private ProductImageInfo GetProductImageInfo(SessionDataItem sessionItem, Product product, EarSide side)
    {
        // A product is drawn as a central aid only when the fitting type is CROS and the
        // CROS/BiCROS mode of this same side is Receiver. The other side's mode is ignored. A
        // null OtherFittingData gives false.
        var isCentralAid = sessionItem.OtherFittingData?.FittingType == FittingTypes.CROS && 
                           ((side == EarSide.Right && sessionItem.OtherFittingData.RightCrosBiCrosMode == CrosBiCrosModes.Receiver) ||
                           (side == EarSide.Left && sessionItem.OtherFittingData.LeftCrosBiCrosMode == CrosBiCrosModes.Receiver));

        // The image uses the receiver picked by SetReceiverAsync, which is null when no receiver
        // matched the stored configuration; the remaining arguments are the same for every card.
        return new ProductImageInfo(product, side, product.CurrentReceiver, true, isCentralAid, IconState.None);
    }

    /// <summary>
    /// Toggle the state of the details list.
    /// </summary>
    /// <param name="ticks">Ticks value of the session item date. Used to identify the collapse state in the dictionary.</param>
    private void ToggleCollapseState(long ticks)
    {
        // Entries are keyed by the item's creation ticks, so two items created at the same tick
        // would share one entry and one chevron state.
        if (_CollapseStates.ContainsKey(ticks))
        {
            // An existing entry is flipped on every later click.
            _CollapseStates[ticks] = !_CollapseStates[ticks];
        }
        else
        {
            // The first click finds no entry; absence reads as false in IsCollapsed, so the first
            // toggle stores true. Example: an item never clicked reads false and shows the down
            // chevron; one click stores true and shows the up chevron; a second click stores false
            // again.
            _CollapseStates[ticks] = true;
        }
    }

    /// <summary>
    /// Gets a bool indicating whether the detail list is in collapsed state.
    /// </summary>
    /// <param name="ticks">Ticks value of the session item date. Used to identify the collapse state in the dictionary.</param>
    /// <returns>Collapse state.</returns>
    private bool IsCollapsed(long ticks) => _CollapseStates.ContainsKey(ticks) && _CollapseStates[ticks];

    /// <summary>
    /// Check if a product supports dedicated bimodal.
    /// </summary>
    /// <param name="sessionItem">Session item.</param>
    /// <param name="side">Product's ear side.</param>
    /// <returns>True if the product supports dedicated bimodal, otherwise false.</returns>
    private bool IsSupportingBiModalSide(SessionDataItem sessionItem, EarSide side)
    {
        // sessionItem is accessed with null-conditional operators, so a null item makes both
        // products null and the result false.
        var product = side == EarSide.Left ? sessionItem?.LeftProduct : sessionItem?.RightProduct;
        // The opposite side is taken with the roles swapped, so the same code serves both ears.
        var otherProduct = side == EarSide.Left ? sessionItem?.RightProduct : sessionItem?.LeftProduct;

        // True only when this side has no product while the opposite side has one that supports
        // dedicated bimodal. Example: left product null and right product supporting it gives true
        // for the left side and false for the right, so only the empty left column shows the
        // bimodal placeholder.
        return product == null && otherProduct != null && otherProduct.SupportsDedicatedBimodal();
    }

    /// <summary>
    /// Gets the icon for the details list.
    /// </summary>
    /// <param name="ticks">Ticks value of the session item date. Used to identify the collapse state in the dictionary.</param>
    /// <returns>Collapse state icon.</returns>
    private string GetDetailsIcon(long ticks)
    {
        // Reads the same dictionary that ToggleCollapseState writes. The panel itself is shown and
        // hidden by the Bootstrap data attributes on the details button, so this value only
        // decides which chevron is drawn.
        var iconSuffix = IsCollapsed(ticks) ? "up" : "down";
        // Yields either the up or the down chevron icon class; the caller appends a padding class.
        return $"gn-chevron-{iconSuffix}-solid-icon";
    }

    /// <summary>
    /// Perform an asynchronous disposal of the object.
    /// </summary>
    /// <returns>An asynchronous task.</returns>
    public async ValueTask DisposeAsync()
    {
        // Disposal is best effort: any exception from the JavaScript calls, for example when
        // interop is no longer available, is caught below and discarded, and the finally block
        // still runs.
        try
        {
            // Without an imported module there is nothing to release, which is the case when the
            // component never rendered or JSRuntime was missing.
            if (_ComponentsJs != null)
            {
                // Charts are released before the module reference is disposed, because the release
                // calls go through that same reference.
                foreach (string chartId in _ChartIds)
                {
                    // Each recorded id gets its own release call, in the order the charts were
                    // requested.
                    await _ComponentsJs.InvokeVoidAsync("disposeAudiogram", chartId);
                }

                // Disposes the module reference after all charts have been released.
                await _ComponentsJs.DisposeAsync();
                // Clearing the reference makes a second DisposeAsync call skip this block
                // entirely.
                _ComponentsJs = null;
            }
        }
        catch (Exception)
        {
            // uncritical error; just ignore
        }
        finally
        {
            // Runs whether or not the JavaScript cleanup threw.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Occurs when initializing the component.
    /// </summary>
    /// <returns>An asynchronous task.</returns>
    protected override async Task OnInitializedAsync()
    {
        // The Session parameter and both services must be present; otherwise nothing is loaded,
        // _SessionItems stays empty and BuildRenderTree renders no markup at all.
        if (Session != null && PatientManager != null && ProductCatalog != null)
        {
            // load session audiograms
            _IsLoadingSessions = true;
            // Blazor renders the component as soon as this method awaits a task that has not
            // finished, so renders can happen while the list below is still being filled.
            // _IsLoadingSessions, set just before, stops OnAfterRenderAsync from drawing charts
            // during that time.
            _Audiograms = await PatientManager.LoadAudiograms(Session.PatientId, Session.Id ?? "");

            // load fitting item audiograms
            var fittingItems = Session.FittingItems?.GroupBy(f => f.CreateDate);
            // Fitting items are grouped by their CreateDate, and each group becomes one card. A
            // null FittingItems list is replaced by an empty sequence, so the loop runs zero times
            // and no cards appear.
            foreach (var item in fittingItems ?? Array.Empty<IGrouping<DateTime, StandAloneFittingItem>>())
            {
                // Audiograms for a card are loaded with the session id of the first item in the
                // group, so every item in a group is treated as belonging to that id.
                Audiograms audiograms = await PatientManager.LoadAudiograms(Session.PatientId, $"{item.First().SessionId}");
                // The loaded audiograms and the catalog are handed to the item; the null-forgiving
                // operator means a null result from LoadAudiograms is passed on as is.
                SessionDataItem sessionItem = new SessionDataItem(item, audiograms!, ProductCatalog!);
                // Both initialization steps run before LeftProduct, RightProduct and the config
                // strings are read for the receiver setup below.
                await sessionItem.InitializeAsync();

                // Groups are processed one at a time, each fully awaited, so cards keep the order
                // of the grouping.
                sessionItem.InitializeProducts();
                // Each side's receiver is set from that side's stored config string. The vent
                // value is only available when the fitted product is a FittedProductData;
                // otherwise null is passed and the ear piece is not looked up.
                await SetReceiverAsync(sessionItem.LeftProduct!, EarSide.Left, sessionItem.LeftConfig, (sessionItem.LeftFittedProduct as FittedProductData)?.CurrentVentFeatureValue);
                await SetReceiverAsync(sessionItem.RightProduct!, EarSide.Right, sessionItem.RightConfig, (sessionItem.RightFittedProduct as FittedProductData)?.CurrentVentFeatureValue);
                // Items that report themselves invalid are dropped after all this work, so they
                // never reach the render tree and never get charts.
                if (sessionItem.IsValid)
                {
                    _SessionItems.Add(sessionItem);
                }
            }
            // The flag is cleared before the final render request, so the render that follows lets
            // OnAfterRenderAsync draw charts.
            _IsLoadingSessions = false;
            // StateHasChanged is dispatched through InvokeAsync so that it runs on the renderer's
            // synchronization context after the awaits above.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Occurs when the component is rendered.
    /// Creates audiogram charts.
    /// </summary>
    /// <param name="firstRender">Flag indicating whether this is the firt time the component is rendered.</param>
    /// <returns>An asynchronous task.</returns>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The module import happens only on the first render; JavaScript interop calls are made
        // after rendering, when the page elements exist.
        if (firstRender)
        {
            // Without a JS runtime the module stays null, and CreateAudiogramCharts then returns
            // without drawing anything.
            if (JSRuntime != null)
            {
                // Imports the shared components module; the returned reference is kept for the
                // component's lifetime, used for every chart call and disposed in DisposeAsync.
                _ComponentsJs = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/DRANOZA.Web.CommonComponents/js/components.js");
            }
        }

        // Charts are drawn only after loading has finished and at least one item survived. This
        // check runs on every render, not just the first, so the charts are requested again each
        // time the component re-renders, for example after the details button is clicked.
        if (!_IsLoadingSessions && _SessionItems.Any())
        {
            foreach (var item in _SessionItems)
            {
                // By this point the chart containers written by BuildRenderTree exist in the page,
                // which is why drawing waits for the after-render step.
                await CreateAudiogramCharts(item);
            }
        }
    }

    /// <summary>
    /// Renders the session timeline with one card per fitting item.
    /// </summary>
    /// <param name="builder">Render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No session or no valid items renders nothing at all, not even the timeline column or the
        // session date.
        if (Session == null || !_SessionItems.Any())
        {
            return;
        }

        // The first argument of each builder call is a sequence number that Blazor's diffing uses
        // to match output between renders. Each call site keeps a fixed number and the numbers
        // increase through the method; the calls inside the foreach reuse the same numbers for
        // every item, so cards are matched by position.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex gap-3");
        // ScopeAttribute is added to every element so scoped styles apply. The same attribute text
        // is also written directly inside the raw markup strings, so changing the constant alone
        // would leave those elements unmatched.
        builder.AddAttribute(2, ScopeAttribute);
        // Static markup for the vertical timeline bar and calendar icon drawn beside the session.
        builder.AddMarkupContent(3, "<div class=\"d-flex flex-column align-items-center\" b-nd8jivlouh><div class=\"timeline-line short-line bg-300\" b-nd8jivlouh></div>\n            <i class=\"text-secondary gn-calendar-days-solid-icon fs-5 text-600\" b-nd8jivlouh></i>\n            <div class=\"timeline-line flex-fill bg-300\" b-nd8jivlouh></div></div>\n        ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex flex-column flex-fill w-100 min-w-0 min-h-20 gap-1 pt-3");
        builder.AddAttribute(6, ScopeAttribute);

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "pt-1 fw-bolder");
        builder.AddAttribute(9, ScopeAttribute);
        // Session date in the current culture's short date format; each card below shows only its
        // own time.
        builder.AddContent(10, Session.CreateDate.ToString("d"));
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n            ");

        // Column that holds one time label and one card per session item.
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "d-flex flex-column flex-fill");
        builder.AddAttribute(14, ScopeAttribute);

        // Each item produces a time label followed by one card. The loop variable is captured by
        // the button callbacks further down; in C# each foreach iteration has its own variable, so
        // each button acts on its own item.
        foreach (var sessionItem in _SessionItems)
        {
            // Null entries are skipped without output; OnInitializedAsync itself only adds
            // constructed items.
            if (sessionItem == null)
            {
                continue;
            }

            // The panel id comes from the item's creation ticks and must match the details
            // button's data-bs-target and aria-controls below. Example: ticks of
            // 638000000000000000 give the id collapse-638000000000000000 and the target
            // #collapse-638000000000000000.
            string collapseId = "collapse-" + sessionItem.CreateDate.Ticks.ToString();

            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "my-2 align-content-center");
            builder.AddAttribute(17, ScopeAttribute);
            // Card time in the current culture's short time format.
            builder.AddContent(18, sessionItem.CreateDate.ToString("t"));
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n                        ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card-section");
            builder.AddAttribute(22, ScopeAttribute);

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "d-flex justify-content-between flex-fill gap-3");
            builder.AddAttribute(25, ScopeAttribute);

            // right side summary
            builder.OpenElement(26, "div");
            // Each card has two halves of equal width; the right ear is written before the left.
            // Each half has three cases: a product, an empty side opposite a dedicated bimodal
            // product, or an empty side.
            builder.AddAttribute(27, "class", "d-flex flex-column w-50 align-items-center gap-1 justify-content-center");
            builder.AddAttribute(28, ScopeAttribute);
            if (sessionItem.RightProduct != null)
            {
                var rightProduct = sessionItem.RightProduct;

                builder.OpenElement(29, "div");
                // A product that supports a CROS transmitter gets a larger top margin than others;
                // the left side applies the same rule.
                builder.AddAttribute(30, "class", "d-flex flex-column w-100 align-items-center " + (rightProduct.SupportsCrosTransmitter() ? "mt-5" : "mt-2"));
                builder.AddAttribute(31, ScopeAttribute);

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "d-flex align-items-center justify-content-center");
                builder.AddAttribute(34, ScopeAttribute);
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "text-gn-right fw-bolder");
                builder.AddAttribute(37, ScopeAttribute);
                // On the right side the side label comes before the image; the left side reverses
                // this order.
                builder.AddContent(38, Lang!["2244"]);
                builder.CloseElement();
                builder.AddMarkupContent(39, "\n                                                ");
                builder.OpenComponent<ProductImage>(40);
                builder.AddComponentParameter(41, "class", "w-40");
                builder.AddComponentParameter(42, "ImageCssClass", "w-100 h-100");
                // Image info depends on the card's fitting type and this side's CROS/BiCROS mode,
                // as worked out in GetProductImageInfo.
                builder.AddComponentParameter(43, "ImageInfo", GetProductImageInfo(sessionItem, rightProduct, EarSide.Right));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(44, "\n                                            ");

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "d-flex flex-column align-items-center ms-3");
                builder.AddAttribute(47, ScopeAttribute);

                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "d-flex align-items-center justify-content-center flex-wrap");
                builder.AddAttribute(50, ScopeAttribute);
                builder.OpenElement(51, "span");
                builder.AddAttribute(52, "class", "fw-bold me-3");
                // The family label id is built from the item's CreateDate text plus a side suffix;
                // the Tooltip below targets the same id through its For parameter, so both must be
                // built from identical input.
                builder.AddAttribute(53, "id", A.Id(Element.Label, $"{sessionItem.CreateDate}rightfamily"));
                builder.AddAttribute(54, ScopeAttribute);
                builder.AddContent(55, rightProduct.Family?.FamilyName);
                builder.CloseElement();
                // Badge row: CROS and OTC come from the product itself, FLEX from the session
                // item's flag for this side, and any combination can appear together.
                if (rightProduct.SupportsCrosTransmitter())
                {
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "d-flex flex-row align-items-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black align-self-end");
                    builder.AddAttribute(58, ScopeAttribute);
                    builder.AddMarkupContent(59, "<i class=\"gn-cros-outline-icon text\" b-nd8jivlouh></i>\n                                                            ");
                    builder.OpenElement(60, "strong");
                    builder.AddAttribute(61, "class", "align-self-center fs-13");
                    builder.AddAttribute(62, ScopeAttribute);
                    builder.AddContent(63, "CROS");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The OTC badge uses a right-side icon; the left summary uses the left-side icon.
                if (rightProduct.IsOTCDevice())
                {
                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black");
                    builder.AddAttribute(66, ScopeAttribute);
                    builder.AddMarkupContent(67, "<i class=\"gn-otc-right-outline-icon text\" b-nd8jivlouh></i>\n                                                            ");
                    builder.OpenElement(68, "strong");
                    builder.AddAttribute(69, "class", "align-self-center fs-13");
                    builder.AddAttribute(70, ScopeAttribute);
                    builder.AddContent(71, "OTC");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The FLEX badge is decided by the session item rather than by the product.
                if (sessionItem.IsRightFlexDevice)
                {
                    builder.OpenElement(72, "span");
                    builder.AddAttribute(73, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black");
                    builder.AddAttribute(74, ScopeAttribute);
                    builder.AddMarkupContent(75, "<i class=\"gn-hi-rie-flex-right-outline-icon text\" b-nd8jivlouh></i>\n                                                            ");
                    builder.OpenElement(76, "strong");
                    builder.AddAttribute(77, "class", "align-self-center fs-13");
                    builder.AddAttribute(78, ScopeAttribute);
                    builder.AddContent(79, "FLEX");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Closes the badge row; the BIMODAL badge is placed below it, outside that row.
                builder.CloseElement();

                // Shown whenever this product supports dedicated bimodal, independently of the
                // other badges.
                if (rightProduct.SupportsDedicatedBimodal())
                {
                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black");
                    builder.AddAttribute(82, ScopeAttribute);
                    builder.AddMarkupContent(83, "<i class=\"gn-bimodal-nucleus-icon text\" b-nd8jivlouh></i>\n                                                        ");
                    builder.OpenElement(84, "strong");
                    builder.AddAttribute(85, "class", "align-self-center fs-13");
                    builder.AddAttribute(86, ScopeAttribute);
                    builder.AddContent(87, "BIMODAL");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Tooltip with the family name for the family label, using the component's default
                // placement.
                builder.OpenComponent<Tooltip>(88);
                builder.AddComponentParameter(89, "Title", rightProduct?.Family?.FamilyName);
                builder.AddComponentParameter(90, "For", A.Id(Element.Label, $"{sessionItem.CreateDate}rightfamily"));
                builder.CloseComponent();
                builder.AddMarkupContent(91, "\n                                                ");

                // Model label with its own id; unlike the left side, no tooltip is attached to it.
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "text-truncate text-wrap");
                builder.AddAttribute(94, "id", A.Id(Element.Label, $"{sessionItem.CreateDate}rightmodel"));
                builder.AddAttribute(95, ScopeAttribute);
                // Display name resolved through the localizer by the product itself.
                builder.AddContent(96, sessionItem.RightProduct.GetDisplayName(Lang!));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else if (IsSupportingBiModalSide(sessionItem, EarSide.Right))
            {
                // No right product, but the left one supports dedicated bimodal: shows the side
                // label, a bimodal graphic and a localized caption in place of an image.
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "d-flex flex-column w-100 text-center align-items-center");
                builder.AddAttribute(99, ScopeAttribute);
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "text-gn-right fw-bolder");
                builder.AddAttribute(102, ScopeAttribute);
                builder.AddContent(103, Lang!["2244"]);
                builder.CloseElement();
                builder.AddMarkupContent(104, "\n                                            ");
                builder.AddMarkupContent(105, "<span class=\"badge rounded-1 fs-13 text-uppercase text-black d-inline-flex gap-1\" b-nd8jivlouh><i class=\"gn-graphic-bimodal-nucleus-right-icon is-25 text-500\" aria-hidden=\"true\" b-nd8jivlouh></i></span>\n                                            ");
                builder.OpenElement(106, "span");
                builder.AddAttribute(107, "class", "my-1 text-truncate fw-bolder");
                builder.AddAttribute(108, ScopeAttribute);
                builder.AddContent(109, Lang!["11410"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Neither a product nor the bimodal case: only the side label and a muted
                // localized text.
                builder.OpenElement(110, "div");
                builder.AddAttribute(111, "class", "d-flex flex-column w-100 text-center align-items-center");
                builder.AddAttribute(112, ScopeAttribute);
                builder.OpenElement(113, "span");
                builder.AddAttribute(114, "class", "text-gn-right fw-bolder");
                builder.AddAttribute(115, ScopeAttribute);
                builder.AddContent(116, Lang!["2244"]);
                builder.CloseElement();
                builder.AddMarkupContent(117, "\n                                            ");
                builder.OpenElement(118, "span");
                builder.AddAttribute(119, "class", "text-truncate text-500");
                builder.AddAttribute(120, ScopeAttribute);
                builder.AddContent(121, Lang!["3369"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the right half of the summary row.
            builder.CloseElement();
            builder.AddMarkupContent(122, "\n                                ");

            // left side summary
            builder.OpenElement(123, "div");
            // Left half, mirroring the right one with left labels, icons and element ids.
            builder.AddAttribute(124, "class", "d-flex flex-column w-50 align-items-center gap-1 justify-content-center");
            builder.AddAttribute(125, ScopeAttribute);
            if (sessionItem.LeftProduct != null)
            {
                var leftProduct = sessionItem.LeftProduct;

                builder.OpenElement(126, "div");
                // Same CROS margin rule as the right side.
                builder.AddAttribute(127, "class", "d-flex flex-column w-100 align-items-center " + (leftProduct.SupportsCrosTransmitter() ? "mt-5" : "mt-2"));
                builder.AddAttribute(128, ScopeAttribute);

                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "d-flex align-items-center justify-content-center");
                builder.AddAttribute(131, ScopeAttribute);
                // The image comes before the side label here, the reverse of the right side.
                builder.OpenComponent<ProductImage>(132);
                builder.AddComponentParameter(133, "class", "w-40");
                builder.AddComponentParameter(134, "ImageCssClass", "w-100 h-100");
                builder.AddComponentParameter(135, "ImageInfo", GetProductImageInfo(sessionItem, leftProduct, EarSide.Left));
                builder.CloseComponent();
                builder.AddMarkupContent(136, "\n                                                ");
                builder.OpenElement(137, "span");
                builder.AddAttribute(138, "class", "text-gn-left fw-bolder");
                builder.AddAttribute(139, ScopeAttribute);
                builder.AddContent(140, Lang!["2245"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(141, "\n                                            ");

                builder.OpenElement(142, "div");
                builder.AddAttribute(143, "class", "d-flex flex-column align-items-center ms-3");
                builder.AddAttribute(144, ScopeAttribute);

                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "class", "d-flex align-items-center justify-content-center flex-wrap");
                builder.AddAttribute(147, ScopeAttribute);
                builder.OpenElement(148, "span");
                builder.AddAttribute(149, "class", "fw-bold me-3");
                // Left family label id, paired with the left tooltip's For value below.
                builder.AddAttribute(150, "id", A.Id(Element.Label, $"{sessionItem.CreateDate}leftfamily"));
                builder.AddAttribute(151, ScopeAttribute);
                builder.AddContent(152, leftProduct.Family?.FamilyName);
                builder.CloseElement();
                if (leftProduct.SupportsCrosTransmitter())
                {
                    builder.OpenElement(153, "div");
                    builder.AddAttribute(154, "class", "d-flex flex-row align-items-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black align-self-end");
                    builder.AddAttribute(155, ScopeAttribute);
                    builder.AddMarkupContent(156, "<i class=\"gn-cros-outline-icon text\" b-nd8jivlouh></i>\n                                                            ");
                    builder.OpenElement(157, "strong");
                    builder.AddAttribute(158, "class", "align-self-center fs-13");
                    builder.AddAttribute(159, ScopeAttribute);
                    builder.AddContent(160, "CROS");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (leftProduct.IsOTCDevice())
                {
                    builder.OpenElement(161, "div");
                    builder.AddAttribute(162, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black");
                    builder.AddAttribute(163, ScopeAttribute);
                    builder.AddMarkupContent(164, "<i class=\"gn-otc-left-outline-icon text\" b-nd8jivlouh></i>\n                                                            ");
                    builder.OpenElement(165, "strong");
                    builder.AddAttribute(166, "class", "align-self-center fs-13");
                    builder.AddAttribute(167, ScopeAttribute);
                    builder.AddContent(168, "OTC");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (sessionItem.IsLeftFlexDevice)
                {
                    builder.OpenElement(169, "span");
                    builder.AddAttribute(170, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black");
                    builder.AddAttribute(171, ScopeAttribute);
                    builder.AddMarkupContent(172, "<i class=\"gn-hi-rie-flex-left-outline-icon text\" b-nd8jivlouh></i>\n                                                            ");
                    builder.OpenElement(173, "strong");
                    builder.AddAttribute(174, "class", "align-self-center fs-13");
                    builder.AddAttribute(175, ScopeAttribute);
                    builder.AddContent(176, "FLEX");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The BIMODAL badge again sits outside the badge row, as on the right side.
                if (leftProduct.SupportsDedicatedBimodal())
                {
                    builder.OpenElement(177, "div");
                    builder.AddAttribute(178, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-1 fs-11 px-2 py-1 my-1 bg-200 text-black");
                    builder.AddAttribute(179, ScopeAttribute);
                    builder.AddMarkupContent(180, "<i class=\"gn-bimodal-nucleus-icon text\" b-nd8jivlouh></i>\n                                                        ");
                    builder.OpenElement(181, "strong");
                    builder.AddAttribute(182, "class", "align-self-center fs-13");
                    builder.AddAttribute(183, ScopeAttribute);
                    builder.AddContent(184, "BIMODAL");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenComponent<Tooltip>(185);
                builder.AddComponentParameter(186, "Title", leftProduct?.Family?.FamilyName);
                builder.AddComponentParameter(187, "For", A.Id(Element.Label, $"{sessionItem.CreateDate}leftfamily"));
                // Left-side tooltips are placed to the left, unlike the right family tooltip.
                builder.AddComponentParameter(188, "Placement", Placement.Left);
                builder.CloseComponent();
                builder.AddMarkupContent(189, "\n                                                ");

                builder.OpenElement(190, "span");
                builder.AddAttribute(191, "class", "text-truncate text-wrap");
                builder.AddAttribute(192, "id", A.Id(Element.Label, $"{sessionItem.CreateDate}leftmodel"));
                builder.AddAttribute(193, ScopeAttribute);
                builder.AddContent(194, sessionItem.LeftProduct.GetDisplayName(Lang!));
                builder.CloseElement();
                builder.AddMarkupContent(195, "\n                                                ");

                // Only the left side adds a tooltip for the model label, and it shows ModelName
                // rather than the display name.
                builder.OpenComponent<Tooltip>(196);
                builder.AddComponentParameter(197, "Title", sessionItem.LeftProduct?.ModelName);
                builder.AddComponentParameter(198, "For", A.Id(Element.Label, $"{sessionItem.CreateDate}leftmodel"));
                builder.AddComponentParameter(199, "Placement", Placement.Left);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
            else if (IsSupportingBiModalSide(sessionItem, EarSide.Left))
            {
                // Empty left side opposite a dedicated bimodal right product; same layout as the
                // right-side placeholder with the left graphic.
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "d-flex flex-column w-100 text-center align-items-center");
                builder.AddAttribute(202, ScopeAttribute);
                builder.OpenElement(203, "span");
                builder.AddAttribute(204, "class", "text-gn-left fw-bolder");
                builder.AddAttribute(205, ScopeAttribute);
                builder.AddContent(206, Lang!["2245"]);
                builder.CloseElement();
                builder.AddMarkupContent(207, "\n                                            ");
                builder.AddMarkupContent(208, "<span class=\"badge rounded-1 fs-13 text-uppercase text-black d-inline-flex gap-1\" b-nd8jivlouh><i class=\"gn-graphic-bimodal-nucleus-left-icon is-25 text-500\" aria-hidden=\"true\" b-nd8jivlouh></i></span>                                            \n                                            ");
                builder.OpenElement(209, "span");
                builder.AddAttribute(210, "class", "my-1 text-truncate fw-bolder");
                builder.AddAttribute(211, ScopeAttribute);
                builder.AddContent(212, Lang!["11410"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Plain empty left side with its label and a muted localized text.
                builder.OpenElement(213, "div");
                builder.AddAttribute(214, "class", "d-flex flex-column w-100 text-center align-items-center");
                builder.AddAttribute(215, ScopeAttribute);
                builder.OpenElement(216, "span");
                builder.AddAttribute(217, "class", "text-gn-left fw-bolder");
                builder.AddAttribute(218, ScopeAttribute);
                builder.AddContent(219, Lang!["2245"]);
                builder.CloseElement();
                builder.AddMarkupContent(220, "\n                                            ");
                builder.OpenElement(221, "span");
                builder.AddAttribute(222, "class", "text-truncate text-500");
                builder.AddAttribute(223, ScopeAttribute);
                builder.AddContent(224, Lang!["3369"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            // Closes the summary row and adds a divider before the details.
            builder.AddMarkupContent(225, "\n                            <hr class=\"opacity-15 mt-2\" b-nd8jivlouh>\n                            ");

            // collapsible details
            builder.OpenElement(226, "div");
            // Bootstrap's collapse class without show keeps the details hidden until the details
            // button toggles them.
            builder.AddAttribute(227, "class", "collapse");
            builder.AddAttribute(228, "id", collapseId);
            builder.AddAttribute(229, ScopeAttribute);

            builder.OpenElement(230, "div");
            builder.AddAttribute(231, "class", "d-flex justify-content-between flex-fill gap-3 p-3");
            builder.AddAttribute(232, ScopeAttribute);

            // Details column for the right ear; a side without a product gets an empty column of
            // the same width so the left details keep their place.
            if (sessionItem.RightProduct != null)
            {
                var rightProduct = sessionItem.RightProduct;

                builder.OpenElement(233, "div");
                builder.AddAttribute(234, "class", "d-flex flex-column w-50 gap-1 align-items-center");
                builder.AddAttribute(235, ScopeAttribute);
                builder.OpenElement(236, "span");
                builder.AddAttribute(237, "class", "fs-10 text-center");
                builder.AddAttribute(238, ScopeAttribute);
                // Headline feature text for the product, followed by the name of the receiver
                // matching the stored right config, which is empty when nothing matches.
                builder.AddContent(239, HeadlineFeatures.GetDisplay(rightProduct, Lang!));
                builder.CloseElement();
                builder.AddMarkupContent(240, "\n                                            ");
                builder.OpenElement(241, "div");
                builder.AddAttribute(242, ScopeAttribute);
                builder.OpenElement(243, "span");
                builder.AddAttribute(244, ScopeAttribute);
                builder.AddContent(245, GetCurrentConfigName(rightProduct, sessionItem.RightConfig));
                builder.CloseElement();
                builder.CloseElement();

                // Battery line: a non-rechargeable product shows its battery; a rechargeable
                // product shows a fixed localized text instead.
                if (!rightProduct.IsRechargeable())
                {
                    builder.OpenElement(246, "div");
                    builder.AddAttribute(247, "class", "d-flex gap-1");
                    builder.AddAttribute(248, ScopeAttribute);
                    builder.OpenElement(249, "span");
                    builder.AddAttribute(250, ScopeAttribute);
                    builder.AddContent(251, Lang!["3727"]);
                    builder.CloseElement();
                    // A valid battery name id is shown through the localizer; otherwise
                    // BatterySize is shown, which may itself be null and then renders as no text.
                    if (rightProduct.Battery?.NameId != null && IsValidBatteryNameId(rightProduct))
                    {
                        builder.OpenElement(252, "span");
                        builder.AddAttribute(253, ScopeAttribute);
                        builder.AddContent(254, Lang![rightProduct.Battery.NameId]);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(255, "span");
                        builder.AddAttribute(256, ScopeAttribute);
                        builder.AddContent(257, rightProduct.Battery?.BatterySize);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(258, "div");
                    builder.AddAttribute(259, "class", "d-flex gap-1");
                    builder.AddAttribute(260, ScopeAttribute);
                    builder.OpenElement(261, "span");
                    builder.AddAttribute(262, ScopeAttribute);
                    builder.AddContent(263, Lang!["3727"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(264, "\n                                                    ");
                    builder.OpenElement(265, "span");
                    builder.AddAttribute(266, ScopeAttribute);
                    builder.AddContent(267, Lang!["9845"]);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Serial number and firmware rows appear only when the session item holds a
                // non-empty value for this side.
                if (!string.IsNullOrEmpty(sessionItem.RightSerialNumber))
                {
                    builder.OpenElement(268, "div");
                    builder.AddAttribute(269, "class", "d-flex flex-column gap-1");
                    builder.AddAttribute(270, ScopeAttribute);
                    builder.OpenElement(271, "div");
                    builder.AddAttribute(272, "class", "d-flex gap-1");
                    builder.AddAttribute(273, ScopeAttribute);
                    builder.OpenElement(274, "span");
                    builder.AddAttribute(275, ScopeAttribute);
                    builder.AddContent(276, Lang!["7632"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(277, "\n                                                        ");
                    builder.OpenElement(278, "span");
                    builder.AddAttribute(279, ScopeAttribute);
                    builder.AddContent(280, sessionItem.RightSerialNumber);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(sessionItem.RightFirmwareVersion))
                {
                    builder.OpenElement(281, "div");
                    builder.AddAttribute(282, "class", "d-flex flex-column gap-1");
                    builder.AddAttribute(283, ScopeAttribute);
                    builder.OpenElement(284, "div");
                    builder.AddAttribute(285, "class", "d-flex gap-1");
                    builder.AddAttribute(286, ScopeAttribute);
                    builder.OpenElement(287, "span");
                    builder.AddAttribute(288, ScopeAttribute);
                    builder.AddContent(289, Lang!["8229"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(290, "\n                                                        ");
                    builder.OpenElement(291, "span");
                    builder.AddAttribute(292, "class", "mt-auto");
                    builder.AddAttribute(293, ScopeAttribute);
                    builder.AddContent(294, sessionItem.RightFirmwareVersion);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Empty placeholder column keeps the two-column split when there is no right
                // product.
                builder.AddMarkupContent(295, "<div class=\"d-flex flex-column w-50 gap-1 align-content-center\" b-nd8jivlouh></div>");
            }

            // Left details column, built the same way as the right one from the left product and
            // left config.
            if (sessionItem.LeftProduct != null)
            {
                var leftProduct = sessionItem.LeftProduct;

                builder.OpenElement(296, "div");
                builder.AddAttribute(297, "class", "d-flex flex-column w-50 gap-1 align-items-center");
                builder.AddAttribute(298, ScopeAttribute);
                builder.OpenElement(299, "span");
                builder.AddAttribute(300, "class", "fs-10 text-center");
                builder.AddAttribute(301, ScopeAttribute);
                builder.AddContent(302, HeadlineFeatures.GetDisplay(leftProduct, Lang!));
                builder.CloseElement();
                builder.AddMarkupContent(303, "\n                                            ");
                builder.OpenElement(304, "div");
                builder.AddAttribute(305, ScopeAttribute);
                builder.OpenElement(306, "span");
                builder.AddAttribute(307, ScopeAttribute);
                builder.AddContent(308, GetCurrentConfigName(leftProduct, sessionItem.LeftConfig));
                builder.CloseElement();
                builder.CloseElement();

                if (!leftProduct.IsRechargeable())
                {
                    builder.OpenElement(309, "div");
                    builder.AddAttribute(310, "class", "d-flex gap-1");
                    builder.AddAttribute(311, ScopeAttribute);
                    builder.OpenElement(312, "span");
                    builder.AddAttribute(313, ScopeAttribute);
                    builder.AddContent(314, Lang!["3727"]);
                    builder.CloseElement();
                    // Same battery fallback rule as on the right side.
                    if (leftProduct.Battery?.NameId != null && IsValidBatteryNameId(leftProduct))
                    {
                        builder.OpenElement(315, "span");
                        builder.AddAttribute(316, ScopeAttribute);
                        builder.AddContent(317, Lang![leftProduct.Battery.NameId]);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(318, "span");
                        builder.AddAttribute(319, ScopeAttribute);
                        builder.AddContent(320, leftProduct.Battery?.BatterySize);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(321, "div");
                    builder.AddAttribute(322, "class", "d-flex gap-1");
                    builder.AddAttribute(323, ScopeAttribute);
                    builder.OpenElement(324, "span");
                    builder.AddAttribute(325, ScopeAttribute);
                    builder.AddContent(326, Lang!["3727"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(327, "\n                                                    ");
                    builder.OpenElement(328, "span");
                    builder.AddAttribute(329, ScopeAttribute);
                    builder.AddContent(330, Lang!["9845"]);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Left serial number and firmware rows follow the same non-empty rule.
                if (!string.IsNullOrEmpty(sessionItem.LeftSerialNumber))
                {
                    builder.OpenElement(331, "div");
                    builder.AddAttribute(332, "class", "d-flex flex-column gap-1");
                    builder.AddAttribute(333, ScopeAttribute);
                    builder.OpenElement(334, "div");
                    builder.AddAttribute(335, "class", "d-flex gap-1");
                    builder.AddAttribute(336, ScopeAttribute);
                    builder.OpenElement(337, "span");
                    builder.AddAttribute(338, ScopeAttribute);
                    builder.AddContent(339, Lang!["7632"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(340, "\n                                                        ");
                    builder.OpenElement(341, "span");
                    builder.AddAttribute(342, ScopeAttribute);
                    builder.AddContent(343, sessionItem.LeftSerialNumber);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(sessionItem.LeftFirmwareVersion))
                {
                    builder.OpenElement(344, "div");
                    builder.AddAttribute(345, "class", "d-flex flex-column gap-1");
                    builder.AddAttribute(346, ScopeAttribute);
                    builder.OpenElement(347, "div");
                    builder.AddAttribute(348, "class", "d-flex gap-1");
                    builder.AddAttribute(349, ScopeAttribute);
                    builder.OpenElement(350, "span");
                    builder.AddAttribute(351, ScopeAttribute);
                    builder.AddContent(352, Lang!["8229"]);
                    builder.CloseElement();
                    builder.AddMarkupContent(353, "\n                                                        ");
                    builder.OpenElement(354, "span");
                    builder.AddAttribute(355, "class", "mt-auto");
                    builder.AddAttribute(356, ScopeAttribute);
                    builder.AddContent(357, sessionItem.LeftFirmwareVersion);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Empty placeholder column when there is no left product.
                builder.AddMarkupContent(358, "<div class=\"d-flex flex-column w-50 gap-1 align-content-center\" b-nd8jivlouh></div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(359, "\n                                ");

            // audiogram header
            builder.OpenElement(360, "div");
            // Audiogram header: a localized caption followed by the audiogram creation time in
            // h:mm tt format.
            builder.AddAttribute(361, "class", "fw-bolder d-flex justify-content-center");
            builder.AddAttribute(362, ScopeAttribute);
            builder.OpenElement(363, "span");
            builder.AddAttribute(364, ScopeAttribute);
            builder.AddContent(365, Lang!["2925"]);
            builder.CloseElement();
            builder.AddMarkupContent(366, "\n                                    ");
            builder.AddMarkupContent(367, "<span b-nd8jivlouh>&nbsp;</span>\n                                    ");
            builder.OpenElement(368, "span");
            builder.AddAttribute(369, ScopeAttribute);
            builder.AddContent(370, sessionItem.AudiogramCreateDate.ToString("h:mm tt"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(371, "\n                                ");

            // audiogram chart placeholders
            builder.OpenElement(372, "div");
            // Row of empty chart containers; the script draws into them after render.
            builder.AddAttribute(373, "class", "d-flex justify-content-center gap-4");
            builder.AddAttribute(374, ScopeAttribute);
            builder.OpenElement(375, "div");
            // The ids use the same pattern as in CreateAudiogramCharts, with right written before
            // left. A container stays empty when that side has no audiogram.
            builder.AddAttribute(376, "id", A.Id(Element.Chart, $"{sessionItem.SessionId}{sessionItem.CreateDate.Ticks}-audiogram", EarSide.Right));
            builder.AddAttribute(377, ScopeAttribute);
            builder.CloseElement();
            builder.AddMarkupContent(378, "\n                                    ");
            builder.OpenElement(379, "div");
            builder.AddAttribute(380, "id", A.Id(Element.Chart, $"{sessionItem.SessionId}{sessionItem.CreateDate.Ticks}-audiogram", EarSide.Left));
            builder.AddAttribute(381, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();

            // session notes
            if (!string.IsNullOrEmpty(Session.Notes))
            {
                // Notes belong to the whole Session, yet this block sits inside the per-item loop,
                // so every card repeats the same subject and text whenever the session has notes.
                // The header row shows the audiogram time beside a localized caption.
                builder.OpenElement(382, "div");
                builder.AddAttribute(383, "class", "text-body-secondary fw-bolder d-flex justify-content-between");
                builder.AddAttribute(384, ScopeAttribute);
                builder.OpenElement(385, "span");
                builder.AddAttribute(386, "class");
                builder.AddAttribute(387, ScopeAttribute);
                builder.AddContent(388, sessionItem.AudiogramCreateDate.ToString("h:mm tt"));
                builder.CloseElement();
                builder.AddMarkupContent(389, "\n                                        ");
                builder.OpenElement(390, "span");
                builder.AddAttribute(391, ScopeAttribute);
                builder.AddContent(392, Lang!["3126"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(393, "\n                                    <hr class=\"opacity-15 m-0\" b-nd8jivlouh>\n                                    ");
                builder.OpenElement(394, "div");
                builder.AddAttribute(395, "class", "d-flex flex-column justify-content-center");
                builder.AddAttribute(396, ScopeAttribute);
                builder.OpenElement(397, "div");
                builder.AddAttribute(398, "class", "fw-bolder");
                builder.AddAttribute(399, ScopeAttribute);
                // Notes subject as a bold line, followed by the note text in a paragraph.
                builder.AddContent(400, Session.NotesSubject);
                builder.CloseElement();
                builder.AddMarkupContent(401, "\n                                        ");
                builder.OpenElement(402, "p");
                builder.AddAttribute(403, ScopeAttribute);
                builder.AddContent(404, Session.Notes);
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the collapse panel; the action bar below stays visible whether the details
            // are shown or hidden.
            builder.CloseElement();
            builder.AddMarkupContent(405, "\n                            ");

            // action bar
            builder.OpenElement(406, "div");
            // Action bar: the details toggle on the left, delete and launch grouped on the right.
            builder.AddAttribute(407, "class", "d-flex ms-gap-3 p-3");
            builder.AddAttribute(408, ScopeAttribute);

            builder.OpenElement(409, "div");
            builder.AddAttribute(410, "class", "d-flex align-items-center");
            builder.AddAttribute(411, ScopeAttribute);
            builder.OpenElement(412, "button");
            builder.AddAttribute(413, "class", "btn btn-quaternary");
            builder.AddAttribute(414, "type", "button");
            // The Bootstrap attributes let the browser show and hide the panel directly; the
            // Blazor onclick only flips the stored state, after which the component re-renders to
            // update the chevron.
            builder.AddAttribute(415, "data-bs-toggle", "collapse");
            builder.AddAttribute(416, "data-bs-target", "#" + collapseId);
            // aria-expanded is written as false on every render and is not derived from the stored
            // state.
            builder.AddAttribute(417, "aria-expanded", "false");
            builder.AddAttribute(418, "aria-controls", collapseId);
            // The EventCallback is created with this component as its receiver, so the component
            // re-renders once the toggle has run.
            builder.AddAttribute(419, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleCollapseState(sessionItem.CreateDate.Ticks)));
            builder.AddAttribute(420, ScopeAttribute);
            builder.OpenElement(421, "div");
            builder.AddAttribute(422, "class", "d-flex align-item-center");
            builder.AddAttribute(423, ScopeAttribute);
            builder.OpenElement(424, "i");
            // The chevron class is recomputed from the stored state on each render.
            builder.AddAttribute(425, "class", GetDetailsIcon(sessionItem.CreateDate.Ticks) + " pe-2");
            builder.AddAttribute(426, ScopeAttribute);
            builder.CloseElement();
            builder.AddMarkupContent(427, "\n                                            ");
            builder.AddContent(428, Lang!["9109"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(429, "\n                                ");

            builder.OpenElement(430, "div");
            // ms-auto pushes the delete and launch buttons to the far end of the bar.
            builder.AddAttribute(431, "class", "d-flex gap-3 ms-auto");
            builder.AddAttribute(432, ScopeAttribute);

            builder.OpenElement(433, "button");
            builder.AddAttribute(434, "class", "btn btn-quaternary stop-propagation d-flex gap-2");
            builder.AddAttribute(435, "onmouseup", "(e) => e.stopPropagation()");
            builder.AddAttribute(436, "onclick", "(e) => e.stopPropagation()");
            // The delete callback fires on mouse down and hands the parent this card's
            // SessionDataItem; this component does not remove the item from _SessionItems itself.
            builder.AddAttribute(437, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSessionItemClicked.InvokeAsync(sessionItem)));
            builder.AddAttribute(438, ScopeAttribute);
            builder.AddMarkupContent(439, "<i class=\"gn-trash-outline-icon\" b-nd8jivlouh></i>\n                                        ");
            builder.OpenElement(440, "span");
            builder.AddAttribute(441, ScopeAttribute);
            builder.AddContent(442, Lang!["3000"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(443, "\n                                    ");

            builder.OpenElement(444, "button");
            builder.AddAttribute(445, "class", "btn btn-tertiary-dark d-flex gap-2");
            builder.AddAttribute(446, "onclick", "(e) => e.stopPropagation()");
            builder.AddAttribute(447, "onmouseup", "(e) => e.stopPropagation()");
            // Launch works the same way, passing this card's item to LaunchClicked on mouse down.
            builder.AddAttribute(448, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => LaunchClicked.InvokeAsync(sessionItem)));
            builder.AddAttribute(449, ScopeAttribute);
            builder.OpenElement(450, "span");
            builder.AddAttribute(451, ScopeAttribute);
            builder.AddContent(452, Lang!["11316"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            // Closes the action bar and the card section for this item.
            builder.CloseElement();
        }

        // Closes the items column, the content column and the outer flex row opened before the
        // loop.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    #endregion
}
