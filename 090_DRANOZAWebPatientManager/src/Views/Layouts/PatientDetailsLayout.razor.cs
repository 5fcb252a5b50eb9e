/*
 * Hosts the patient detail pages and shares one PatientContext with every page below it through a
 * cascading value. It wraps the page body in an EditForm whose EditContext tracks the context's
 * ProfilePatient, and adds a name header, two tabs and a footer with Back and Save. Field edits
 * mark the profile dirty. Save validates, stores the patient by update or insert, stores
 * audiograms when they were changed and then clears both dirty flags. Back asks for confirmation
 * while either flag is set. A patient id request raised through the context loads that patient
 * into the existing ProfilePatient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Patients.StandAlone;
using CyveZo.XPlatform.Curves;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.PatientManager.Models;
using DRANOZA.Web.PatientManager.Views.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Web.PatientManager.Views.Layouts
{
    public class PatientDetailsLayout : LayoutComponentBase, IDisposable
    {
        /// <summary>
        /// Passed along each time a button or dialog id is built.
        /// </summary>
        private const string SourcePath = "/_/src/DRANOZA.Web.PatientManager/Views/Layouts/PatientDetailsLayout.razor";

        /// <summary>
        /// Starts true and is passed to the save dialog as IsSaving. Save sets it true at the start
        /// and false once the attempt ends, however it ends.
        /// </summary>
        private bool _IsSaving = true;
        private bool _IsSaveFailed;
        /// <summary>
        /// The three dialog fields are filled by reference captures during rendering, so Save and
        /// Back can call Show on them only after the first render.
        /// </summary>
        private UnsavedChangesConfirmationDialog _UnsavedChangesDialog;
        private ResolveProfileErrorsDialog _ResolveProfileErrorsDialog;
        private SavePatientConfirmationDialog _SaveConfirmDialog;
        /// <summary>
        /// Created with the component and cascaded to the pages. Both the pages and this layout
        /// read and write its members, such as IsAudiogramModified and GetAudiograms.
        /// </summary>
        private PatientContext _Context = new();
        /// <summary>
        /// Bound to the ProfilePatient object, not to the inner Patient. Replacing
        /// ProfilePatient.Patient after a load therefore keeps the same EditContext and its
        /// field-change handler.
        /// </summary>
        private EditContext _EditContext;

        [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; }
        [Inject] public NavigationManager NavigationManager { get; set; }
        [Inject] public IWebJALLERIXProcessInvoker WebJALLERIXProcessInvoker { get; set; }
        [Inject] public IPatientManager PatientManager { get; set; }
        [Inject] public IPatientFactory PatientFactory { get; set; }

        [Parameter] public string PatientId { get; set; }

        protected override void OnInitialized()
        {
            // Starts with a blank patient from the factory, so the form has a model before any id
            // is requested.
            _Context.ProfilePatient = new ProfilePatient(PatientFactory.CreatePatient());
            // A stored patient is loaded in response to this event rather than from the PatientId
            // parameter.
            _Context.PatientIdChanged += OnPatientIdChanged;

            _EditContext = new EditContext(_Context.ProfilePatient);
            // Every field change reported by the form's inputs marks the profile dirty, which Back
            // checks.
            _EditContext.OnFieldChanged += this.OnProfileFieldChange;
        }

        private async Task OnPatientIdChanged()
        {
            // With no requested id, the blank patient stays and nothing re-renders.
            if (_Context.RequestedPatientId != null)
            {
                // Set before the load, so a following Save updates instead of inserting.
                _Context.IsExistingPatient = true;
                _Context.ProfilePatient.Patient = await PatientManager.GetPatient(_Context.RequestedPatientId);
                // Re-renders through InvokeAsync so the header and form show the loaded names,
                // whatever context raised the event.
                await InvokeAsync(StateHasChanged);
            }
        }

        private void OnProfileFieldChange(object sender, FieldChangedEventArgs e)
        {
            // Only sets the flag. A Save that validates and completes without error clears it.
            _Context.ProfilePatient.IsDirty = true;
        }

        /// <summary>
        /// Validates first. On success it opens the confirmation dialog, writes the patient,
        /// records its id and writes audiograms only when the context says they changed. On a
        /// failed validation it opens the errors dialog instead and writes nothing.
        /// </summary>
        private async Task Save()
        {
            _IsSaving = true;
            _IsSaveFailed = false;

            bool validationSucceded = false;
            try
            {
                // Runs the validators registered on the EditContext against ProfilePatient; here
                // that is the DataAnnotationsValidator inside the form.
                validationSucceded = _EditContext.Validate();

                if (validationSucceded)
                {
                    // The dialog is opened before the writes. Its IsSaving and SaveFailed
                    // parameters from this layout change only on the re-render at the end.
                    _SaveConfirmDialog.Show();

                    if (_Context.IsExistingPatient)
                    {
                        await PatientManager.UpdatePatient(_Context.ProfilePatient.Patient);
                    }
                    else
                    {
                        // A new patient gets its id from the insert. The line after this branch copies it to
                        // RequestedPatientId so the context now points at the stored record.
                        _Context.ProfilePatient.Patient.PatientId = await PatientManager.AddNewPatient(_Context.ProfilePatient.Patient);
                        _Context.IsExistingPatient = true;
                    }

                    // For an update this reassigns the same id. For an insert it records the id
                    // just returned.
                    _Context.RequestedPatientId = _Context.ProfilePatient.Patient.PatientId;
                    if (_Context.IsAudiogramModified)
                    {
                        // GetAudiograms is a delegate on the context. When nothing has set it, or
                        // it returns null or an empty sequence, no audiogram call is made, though
                        // the flag is still cleared in the finally block.
                        IEnumerable<Audiogram> audiograms = _Context.GetAudiograms?.Invoke();
                        if (audiograms != null && audiograms.Any())
                        {
                            // When the profile has no id, "0" is passed as the patient id.
                            await PatientManager.CreateAudiograms(audiograms, _Context.ProfilePatient.PatientId ?? "0");
                        }
                    }
                }
                else
                {
                    _ResolveProfileErrorsDialog.Show();
                }

                // Reached both on success and on a failed validation; in both cases the save is no
                // longer in progress.
                _IsSaving = false;
            }
            catch
            {
                // Any exception from validation or the storage calls ends here. The dialog is told
                // the save failed, and the dirty flags stay set so Back still warns.
                _IsSaving = false;
                _IsSaveFailed = true;
            }
            finally
            {
                // Only a save that got past validation and succeeded clears both dirty flags.
                // IsExistingPatient is set only by a successful insert, so a later save of a
                // patient that was never inserted takes the insert path again.
                if (validationSucceded && !_IsSaveFailed)
                {
                    _Context.ProfilePatient.IsDirty = _Context.IsAudiogramModified = false;
                }
            }
            // Runs after the finally block, so the dialog receives the final IsSaving and
            // SaveFailed values.
            await InvokeAsync(StateHasChanged);
        }

        private async Task Back()
        {
            // Unsaved profile edits or changed audiograms open the confirmation dialog. Its
            // DiscardChanges callback leads to OnDiscardChanges.
            if (_Context.ProfilePatient.IsDirty || _Context.IsAudiogramModified)
            {
                await _UnsavedChangesDialog.Show();
            }
            else
            {
                // The two false arguments navigate inside the app without a full page load and add
                // a history entry rather than replacing the current one.
                this.NavigationManager.NavigateTo("/patients", false, false);
            }
        }

        private void OnDiscardChanges()
        {
            this.NavigationManager.NavigateTo("/patients", false, false);
        }

        private void OnViewPatientList()
        {
            this.NavigationManager.NavigateTo("/patients", false, false);
        }

        private async Task OnFitPatient()
        {
            // When no invoker is registered, the click does nothing.
            if (WebJALLERIXProcessInvoker != null)
            {
                var session = await PatientManager.GetLatestSession(_Context.ProfilePatient.PatientId, true);
                // The launch date is the newest fitting item's CreateDate. When no item gives a
                // date it falls back to the session's own CreateDate, and it is null when there is
                // no session.
                var lastFittingDate = session?.FittingItems.OrderByDescending(f => f.CreateDate).FirstOrDefault()?.CreateDate ?? session?.CreateDate;
                // A missing session or a non-numeric session id gives 0; an Id of "57" gives 57.
                var sessionId = long.TryParse(session?.Id, out long id) ? id : 0;
                // Convert.ToInt64 turns a null PatientId into 0 and throws for text that is not a
                // number.
                await WebJALLERIXProcessInvoker.StartJALLERIXProcess(new LaunchInfo(Convert.ToInt64(_Context.ProfilePatient.PatientId), lastFittingDate, this._Context.ProfilePatient.Guid, sessionId, true));
            }
        }       

        public void Dispose()
        {
            // Detaches the field-change handler added in OnInitialized.
            _EditContext.OnFieldChanged -= this.OnProfileFieldChange;
        }

        private string GetNavigationLinkCssClass(string path)
        {
            string className = "px-4 px-lg-1 px-xl-2";
            // The test is a substring match on the whole current Uri. A Uri ending in
            // "/patients/audiogram" checked against that path gives "px-4 px-lg-1 px-xl-2 caret".
            // A non-matching Uri leaves a trailing space after the padding classes.
            string isUriMatched = NavigationManager.Uri.Contains(path) ? "caret" : string.Empty;
            return $"{className} {isUriMatched}";
        }

        private bool HasPatient()
        {
            // Both names must be non-empty for the header to show the name line. Otherwise a
            // single localized heading is shown.
            return _Context.ProfilePatient != null && !string.IsNullOrEmpty(_Context.ProfilePatient.FirstName) && !string.IsNullOrEmpty(_Context.ProfilePatient.LastName);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The cascading value gives every page under this layout the same PatientContext
            // instance.
            builder.OpenComponent<CascadingValue<PatientContext>>(0);
            builder.AddComponentParameter(1, "Value", _Context);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(layoutBuilder =>
            {
                layoutBuilder.OpenElement(3, "div");
                layoutBuilder.AddAttribute(4, "class", "d-flex h-100 flex-column gap-3 justify-content-between");

                if (HasPatient())
                {
                    layoutBuilder.OpenElement(5, "div");
                    layoutBuilder.AddAttribute(6, "class", "d-flex ps-3");
                    layoutBuilder.OpenElement(7, "span");
                    layoutBuilder.AddAttribute(8, "class", "fs-4 fw-bold me-3");
                    layoutBuilder.AddContent(9, Lang["5829"].Value);
                    layoutBuilder.CloseElement();
                    layoutBuilder.AddMarkupContent(10, "\n                ");
                    layoutBuilder.OpenElement(11, "span");
                    layoutBuilder.AddAttribute(12, "class", "fs-4 fw-bold me-3 mw-100 text-truncate");
                    layoutBuilder.AddContent(13, _Context.ProfilePatient.FirstName);
                    layoutBuilder.CloseElement();
                    layoutBuilder.AddMarkupContent(14, "\n                ");
                    layoutBuilder.OpenElement(15, "span");
                    layoutBuilder.AddAttribute(16, "class", "fs-4 fw-bold mw-100 text-truncate");
                    layoutBuilder.AddContent(17, _Context.ProfilePatient.LastName);
                    layoutBuilder.CloseElement();
                    layoutBuilder.CloseElement();
                }
                else
                {
                    layoutBuilder.OpenElement(18, "div");
                    layoutBuilder.AddAttribute(19, "class", "d-flex ps-3");
                    layoutBuilder.OpenElement(20, "span");
                    layoutBuilder.AddAttribute(21, "class", "fs-4 fw-bold me-3 mt-3");
                    layoutBuilder.AddContent(22, Lang["3671"].Value);
                    layoutBuilder.CloseElement();
                    layoutBuilder.CloseElement();
                }

                layoutBuilder.OpenElement(23, "div");
                layoutBuilder.AddAttribute(24, "class", "d-flex flex-column h-80 flex-fill");

                layoutBuilder.OpenComponent<TabNavigation>(25);
                layoutBuilder.AddComponentParameter(26, "class", "py-0 justify-content-start");
                layoutBuilder.AddComponentParameter(27, "ChildContent", (RenderFragment)(tabBuilder =>
                {
                    tabBuilder.OpenComponent<NavigationLink>(28);
                    tabBuilder.AddComponentParameter(29, "Label", Lang["3244"].Value);
                    tabBuilder.AddComponentParameter(30, "Path", "/patients/profile");
                    tabBuilder.AddComponentParameter(31, "IconName", "gn-user-solid-icon");
                    // Only the profile tab is given IsActive true. Each tab gets the caret class
                    // only when the Uri contains its path.
                    tabBuilder.AddComponentParameter(32, "IsActive", true);
                    tabBuilder.AddComponentParameter(33, "class", GetNavigationLinkCssClass("/patients/profile"));
                    tabBuilder.CloseComponent();
                    tabBuilder.AddMarkupContent(34, "\n                ");
                    tabBuilder.OpenComponent<NavigationLink>(35);
                    tabBuilder.AddComponentParameter(36, "Label", Lang["2148"].Value);
                    tabBuilder.AddComponentParameter(37, "Path", "/patients/audiogram");
                    tabBuilder.AddComponentParameter(38, "IconName", "gn-presentation-chart-line-solid-icon");
                    tabBuilder.AddComponentParameter(39, "class", GetNavigationLinkCssClass("/patients/audiogram"));
                    tabBuilder.CloseComponent();
                }));
                layoutBuilder.CloseComponent();
                layoutBuilder.AddMarkupContent(40, "\n            ");

                layoutBuilder.OpenElement(41, "div");
                layoutBuilder.AddAttribute(42, "class", "d-flex flex-fill overflow-y-auto bg-body rounded-3 p-3");
                layoutBuilder.OpenComponent<EditForm>(43);
                layoutBuilder.AddComponentParameter(44, "class", "w-100 d-flex");
                // Passing an EditContext instead of a Model makes the form, the validator and the
                // page body share the context that Save validates and that marks the profile
                // dirty.
                layoutBuilder.AddComponentParameter(45, "EditContext", _EditContext);
                layoutBuilder.AddComponentParameter(46, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    formBuilder.OpenComponent<DataAnnotationsValidator>(47);
                    formBuilder.CloseComponent();
                    formBuilder.AddMarkupContent(48, "\n                    ");
                    // The routed page is rendered inside the form, so its inputs report field
                    // changes to this layout's EditContext.
                    formBuilder.AddContent(49, Body);
                }));
                layoutBuilder.CloseComponent();
                layoutBuilder.CloseElement();
                layoutBuilder.CloseElement();
                layoutBuilder.AddMarkupContent(50, "\n       \n        ");

                layoutBuilder.OpenElement(51, "footer");
                layoutBuilder.AddAttribute(52, "class", "justify-content-between");

                layoutBuilder.OpenElement(53, "button");
                layoutBuilder.AddAttribute(54, "type", "button");
                layoutBuilder.AddAttribute(55, "role", "button");
                layoutBuilder.AddAttribute(56, "class", "btn btn-tertiary-light min-w-7 d-flex justify-content-center align-items-center gap-2");
                layoutBuilder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                layoutBuilder.AddAttribute(58, "id", A.Id(Element.Button, "back", SourcePath));
                layoutBuilder.AddMarkupContent(59, "<i class=\"gn-chevron-left-outline-icon\"></i>\n                ");
                layoutBuilder.OpenElement(60, "span");
                layoutBuilder.AddContent(61, Lang["7617"].Value);
                layoutBuilder.CloseElement();
                layoutBuilder.CloseElement();
                layoutBuilder.AddMarkupContent(62, "\n            ");

                layoutBuilder.OpenElement(63, "button");
                layoutBuilder.AddAttribute(64, "type", "button");
                layoutBuilder.AddAttribute(65, "role", "button");
                layoutBuilder.AddAttribute(66, "class", "btn btn-secondary-dark min-w-7");
                layoutBuilder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                layoutBuilder.AddAttribute(68, "id", A.Id(Element.Button, "save", SourcePath));
                layoutBuilder.AddContent(69, Lang["2184"].Value);
                layoutBuilder.CloseElement();
                layoutBuilder.CloseElement();
                layoutBuilder.AddMarkupContent(70, "\n        ");

                layoutBuilder.OpenComponent<SavePatientConfirmationDialog>(71);
                layoutBuilder.AddComponentParameter(72, "Id", A.Id(Element.Dialog, "standalone-save-confirmation", SourcePath));
                // Re-sent on every render, so the dialog sees changes to the saving flags only
                // after Save re-renders the layout.
                layoutBuilder.AddComponentParameter(73, "IsSaving", _IsSaving);
                layoutBuilder.AddComponentParameter(74, "SaveFailed", _IsSaveFailed);
                layoutBuilder.AddComponentParameter(75, "PatientListClicked", EventCallback.Factory.Create(this, OnViewPatientList));
                layoutBuilder.AddComponentParameter(76, "FitPatientClicked", EventCallback.Factory.Create(this, OnFitPatient));
                // Reference captures run on each render and keep the dialog fields pointing at the
                // live instances.
                layoutBuilder.AddComponentReferenceCapture(77, dialog => _SaveConfirmDialog = (SavePatientConfirmationDialog)dialog);
                layoutBuilder.CloseComponent();
                layoutBuilder.AddMarkupContent(78, "\n\n         ");

                layoutBuilder.OpenComponent<UnsavedChangesConfirmationDialog>(79);
                layoutBuilder.AddComponentParameter(80, "Id", A.Id(Element.Dialog, "standalone-unsaved-confirmation", SourcePath));
                layoutBuilder.AddComponentParameter(81, "DiscardChanges", EventCallback.Factory.Create(this, OnDiscardChanges));
                layoutBuilder.AddComponentReferenceCapture(82, dialog => _UnsavedChangesDialog = (UnsavedChangesConfirmationDialog)dialog);
                layoutBuilder.CloseComponent();
                layoutBuilder.AddMarkupContent(83, "\n\n      ");

                layoutBuilder.OpenComponent<ResolveProfileErrorsDialog>(84);
                layoutBuilder.AddComponentParameter(85, "Id", A.Id(Element.Dialog, "standalone-resolve-profile-errors", SourcePath));
                layoutBuilder.AddComponentReferenceCapture(86, dialog => _ResolveProfileErrorsDialog = (ResolveProfileErrorsDialog)dialog);
                layoutBuilder.CloseComponent();

                layoutBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
