/*
 * Renders a patient list page that pages patients from IPatientManager into a virtualized list in
 * a chosen sort order, and lets the user delete, import, export, search and start a fitting
 * process for a patient. On first render it either shows a database migration dialog, whose
 * success and failure callbacks set _IsInitialized and refresh the list, or sets _IsInitialized
 * directly. LoadPatients returns empty results until that flag is set. Selection state is shared
 * between the items in _CurrentVirtualizeItems, the search result in _SelectedSearchPatient and
 * the select-all flag, and the export handlers keep these three in step. BuildRenderTree builds
 * the markup by hand and captures references to child components that the handlers call later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.StandAlone;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Localization.Resources;
using DRANOZA.Web.PatientManager.Models;
using DRANOZA.Web.PatientManager.Views.Components;
using DRANOZA.Web.Automation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
// ReSharper disable StringLiteralTypo
namespace DRANOZA.Web.PatientManager.Views.Pages;

/// <summary>
/// Served at the site root and at /patients with an optional boolean segment bound to Fswlaunched,
/// so /patients/true sets it to true and /patients leaves it false.
/// </summary>
[Route("/")]
[Route("/patients/{Fswlaunched:bool?}")]
public class PatientList : ComponentBase, IAsyncDisposable
{
    #region JS Interop
    /// <summary>
    /// Name of the function exported by the page's JS module; Export calls it with a file name and
    /// a stream reference.
    /// </summary>
    private const string DownloadFile = "downloadFile";
    #endregion
    #region Dependancy Injection Data
    [Inject] public IStringLocalizer<FittingLanguage> Lang { get; set; } = null!;
    [Inject] public IPatientManager PatientManager { get; set; } = null!;
    [Inject] public IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] public NavigationManager NavigationManager { get; set; } = null!;
    [Inject] public IWebJALLERIXProcessInvoker WebJALLERIXProcessInvoker { get; set; } = null!;
    [Inject] public IDatabaseMigrationHandler DatabaseMigrationHandler { get; set; } = null!;
    [Inject] public ICriticalOperationsHandler CriticalOperationsHandler { get; set; } = null!;
    #endregion

    #region Parameters
    /// <summary>
    /// When true, the root div gets the busy class on every render, whatever the import, export or
    /// migration state.
    /// </summary>
    [Parameter] public bool Fswlaunched { get; set; } = false;
    #endregion

    #region Virtualization Variables
    /// <summary>
    /// Item count reported to Virtualize. Delete lowers it by one and import raises it by the
    /// imported count instead of recounting. A successful migration recounts it.
    /// </summary>
    private int _TotalPatients;
    #endregion

    #region Locals
    /// <summary>
    /// Export selection mode: the toolbar shows the confirm and cancel buttons and the export
    /// checkboxes become visible.
    /// </summary>
    private bool _IsExporting;
    /// <summary>
    /// True only while Export runs; it makes LoadPatients fetch every patient and shows the busy
    /// overlay.
    /// </summary>
    private bool _IsActuallyExporting;
    private bool _IsImporting;
    /// <summary>
    /// Header checkbox state; LoadPatients gives it as the initial IsSelected to every WebPatient
    /// it newly creates.
    /// </summary>
    private bool _SelectAllForExport;
    /// <summary>
    /// Passed to every GetPatients call and toggled by the three sort handlers.
    /// </summary>
    private PatientsSortOrder _SortOrder = PatientsSortOrder.LastVisitDescending;
    private bool _IsSortingByLastName;
    private bool _IsSortingByFirstName;
    /// <summary>
    /// Starts true so that it matches the default LastVisitDescending order.
    /// </summary>
    private bool _IsSortingByLastVisit = true;
    /// <summary>
    /// Passed to DetailsView; set by a per-item export check and cleared by Export and
    /// CancelExport.
    /// </summary>
    private bool _IsExportCheckboxChanged;
    /// <summary>
    /// Gates LoadPatients: until it is true, every request gets an empty item list.
    /// </summary>
    private bool _IsInitialized;
    private bool _ShouldMigrate;
    private bool _IsMigrating;
    /// <summary>
    /// Drives DetailsView and enables the fit button.
    /// </summary>
    private IPatient? _SelectedPatient;
    /// <summary>
    /// When non-null, the list area shows only this patient in place of the virtualized list.
    /// </summary>
    private WebPatient? _SelectedSearchPatient;
    #endregion

    #region UI Variables
    private Virtualize<WebPatient>? _PatientsVirtualize;
    /// <summary>
    /// Last result handed to Virtualize; the selection and export handlers read and change the
    /// IsSelected flags of its items. Before the first load it is the default value, so Items is
    /// null, which is why most readers use ?.
    /// </summary>
    private ItemsProviderResult<WebPatient> _CurrentVirtualizeItems;
    #endregion

    #region JS Paths
    private IJSObjectReference? _PatientListJs;
    /// <summary>
    /// Built from the assembly name so that the module is loaded from this assembly's static
    /// content path.
    /// </summary>
    private string _PatientListJsFile = $"./_content/{typeof(PatientList).Assembly.GetName().Name}/Views/Pages/{nameof(PatientList)}.razor.js";
    #endregion

    #region Components
    private PatientSearch? _PatientSearch;
    private DeletePatientConfirmationDialog? _DeletePatientConfirmDialog;
    private DatabaseMigrationDialog? _DatabaseMigrationDialog;
    #endregion
    #region Patient Deletion Confirmation

    /// <summary>
    /// Patient waiting for delete confirmation; passed to the dialog and consumed by
    /// OnDeletePatientConfirmed.
    /// </summary>
    private IPatient? _SelectedPatientForDelete;

    #endregion
    /// <summary>
    /// Runs before the first render, so both the render and OnAfterRenderAsync see _ShouldMigrate.
    /// When migration is pending, the count stays at zero here and is taken in the migration
    /// success callback instead.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Check if migration should be started, otherwise the total patients will not be refreshed later as migration is not started yet.
        _ShouldMigrate = await DatabaseMigrationHandler.ShouldMigrateAsync(); 

        if (!_ShouldMigrate)
            _TotalPatients = (int)await PatientManager.CountPatients();
    }


    /// <summary>
    /// Work happens only on the first render, because the migration dialog and Virtualize
    /// references are captured during rendering and are null before it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (JSRuntime != null)
                _PatientListJs = await JSRuntime.InvokeAsync<IJSObjectReference>("import", _PatientListJsFile);

            // _IsMigrating is set and rendered before the dialog is shown, so the busy class is on
            // while the dialog runs.
            if (_ShouldMigrate)
            {
                _IsMigrating = true;
                await InvokeAsync(StateHasChanged);

                // Start migration with success and failure actions.
                _DatabaseMigrationDialog!.MigrationSuccessfulAction = async () =>
                {
                    // Recount after migration; Virtualize needs this total before the refresh
                    // below asks for items.
                    _TotalPatients = (int)await PatientManager.CountPatients();
                    _IsInitialized = true; // Needed after migration to initialize virtual list with patients.
                    if (_PatientsVirtualize != null)
                        await InvokeAsync(_PatientsVirtualize.RefreshDataAsync);

                    _IsMigrating = false;
                    await InvokeAsync(StateHasChanged);
                };

                // On failure the list is still enabled and the busy state is dropped; the check
                // after Show then requests shutdown.
                _DatabaseMigrationDialog!.MigrationFailureAction = async () =>
                {
                    _IsMigrating = false;
                    _IsInitialized = true; // Needed after migration to initialize virtual list with patients.
                    await InvokeAsync(StateHasChanged);
                };
                
                await _DatabaseMigrationDialog!.Show();
            }
            else
            {
                // Any LoadPatients call made before this point returned an empty list, so the
                // refresh below fetches the first real page.
                _IsInitialized = true;

                // NB: Check for null to solve stoup59
                if (_PatientsVirtualize != null)
                    await InvokeAsync(_PatientsVirtualize.RefreshDataAsync);
                
                await InvokeAsync(StateHasChanged);
            }

            if (_ShouldMigrate && !_DatabaseMigrationDialog!.IsMigratingSuccessful) // If database migration failed, shut down the application.
                CriticalOperationsHandler.RequestStandAloneShutDown();
        }
    }

    /// <summary>
    /// Only records the patient and opens the dialog; the deletion happens in
    /// OnDeletePatientConfirmed when the dialog raises DeletePatientClicked.
    /// </summary>
    private async Task OnDeletePatient(WebPatient patient)
    {
        _SelectedPatientForDelete = patient;
        await _DeletePatientConfirmDialog!.Show();

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Deletes by id, lowers the total before refreshing so that Virtualize sees the new count, and
    /// then clears the selection and search state that could still point at the deleted patient.
    /// Does nothing when no patient is pending.
    /// </summary>
    private async Task OnDeletePatientConfirmed()
    {
        if (_SelectedPatientForDelete != null)
        {
            await PatientManager.DeletePatient(_SelectedPatientForDelete.PatientId);

            _TotalPatients--;

            await InvokeAsync(_PatientsVirtualize!.RefreshDataAsync);

            // Compared by PatientId because _SelectedPatient can be a different instance for the
            // same patient.
            if (_SelectedPatientForDelete.PatientId == _SelectedPatient?.PatientId)
                _SelectedPatient = null;

            // Clearing the search patient also switches the list area back from single-item mode
            // to the virtualized list.
            _SelectedSearchPatient = null;
            await _PatientSearch!.ClearSearch();

            await InvokeAsync(StateHasChanged);
            // Cleared last so that a later confirm with no new delete request does nothing.
            _SelectedPatientForDelete = null;
        }
    }

    /// <summary>
    /// Maps a column key to an icon class. The active column shows up for ascending and down for
    /// descending, and inactive columns show up-down. For example, with LastVisitDescending,
    /// "sort-by-lastvisit" gives the down icon and "sort-by-lastname" gives up-down. An unknown key
    /// also gives up-down.
    /// </summary>
    private string GetSortOrderIcon(string sortBy)
    {
        return sortBy switch
        {
            "sort-by-lastname" => _IsSortingByLastName
                ? _SortOrder == PatientsSortOrder.LastNameAscending ? "gn-chevron-up-solid-icon" : "gn-chevron-down-solid-icon"
                : "gn-chevron-up-down-solid-icon",
            "sort-by-firstname" => _IsSortingByFirstName
                ? _SortOrder == PatientsSortOrder.FirstNameAscending ? "gn-chevron-up-solid-icon" : "gn-chevron-down-solid-icon"
                : "gn-chevron-up-down-solid-icon",
            "sort-by-lastvisit" => _IsSortingByLastVisit
                ? _SortOrder == PatientsSortOrder.LastVisitAscending ? "gn-chevron-up-solid-icon" : "gn-chevron-down-solid-icon"
                : "gn-chevron-up-down-solid-icon",
            _ => "gn-chevron-up-down-solid-icon"
        };
    }

    /// <summary>
    /// Only changes the details and fit target; nothing is reloaded.
    /// </summary>
    private void OnPatientSelected(WebPatient webPatient)
    {
        _SelectedPatient = webPatient;
    }

    /// <summary>
    /// Reads the uploaded file with no size cap (long.MaxValue) and hands the stream to
    /// ImportPatients. The stream is disposed before the list is refreshed.
    /// </summary>
    public async Task Import(InputFileChangeEventArgs args)
    {
        _IsImporting = true;

        var importedPatients = 0;

        await using (var stream = args.File.OpenReadStream(long.MaxValue))
            importedPatients = await PatientManager.ImportPatients(stream);

        // Zero imported patients leaves the total and the list untouched.
        if (importedPatients > 0)
        {
            _TotalPatients += importedPatients;
            await InvokeAsync(_PatientsVirtualize!.RefreshDataAsync);
        }

        _IsImporting = false;
    }

    /// <summary>
    /// Leaves selection mode and sets _IsActuallyExporting so that the refresh below makes
    /// LoadPatients load every patient while keeping the current items first. Selected instances
    /// therefore survive with their flags, and selections on not-yet-loaded pages come from
    /// _SelectAllForExport.
    /// </summary>
    private async Task Export()
    {
        _IsExporting = false;
        _IsActuallyExporting = true;
        _IsExportCheckboxChanged = false;

        await _PatientsVirtualize!.RefreshDataAsync();

        // Deferred query over the item list captured here; it is enumerated once for the export
        // ids and again when the flags are cleared afterwards.
        var selectedPatients = _CurrentVirtualizeItems.Items.Where(x => x.IsSelected);

        // Builds the XML export stream off the render thread and streams it to the JS downloadFile
        // function as ExportedPatients.xml. If the module was never imported, a completed task is
        // awaited and nothing is downloaded.
        await Task.Run(async () =>
        {
            await using var stream = await PatientManager.ExportPatients(selectedPatients.Select(x => x.PatientId));
            using var streamRef = new DotNetStreamReference(stream);
            await (_PatientListJs?.InvokeVoidAsync(DownloadFile, "ExportedPatients.xml", streamRef) ?? ValueTask.CompletedTask);
        });

        selectedPatients.ToList().ForEach(x => x.IsSelected = false);
        // With _IsActuallyExporting false again, later LoadPatients calls go back to paging by
        // request.
        _IsActuallyExporting = _SelectAllForExport = false;
    }

    /// <summary>
    /// True when at least one current item is selected; false while Items is null.
    /// </summary>
    private bool CanExport()
    {
        return _CurrentVirtualizeItems.Items?.Where(x => x.IsSelected).Any() == true;
    }

    private bool CanFit()
    {
        return _SelectedPatient != null;
    }

    /// <summary>
    /// Picks the newest session that has fitting items, and the newest item in it. The process date
    /// is that item's date, else the session date, else null. The session id is parsed as a long,
    /// and a missing or non-numeric id gives 0. For example, session A (newer, two items) and B (no
    /// items) give A.
    /// </summary>
    private async Task OnFitPatient(IPatient patient)
    {
        var sessions = await PatientManager.LoadSessions(patient.PatientId);

        var session = sessions?.Where(s => s.FittingItems != null && s.FittingItems.Any()).OrderByDescending(s => s.CreateDate).FirstOrDefault();
        var item = session?.FittingItems.OrderByDescending(f => f.CreateDate).FirstOrDefault();
        var processDate = item?.CreateDate ?? session?.CreateDate;
        var migricatorSessionId = long.TryParse(session?.Id, out var id) ? id : (long?)0;

        if (WebJALLERIXProcessInvoker != null)
            await WebJALLERIXProcessInvoker.StartJALLERIXProcess(new LaunchInfo(Convert.ToInt64(patient.PatientId), processDate, patient.Guid, migricatorSessionId));
    }
    /// <summary>
    /// Toggles between ascending and descending for this column; coming from another column always
    /// starts at ascending. For example, from LastVisitDescending a click gives LastNameAscending,
    /// and a second click gives LastNameDescending.
    /// </summary>
    private Task SortByLastName()
    {
        _SortOrder = _SortOrder == PatientsSortOrder.LastNameAscending ? PatientsSortOrder.LastNameDescending : PatientsSortOrder.LastNameAscending;
        SetSortingBy();
        return _PatientsVirtualize!.RefreshDataAsync();
    }

    private Task SortByFirstName()
    {
        _SortOrder = _SortOrder == PatientsSortOrder.FirstNameAscending ? PatientsSortOrder.FirstNameDescending : PatientsSortOrder.FirstNameAscending;
        SetSortingBy();
        return _PatientsVirtualize!.RefreshDataAsync();
    }

    /// <summary>
    /// From the default LastVisitDescending, the first click gives LastVisitAscending.
    /// </summary>
    private Task SortByLastVisit()
    {
        _SortOrder = _SortOrder == PatientsSortOrder.LastVisitAscending ? PatientsSortOrder.LastVisitDescending : PatientsSortOrder.LastVisitAscending;
        SetSortingBy();
        return _PatientsVirtualize!.RefreshDataAsync();
    }

    /// <summary>
    /// Derives the three header flags from _SortOrder, so exactly one of them is true for each
    /// value handled by the sort methods.
    /// </summary>
    private void SetSortingBy()
    {
        _IsSortingByLastName = _SortOrder is PatientsSortOrder.LastNameDescending or PatientsSortOrder.LastNameAscending;
        _IsSortingByFirstName = _SortOrder is PatientsSortOrder.FirstNameDescending or PatientsSortOrder.FirstNameAscending;
        _IsSortingByLastVisit = _SortOrder is PatientsSortOrder.LastVisitAscending or PatientsSortOrder.LastVisitDescending;
    }

    /// <summary>
    /// Unchecks every list item and wraps the found patient in a new WebPatient that becomes both
    /// the details target and the single item shown in the list area.
    /// </summary>
    private void OnSearchPatientSelected(IPatient patient)
    {
        _CurrentVirtualizeItems.Items?.ToList().ForEach(x => x.IsSelected = false);
        _SelectedPatient = _SelectedSearchPatient = new WebPatient(patient);
    }

    /// <summary>
    /// Resets search, details and all export selection, so the virtualized list returns with
    /// nothing checked.
    /// </summary>
    private void OnSearchPatientClosed()
    {
        _SelectedPatient = _SelectedSearchPatient = null;
        _CurrentVirtualizeItems.Items?.ToList().ForEach(x => x.IsSelected = false);
        _SelectAllForExport = false;
    }

    /// <summary>
    /// Called by Virtualize with StartIndex and Count. The returned total is always _TotalPatients,
    /// not the list length, so Virtualize sizes its scroll area from that field. The result is
    /// stored for the selection handlers.
    /// </summary>
    private async ValueTask<ItemsProviderResult<WebPatient>> LoadPatients(ItemsProviderRequest request)
    {
        IEnumerable<IPatient>? sessionResult = null;
        IEnumerable<IPatient>? result = null;

        if (_IsInitialized && _IsActuallyExporting)
        {
            // For export, bring all items to mimic one time initialization.
            var resultForExport = await PatientManager.GetPatients(0, int.MaxValue, _SortOrder);
            sessionResult = resultForExport;
            // Current items come first in the union, so their WebPatient instances pass through
            // the cast below unchanged and keep their IsSelected flags.
            result = _CurrentVirtualizeItems.Items?.Union(sessionResult) ?? sessionResult;
        }
        else if (_IsInitialized && !_IsActuallyExporting)
        {
            result = await PatientManager.GetPatients(request.StartIndex, request.Count, _SortOrder);
        }

        // Only plain IPatient values are wrapped; each new wrapper takes _SelectAllForExport. For
        // example, with select-all checked, scrolling to a new page gives items that are already
        // checked.
        _CurrentVirtualizeItems = new(result?.Select(x => (x as WebPatient) ?? new(x) { IsSelected = _SelectAllForExport }).ToList() ?? new List<WebPatient>(), _TotalPatients);

        return _CurrentVirtualizeItems;
    }

    /// <summary>
    /// Without a search patient, or when unchecking, sets every current item to the new value. With
    /// a search patient and checking, only the items whose PatientId matches it, and the search
    /// patient itself, are checked. For example, with search patient 7 shown, checking all marks
    /// only patient 7.
    /// </summary>
    private void OnSelectAllForExport(bool selected)
    {
        _SelectAllForExport = selected;

        if (_SelectedSearchPatient == null || !selected)
        {
            foreach (var item in _CurrentVirtualizeItems.Items)
                item.IsSelected = selected;
        }

        if (_SelectedSearchPatient is not null)
        {
            _CurrentVirtualizeItems.Items?.Where(x => x.PatientId == _SelectedSearchPatient.PatientId).ToList().ForEach(x => x.IsSelected = selected);
            _SelectedSearchPatient.IsSelected = selected;
        }
    }

    /// <summary>
    /// Marks the change for DetailsView and mirrors the check onto list items that match the search
    /// patient's id. Unchecking always clears select-all. Checking sets select-all only when every
    /// current item is selected, so checking the last of three unchecked boxes turns it on.
    /// </summary>
    private void OnExportPatientChecked(bool isChecked)
    {
        _IsExportCheckboxChanged = true;

        if (_SelectedSearchPatient is not null)
        {
            _CurrentVirtualizeItems.Items?.Where(x => x.PatientId == _SelectedSearchPatient.PatientId).ToList().ForEach(x => x.IsSelected = isChecked);
        }

        if (!isChecked)
        {
            _SelectAllForExport = false;
            return;
        }

        _SelectAllForExport = _CurrentVirtualizeItems.Items?.All(x => x.IsSelected) == true;
    }

    /// <summary>
    /// Leaves export mode and clears every selection flag, including the one on the search patient.
    /// </summary>
    private void CancelExport()
    {
        _IsExporting = _SelectAllForExport = false;
        _IsExportCheckboxChanged = false;

        foreach (var item in _CurrentVirtualizeItems.Items)
            item.IsSelected = false;

        if(_SelectedSearchPatient is not null)
            _SelectedSearchPatient.IsSelected = false;
    }

    /// <summary>
    /// Releases the JS module reference when the import happened; there is nothing else to release.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_PatientListJs is not null)
            await _PatientListJs.DisposeAsync();

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Sequence numbers are fixed per source position for Blazor's diffing, so any added element
    /// needs its own unused constant.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // && binds tighter than ||, so the last term is _ShouldMigrate && _IsMigrating.
        builder.AddAttribute(1, "class", "d-flex flex-column w-100 h-100 " + (Fswlaunched || _IsImporting || _IsActuallyExporting || _ShouldMigrate && _IsMigrating ? "busy" : string.Empty));

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex flex-row flex-grow-1 overflow-hidden");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex flex-column w-60 h-100");

        // Toolbar
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex align-items-center justify-content-start p-3 ps-3 gap-3");
        // The toolbar has two states: normal actions, or confirm and cancel while selecting
        // patients for export.
        if (!_IsExporting)
        {
            builder.OpenElement(8, "a");
            builder.AddAttribute(9, "href", "/patients/profile");
            builder.AddAttribute(10, "class", "btn btn-tertiary-dark");
            builder.AddAttribute(11, "id", A.Id(Element.Button, "import"));
            builder.AddContent(12, Lang["11342"]);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n");

            // Kept hidden; the label below targets it through the same id value, so clicking the
            // label opens the file picker and Import runs on change.
            builder.OpenComponent<InputFile>(14);
            builder.AddComponentParameter(15, "class", "visible-but-hidden");
            builder.AddComponentParameter(16, "id", A.Id(Element.Button, "export"));
            builder.AddComponentParameter(17, "accept", "text/xml");
            builder.AddComponentParameter(18, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Import));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n");

            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "for", A.Id(Element.Button, "export"));
            builder.AddAttribute(22, "role", "button");
            builder.AddAttribute(23, "class", "btn btn-quaternary");
            builder.AddContent(24, Lang["11343"]);
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n");

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "btn btn-quaternary");
            // Entering export mode only flips the flag; the checkboxes appear on the next render.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _IsExporting = true; }));
            builder.AddAttribute(29, "id", A.Id(Element.Button, "export"));
            builder.AddContent(30, Lang["11344"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "btn btn-secondary-dark min-w-7");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Export));
            // Stays disabled until at least one loaded item is checked.
            builder.AddAttribute(34, "disabled", !CanExport());
            builder.AddAttribute(35, "id", A.Id(Element.Button, "export-confirm"));
            builder.AddContent(36, Lang["11344"]);
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n");

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "class", "btn btn-secondary-light min-w-7");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelExport));
            builder.AddAttribute(41, "id", A.Id(Element.Button, "export-cancel"));
            builder.AddContent(42, Lang["2190"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n");

        // Title and search
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "d-flex card-section ms-3 px-3 h-10");
        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "align-content-center fw-bold fs-5");
        builder.AddContent(48, Lang["11317"]);
        builder.CloseElement();
        builder.AddMarkupContent(49, "\n");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "ms-auto align-content-center");
        builder.OpenComponent<PatientSearch>(52);
        // SearchCleared only drops the search patient and leaves _SelectedPatient as it is, unlike
        // OnSearchPatientClosed.
        builder.AddComponentParameter(53, "PatientSelected", EventCallback.Factory.Create<IPatient>(this, OnSearchPatientSelected));
        builder.AddComponentParameter(54, "SearchCleared", EventCallback.Factory.Create(this, () => { _SelectedSearchPatient = null; }));
        builder.AddComponentReferenceCapture(55, value => _PatientSearch = (PatientSearch)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\n");

        // Patient list
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "d-flex flex-fill min-h-0 h-100 ps-3 overflow-hidden");
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "d-flex flex-column h-100 w-100");

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "d-flex py-3 align-items-center w-100 rounded-top");

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "d-flex w-80");
        builder.OpenElement(65, "input");
        builder.AddAttribute(66, "type", "checkbox");
        // Stops the click from reaching parent handlers.
        builder.AddEventStopPropagationAttribute(67, "onclick", true);
        builder.AddAttribute(68, "class", "form-check-input " + (_IsExporting ? "d-block" : "d-none") + " ms-3");
        // Manual two-way binding: checked is formatted from the field, the binder parses the
        // change into a bool for OnSelectAllForExport, and SetUpdatesAttributeName lets the
        // renderer track the checked value.
        builder.AddAttribute(69, "checked", BindConverter.FormatValue(_SelectAllForExport));
        builder.AddAttribute(70, "onchange", EventCallback.Factory.CreateBinder(this, OnSelectAllForExport, _SelectAllForExport));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(71, "\n");
        builder.OpenElement(72, "span");
        builder.AddAttribute(73, "class", "fw-bolder text-muted ms-3 " + (_IsSortingByLastName ? "text-decoration-underline" : "text-decoration-none"));
        builder.AddContent(74, Lang["3229"]);
        builder.CloseElement();
        builder.AddMarkupContent(75, "\n");
        builder.OpenElement(76, "button");
        builder.AddAttribute(77, "class", "btn btn-tertiary-dark border-0 btn-sm");
        builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SortByLastName));
        builder.OpenElement(79, "i");
        builder.AddAttribute(80, "class", GetSortOrderIcon("sort-by-lastname"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(81, "\n");

        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "d-flex align-items-center w-80");
        builder.OpenElement(84, "span");
        builder.AddAttribute(85, "class", "fw-bolder text-muted ms-3 " + (_IsSortingByFirstName ? "text-decoration-underline" : "text-decoration-none"));
        builder.AddContent(86, Lang["3230"]);
        builder.CloseElement();
        builder.AddMarkupContent(87, "\n");
        builder.OpenElement(88, "button");
        builder.AddAttribute(89, "class", "btn btn-tertiary-dark border-0 btn-sm");
        builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SortByFirstName));
        builder.OpenElement(91, "i");
        builder.AddAttribute(92, "class", GetSortOrderIcon("sort-by-firstname"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(93, "\n");

        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "align-items-center w-80 ps-3");
        builder.OpenElement(96, "span");
        builder.AddAttribute(97, "class", "flex-fill text-muted fw-bolder " + (_IsSortingByLastVisit ? "text-decoration-underline" : "text-decoration-none"));
        builder.AddContent(98, Lang["3250"]);
        builder.CloseElement();
        builder.AddMarkupContent(99, "\n");
        builder.OpenElement(100, "button");
        builder.AddAttribute(101, "class", "btn btn-tertiary-dark border-0 btn-sm");
        builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SortByLastVisit));
        builder.OpenElement(103, "i");
        builder.AddAttribute(104, "class", GetSortOrderIcon("sort-by-lastvisit"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(105, "\n");

        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "d-flex w-100 h-100 flex-column overflow-y-auto");
        builder.AddAttribute(108, "id", A.Id(Element.List, "patient"));
        // Search mode shows one item with index 0 and IsLast true, plus a close callback that the
        // list items below don't get.
        if (_SelectedSearchPatient != null)
        {
            builder.OpenComponent<PatientListItem>(109);
            builder.AddComponentParameter(110, "class", "active");
            builder.AddComponentParameter(111, "Id", A.Id(Element.ListItem, "patient-" + _SelectedSearchPatient.PatientId));
            builder.AddComponentParameter(112, "Patient", _SelectedSearchPatient);
            builder.AddComponentParameter(113, "DeleteClicked", EventCallback.Factory.Create<WebPatient>(this, OnDeletePatient));
            builder.AddComponentParameter(114, "FitPatientClicked", EventCallback.Factory.Create<WebPatient>(this, OnFitPatient));
            builder.AddComponentParameter(115, "Selected", EventCallback.Factory.Create<WebPatient>(this, OnPatientSelected));
            builder.AddComponentParameter(116, "SearchPatientClosed", EventCallback.Factory.Create(this, OnSearchPatientClosed));
            builder.AddComponentParameter(117, "ExportPatientChecked", EventCallback.Factory.Create<bool>(this, OnExportPatientChecked));
            builder.AddComponentParameter(118, "IsExporting", _IsExporting);
            builder.AddComponentParameter(119, "Index", 0);
            builder.AddComponentParameter(120, "IsLast", true);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Virtualize<WebPatient>>(121);
            builder.AddComponentParameter(122, "ItemsProvider", new ItemsProviderDelegate<WebPatient>(LoadPatients));
            builder.AddAttribute(123, "ChildContent", (RenderFragment<WebPatient>)(patient => childBuilder =>
            {
                if (patient.PatientId != _SelectedSearchPatient?.PatientId)
                {
                    // Index is found by searching the current items for this instance, and IsLast
                    // compares it with the last position.
                    var index = _CurrentVirtualizeItems.Items.ToList().IndexOf(patient);

                    childBuilder.OpenComponent<PatientListItem>(124);
                    // Reference equality with _SelectedPatient decides the active styling.
                    childBuilder.AddComponentParameter(125, "class", patient == _SelectedPatient ? "active" : "");
                    childBuilder.AddComponentParameter(126, "Id", A.Id(Element.ListItem, "patient-" + patient.PatientId));
                    childBuilder.AddComponentParameter(127, "Patient", patient);
                    childBuilder.AddComponentParameter(128, "DeleteClicked", EventCallback.Factory.Create<WebPatient>(this, OnDeletePatient));
                    childBuilder.AddComponentParameter(129, "FitPatientClicked", EventCallback.Factory.Create<WebPatient>(this, OnFitPatient));
                    childBuilder.AddComponentParameter(130, "Selected", EventCallback.Factory.Create<WebPatient>(this, OnPatientSelected));
                    childBuilder.AddComponentParameter(131, "ExportPatientChecked", EventCallback.Factory.Create<bool>(this, OnExportPatientChecked));
                    childBuilder.AddComponentParameter(132, "IsExporting", _IsExporting);
                    childBuilder.AddComponentParameter(133, "Index", index);
                    childBuilder.AddComponentParameter(134, "IsLast", index == _CurrentVirtualizeItems.Items.Count() - 1);
                    childBuilder.CloseComponent();
                }
            }));
            // This captured reference is what the sort, import, delete, export and first-render
            // paths use to refresh.
            builder.AddComponentReferenceCapture(135, value => _PatientsVirtualize = (Virtualize<WebPatient>)value);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(136, "\n");

        // Details
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "d-flex flex-column h-100 w-40 p-3 overflow-y-auto");
        builder.OpenComponent<DetailsView>(139);
        builder.AddComponentParameter(140, "SelectedPatient", _SelectedPatient);
        builder.AddComponentParameter(141, "IsExportCheckboxChanged", _IsExportCheckboxChanged);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(142, "\n");

        // Footer
        builder.OpenElement(143, "footer");
        builder.AddAttribute(144, "class", "mt-auto");
        builder.OpenElement(145, "button");
        builder.AddAttribute(146, "class", "btn btn-secondary-dark min-w-7");
        // Disabled without a selected patient; the handler checks again before launching.
        builder.AddAttribute(147, "disabled", !CanFit());
        builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
        {
            if (_SelectedPatient != null)
                await OnFitPatient(_SelectedPatient);
        }));
        builder.AddContent(149, Lang["11309"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(150, "\n");

        builder.OpenComponent<DeletePatientConfirmationDialog>(151);
        builder.AddComponentParameter(152, "Id", A.Id(Element.Dialog, "confirm-delete-patient"));
        // The dialog shows the pending patient, and its confirm callback performs the deletion.
        builder.AddComponentParameter(153, "Patient", _SelectedPatientForDelete);
        builder.AddComponentParameter(154, "DeletePatientClicked", EventCallback.Factory.Create(this, OnDeletePatientConfirmed));
        builder.AddComponentReferenceCapture(155, value => _DeletePatientConfirmDialog = (DeletePatientConfirmationDialog)value);
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(156, "\n\n");

        // Busy overlay
        builder.OpenElement(157, "div");
        // The spinner overlay covers only import and a running export; migration shows its own
        // dialog instead.
        builder.AddAttribute(158, "class", "position-fixed top-0 start-0 w-100 h-100 align-items-center justify-content-center " + (_IsImporting || _IsActuallyExporting ? "d-flex" : "d-none"));
        builder.AddMarkupContent(159, "<span class=\"spinner-border text-secondary\" role=\"status\"></span>");
        builder.CloseElement();
        builder.AddMarkupContent(160, "\n\n");

        // Always rendered, so its reference exists by the first OnAfterRenderAsync, which attaches
        // the migration callbacks.
        builder.OpenComponent<DatabaseMigrationDialog>(161);
        builder.AddComponentParameter(162, "Id", A.Id(Element.Dialog, "database-migration"));
        builder.AddComponentReferenceCapture(163, value => _DatabaseMigrationDialog = (DatabaseMigrationDialog)value);
        builder.CloseComponent();
    }
}
