using System;
using System.Threading.Tasks;

using Prism.Events;

using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.TeleAudiology.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels;

/// <summary>
/// The ErrorViewModel class
/// </summary>
public abstract class ErrorViewModel : StartViewModel, IErrorViewModel
{
    private readonly ICyveZoLogger _Logger;
    private bool _HasInternetConnection;

    /// <summary>
    /// Gets the error title.
    /// </summary>
    /// <returns></returns>
    public abstract ObjectName GetErrorTitle();

    /// <summary>
    /// Gets the error message.
    /// </summary>
    /// <returns></returns>
    public abstract ObjectName GetErrorMessage();

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorViewModel"/> class.
    /// </summary>
    /// <param name="stringServiceViewModel">The string service view model.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
    /// <param name="componentFactory">The component factory.</param>
    /// <param name="bindableFactory">The bindable factory.</param>
    /// <param name="logger">The logger.</param>
    public ErrorViewModel(
        IStringServiceViewModel stringServiceViewModel,
        ICyveZoDialogService cyvezoDialogService,
        IEventAggregator eventAggregator,
        IComponentFactory componentFactory,
        IBindableFactory bindableFactory,
        ICyveZoLogger logger)
        : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory)
    {
        this._Logger = logger;
    }

    /// <summary>
    /// Initializes the ViewModel and all its properties.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        this.InitializeStartButton();
    }

    /// <summary>
    /// Initializes asynchronously the ViewModel and all its properties.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        // Must run before the dialog is built, because ShowDialog reads this flag to pick the
        // message and to decide whether to notify the remote party.
        this._HasInternetConnection = await this.HasInternetConnection();

        await ShowDialog(this.GetErrorMessage(), this.GetErrorTitle());
        // Runs only after the dialog task completes, so the workflow moves on once the error
        // dialog has been shown.
        await Context.RaiseActionPerformed();
    }

    /// <summary>
    /// Gets Message's type.
    /// </summary>
    /// <returns>Message type.</returns>
    public virtual ProgressStates GetMessageType()
    {
        return ProgressStates.Error;
    }

    /// <summary>
    /// Gets the label of ok button.
    /// </summary>
    /// <returns>Label of ok button</returns>
    public virtual ObjectName GetActionLabel()
    {
        return this.GetString(RunTimeStringIDs.OK);
    }

    /// <summary>
    /// The start button stays disabled on error screens.
    /// </summary>
    private void InitializeStartButton()
    {
        this.StartButton.IsEnabled = false;
    }

    /// <summary>
    /// When there is no connection, the no-internet notice replaces any supplied message. A null
    /// title or message falls back to the generic error string.
    /// </summary>
    private async Task ShowDialog(ObjectName message, ObjectName title = null)
    {
        if (!this._HasInternetConnection)
        {
            message = this.GetString(RunTimeStringIDs.NoInternetConnection);
        }

        title ??= this.GetString(RunTimeStringIDs.Error);
        // Runs after the no-internet swap, so a null returned for that string still ends up as the
        // generic error text.
        message ??= this.GetString(RunTimeStringIDs.Error);

        if (this._HasInternetConnection)
        {
            // Only sent when online, since notifying the remote party needs a connection. The
            // message is already resolved here, so the remote party gets the same text the dialog
            // shows.
            await this.OpenTokService.Notify("jallerix", message?.StringValue, errorCode: null);
        }

        if (TeleAudiologySettings.IsLogingEnabled)
        {
            this._Logger.Log("TA", $"{nameof(title)}: {title?.StringValue}\r\n{nameof(message)}: {message?.StringValue}", Category.Warning);
        }

        // Open dialogs are closed first so the error dialog is not stacked behind or beside them.
        // A missing dialog service turns both awaits into no-ops.
        await (this.CyveZoDialogService?.RaiseRequestCloseAllDialogsAsync() ?? Task.CompletedTask);

        IMessageViewParameter messageViewParameter = new MessageViewParameter
        {
            Message = message,
            Thumbnail = this.GetMessageType(),
            PositiveLabel = this.GetActionLabel(),
        };

        Prism.Services.Dialogs.IDialogParameters dialogParameters = new Prism.Services.Dialogs.DialogParameters
        {
            { "Title", title },
            { nameof(MessageViewParameter), messageViewParameter },
        };

        await (this.CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters, automationId: TeleAudiologyAutomationIds.GetErrorDialogAutomationIds(title?.StringValue, message?.StringValue))
            ?? Task.CompletedTask);
    }

    /// <summary>
    /// String IDs passed to GetString. Error and OK share values with the OpenTok error view model.
    /// </summary>
    private static class RunTimeStringIDs
    {
        public const string Error = "8352";
        public const string OK = "2197";
        public const string NoInternetConnection = "10633";
    }
}
