/*
 * Runs a database migration inside a modal and shows its progress and outcome. Show starts
 * ExecuteMigration without awaiting it and then opens the shared Dialog, so the migration proceeds
 * while the dialog appears. ExecuteMigration owns the shared state (_IsMigrating, _Message and
 * IsMigratingSuccessful). The Get*Class helpers read this state on every render to switch between
 * spinner, success icon and failure icon and to restyle the close button. CloseDisabled is handed
 * both to Dialog as CloseDisabledAction and to the button's disabled attribute. Once the outcome
 * has been rendered, the matching success or failure delegate is awaited.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using DRANOZA.Web.Automation;
using DRANOZA.Web.CommonComponents;
using DRANOZA.Web.Interfaces;

namespace DRANOZA.Web.PatientManager.Views.Components;

public class DatabaseMigrationDialog : ComponentBase
{
    #region Constructor

    public DatabaseMigrationDialog()
    {

    }

    #endregion Constructor

    #region Private Variables
    private const string SourceFile = "/_/src/DRANOZA.Web.PatientManager/Views/Components/DatabaseMigrationDialog.razor";

    private Dialog _Dialog;

    /// <summary>
    /// True from the start of ExecuteMigration until MigrateDataAsync returns; it drives spinner
    /// visibility, the icon choice and CloseDisabled.
    /// </summary>
    private bool _IsMigrating;

    #region UI Bindings

    /// <summary>
    /// Text shown beside the spinner or icon. It is set to the in-progress text at the start and
    /// replaced only on failure, so on success it keeps the text set at the start.
    /// </summary>
    private string _Message;

    #endregion UI Bindings

    #endregion Private Variables

    #region Public Members

    #region Parameters

    [Parameter, EditorRequired] public string Id { get; set; }

    #endregion Parameters

    #region Dependency Injection

    [Inject]
    public IStringLocalizer<DRANOZA.Web.Localization.Resources.FittingLanguage> Lang { get; set; }

    [Inject]
    public IDatabaseMigrationHandler DatabaseMigrationHandler { get; set; }

    #endregion Dependency Injection

    /// <summary>
    /// Holds the result of the last MigrateDataAsync call and is false until a migration succeeds.
    /// </summary>
    public bool IsMigratingSuccessful { get; private set; }

    /// <summary>
    /// Optional; awaited only after a successful outcome has been rendered, and a null value is
    /// replaced by a completed task.
    /// </summary>
    public Func<Task> MigrationSuccessfulAction { get; set; }

    public Func<Task> MigrationFailureAction { get; set; }

    /// <summary>
    /// Starts the migration without awaiting it. The returned task is the dialog's Show task, so
    /// awaiting Show does not wait for the migration to finish. Requires a prior render so that
    /// _Dialog is set.
    /// </summary>
    public Task Show()
    {
        ExecuteMigration();
        return _Dialog.Show();
    }

    #endregion Public Members

    #region Private Methods

    private bool CloseDisabled()
    {
        //If dialog is visible and migration is in progress return true.
        //If dialog is visible and migration is done return false
        //If dialog is visible and migration failed return false.                
        return _IsMigrating;
    }

    private Task Close()
    {
        return _Dialog.Close();
    }

    /// <summary>
    /// While migrating, "d-none" hides the icon. Once finished, the method returns the check icon
    /// if IsMigratingSuccessful is true and the x icon otherwise.
    /// </summary>
    private string GetIconClass()
    {
        if (!_IsMigrating)
        {
            if (!IsMigratingSuccessful)
            {
                return "gn-x-circle-outline-icon text-danger";
            }
            return "gn-check-circle-outline-icon text-success";
        }

        return "d-none";
    }

    /// <summary>
    /// Only a finished, failed migration gets "btn-negative"; the running and succeeded cases both
    /// use "btn-secondary-dark".
    /// </summary>
    private string GetButtonClass()
    {
        if (!_IsMigrating)
        {
            if (!IsMigratingSuccessful)
            {
                return "btn-negative";
            }
            return "btn-secondary-dark";
        }

        return "btn-secondary-dark";
    }

    /// <summary>
    /// Returns "d-none" when idle and an empty string while running; BuildRenderTree prefixes this
    /// to the spinner's own classes.
    /// </summary>
    private string GetProgessClass()
    {
        if (!_IsMigrating)
        {
            return "d-none";
        }
        return string.Empty;
    }

    /// <summary>
    /// Order: mark running and render, await the handler, set the failure message if needed, mark
    /// finished and render, then run the matching delegate. InvokeAsync(StateHasChanged) is used
    /// because Blazor does not re-render on its own for state changes made outside an event handler
    /// or lifecycle method, and it dispatches onto the renderer's context.
    /// </summary>
    private async Task ExecuteMigration()
    {
        //Start progress, disable buttons and reset all other states;
        _IsMigrating = true;
        _Message = Lang["11031"].Value;

        await InvokeAsync(StateHasChanged);

        IsMigratingSuccessful = await DatabaseMigrationHandler.MigrateDataAsync();

        if (!IsMigratingSuccessful)
        {
            _Message = Lang["10101"].Value;
        }

        _IsMigrating = false;

        await InvokeAsync(StateHasChanged);

        // Runs after the final render, so the delegate starts with the dialog already showing the
        // outcome; a null delegate falls back to Task.CompletedTask.
        if (IsMigratingSuccessful) { await (MigrationSuccessfulAction?.Invoke() ?? Task.CompletedTask); }
        else { await (MigrationFailureAction?.Invoke() ?? Task.CompletedTask); }
    }

    #endregion Private Methods

    #region Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Id", Id);
        // Passed as a delegate rather than a value, so Dialog can query the current _IsMigrating
        // whenever it needs to.
        builder.AddComponentParameter(2, "CloseDisabledAction", new Func<bool>(CloseDisabled));
        builder.AddAttribute(3, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(4, "span");
            header.AddContent(5, Lang["11033"].Value);
            header.CloseElement();
        }));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(7, "div");
            content.AddAttribute(8, "class", "modal-body d-flex align-items-center gap-3");
            content.OpenElement(9, "div");
            // Concatenation yields "d-none spinner-border text-blue-400" when idle, which hides
            // the spinner, or " spinner-border text-blue-400" while running.
            content.AddAttribute(10, "class", GetProgessClass() + " spinner-border text-blue-400");
            content.AddAttribute(11, "role", "status");
            content.AddMarkupContent(12, "<span class=\"visually-hidden\">Loading...</span>");
            content.CloseElement();
            content.AddMarkupContent(13, "\n            ");
            content.OpenElement(14, "i");
            content.AddAttribute(15, "class", GetIconClass() + " fs-3");
            content.CloseElement();
            content.AddMarkupContent(16, "\n            ");
            content.OpenElement(17, "span");
            content.AddContent(18, _Message);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.AddAttribute(19, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(20, "button");
            footer.AddAttribute(21, "class", "btn " + GetButtonClass());
            // The private Close is reachable only through this button, which is disabled while
            // _IsMigrating is true.
            footer.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Close)));
            footer.AddAttribute(23, "disabled", CloseDisabled());
            footer.AddAttribute(24, "data-bs-dismiss", "modal");
            footer.AddAttribute(25, "data-bs-target", "#" + Id);
            footer.AddAttribute(26, "Id", A.Id(Element.Button, "close", SourceFile));
            footer.AddContent(27, Lang["3608"].Value);
            footer.CloseElement();
        }));
        builder.AddComponentReferenceCapture(28, dialog => _Dialog = (Dialog)dialog);
        builder.CloseComponent();
    }

    #endregion Rendering
}
