/*
 * Renders one row of a patient list: an export checkbox, a thumbnail (the stored picture, or the
 * first letter of the last name), the last name, the first name and the last visit date. When the
 * list is not exporting, the row also has an edit link, a delete button and a fit button. The
 * checkbox, delete and fit handlers pass the row's patient, or the new checked state, to the
 * callbacks the parent supplies. Row colour alternates by Index, and the last row gets rounded
 * bottom corners. Nothing is rendered while Patient is null.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.PatientManager.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.PatientManager.Views.Components;

public class PatientListItem : BaseWebComponent
{
    #region Parameters

    [Parameter] public string? Id { get; set; }

    [Parameter] public WebPatient? Patient { get; set; } = null;

    [Parameter] public bool IsExporting { get; set; } = false;

    [Parameter] public EventCallback<WebPatient> Selected { get; set; }

    [Parameter] public EventCallback<WebPatient> FitPatientClicked { get; set; }

    [Parameter] public EventCallback SearchPatientClosed { get; set; }

    [Parameter] public EventCallback<WebPatient> DeleteClicked { get; set; }

    [Parameter] public EventCallback<bool> ExportPatientChecked { get; set; }

    [Parameter] public int Index { get; set; }

    [Parameter] public bool IsLast { get; set; } = false;

    #endregion

    #region Injects

    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

    #endregion

    /// <summary>
    /// Added as a valueless attribute to every element this component builds. The literal markup
    /// strings below contain the same attribute, so both places must change together.
    /// </summary>
    private const string Scope = "b-nms9ccrbps";

    /// <summary>
    /// Returns the first character as a one-letter string. For example, a last name of "Xyz" gives
    /// "X", and a null or empty name gives "", which leaves the circle blank.
    /// </summary>
    private string PatientLastNameInitial(IPatient patient)
    {
        if (string.IsNullOrEmpty(patient.LastName))
        {
            return string.Empty;
        }

        return $"{patient.LastName[0]}";
    }

    /// <summary>
    /// Builds a data URI that always labels the bytes as PNG. For example, bytes {1, 2, 3} give
    /// "data:image/png;base64,AQID".
    /// </summary>
    private string PatientImage(byte[]? picture)
    {
        if (picture == null)
        {
            return string.Empty;
        }

        return "data:image/png;base64," + Convert.ToBase64String(picture);
    }

    /// <summary>
    /// The patient's IsSelected flag is updated before the callback runs, so the parent sees the
    /// new state when it handles the event.
    /// </summary>
    private Task OnExportPatientChecked(bool isChecked)
    {
        if (Patient != null)
        {
            Patient.IsSelected = isChecked;
        }

        return ExportPatientChecked.InvokeAsync(isChecked);
    }

    private Task Clicked()
    {
        return Selected.InvokeAsync(Patient);
    }

    private Task OnFitPatient()
    {
        return FitPatientClicked.InvokeAsync(Patient);
    }

    private Task OnDeletePatient()
    {
        return DeleteClicked.InvokeAsync(Patient);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Patient == null)
        {
            return;
        }

        // Both ids include PatientId, so each row's buttons have distinct ids for the Tooltip
        // "For" targets. If two rows shared a PatientId, their tooltips would clash.
        var editId = A.Id(Element.Button, "edit-" + Patient.PatientId);
        var deleteId = A.Id(Element.Button, "delete-" + Patient.PatientId);

        builder.OpenElement(0, "div");
        // Even Index values get bg-white and odd ones get bg-100. For example, rows 0, 1 and 2
        // give white, 100, white. The base class's CssClass is appended last.
        builder.AddAttribute(1, "class", "d-flex flex-column list-item py-1 " + (Index % 2 == 0 ? "bg-white" : "bg-100") + " hover-bg-300 " + (IsLast ? "rounded-bottom" : "") + " " + CssClass);
        // Extra attributes from the base class are spread onto the root element.
        builder.AddMultipleAttributes(2, Attributes);
        builder.AddAttribute(3, Scope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex");
        builder.AddAttribute(6, "Id", Id);
        builder.AddAttribute(7, Scope);

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "w-60 d-flex align-items-center gap-2 ms-2");
        builder.AddAttribute(10, Scope);

        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "checkbox");
        // Click and change events on the checkbox do not bubble up to the enclosing elements.
        builder.AddEventStopPropagationAttribute(13, "onclick", true);
        builder.AddEventStopPropagationAttribute(14, "onchange", true);
        // When not exporting, the checkbox is only hidden with d-none. It stays in the DOM.
        builder.AddAttribute(15, "class", "form-check-input mx-2 " + (IsExporting ? "d-block" : "d-none"));
        builder.AddAttribute(16, "checked", BindConverter.FormatValue(Patient.IsSelected));
        // A two-way binding: the current IsSelected value is formatted into "checked", and the
        // change event is converted to a bool and passed to OnExportPatientChecked.
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, OnExportPatientChecked, Patient.IsSelected));
        // Tells the renderer that the change event updates "checked", so the browser and render
        // tree stay in agreement.
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(18, Scope);
        builder.CloseElement();

        // Choosing between initials and image depends only on whether Picture is null. An empty
        // byte array still takes the image branch and gives a source with no data.
        if (Patient.Picture == null)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "align-items-center bg-300 d-flex justify-content-center rounded-circle initials-thumbnail");
            builder.AddAttribute(21, Scope);
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "fw-bold text-black-50");
            builder.AddAttribute(24, Scope);
            builder.AddContent(25, PatientLastNameInitial(Patient));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "align-items-center justify-content-center");
            builder.AddAttribute(28, Scope);
            builder.OpenElement(29, "img");
            builder.AddAttribute(30, "src", PatientImage(Patient.Picture));
            builder.AddAttribute(31, "class", "object-fit-cover rounded-circle initials-thumbnail");
            builder.AddAttribute(32, Scope);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(33, "span");
        builder.AddAttribute(34, "class", "text-truncate patient-name fw-bolder ps-1");
        builder.AddAttribute(35, Scope);
        builder.AddContent(36, Patient.LastName);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(37, "\n            ");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "w-60 d-flex align-items-center ps-3");
        builder.AddAttribute(40, Scope);
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "text-truncate patient-name fw-bolder");
        builder.AddAttribute(43, Scope);
        builder.AddContent(44, Patient.FirstName);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(45, "\n            ");

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "d-flex w-60 align-items-center justify-content-between gap-1 ps-3");
        builder.AddAttribute(48, Scope);
        builder.OpenElement(49, "span");
        builder.AddAttribute(50, Scope);
        // Formatted with the current culture's short date pattern.
        builder.AddContent(51, Patient.LastVisitDate.ToShortDateString());
        builder.CloseElement();

        // In export mode the hover actions and the fit button are left out, so only selection is
        // possible.
        if (!IsExporting)
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "d-flex align-items-center show-on-hover ms-auto");
            builder.AddAttribute(54, Scope);

            builder.OpenElement(55, "a");
            builder.AddAttribute(56, "class", "btn btn-quaternary action");
            builder.AddAttribute(57, "id", editId);
            // The edit action is a plain link to the patient's profile route. It raises no
            // callback.
            builder.AddAttribute(58, "href", "/patients/" + Patient.PatientId + "/profile");
            builder.AddEventStopPropagationAttribute(59, "onclick", true);
            builder.AddAttribute(60, Scope);
            builder.AddMarkupContent(61, "<i class=\"gn-pencil-square-solid-icon\" b-nms9ccrbps></i>\n                            ");
            builder.OpenComponent<Tooltip>(62);
            builder.AddComponentParameter(63, "For", editId);
            builder.AddComponentParameter(64, "Title", Lang["5829"].Value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(65, "\n                        ");

            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "btn btn-quaternary action");
            builder.AddAttribute(68, "id", deleteId);
            // Stops the click from bubbling, in addition to running the delete callback below.
            builder.AddEventStopPropagationAttribute(69, "onclick", true);
            builder.AddAttribute(70, "type", "button");
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeletePatient));
            builder.AddAttribute(72, Scope);
            builder.AddMarkupContent(73, "<i class=\"gn-trash-outline-icon\" b-nms9ccrbps></i>\n                            ");
            builder.OpenComponent<Tooltip>(74);
            builder.AddComponentParameter(75, "For", deleteId);
            builder.AddComponentParameter(76, "Title", Lang["3000"].Value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(77, "\n                    ");

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "class", "btn btn-sm btn-tertiary-dark show-on-hover me-3 w-20");
            // This fit button raises FitPatientClicked.
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnFitPatient));
            builder.AddAttribute(81, Scope);
            builder.AddContent(82, Lang["2942"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
