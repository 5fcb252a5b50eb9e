/*
 * Shows a PIN code entry screen for the side named by the "ValidatePinCodeSide" parameter. Every
 * text change in the input box goes through PinCodeChanged. Blank text clears the state, and any
 * other text is checked by the connection validator for the concerned side. The result is stored
 * in IsValidPin, which the constructor registers as the value watched for continue, and a
 * thumbnail shows success, a warning, or nothing. InitializeAsync also records whether the device
 * is free of a trial Pin lock; in that case continuing is allowed without a valid PIN, and
 * OnContinue reports the invalid result.
 */
namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    using CyveZo.Fuse3.Presentation.Interfaces;
    using CyveZo.Fuse2.StatemachinePresentation;
    using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
    using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse3.Component;
    using CyveZo.Fuse3.Component.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse2.StringService.Interfaces;
    using StateMachineCore;
    using System;
    using System.Threading.Tasks;
    using XPlatform.Common;
    using CyveZo.Fuse3.Material;
    using CyveZo.Fuse3.Domain.Interfaces;
    using CyveZo.Fuse3.Theme;
    using CyveZo.Fuse3.Bindable.Interfaces;

    public class PinCodeValidationViewModel : ExpressFitBaseViewModel, IPinCodeValidationViewModel
    {
        #region Fields

        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        /// <summary>
        /// Created by InitializePinCodeInputItem during content building. UpdateInputActionItem
        /// dereferences it, so validation must not run before this field is assigned.
        /// </summary>
        private IActionItemViewModel<IBindableTextBoxViewModel> _PincodeInputItem;

        /// <summary>
        /// True when the device is not locked by a trial PIN. It is set in InitializeAsync and lets
        /// CanContinue succeed without a valid PIN.
        /// </summary>
        private bool _IsPermanentPin;
        /// <summary>
        /// Records whether the last validated text was blank, so that a blank box shows the neutral
        /// state instead of the invalid-PIN warning.
        /// </summary>
        private bool _IsPinCodeEmpty;
        private bool _IsValidPin;

        #endregion Fields
        #region Properties

        /// <summary>
        /// Written only by validation, through SetProperty. The constructor hands a delegate
        /// returning this value to the base class as MonitoredPropertyForContinue.
        /// </summary>
        public bool IsValidPin
        {
            get => _IsValidPin;
            private set => SetProperty(ref _IsValidPin, value);
        }

        #endregion Properties

        #region Constructors

        public PinCodeValidationViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIConnectionHandler connectionHandler)
           : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            this._ConnectionValidation = connectionValidator;
            this.MonitoredPropertyForContinue = () => IsValidPin;
        }

        #endregion Constructors
        #region Methods
        /// <summary>
        /// Uses the EnterPin text for both arguments and registers PinCodeChanged as the text
        /// validation callback.
        /// </summary>
        private Task InitializePinCodeInputItem()
        {
            _PincodeInputItem = this.PresentationFactory.CreateTextBoxActionItem(
                                GetString(RuntimeStrings.EnterPin),
                                GetString(RuntimeStrings.EnterPin));
            return _PincodeInputItem.Content.UpdateTextValidation(PinCodeChanged);
        }

        /// <summary>
        /// Acts as the validation callback and returns error text, or null when there is no error.
        /// Because the state fields are set before UpdateInputActionItem reads them, the thumbnail
        /// always matches the text just checked. For example, blank text gives null and the neutral
        /// thumbnail, a valid PIN gives null and a disabled box, and a wrong PIN gives the
        /// InvalidPin text.
        /// </summary>
        private string PinCodeChanged(string text)
        {
            var validationError = GetPinCodeValidationError(text);
            this.UpdateInputActionItem();
            return validationError?.StringValue;
        }

        /// <summary>
        /// Blank or whitespace-only text is never sent to the validator; it simply counts as not
        /// valid and empty.
        /// </summary>
        private ObjectName GetPinCodeValidationError(string text)
        {
            ObjectName validationError = null;

            if (string.IsNullOrWhiteSpace(text))
            {
                this.IsValidPin = false;
                _IsPinCodeEmpty = true;
            }
            else
            {
                _IsPinCodeEmpty = false;
                // The PIN is checked against ConcernedSide, so the same text can be valid for one
                // side and not for the other.
                this.IsValidPin = _ConnectionValidation.IsPinCodeValid(text, this.ConcernedSide);
                if (!this.IsValidPin)
                {
                    validationError = this.GetString(RuntimeStrings.InvalidPin);
                }
            }
            return validationError;
        }

        /// <summary>
        /// Chooses one of three thumbnail states from IsValidPin and _IsPinCodeEmpty. A valid PIN
        /// takes priority, then a non-empty invalid one, then the blank case.
        /// </summary>
        private void UpdateInputActionItem()
        {
            var toolTipItem = GetPincodeActionItemToolTip();
            if (this.IsValidPin)
            {
                toolTipItem.ToolTip = this.GetString(RuntimeStrings.Success);
                toolTipItem.Content = ProgressStates.Good;

                // Once the PIN is valid the box is disabled, so the accepted PIN cannot be edited.
                // Nothing in this class enables the box again.
                _PincodeInputItem.Content.IsEnabled = false;
            }
            else if (!_IsPinCodeEmpty)
            {
                toolTipItem.ToolTip = this.GetString(RuntimeStrings.InvalidPin);
                toolTipItem.Content = ProgressStates.Warning;
            }
            else if (_IsPinCodeEmpty)
            {
                // Clears the tooltip and removes the progress state while the box is blank.
                toolTipItem.ToolTip = new ObjectName(-1, String.Empty);
                toolTipItem.Content = ProgressStates.None;
            }
        }

        private IMaterialItem GetPincodeActionItemToolTip()
        {
            return _PincodeInputItem.ContentThumbnail;
        }

        /// <summary>
        /// Numeric keys for this screen's text. InitializeAsync registers them through
        /// AddStrings(typeof(RuntimeStrings)).
        /// </summary>
        private static class RuntimeStrings
        {
            #region Constants

            public const string Header = "10064";
            public const string Title = "8842";
            public const string InvalidPin = "4127";
            public const string EnterPin = "8843";
            public const string Success = "4030";

            #endregion Constants
        }
        /// <summary>
        /// The input item is created and awaited before it is added to the layout, so
        /// _PincodeInputItem is already set when AddItem receives it.
        /// </summary>
        private async Task AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            var viewModel = this.PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);
            viewModel.Content.Title.Text = this.GetString(RuntimeStrings.Title);
            viewModel.Content.Thumbnail.Content = ProgressStates.Information;

            await InitializePinCodeInputItem();

            viewModel.Content.AddItem(_PincodeInputItem);
            itemsViewModel.AddContent(viewModel);
        }

        /// <summary>
        /// Tells the base class which context parameter holds the concerned side for this screen.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "ValidatePinCodeSide";
        }

        protected override bool CanContinue()
        {
            // Continuing is allowed with a valid PIN, or at any time when the device is not under
            // a trial PIN lock.
            return (this.IsValidPin || _IsPermanentPin);
        }

        /// <summary>
        /// Parameters are sent only in the case where the PIN is permanent but not valid, giving
        /// {"IsPermanentPinInValid": false}. In every other case the action is raised with null.
        /// </summary>
        protected override Task OnContinue()
        {
            ParameterCollection parameters = null;
            if (_IsPermanentPin && !IsValidPin)
            {
                parameters = new ParameterCollection
                {
                    { "IsPermanentPinInValid",  this.IsValidPin}
                };
            }

            return this.Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// Awaits building the content, which also creates the PIN input item, before registering
        /// the container under EarSide.Both.
        /// </summary>
        protected override async Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            var itemsViewModel = this.PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;

            await AddInteractionContents(itemsViewModel);

            mainContentsPerSide.Add(EarSide.Both, itemsViewModel);
        }

        /// <summary>
        /// Reads ConcernedSide only after base initialization has finished. It then sets
        /// _IsPermanentPin to the inverse of the trial PIN lock check and registers this screen's
        /// string keys.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            this._IsPermanentPin = !this._ConnectionValidation.IsDeviceLockedByTrialPin(this.ConcernedSide);
            this.AddStrings(typeof(RuntimeStrings));
        }
        #endregion Methods
    }
}
