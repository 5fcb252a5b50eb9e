/*
 * Renders the launch page for the current patient and sends its buttons to fitting, remote
 * fitting, simulation and legacy launch actions. On init it copies the right and left ear sessions
 * from the cascaded HomeContext, subscribes to the context's PatientDataChanged event, and reads
 * the remote peer id and legacy availability; Dispose removes that subscription again. LoadPatient
 * sets a loading flag that OnPatientDataChanged clears when the context reports new data, and that
 * handler refreshes the sessions and queues a re-render. Small predicates over the two sessions
 * decide which controls are enabled, and BuildRenderTree lays out a right-ear column, an action
 * column and a left-ear column, or only a load-patient prompt when no patient is set.
 */
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.CommonComponents.Data;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Layouts;
using DRANOZA.Web.Layouts.Models;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyveZo.XPlatform.Common;
using static DRANOZA.Web.Automation.A;

namespace DRANOZA.Fitting.LaunchPad.Views.Pages;

/// <summary>
/// Both routes lead to this same page.
/// </summary>
[Route("/")]
[Route("/home")]
[Layout(typeof(HomeLayout))]
public class FittingPath : ComponentBase, IDisposable
{
    /// <summary>
    /// Resolves the numeric string keys used through Text in the render tree and is also handed to
    /// GetDisplayName for product names.
    /// </summary>
    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }
    /// <summary>
    /// FittingStarter and LegacyHandler are each checked for null before use, so the page still
    /// renders and its clicks do nothing when either resolves to null.
    /// </summary>
    [Inject] public IFittingStarter FittingStarter { get; set; }
    [Inject] public IRemoteConnectionService RemoteConnectionService { get; set; }
    [Inject] public ILegacyHandler LegacyHandler { get; set; }
    [Inject] public NavigationManager NavigationManager { get; set; }
    [Inject] public IPatientSessionService PatientSessionService { get; set; }
    /// <summary>
    /// Cascaded page state; this page reads Patient, the per-ear Session indexer, the LoadPatient
    /// delegate and the PatientDataChanged event from it.
    /// </summary>
    [CascadingParameter] public HomeContext Context { get; set; }

    /// <summary>
    /// Per-ear session snapshots, copied from Context.Session on init and on each
    /// PatientDataChanged with sessionLoaded true; either may be null when that ear has no session,
    /// and every reader below uses null-conditional access for that reason.
    /// </summary>
    private ISessionInfo _SessionRight;
    private ISessionInfo _SessionLeft;
    /// <summary>
    /// True from a load-button click until the next PatientDataChanged; it disables the load button
    /// and unhides its spinner.
    /// </summary>
    private bool _IsLoading;
    /// <summary>
    /// Gates the device columns, which show placeholders while false, and the connect, simulate and
    /// legacy controls.
    /// </summary>
    private bool _IsSessionLoaded;
    /// <summary>
    /// Formatted peer id shown in the action column; null, empty or whitespace hides its row
    /// through PeerIdCSSClass.
    /// </summary>
    private string _PeerId;
    /// <summary>
    /// Decides whether the legacy section is rendered at all; it is set only once, during
    /// initialization.
    /// </summary>
    private bool _CanLaunchLegacy;

    /// <summary>
    /// Appended to the peer-id row's class list; null adds nothing, so the row is visible whenever
    /// an id is present.
    /// </summary>
    private string PeerIdCSSClass => string.IsNullOrWhiteSpace(_PeerId) ? "d-none" : null;

    /// <summary>
    /// Takes the initial session state, subscribes for later changes, reads the peer id, then
    /// awaits the legacy check; the final StateHasChanged queues a render with the peer id and
    /// legacy flag filled in.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Sessions are read only when a patient is present; otherwise both stay null and
        // _IsSessionLoaded stays false until an event reports a loaded session.
        if(Context.Patient != null)
        {
            // Session is indexed by EarSide; a null Session leaves the side null rather than
            // throwing.
            _SessionRight = Context.Session?[EarSide.Right];
            _SessionLeft =  Context.Session?[EarSide.Left];
            _IsSessionLoaded = Context?.Session != null;
        }

        if(Context != null)
        {
            // After this, every reload reported by the context refreshes the snapshots; Dispose
            // removes the handler, otherwise the context would keep a reference to this page and
            // could call it after disposal.
            Context.PatientDataChanged += OnPatientDataChanged;
        }

        var peerID = RemoteConnectionService.GetPeerInfo();
        // For generated ids a hyphen goes after every third character and the trailing one is
        // trimmed, e.g. "123456789" becomes "123-456-789" and "12345678" becomes "123-456-78". Ids
        // that are not generated are shown unchanged. With no peer the id stays empty and is hidden.
        _PeerId = peerID?.IsGenerated == true ? System.Text.RegularExpressions.Regex.Replace(peerID.Id, ".{3}", "$0-").Trim('-') : peerID?.Id;
        // A null handler counts as able to launch, so the legacy section renders, although
        // LaunchLegacy then has nothing to call.
        _CanLaunchLegacy = LegacyHandler != null ? await LegacyHandler.CanLaunchLegacy() : true;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sets the loading flag before invoking the context's delegate so the button disables and the
    /// spinner shows for the whole load. With no delegate a completed task is returned and
    /// _IsLoading stays true until some PatientDataChanged event arrives.
    /// </summary>
    private Task LoadPatient()
    {
        _IsLoading = true;
        return Context.LoadPatient?.Invoke() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Handler for the context event. When sessionLoaded is false the previous snapshots are kept,
    /// but the device columns switch to placeholders because they test _IsSessionLoaded before the
    /// sessions. The loading flag is cleared in both cases.
    /// </summary>
    private Task OnPatientDataChanged(bool sessionLoaded)
    {
        _IsSessionLoaded = sessionLoaded;
        if(sessionLoaded)
        {
            _SessionRight = Context.Session?[EarSide.Right];
            _SessionLeft = Context.Session?[EarSide.Left];
        }

        _IsLoading = false;

        // InvokeAsync runs StateHasChanged through the component's dispatcher, which matters when
        // the event is raised outside the renderer's context.
        return InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// Connected when either ear's session reports its side connected; a missing session counts as
    /// not connected, so no sessions means false.
    /// </summary>
    private bool IsConnected() => (_SessionRight?.IsSideConnected ?? false) || (_SessionLeft?.IsSideConnected ?? false);
    /// <summary>
    /// Returns a CSS class instead of a bool because the simulation control is an anchor, and HTML
    /// anchors have no disabled attribute; it is disabled while any side is connected or before
    /// sessions load.
    /// </summary>
    private string IsSimulationDisabled() => IsConnected() || !_IsSessionLoaded ? "disabled" : string.Empty;
    /// <summary>
    /// Remote fitting needs a valid fitting on at least one ear, no connected side, no legacy
    /// product on either ear and loaded sessions. For example, a valid left fitting with a legacy
    /// right product leaves the button disabled.
    /// </summary>
    private bool CanRemoteFit() => HasFittingData() && !IsConnected() && !HasLegacyProduct() && _IsSessionLoaded;
    /// <summary>
    /// True if either ear has a session whose fitting is valid; missing sessions count as false.
    /// </summary>
    private bool HasFittingData() => (_SessionLeft?.HasValidFitting() ?? false) || (_SessionRight?.HasValidFitting() ?? false);
    /// <summary>
    /// True if either ear's product reports legacy; a missing session or product counts as false.
    /// </summary>
    private bool HasLegacyProduct() => (_SessionLeft?.Product?.IsLegacy() ?? false) || (_SessionRight?.Product?.IsLegacy() ?? false);

    /// <summary>
    /// One button serves both cases: with a side already connected it continues the fitting,
    /// otherwise it starts a connection. The button label is chosen with the same IsConnected test,
    /// so label and action agree.
    /// </summary>
    private async Task StartFitting()
    {
        if (FittingStarter != null)
        {
            if(IsConnected())
            {
                await FittingStarter.ContinueFitting();
            }
            else
            {
                await FittingStarter.StartConnection();
            }
        }
    }

    private async Task RemoteFitting()
    {
        if(FittingStarter != null)
        {
            // The ?? binds tighter than ?:, so a missing session or product yields false and
            // passes the product itself, which is then null. A legacy product is replaced by null;
            // CanRemoteFit already keeps the button disabled when either product is legacy.
            var leftProduct = _SessionLeft?.Product?.IsLegacy() ?? false ? null : _SessionLeft?.Product;
            var rightProduct = _SessionRight?.Product?.IsLegacy() ?? false ? null : _SessionRight?.Product;

            await FittingStarter.StartRemoteFitting(leftProduct, rightProduct);
        }
    }

    /// <summary>
    /// Does nothing when no legacy handler was injected.
    /// </summary>
    private async Task LaunchLegacy()
    {
        if (LegacyHandler != null)
        {
            await LegacyHandler.LaunchLegacy();
        }
    }

    /// <summary>
    /// Builds one ear's badges through the product's GenerateBadges, passing a callback asked once
    /// per property. The callback returns false for DedicatedBimodal when both ears have a product,
    /// answers Flex from the requested ear's IsFlexDevice, and returns true for anything else. For
    /// example, with products on both ears DedicatedBimodal gets false on each side. The render
    /// tree calls this only for an ear whose product is non-null.
    /// </summary>
    private List<DeviceBadge> GetDeviceBadges(EarSide side)
    {
        var product = side == EarSide.Left ? _SessionLeft?.Product : _SessionRight?.Product;
        var isBinuaral = _SessionLeft?.Product != null && _SessionRight?.Product != null;
        return product.GenerateBadges(side, (prod, property) =>
        {
            if (property == "DedicatedBimodal") return !isBinuaral;
            if (property == "Flex") return side != EarSide.Left ? (_SessionRight?.IsFlexDevice ?? false) : (_SessionLeft?.IsFlexDevice ?? false);
            return true;
        });
    }

    /// <summary>
    /// Removes the handler added in OnInitializedAsync.
    /// </summary>
    public void Dispose()
    {
        Context.PatientDataChanged -= OnPatientDataChanged;
    }

    /// <summary>
    /// Writes the page directly into the render tree. The integer given with each call is a
    /// sequence number the renderer uses to match output between renders, and each number belongs
    /// to one fixed spot in this method. When editing, give new spots new numbers and never reuse a
    /// number for a different spot, or diffing treats the content as new.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Added as a bare attribute to every element; the raw markup strings below carry the same
        // value written inline, so both must change together.
        const string scope = "b-ma8j741trq";
        // Passed to every Id call whose result becomes a button's id attribute.
        const string source = "/_/src/DRANOZA.Fitting.LaunchPad/Views/Pages/FittingPath.razor";
        // Every localized text goes through this; besides the numeric keys, badge titles and
        // receiver names are also passed in, so those values are used as keys too.
        string Text(string key) => Lang[key];

        // Without a patient only the prompt and the load button render, and the method returns
        // early; sequence numbers 0 to 32 are used only in this branch.
        if (Context.Patient == null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column w-100 justify-content-center align-items-center m-3");
            builder.AddAttribute(2, scope);

            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "display-6 text-center");
            builder.AddAttribute(5, scope);
            builder.AddContent(6, Text("11189"));
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n        ");

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "w-50 w-xl-35 my-3 text-center");
            builder.AddAttribute(10, scope);
            builder.AddContent(11, Text("11190"));
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n        ");

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "btn btn-lg btn-secondary-dark w-30");
            builder.AddAttribute(16, "id", Id(Element.Button, "patient-database", source));
            // Disabled while loading, so a second click cannot start another load before
            // PatientDataChanged clears the flag.
            builder.AddAttribute(17, "disabled", _IsLoading);
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadPatient));
            builder.AddAttribute(19, scope);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "d-flex justify-content-center align-items-center gap-2");
            builder.AddAttribute(22, scope);
            builder.AddMarkupContent(23, "<i class=\"gn-user-outline-icon\" b-ma8j741trq></i>\n                ");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "text-truncate");
            builder.AddAttribute(26, scope);
            builder.AddContent(27, Text("11191"));
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n                ");
            builder.OpenElement(29, "span");
            // The spinner stays in the tree in both states and is only hidden with visually-hidden
            // when not loading.
            builder.AddAttribute(30, "class", "spinner-border spinner-border-sm " + (_IsLoading ? string.Empty : "visually-hidden"));
            builder.AddAttribute(31, "role", "status");
            builder.AddAttribute(32, scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Main layout: an outer column holding a three-column row of right ear, actions and left
        // ear, followed by the legacy section when allowed.
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "d-flex flex-column w-100 m-3");
        builder.AddAttribute(35, scope);

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "d-flex flex-row w-100 h-100 min-h-0");
        builder.AddAttribute(38, scope);

        // Right ear
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "d-flex w-33 flex-column side-container align-items-center");
        builder.AddAttribute(41, scope);
        builder.OpenComponent<SideIndicator>(42);
        builder.AddComponentParameter(43, "Side", EarSide.Right);
        builder.CloseComponent();
        // Before sessions load the column shows placeholder shapes instead of device data,
        // whatever the snapshots hold.
        if (!_IsSessionLoaded)
        {
            builder.AddMarkupContent(44, "<div class=\"placeholder-glow w-100 h-60 d-flex justify-content-center align-items-center\" b-ma8j741trq><div class=\"rounded-circle placeholder product-placeholder product-circle\" b-ma8j741trq></div></div>\n                    ");
            builder.AddMarkupContent(45, "<div class=\"placeholder-glow w-100 h-40 d-flex gap-2 flex-column align-items-center\" b-ma8j741trq><span class=\"placeholder product-placeholder col-4\" b-ma8j741trq></span>\n                        <span class=\"placeholder product-placeholder col-6\" b-ma8j741trq></span>\n                        <span class=\"placeholder product-placeholder col-3\" b-ma8j741trq></span></div>");
        }
        else if (_SessionRight?.Product != null)
        {
            // Right ear has a product: image, connection pill, badges, family, display name,
            // receiver and, when present, the serial number follow.
            var rightConnected = _SessionRight.IsSideConnected;

            builder.OpenComponent<ProductImage>(46);
            builder.AddComponentParameter(47, "class", "h-50 my-4");
            builder.AddComponentParameter(48, "ImageInfo", new ProductImageInfo(_SessionRight.Product, _SessionRight.Side, _SessionRight.Product.CurrentReceiver, true, false, default(IconState)));
            builder.AddComponentParameter(49, "ImageCssClass", "w-100 h-100");
            builder.AddComponentParameter(50, "UseThumbnail", false);
            builder.CloseComponent();
            builder.AddMarkupContent(51, "\n                    ");

            builder.OpenElement(52, "div");
            // Pill colors, icon and text switch with this ear's connection state only.
            builder.AddAttribute(53, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-3 px-3 py-2 my-3 " + (rightConnected ? "bg-success text-white" : "bg-400 text-black-50"));
            builder.AddAttribute(54, scope);
            builder.OpenElement(55, "i");
            builder.AddAttribute(56, "class", "fs-4 " + (rightConnected ? "gn-signal-outline-icon" : "gn-signal-slash-solid-icon"));
            builder.AddAttribute(57, scope);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n                        ");
            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "class", "align-self-center");
            builder.AddAttribute(61, scope);
            builder.AddContent(62, rightConnected ? Text("2331") : Text("3926"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n                    ");

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "d-flex gap-2 flex-wrap");
            builder.AddAttribute(66, scope);
            // Reached only when the right product is non-null, so GenerateBadges has a product to
            // work on.
            foreach (var badge in GetDeviceBadges(EarSide.Right))
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "align-items-center bg-200 d-flex fs-12 gap-2 px-2 rounded-pill");
                builder.AddAttribute(69, scope);
                builder.OpenElement(70, "i");
                builder.AddAttribute(71, "class", badge.Icon);
                builder.AddAttribute(72, scope);
                builder.CloseElement();
                builder.AddMarkupContent(73, "\n                                ");
                builder.OpenElement(74, "span");
                builder.AddAttribute(75, scope);
                builder.AddContent(76, Text(badge.Title));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(77, "\n                    ");

            builder.OpenElement(78, "span");
            builder.AddAttribute(79, "class", "fw-bold text-center");
            builder.AddAttribute(80, scope);
            // Shows "-" when the family or its name is missing.
            builder.AddContent(81, _SessionRight.Product?.Family?.FamilyName ?? "-");
            builder.CloseElement();
            builder.AddMarkupContent(82, "\n                    ");

            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "class", "text-center");
            builder.AddAttribute(85, scope);
            builder.AddContent(86, _SessionRight.Product.GetDisplayName(Lang));
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n                    ");

            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "text-center");
            builder.AddAttribute(90, scope);
            // The receiver's FullNameId is looked up as a localization key.
            builder.AddContent(91, Text(_SessionRight.Product?.CurrentReceiver?.FullNameId));
            builder.CloseElement();

            // The serial row appears only for a non-empty serial number.
            if (!string.IsNullOrEmpty(_SessionRight.SerialNumber))
            {
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "d-flex flex-row gap-1");
                builder.AddAttribute(94, scope);
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "class", "text-center");
                builder.AddAttribute(97, scope);
                builder.AddContent(98, Text("7632"));
                builder.CloseElement();
                builder.AddMarkupContent(99, "\n                            ");
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "text-center");
                builder.AddAttribute(102, scope);
                builder.AddContent(103, _SessionRight.SerialNumber);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            // No right product: when the left ear's product supports dedicated bimodal, the empty
            // slot shows a bimodal graphic and its text, otherwise the plain right-ear graphic, a
            // different title and an extra hint line; in the bimodal case the hint span is empty.
            var leftIsBimodal = _SessionLeft?.Product != null && _SessionLeft.Product.SupportsDedicatedBimodal();

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "h-50 my-4 d-flex align-items-center");
            builder.AddAttribute(106, scope);
            builder.OpenElement(107, "i");
            builder.AddAttribute(108, "class", leftIsBimodal ? "gn-graphic-bimodal-nucleus-right-icon is-25 text-500" : "gn-hi-rie-right-outline-icon is-25 text-500");
            builder.AddAttribute(109, scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(110, "\n                    ");

            builder.OpenElement(111, "span");
            builder.AddAttribute(112, "class", "fw-bold text-center");
            builder.AddAttribute(113, scope);
            builder.AddContent(114, leftIsBimodal ? Text("11410") : Text("3369"));
            builder.CloseElement();
            builder.AddMarkupContent(115, "\n                    ");

            builder.OpenElement(116, "span");
            builder.AddAttribute(117, "class", "text-700 text-center mt-1");
            builder.AddAttribute(118, scope);
            builder.AddContent(119, leftIsBimodal ? string.Empty : Text("11211"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(120, "\n\n            ");

        // Actions
        builder.OpenElement(121, "div");
        // Actions column: connect or continue button, the peer-id row, then the remote and
        // simulate controls side by side.
        builder.AddAttribute(122, "class", "d-flex w-34 flex-column justify-content-center");
        builder.AddAttribute(123, scope);

        builder.OpenElement(124, "button");
        builder.AddAttribute(125, "type", "button");
        builder.AddAttribute(126, "class", "btn btn-lg gap-3 btn-secondary-dark");
        builder.AddAttribute(127, "id", Id(Element.Button, "connect", source));
        builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartFitting));
        // Needs only loaded sessions; whether a click connects or continues is decided inside
        // StartFitting.
        builder.AddAttribute(129, "disabled", !_IsSessionLoaded);
        builder.AddAttribute(130, scope);
        builder.OpenElement(131, "span");
        builder.AddAttribute(132, scope);
        builder.AddContent(133, IsConnected() ? Text("11221") : Text("10730"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(134, "\n                ");

        builder.OpenElement(135, "div");
        // Carries d-none when there is no peer id.
        builder.AddAttribute(136, "class", "d-flex justify-content-end " + PeerIdCSSClass);
        builder.AddAttribute(137, scope);
        builder.OpenElement(138, "span");
        builder.AddAttribute(139, "class", "me-1");
        builder.AddAttribute(140, scope);
        builder.AddContent(141, Text("10846"));
        builder.CloseElement();
        builder.AddMarkupContent(142, "\n                    ");
        builder.OpenElement(143, "span");
        builder.AddAttribute(144, "class");
        builder.AddAttribute(145, scope);
        builder.AddContent(146, _PeerId);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(147, "\n                ");

        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "d-flex flex-row justify-content-center align-items-center mt-3 gap-2");
        builder.AddAttribute(150, scope);

        builder.OpenElement(151, "button");
        builder.AddAttribute(152, "type", "button");
        builder.AddAttribute(153, "class", "btn btn-secondary-light w-50");
        builder.AddAttribute(154, "id", Id(Element.Button, "remote", source));
        builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoteFitting));
        // Enabled by the CanRemoteFit rule.
        builder.AddAttribute(156, "disabled", !CanRemoteFit());
        builder.AddAttribute(157, scope);
        builder.OpenElement(158, "span");
        builder.AddAttribute(159, "class", "text-capitalize");
        builder.AddAttribute(160, scope);
        builder.AddContent(161, Text("11233"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(162, "\n                    ");

        builder.OpenElement(163, "a");
        // A plain link to the catalog with simulate=true; it is disabled only by the class from
        // IsSimulationDisabled.
        builder.AddAttribute(164, "href", "/catalog?simulate=true");
        builder.AddAttribute(165, "class", "btn btn-secondary-light w-50 " + IsSimulationDisabled());
        builder.AddAttribute(166, "id", Id(Element.Button, "simulate", source));
        builder.AddAttribute(167, scope);
        builder.AddContent(168, Text("11232"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(169, "\n\n            ");

        // Left ear
        builder.OpenElement(170, "div");
        // Mirrors the right column using the left session, left-side icons and a different hint
        // key.
        builder.AddAttribute(171, "class", "d-flex w-33 flex-column side-container align-items-center");
        builder.AddAttribute(172, scope);
        builder.OpenComponent<SideIndicator>(173);
        builder.AddComponentParameter(174, "Side", EarSide.Left);
        builder.CloseComponent();
        if (!_IsSessionLoaded)
        {
            builder.AddMarkupContent(175, "<div class=\"placeholder-glow w-100 h-60 d-flex justify-content-center align-items-center\" b-ma8j741trq><div class=\"rounded-circle placeholder product-placeholder product-circle\" b-ma8j741trq></div></div>\n                    ");
            builder.AddMarkupContent(176, "<div class=\"placeholder-glow  w-100 h-40 d-flex gap-2 flex-column  align-items-center\" b-ma8j741trq><span class=\"placeholder product-placeholder col-4\" b-ma8j741trq></span>\n                        <span class=\"placeholder product-placeholder col-6\" b-ma8j741trq></span>\n                        <span class=\"placeholder product-placeholder col-3\" b-ma8j741trq></span></div>");
        }
        else if (_SessionLeft?.Product != null)
        {
            var leftConnected = _SessionLeft.IsSideConnected;

            builder.OpenComponent<ProductImage>(177);
            builder.AddComponentParameter(178, "class", "h-50 my-4");
            builder.AddComponentParameter(179, "ImageInfo", new ProductImageInfo(_SessionLeft.Product, _SessionLeft.Side, _SessionLeft.Product.CurrentReceiver, true, false, default(IconState)));
            builder.AddComponentParameter(180, "ImageCssClass", "w-100 h-100");
            builder.AddComponentParameter(181, "UseThumbnail", false);
            builder.CloseComponent();
            builder.AddMarkupContent(182, "\n                    ");

            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "d-flex flex-row align-content-center justify-content-between rounded-pill gap-3 px-3 py-2 my-3 " + (leftConnected ? "bg-success text-white" : "bg-400 text-black-50"));
            builder.AddAttribute(185, scope);
            builder.OpenElement(186, "i");
            builder.AddAttribute(187, "class", "fs-4 " + (leftConnected ? "gn-signal-outline-icon" : "gn-signal-slash-solid-icon"));
            builder.AddAttribute(188, scope);
            builder.CloseElement();
            builder.AddMarkupContent(189, "\n                        ");
            builder.OpenElement(190, "span");
            builder.AddAttribute(191, "class", "align-self-center");
            builder.AddAttribute(192, scope);
            builder.AddContent(193, leftConnected ? Text("2331") : Text("3926"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(194, "div");
            builder.AddAttribute(195, "class", "d-flex gap-2 flex-wrap");
            builder.AddAttribute(196, scope);
            foreach (var badge in GetDeviceBadges(EarSide.Left))
            {
                builder.OpenElement(197, "div");
                builder.AddAttribute(198, "class", "align-items-center bg-200 d-flex fs-12 gap-2 px-2 rounded-pill");
                builder.AddAttribute(199, scope);
                builder.OpenElement(200, "i");
                builder.AddAttribute(201, "class", badge.Icon);
                builder.AddAttribute(202, scope);
                builder.CloseElement();
                builder.AddMarkupContent(203, "\n                                ");
                builder.OpenElement(204, "span");
                builder.AddAttribute(205, scope);
                builder.AddContent(206, Text(badge.Title));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(207, "\n                    ");

            builder.OpenElement(208, "span");
            builder.AddAttribute(209, "class", "fw-bold text-center");
            builder.AddAttribute(210, scope);
            builder.AddContent(211, _SessionLeft.Product?.Family?.FamilyName ?? "-");
            builder.CloseElement();
            builder.AddMarkupContent(212, "\n                    ");

            builder.OpenElement(213, "span");
            builder.AddAttribute(214, "class", "text-center");
            builder.AddAttribute(215, scope);
            builder.AddContent(216, _SessionLeft.Product.GetDisplayName(Lang));
            builder.CloseElement();
            builder.AddMarkupContent(217, "\n                    ");

            builder.OpenElement(218, "span");
            builder.AddAttribute(219, "class", "text-center");
            builder.AddAttribute(220, scope);
            builder.AddContent(221, Text(_SessionLeft.Product?.CurrentReceiver?.FullNameId));
            builder.CloseElement();

            if (!string.IsNullOrEmpty(_SessionLeft.SerialNumber))
            {
                builder.OpenElement(222, "div");
                builder.AddAttribute(223, "class", "d-flex flex-row gap-1");
                builder.AddAttribute(224, scope);
                builder.OpenElement(225, "span");
                builder.AddAttribute(226, "class", "text-center");
                builder.AddAttribute(227, scope);
                builder.AddContent(228, Text("7632"));
                builder.CloseElement();
                builder.AddMarkupContent(229, "\n                            ");
                builder.OpenElement(230, "span");
                builder.AddAttribute(231, "class", "text-center");
                builder.AddAttribute(232, scope);
                builder.AddContent(233, _SessionLeft.SerialNumber);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            // Checks the right product for bimodal support, mirroring the right column's check of
            // the left product.
            var rightIsBimodal = _SessionRight?.Product != null && _SessionRight.Product.SupportsDedicatedBimodal();

            builder.OpenElement(234, "div");
            builder.AddAttribute(235, "class", "h-50 my-4 d-flex align-items-center");
            builder.AddAttribute(236, scope);
            builder.OpenElement(237, "i");
            builder.AddAttribute(238, "class", rightIsBimodal ? "gn-graphic-bimodal-nucleus-left-icon is-25 text-500" : "gn-hi-rie-left-outline-icon is-25 text-500");
            builder.AddAttribute(239, scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(240, "\n                    ");

            builder.OpenElement(241, "span");
            builder.AddAttribute(242, "class", "fw-bold text-center");
            builder.AddAttribute(243, scope);
            builder.AddContent(244, rightIsBimodal ? Text("11410") : Text("3369"));
            builder.CloseElement();
            builder.AddMarkupContent(245, "\n                    ");

            builder.OpenElement(246, "span");
            builder.AddAttribute(247, "class", "text-700 text-center mt-1");
            builder.AddAttribute(248, scope);
            builder.AddContent(249, rightIsBimodal ? string.Empty : Text("11212"));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        // Set only during initialization, so a change in legacy availability shows only when the
        // page is initialized again.
        if (_CanLaunchLegacy)
        {
            builder.OpenElement(250, "div");
            builder.AddAttribute(251, "class", "d-flex flex-column align-items-center justify-content-center w-100");
            builder.AddAttribute(252, scope);

            builder.OpenElement(253, "div");
            builder.AddAttribute(254, "class", "d-flex justify-content-center align-items-center gap-1");
            builder.AddAttribute(255, scope);
            builder.OpenElement(256, "span");
            builder.AddAttribute(257, "class", "fst-italic fs-9 text-black-50");
            builder.AddAttribute(258, scope);
            builder.AddContent(259, Text("10726"));
            builder.CloseElement();
            builder.AddMarkupContent(260, "\n                    <i class=\"gn-information-circle-solid-icon text-info fs-9\" b-ma8j741trq></i>");
            builder.CloseElement();
            builder.AddMarkupContent(261, "\n\n                ");

            builder.OpenElement(262, "div");
            builder.AddAttribute(263, "class", "d-flex justify-content-center align-items-center");
            builder.AddAttribute(264, scope);
            builder.OpenElement(265, "button");
            builder.AddAttribute(266, "type", "button");
            builder.AddAttribute(267, "class", "btn btn-quaternary");
            builder.AddAttribute(268, "id", Id(Element.Button, "legacy", source));
            // Same condition as IsSimulationDisabled, but set as a real disabled attribute because
            // this is a button.
            builder.AddAttribute(269, "disabled", IsConnected() || !_IsSessionLoaded);
            builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LaunchLegacy));
            builder.AddAttribute(271, scope);
            builder.AddContent(272, Text("10732"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        // Closes the outer column opened with sequence 33.
        builder.CloseElement();
    }
}
