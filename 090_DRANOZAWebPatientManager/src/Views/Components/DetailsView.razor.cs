/*
 * Shows the selected patient's name and a two-way toggle that switches the area below between a
 * session timeline and a dual audiogram. When no patient is selected, it shows a placeholder
 * message instead. The private _DetailView field is the only view state. The radio buttons' click
 * handlers set it, their checked attributes read it, and GetComponent and GetParameters map it to
 * the type and parameter dictionary handed to DynamicComponent. Because ComponentBase re-renders
 * after an event handler, a click is enough to swap the rendered child. The parent drives
 * everything else through SelectedPatient and IsExportCheckboxChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.PatientManager.Models;
namespace DRANOZA.Web.PatientManager.Views.Components;
public class DetailsView : ComponentBase
{
    #region Private Variables

    /// <summary>
    /// Combined with an element kind and "session" or "audiogram" in A.Id. The same call produces
    /// both the radio input's id and its label's for attribute, so clicking the label toggles the
    /// input.
    /// </summary>
    private const string SourceFile = "/_/src/DRANOZA.Web.PatientManager/Views/Components/DetailsView.razor";

    /// <summary>
    /// Starts on Sessions, so a new view shows the timeline first; nothing resets it when
    /// SelectedPatient changes.
    /// </summary>
    private DetailView _DetailView = DetailView.Sessions;

    #endregion Private Variables

    #region Public Properties

    #region Parameters

    /// <summary>
    /// Forwarded only while the Sessions view is active; the audiogram receives just the patient.
    /// </summary>
    [Parameter]
    public bool IsExportCheckboxChanged { get; set; }

    /// <summary>
    /// A null value switches the whole render to the placeholder branch; a non-null value is passed
    /// to whichever child view is active.
    /// </summary>
    [Parameter]
    public IPatient SelectedPatient { get; set; }

    #endregion Parameters

    #region DependencyInjection

    [Inject] 
    public IStringLocalizer<DRANOZA.Web.Localization.Resources.FittingLanguage> Lang { get; set; }

    [Inject]
    public IWebJALLERIXProcessInvoker WebJALLERIXProcessInvoker { get; set; }

    #endregion DependencyInjection

    #endregion Public Properties

    #region Private Methods

    /// <summary>
    /// Builds the parameter set for the active view, and each key must match a parameter on the
    /// target component because DynamicComponent sets them by name. For example, Audiogram yields
    /// one entry, "Patient" mapped to SelectedPatient. Any DetailView value other than the two
    /// handled ones throws InvalidOperationException.
    /// </summary>
    private IDictionary<string, object> GetParameters()
    {
        return _DetailView switch
        {
            DetailView.Sessions => new Dictionary<string, object>
            {
                { "Patient", SelectedPatient },
                { "IsExportCheckBoxChanged", IsExportCheckboxChanged }               
            },
            DetailView.Audiogram => new Dictionary<string, object>
            {
                { "Patient", SelectedPatient }
            },
            _ => throw new InvalidOperationException()
        };
    }

    /// <summary>
    /// Maps _DetailView to the child type; it must stay in step with GetParameters so that the
    /// dictionary fits the chosen type.
    /// </summary>
    private Type GetComponent()
    {
        return _DetailView switch
        {
            DetailView.Sessions => typeof(SessionTimeline),
            DetailView.Audiogram => typeof(DualAudiogram),
            _ => throw new InvalidOperationException()
        };
    }

    /// <summary>
    /// Click handler for the sessions radio. It only sets the field, and the automatic re-render
    /// after the event swaps the child.
    /// </summary>
    private void ShowSessions()
    {
        _DetailView = DetailView.Sessions;
    }

    /// <summary>
    /// Click handler for the audiogram radio; it works the same way as ShowSessions.
    /// </summary>
    private void ShowAudiogram()
    {
        _DetailView = DetailView.Audiogram;
    }

    #endregion Private Methods

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column w-100 h-100 overflow-y-auto card-section gap-3");
        // Without a patient, none of the header, the toggle or the child view is rendered.
        if (SelectedPatient != null)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex justify-content-between p-3");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "align-content-center fw-bolder gap-1 d-flex w-60");
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "patient-name fs-3 text-truncate me-3");
            builder.AddContent(12, SelectedPatient.FirstName);
            builder.CloseElement();
            builder.AddMarkupContent(13, "                \n                ");
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "patient-name fs-3 text-truncate");
            builder.AddContent(17, SelectedPatient.LastName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n            ");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "btn-group w-40 align-items-md-center");
            builder.AddAttribute(21, "role", "group");
            builder.OpenElement(23, "input");
            builder.AddAttribute(24, "type", "radio");
            builder.AddAttribute(25, "class", "btn-check");
            // Both inputs share the name "btnradio", which makes them one radio group in which
            // only one can be selected.
            builder.AddAttribute(26, "name", "btnradio");
            builder.AddAttribute(27, "id", A.Id(Element.RadioButton, "session", SourceFile));
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowSessions));
            builder.AddAttribute(29, "autocomplete", "off");
            // The checked attribute is recomputed from _DetailView on every render, keeping the
            // radio state in step with the field.
            builder.AddAttribute(30, "checked", _DetailView == DetailView.Sessions);
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n                ");
            builder.OpenElement(33, "label");
            builder.AddAttribute(34, "class", "btn btn-both min-w-50");
            builder.AddAttribute(35, "for", A.Id(Element.RadioButton, "session", SourceFile));
            builder.AddContent(37, Lang["11318"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n                ");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "type", "radio");
            builder.AddAttribute(41, "class", "btn-check");
            builder.AddAttribute(42, "name", "btnradio");
            builder.AddAttribute(43, "id", A.Id(Element.RadioButton, "audiogram", SourceFile));
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAudiogram));
            builder.AddAttribute(45, "autocomplete", "off");
            builder.AddAttribute(46, "checked", _DetailView == DetailView.Audiogram);
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n                ");
            builder.OpenElement(49, "label");
            builder.AddAttribute(50, "class", "btn btn-both min-w-50");
            builder.AddAttribute(51, "for", A.Id(Element.RadioButton, "audiogram", SourceFile));
            builder.AddContent(53, Lang["2925"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Renders the type from GetComponent with the dictionary from GetParameters. When the
            // type changes, the old child instance is disposed and a new one is created.
            builder.OpenComponent<DynamicComponent>(54);
            builder.AddComponentParameter(55, "Type", GetComponent());
            builder.AddComponentParameter(56, "Parameters", GetParameters());
            builder.CloseComponent();
        }
        else
        {
            // Placeholder shown when SelectedPatient is null.
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "d-flex flex-column align-items-center justify-content-center h-100 gap-2");
            builder.AddMarkupContent(60, "<i class=\"gn-rectangle-group-outline-icon fs-3 text-secondary\"></i>\n            ");
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "fw-bolder");
            builder.AddContent(64, Lang["11224"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    #endregion Rendering
}
