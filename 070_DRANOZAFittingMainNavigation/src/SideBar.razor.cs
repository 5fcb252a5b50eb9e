/*
 * Renders the fitting side navigation as a Bootstrap accordion of collapsible groups, whose
 * entries are radio buttons inside one InputRadioGroup bound to _CurrentPage. BuildRenderTree sets
 * up that group, BuildNavigation fills its child content by calling BuildGroup for each entry of
 * Groups, and BuildGroup calls BuildItem for each of that group's items. Picking a radio raises
 * ValueChanged, and SetCurrentPage turns it into a stored path and a navigation call. After the
 * first render the real path is read from NavigationHandler and a re-render is forced, so the
 * matching radio is checked and its group opened.
 */
namespace DRANOZA.Fitting.MainNavigation;

using System.Linq.Expressions;

using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

public class SideBar : BaseWebComponent
{
    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;
    [Inject] public INavigationHandler NavigationHandler { get; set; } = null!;

    /// <summary>
    /// The first render runs with an empty _CurrentPage, so the real path is fetched here and
    /// StateHasChanged queues a second render. _FirstRender stays true through that second render
    /// and is cleared only in the after-render call that follows it, which lets Show expand the
    /// active group in that render.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            _CurrentPage = NavigationHandler.GetCurrentPath();
            StateHasChanged();
        }
        else
        {
            _FirstRender = false;
        }
    }

    /// <summary>
    /// Cleared by OnAfterRender once a non-first render has completed; while it is true, Show may
    /// add the Bootstrap show class.
    /// </summary>
    private bool _FirstRender = true;
    /// <summary>
    /// Path of the selected page. Show compares it against group prefixes, and the radio group
    /// compares it against item paths to decide which radio is checked.
    /// </summary>
    private string _CurrentPage = string.Empty;

    private const string SourceFile = "/_/src/DRANOZA.Fitting.MainNavigation/SideBar.razor";
    /// <summary>
    /// Added as a valueless attribute to each element so that CSS isolation styles scoped to this
    /// component match them.
    /// </summary>
    private const string ScopeId = "b-7f86owqe88";
    private const string NavigationId = "SideBarNavigation";

    /// <summary>
    /// Path is what the radio reports when selected, Id is used to build the radio and label ids,
    /// and TextKey is looked up in Lang.
    /// </summary>
    private sealed record NavigationItem(string Path, string Id, string TextKey);

    /// <summary>
    /// Path is the prefix Show matches against the current page, Id is used to build the id of the
    /// group's collapse panel, and HasButtonType decides whether the header button gets
    /// type="button".
    /// </summary>
    private sealed record NavigationGroup(string Icon, string Id, string TextKey, string Path, bool HasButtonType, NavigationItem[] Items);

    /// <summary>
    /// Static table that drives the whole menu, with render order following array order. Every item
    /// Path begins with its group's Path, which is what lets Show open the right group.
    /// </summary>
    private static readonly NavigationGroup[] Groups =
    {
        new("gn-user-outline-icon", "SideNavigationPatient", "3243", "/fitting/patient", false, new NavigationItem[]
        {
            new("/fitting/patient/profile", "profileSideNavigation", "3244"),
            new("/fitting/patient/in-situ", "SituSideNavigation", "5869"),
            new("/fitting/patient/datalogging", "LoggingSideNavigation", "1989"),
            new("/fitting/patient/timeline", "cyvezoAssistSideNavigation", "9650"),
        }),
        new("gn-hi-rie-left-outline-icon", "SideNavigationInstrumentSetUp", "10807", "/fitting/instrument-setup", true, new NavigationItem[]
        {
            new("/fitting/instrument-setup/physical-properties", "PhysicalPropertiesSideNavigation", "3052"),
            new("/fitting/instrument-setup/reconfigure", "ReconfigureSideNavigation", "3370"),
        }),
        new("gn-adjustments-horizontal-outline-icon", "SideNavigationGainAdjustments", "1985", "/fitting/gain-adjustments", true, new NavigationItem[]
        {
            new("/fitting/gain-adjustments/finetuning", "FineTuningSideNavigation", "10812"),
            new("/fitting/gain-adjustments/evft2", "EnvironmentalOptimizerIISideNavigation", "3468"),
            new("/fitting/gain-adjustments/auto-rem", "AutoRemSideNavigation", "6079"),
            new("/fitting/gain-adjustments/satisfy", "AcceptanceManagerSideNavigation", "7917"),
        }),
        new("gn-cpu-chip-outline-icon", "SideNavigationAdvancedFeatures", "1986", "/fitting/advanced-features", true, new NavigationItem[]
        {
            new("/fitting/advanced-features/speech", "SpeechSideNavigation", "10111"),
            new("/fitting/advanced-features/comfort", "ComfortSideNavigation", "10813"),
            new("/fitting/advanced-features/tsg", "TSGSideNavigation", "1991"),
            new("/fitting/advanced-features/cros", "CROSSideNavigation", "10974"),
        }),
        new("gn-wifi-icon", "SideNavigationDeviceControls", "9260", "/fitting/device-controls", true, new NavigationItem[]
        {
            new("/fitting/device-controls/manual-controls", "DeviceControlsManualControlsNavigation", "7835"),
            new("/fitting/device-controls/standard-beeps", "DeviceControlsStandardBeepsNavigation", "4041"),
            new("/fitting/device-controls/accessories", "DeviceControlsAccessoriesNavigation", "7672"),
        }),
        new("gn-check-circle-outline-icon", "SideNavigationFinalize", "10806", "/fitting/finalize", true, new NavigationItem[]
        {
            new("/fitting/finalize/fitting-summary", "FinalizeSummarysNavigation", "11226"),
            new("/fitting/finalize/reports", "FinalizeReportsNavigation", "11073"),
            new("/fitting/finalize/save-options", "FinalizeSaveOptionsNavigation", "10814"),
        }),
    };

    /// <summary>
    /// Raised by the radio group when the user selects another item. The path is stored before
    /// navigating so the next render shows that radio as checked.
    /// </summary>
    private void SetCurrentPage(string path)
    {
        _CurrentPage = path;
        NavigationHandler.NavigateTo(path);
    }
    /// <summary>
    /// Returns "show" only while _FirstRender is true and the current page begins with the group
    /// path, ignoring case. For example, with _CurrentPage "/fitting/gain-adjustments/finetuning",
    /// the group "/fitting/gain-adjustments" gets "show" and every other group gets an empty
    /// string.
    /// </summary>
    private string Show(string group)
    {
        if (_FirstRender && _CurrentPage.StartsWith(group, StringComparison.OrdinalIgnoreCase))
            return "show";

        return string.Empty;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex w-auto ms-3 me-4");
        builder.AddAttribute(2, ScopeId);
        builder.OpenComponent<InputRadioGroup<string>>(3);
        builder.AddAttribute(4, "id", A.Id(Element.RadioButton, "SideBarNavigationRadioGroup", SourceFile));
        builder.AddAttribute(5, nameof(InputRadioGroup<string>.Name), "group");
        builder.AddAttribute(6, nameof(InputRadioGroup<string>.Value), _CurrentPage);
        // A callback is used instead of plain two-way binding so that a selection also triggers
        // navigation.
        builder.AddAttribute(7, nameof(InputRadioGroup<string>.ValueChanged), EventCallback.Factory.Create<string>(this, SetCurrentPage));
        // InputBase-derived components need ValueExpression to identify the bound field; here it
        // points at _CurrentPage.
        builder.AddAttribute(8, nameof(InputRadioGroup<string>.ValueExpression), (Expression<Func<string>>)(() => _CurrentPage));
        // Radios rendered through this fragment sit inside the group's cascading scope, which
        // InputRadio needs in order to find its group.
        builder.AddAttribute(9, nameof(InputRadioGroup<string>.ChildContent), (RenderFragment)BuildNavigation);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildNavigation(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion border-0 w-100");
        builder.AddAttribute(2, "id", A.Id(Element.Div, NavigationId, SourceFile));
        builder.AddAttribute(3, ScopeId);
        foreach (var group in Groups)
        {
            // Each group sits in its own region, so BuildGroup can restart sequence numbers at 0
            // and the diff still lines up content repeated per loop iteration.
            builder.OpenRegion(4);
            BuildGroup(builder, group);
            builder.CloseRegion();
            builder.AddMarkupContent(5, "\n");
        }
        builder.CloseElement();
    }

    private void BuildGroup(RenderTreeBuilder builder, NavigationGroup group)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion-item accordion-item-navigation");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "accordion-header accordion-header-navigation");
        builder.AddAttribute(5, ScopeId);
        builder.AddMarkupContent(6, $"<i class=\"{group.Icon} icon-navigation\" {ScopeId}></i>\n");
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "accordion-button accordion-button-navigation");
        // The patient group is the one entry with HasButtonType false, so it alone renders its
        // header button without a type attribute.
        if (group.HasButtonType)
            builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "data-bs-toggle", "collapse");
        // Must be built with the same arguments as the panel id below; otherwise the header no
        // longer toggles its own panel.
        builder.AddAttribute(11, "data-bs-target", "#" + A.Id(Element.Collapse, group.Id, SourceFile));
        builder.AddAttribute(12, ScopeId);
        builder.AddContent(13, Lang[group.TextKey].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(14, "\n");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "id", A.Id(Element.Collapse, group.Id, SourceFile));
        builder.AddAttribute(17, "class", "accordion-collapse collapse " + Show(group.Path));
        // Pointing every panel at the shared accordion container makes Bootstrap close the open
        // panel when another one opens.
        builder.AddAttribute(18, "data-bs-parent", "#" + A.Id(Element.Div, NavigationId, SourceFile));
        builder.AddAttribute(19, ScopeId);
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "accordion-body accordion-body-group-navigation");
        builder.AddAttribute(22, ScopeId);
        foreach (var item in group.Items)
        {
            builder.OpenRegion(23);
            BuildItem(builder, item);
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildItem(RenderTreeBuilder builder, NavigationItem item)
    {
        builder.OpenComponent<InputRadio<string>>(0);
        // InputRadio renders checked when this Value equals the group's current value, so the item
        // whose path equals _CurrentPage is selected; choosing it passes this path to
        // SetCurrentPage.
        builder.AddAttribute(1, nameof(InputRadio<string>.Value), item.Path);
        builder.AddAttribute(2, "class", "btn-check");
        builder.AddAttribute(3, "id", A.Id(Element.RadioButton, item.Id, SourceFile));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n");
        builder.OpenElement(5, "label");
        builder.AddAttribute(6, "class", "btn label-navigation");
        // The label targets the radio's id, so with the btn-check class on the input, the label is
        // the part the user sees and clicks.
        builder.AddAttribute(7, "for", A.Id(Element.RadioButton, item.Id, SourceFile));
        builder.AddAttribute(8, ScopeId);
        builder.AddContent(9, Lang[item.TextKey].Value);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n\n");
    }
}
