/*
 * Shows one error dialog for a failed OpenTok session and then reports the step as done.
 * OnNavigatedTo reads an outer and an inner OpenTok exception from the navigation parameters, and
 * InitializeAsync records whether there is an internet connection. Initialize then runs three
 * steps in order: it logs both exceptions, builds and shows the dialog, and raises ActionPerformed
 * on the context. The dialog text comes from a localized string id mapped from the inner
 * exception's Name. If that lookup fails, the text falls back to the exceptions' own Title and
 * Message, and finally to generic strings.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.TeleAudiology.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels;

/// <summary>
/// OpenTokErrorViewModel class
/// </summary>
public abstract class OpenTokErrorViewModel : StartViewModel, IOpenTokErrorViewModel
{
    private readonly ICyveZoLogger _Logger;

    /// <summary>
    /// Open tok error
    /// </summary>
    private OpenTokExceptionEventArgs _OpentokException;

    /// <summary>
    /// Open tok inner error
    /// </summary>
    private OpenTokExceptionEventArgs _OpentokInnerException;

    /// <summary>
    /// Stays false until InitializeAsync sets it, and LogErrors and ShowErrorDialog both read it.
    /// </summary>
    private bool _HasInternetConnection;
    
    /// <summary>
    /// Gets the name of the inner exception parameter.
    /// </summary>
    /// <returns></returns>
    public abstract string GetInnerExceptionName();
    
    /// <summary>
    /// Gets the name of ExceptionName.
    /// </summary>
    /// <returns></returns>
    public abstract string GetExceptionName();
    
    /// <summary>
    /// Initializes a new instance of the <see cref="OpenTokErrorViewModel"/> class.
    /// </summary>
    /// <param name="stringServiceViewModel">The string service view model.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    /// <param name="cyvezoDialogService">The cyvezo dialog service.</param>
    /// <param name="componentFactory">The component factory.</param>
    /// <param name="bindableFactory">The bindable factory.</param>
    /// <param name="logger">The logger.</param>
    public OpenTokErrorViewModel(
        IStringServiceViewModel stringServiceViewModel,
        ICyveZoDialogService cyvezoDialogService,
        IEventAggregator eventAggregator, IComponentFactory componentFactory,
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

        // Each step runs only after the one before it finishes, through Await continuations, so
        // the dialog opens only after logging ends. ActionPerformed is raised only after
        // ShowDialogAsync completes.
        this.LogErrors()
            .Await(() =>
            {
                this.CreateAndShowErrorDialog()
                    .Await(() =>
                    {
                        this.Context.RaiseActionPerformed()
                            .Await();
                    });
            });
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();

        this._HasInternetConnection = await this.HasInternetConnection();
    }

    /// <summary>
    /// Raises the :Prism.Regions.INavigationAware.OnNavigatedTo event.
    /// </summary>
    /// <param name="navigationContext">The navigation context.</param>
    public override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
    {
        base.OnNavigatedTo(navigationContext);

        // The parameter keys come from the abstract name methods, so each subclass picks its own
        // keys. A null entry leaves the field null.
        this._OpentokException = this.Context.Parameters[this.GetExceptionName()]?.GetValueAs<OpenTokExceptionEventArgs>();

        this._OpentokInnerException = this.Context.Parameters[this.GetInnerExceptionName()]?.GetValueAs<OpenTokExceptionEventArgs>();
    }

    private void InitializeStartButton()
    {
        this.StartButton.IsEnabled = false;
    }

    /// <summary>
    /// Picks a string id from the inner exception's type. The patterns are tested in order, and a
    /// typed case matches only when its Name is set. A subtype whose Name is null skips its own
    /// branch and falls to later checks. Returns null when nothing matches, including when the
    /// inner exception is null.
    /// </summary>
    private string GetErrorStringIdMap()
    {
        string stringId = null;

        if (this._OpentokInnerException is OpenTokInitPublisherExceptionEventArgs { Name: not null } initPubEx)
        {
            stringId = initPubEx.Name.Value.GetOpenTokInitPublisherExceptionNameStringId();
        }
        else if (this._OpentokInnerException is OpenTokPublishExceptionEventArgs { Name: not null } pubEx)
        {
            stringId = pubEx.Name.Value.GetOpenTokPublishExceptionNameStringId();
        }
        else if (this._OpentokInnerException is OpenTokConnectExceptionEventArgs { Name: not null } connEx)
        {
            stringId = connEx.Name.Value.GetOpenTokConnectExceptionNameStringId();
        }
        else if (this._OpentokInnerException is OpenTokSubscribeExceptionEventArgs { Name: not null } subEx)
        {
            stringId = subEx.Name.Value.GetOpenTokSubscribeExceptionNameStringId();
        }
        else if (this._OpentokInnerException is OpenTokSignalExceptionEventArgs { Name: not null } signalEx)
        {
            stringId = signalEx.Name.Value.GetOpenTokSignalExceptionNameStringId();
        }
        else if (this._OpentokInnerException is { } agnosticErrorEx && !string.IsNullOrWhiteSpace(agnosticErrorEx.Name))
        {
            stringId = agnosticErrorEx.Name.GetOpenTokExceptionNameStringId();
        }

        return stringId;
    }

    /// <summary>
    /// Handles the outer and inner exceptions separately, so a failure can produce two reports.
    /// Each text is the field name followed by the exception's ToString. The same text goes to
    /// Notify (only when online) and to the logger (only when logging is enabled).
    /// </summary>
    private async Task LogErrors()
    {
        if (this._OpentokException != null)
        {
            var opentokException = $"{nameof(this._OpentokException)} {this._OpentokException}";

            if (this._HasInternetConnection)
            {
                await this.OpenTokService.Notify("jallerix", opentokException);
            }

            if (TeleAudiologySettings.IsLogingEnabled)
            {
                this._Logger.Log("TA", opentokException, Category.Error);
            }
        }

        if (this._OpentokInnerException != null)
        {
            var opentokException = $"{nameof(this._OpentokInnerException)} {this._OpentokInnerException}";

            if (this._HasInternetConnection)
            {
                await this.OpenTokService.Notify("jallerix", opentokException);
            }

            if (TeleAudiologySettings.IsLogingEnabled)
            {
                this._Logger.Log("TA", opentokException, Category.Error);
            }
        }
    }

    private Task CreateAndShowErrorDialog()
    {
        ObjectName title = null;
        // GetString receives null when no id was mapped, and the null check below covers that
        // result.
        ObjectName message = this.GetString(this.GetErrorStringIdMap());

        if (message == null)
        {
            // For the five typed exceptions, the title comes from the outer exception and the
            // message from the inner one. For any other inner exception, the roles are swapped.
            // The id -1 marks text that is not localized.
            if (this._OpentokInnerException is OpenTokInitPublisherExceptionEventArgs || this._OpentokInnerException is OpenTokPublishExceptionEventArgs ||
                this._OpentokInnerException is OpenTokConnectExceptionEventArgs || this._OpentokInnerException is OpenTokSubscribeExceptionEventArgs ||
                this._OpentokInnerException is OpenTokSignalExceptionEventArgs)
            {
                title = new ObjectName(stringID: -1, this._OpentokException?.Title);
                message = new ObjectName(stringID: -1, this._OpentokInnerException?.Message);
            }
            else
            {
                title = new ObjectName(stringID: -1, this._OpentokInnerException?.Title);
                message = new ObjectName(stringID: -1, this._OpentokException?.Message);
            }
        }

        return this.ShowErrorDialog(message, title);
    }

    /// <summary>
    /// The fallbacks run in a fixed order. A blank title becomes the generic error string. Being
    /// offline replaces any message with the no-internet string. A message that is still blank then
    /// becomes the generic try-again string.
    /// </summary>
    private async Task ShowErrorDialog(ObjectName message, ObjectName title = null)
    {
        if (string.IsNullOrWhiteSpace(title?.StringValue))
        {
            title = this.GetString(RunTimeStringIDs.Error);
        }

        if (!this._HasInternetConnection)
        {
            message = this.GetString(RunTimeStringIDs.NoInternetConnection);
        }

        if (string.IsNullOrWhiteSpace(message?.StringValue))
        {
            message = this.GetString(RunTimeStringIDs.GenericErrorTryAgain);
        }

        // Closes any open dialogs first, so this one is not stacked on another. A null dialog
        // service turns both calls into completed tasks.
        await (this.CyveZoDialogService?.RaiseRequestCloseAllDialogsAsync() ?? Task.CompletedTask);

        IMessageViewParameter messageViewParameter = new MessageViewParameter
        {
            Message = message,
            Thumbnail = ProgressStates.Error,
            PositiveLabel = this.GetString(RunTimeStringIDs.OK),
        };

        Prism.Services.Dialogs.IDialogParameters dialogParameters = new Prism.Services.Dialogs.DialogParameters
        {
            { "Title", title },
            { nameof(MessageViewParameter), messageViewParameter },
        };

        // The automation id is built from the final title and message, so it reflects whichever
        // fallbacks applied.
        await (this.CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters, automationId: TeleAudiologyAutomationIds.GetOpenTokErrorDialogAutomationIds(title?.StringValue, message?.StringValue))
            ?? Task.CompletedTask);
    }

    /// <summary>
    /// Ids passed to GetString for the fixed dialog texts.
    /// </summary>
    internal static class RunTimeStringIDs
    {
        public const string Error = "8352";
        public const string OK = "2197";
        public const string GenericErrorTryAgain = "10636";
        public const string NoInternetConnection = "10633";
    }
}
