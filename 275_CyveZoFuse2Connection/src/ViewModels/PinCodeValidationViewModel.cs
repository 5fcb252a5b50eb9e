/*
 * Pin code entry screen that validates each edit and decides whether the workflow may continue.
 * The text box calls PinCodeChanged on every change. That method checks the pin against
 * ConcernedSide, updates the input's thumbnail and tooltip, and recomputes IsContinueAllowed as
 * IsValidPin or IsPermanentPin. The base class watches IsContinueAllowed through
 * MonitoredPropertyForContinue. InitializeAsync reads the "PinCodePeriod" preference, and a value
 * of "Permanent" allows continuing before any valid entry. OnContinue records pin validity with
 * the lock/unlock handler. OnExit disconnects the side and then reloads host fitting data or
 * removes the side's fitting.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Prism.Ioc;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Connection.ViewModels;
public class PinCodeValidationViewModel : ConnectionBaseViewModel, IPinCodeValidationViewModel
{
    #region Private Variables

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IFittingAPIConnectionValidation _ConnectionValidation;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
    private readonly IPreferenceService _PreferenceService;

    /// <summary>
    /// Created in InitializePinCodeInputItem; the tooltip and enable updates dereference it, so
    /// they rely on that having run first.
    /// </summary>
    private IActionItemViewModel<IBindableTextBoxViewModel> _PincodeInputItem;
    /// <summary>
    /// Kept apart from IsValidPin so an empty box can be told from a wrong pin when the tooltip is
    /// chosen.
    /// </summary>
    private bool _IsPinCodeEmpty;
    private bool _IsContinueAllowed;
    private bool _IsPermanentPin;
    private bool _IsValidPin;
    #endregion

    #region Properties
    public bool IsContinueAllowed
    {
        get => _IsContinueAllowed;
        private set => SetProperty(ref _IsContinueAllowed, value);
    }
    public bool IsPermanentPin
    {
        get => _IsPermanentPin;
        private set => SetProperty(ref _IsPermanentPin, value);
    }
    public bool IsValidPin
    {
        get => _IsValidPin;
        private set => SetProperty(ref _IsValidPin, value);
    }
    #endregion

    #region ctor.....................................
    public PinCodeValidationViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                        IStateMachineScreenLayout screenLayout,
                                        IInstrumentSideContentProvider sideContentProvider,
                                        ISystemStateService systemStateService,
                                        IStatemachinePresentationFactory presentationFactory,
                                        IFittingAPIConnectionValidation connectionValidator,
                                        IFittingAPISessionPropertiesHandler sessionProperties,
                                        IFittingAPIConnectionHandler connectionHandler,
                                        IFittingAPIHostHandler hostHandler,
                                        IFittingAPILockUnlockHandler lockUnlockHandler,
                                        IPreferenceService preferenceService) :
        base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
    {
        _SessionHandler = sessionProperties;
        _ConnectionValidation = connectionValidator;
        _ConnectionHandler = connectionHandler;
        _LockUnlockHandler = lockUnlockHandler;
        _HostHandler = hostHandler;
        _PreferenceService = preferenceService;
        // Lets the base class re-evaluate the continue button whenever IsContinueAllowed changes.
        MonitoredPropertyForContinue = () => IsContinueAllowed;
    }
    #endregion

    #region Private Methods

    private Task InitializePinCodeInputItem()
    {
        _PincodeInputItem = PresentationFactory.CreateTextBoxActionItem(GetString(RuntimeStrings.EnterPin), GetString(RuntimeStrings.EnterPin), null, null, 5);
        // Registers PinCodeChanged as the validation callback; its return value is the error text,
        // null when there is none.
        return _PincodeInputItem.Content.UpdateTextValidation(PinCodeChanged);
    }

    private string PinCodeChanged(string text)
    {
        // Must run first because it sets IsValidPin and _IsPinCodeEmpty, which the next two calls
        // read.
        ObjectName errorString = GetPinCodeValidationError(text);

        UpdateInputActionItem();
        EvaluateCanContinue();
        return errorString?.StringValue;
    }

    private ObjectName GetPinCodeValidationError(string text)
    {
        ObjectName errorString = null;
        // Whitespace counts as empty: "   " gives IsValidPin false and no error text.
        if (string.IsNullOrWhiteSpace(text))
        {
            IsValidPin = false;
            _IsPinCodeEmpty = true;
        }
        else
        {
            _IsPinCodeEmpty = false;
            // Validity is checked against the concerned side, so the same text can be valid for
            // one ear and not another.
            IsValidPin = _ConnectionValidation.IsPinCodeValid(text, ConcernedSide);
            if (!IsValidPin)
            {
                errorString = GetString(RuntimeStrings.InvalidPin);
            }
        }

        return errorString;
    }

    private void UpdateInputActionItem()
    {
        var toolTip = GetPincodeActionItemToolTip();
        // Once valid, the box is disabled, so the accepted pin cannot be edited afterwards.
        if (IsValidPin)
        {
            toolTip.ToolTip = GetString(RuntimeStrings.Success);
            toolTip.Content = ProgressStates.Warning;

            _PincodeInputItem.Content.IsEnabled = false;
        }
        else if (!_IsPinCodeEmpty)
        {
            toolTip.ToolTip = GetString(RuntimeStrings.InvalidPin);
            toolTip.Content = ProgressStates.Warning;
        }
        else if (_IsPinCodeEmpty)
        {
            // An empty box gets a blank tooltip and the waiting state instead of an error.
            toolTip.ToolTip = new ObjectName(-1, string.Empty);
            toolTip.Content = ProgressStates.Waiting;
        }
    }

    private IMaterialItem GetPincodeActionItemToolTip()
    {
        return _PincodeInputItem.ContentThumbnail;
    }

    private async Task AddInteractionContents(IObjectItemsViewModel itemsViewModel)
    {
        var viewModel = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);

        viewModel.Content.Title.Text = GetString(RuntimeStrings.Title);
        // Layout thumbnail set to the error state while the input sits below it.
        viewModel.Content.Thumbnail.Content = ProgressStates.Error;

        // Awaited before AddItem because this call is what creates _PincodeInputItem.
        await InitializePinCodeInputItem();

        viewModel.Content.AddItem(_PincodeInputItem);

        itemsViewModel.AddContent(viewModel);
    }

    private void EvaluateCanContinue()
    {
        // Example: permanent period with a wrong pin still gives true; non-permanent with an empty
        // box gives false.
        IsContinueAllowed = IsValidPin || IsPermanentPin;
    }
    #endregion

    #region implement base class functionality
    protected override async Task OnExit()
    {
        IsBusy = true;
        // The concerned side is disconnected before any fitting data is reloaded or removed.
        await _ConnectionHandler.DisconnectAsync(ConcernedSide, true, true, true, false);
        // With host data present, the side is reloaded from the host unless that data is legacy,
        // in which case nothing is loaded; without host data, the side's fitting is removed.
        if (await _HostHandler.HasFittingData)
        {
            //IN - 217244. Host might have fitting data for the other side, so loading the fitting data from Host
            if (!_HostHandler.HasLegacyFittingData)
            {
                await _HostHandler.LoadFittingDataToSession(ConcernedSide, EarSide.None, EarSide.None, EarSide.None).ConfigureAwait(false);
            }
        }
        else
        {
            await _SessionHandler.RemoveFittingForSideAsync(ConcernedSide, true, true, true).ConfigureAwait(false);
        }

        // The base exit runs last, after disconnection and data cleanup have finished.
        await base.OnExit();
    }

    protected override ObjectName GetHeaderTitle()
    {
        return GetString(RuntimeStrings.Header);
    }

    protected override string GetConcernedSideParameter()
    {
        return "ValidatePinCodeSide";
    }

    protected override bool CanContinue()
    {
        return IsContinueAllowed;
    }

    protected override Task OnContinue()
    {
        CyveZoLogger.Instance.Log($@"Workflow:: Continue from pin code screen", Category.Info);
        ParameterCollection actionParameters = null;

        // Added only for a permanent period with an invalid entry, so its value is always false;
        // otherwise no parameters are sent.
        if (IsPermanentPin && !IsValidPin)
        {
            actionParameters = new ParameterCollection { { "IsPermanentPinInValid", IsValidPin } };
        }

        // Validity is recorded for the side on every continue, whether or not the parameter above
        // was added.
        _LockUnlockHandler.SetIsPinValid(ConcernedSide, IsValidPin);

        return Context.RaiseActionPerformed(actionParameters);
    }

    protected sealed override async Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        if (interactionContentsPerSide != null)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            await AddInteractionContents(itemsViewModel);

            interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
        }
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // If the preference is missing, IsPermanentPin and IsContinueAllowed keep their current
        // values.
        string permanentPin = _PreferenceService.GetValue<string>("PinCodePeriod");

        if (permanentPin != null)
        {
            IsPermanentPin = permanentPin == "Permanent";
            // A permanent period allows continuing immediately, before anything is typed.
            IsContinueAllowed = IsPermanentPin;
        }
        // Registers this class's string identifiers with the base class.
        AddStrings(typeof(RuntimeStrings));
    }
    #endregion

    /// <summary>
    /// Identifiers resolved through GetString for header, title, prompt and tooltips.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string Header = "10064";
        public const string Title = "8842";
        public const string InvalidPin = "4127";
        public const string EnterPin = "8843";
        public const string Success = "4030";
    }
}
