/*
 * View model for the PIN dialog shown before a read. Initialize builds a titled content area
 * holding one text box whose validator, PinCodeChanged, checks each entry against the connected
 * side, sets IsValidPin and the empty flag, and refreshes the thumbnail. OK hands the current
 * IsValidPin to the lock handler for the connected side and closes with ButtonResult.OK. Cancel
 * hands over false and closes with ButtonResult.Cancel. The input item and its validator exist
 * only after Initialize has run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Services.Dialogs;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace Cyvezo.Fuse2.Instruments.ViewModels
{
    public class ReadHIPincodeVerificationViewModel : BaseViewModel, IReadHIPincodeVerificationViewModel
    {
        private IStatemachinePresentationFactory _PresentationFactory;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;

        private IActionItemViewModel<IBindableTextBoxViewModel> _PincodeInputItem;

        /// <summary>
        /// Kept apart from IsValidPin so the thumbnail can tell an empty entry from a wrong one.
        /// </summary>
        private bool _IsPinCodeEmpty;
        private bool _IsValidPin;

        /// <summary>
        /// Set only by validation. OnOK passes it to the lock handler, so pressing OK with a wrong
        /// or empty PIN records the PIN as invalid.
        /// </summary>
        public bool IsValidPin
        {
            get => _IsValidPin;
            private set => SetProperty(ref _IsValidPin, value);
        }

        public IBindableContentControlViewModel<ILayoutContentObjectItemsViewModel> PinCodeInputViewModel { get; set; }

        public ICommand OKCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ReadHIPincodeVerificationViewModel(IStringServiceManager stringService,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIConnectionValidation connectionValidation,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPILockUnlockHandler lockUnlockHandler,
            ICyveZoDialogService cyvezoDialogService) : base(stringService, cyvezoDialogService)
        {
            _PresentationFactory = presentationFactory;
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _LockUnlockHandler = lockUnlockHandler;
            _ConnectionValidation = connectionValidation;
            // Created in the constructor so the content exists before Initialize fills it.
            PinCodeInputViewModel = _PresentationFactory.CreateLayoutContentObjectItemsContentViewModel();

            OKCommand = new DelegateCommand(() => OnOK().Await());

            CancelCommand = new DelegateCommand(() => OnCancel().Await());
        }

        public Task OnOK()
        {
            _LockUnlockHandler.SetIsPinValid(_ConnectionHandler.ConnectedSide, IsValidPin);
            return RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        public Task OnCancel()
        {
            _LockUnlockHandler.SetIsPinValid(_ConnectionHandler.ConnectedSide, false);
            return RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        public override void Initialize()
        {
            base.Initialize();
            // Registers this dialog's string IDs before the input setup calls GetString.
            AddStrings(typeof(RuntimeStrings));
            InitializePincodeInput().Await();
        }

        private async Task InitializePincodeInput()
        {
            PinCodeInputViewModel.Content.Title.Text = GetString(RuntimeStrings.Title);
            PinCodeInputViewModel.Content.Thumbnail.Content = ProgressStates.Progress;
            // The item is built and wired to validation before it is added to the content.
            await InitializePinCodeInputItem();
            PinCodeInputViewModel.Content.AddItem(_PincodeInputItem);
        }

        private async Task InitializePinCodeInputItem()
        {
            _PincodeInputItem = _PresentationFactory.CreateTextBoxActionItem(GetString(RuntimeStrings.EnterPin),
                GetString(RuntimeStrings.EnterPin));
            // Registers PinCodeChanged as the text validator; it returns the error text, or null
            // when there is none.
            await _PincodeInputItem.Content.UpdateTextValidation(PinCodeChanged);
            _PincodeInputItem.ContentThumbnail.SetHeight(MaterialAllSizes.Small);
        }

        /// <summary>
        /// Empty or whitespace text is not an error: it clears IsValidPin, sets the empty flag and
        /// returns null. Other text is checked for the connected side, and a failed check returns
        /// the InvalidPin text.
        /// </summary>
        private ObjectName GetPinCodeValidationError(string text)
        {
            ObjectName error = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                IsValidPin = false;
                _IsPinCodeEmpty = true;
            }
            else
            {
                _IsPinCodeEmpty = false;
                IsValidPin = _ConnectionValidation.IsPinCodeValid(text, _ConnectionHandler.ConnectedSide);

                if (!IsValidPin)
                {
                    error = GetString(RuntimeStrings.InvalidPin);
                }
            }

            return error;
        }

        private IMaterialItem GetPincodeActionItemToolTip()
        {
            return _PincodeInputItem.ContentThumbnail;
        }

        /// <summary>
        /// Reads the flags set by GetPinCodeValidationError, so it must run after it. A valid PIN
        /// shows success and disables the text box, so the entry can no longer change. A wrong PIN
        /// shows an error, and an empty box clears the tooltip and state.
        /// </summary>
        private void UpdateInputActionItem()
        {
            var thumbNail = GetPincodeActionItemToolTip();

            if (IsValidPin)
            {
                thumbNail.ToolTip = GetString(RuntimeStrings.Success);
                thumbNail.Content = ProgressStates.Good;
                _PincodeInputItem.Content.IsEnabled = false;
            }
            else if (!_IsPinCodeEmpty)
            {
                thumbNail.ToolTip = GetString(RuntimeStrings.InvalidPin);
                thumbNail.Content = ProgressStates.Error;
            }
            else if (_IsPinCodeEmpty)
            {
                thumbNail.ToolTip = new ObjectName(-1, string.Empty);
                thumbNail.Content = ProgressStates.None;
            }
        }

        private string PinCodeChanged(string text)
        {
            var error = GetPinCodeValidationError(text);
            UpdateInputActionItem();
            return error?.StringValue;
        }

        /// <summary>
        /// String-service lookup IDs for this dialog.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Header = "10064";
            public const string Title = "10801";
            public const string InvalidPin = "4127";
            public const string EnterPin = "8843";
            public const string Success = "4030";
            public const string OK = "2197";
            public const string Cancel = "2190";
        }
    }
}
