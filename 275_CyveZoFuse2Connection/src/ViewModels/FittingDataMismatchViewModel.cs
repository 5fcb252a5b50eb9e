using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Connection.Common;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;

using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class FittingDataMismatchViewModel : ConnectionBaseViewModel, IFittingDataMismatchViewModel
    {
        /// <summary>
        /// Each constant is a string id resolved through GetString, not display text.
        /// </summary>
        private static class RuntimeStrings
        {
            #region Title
            public const string Title = "7576";
            #endregion

            #region Checkbox Texts
            public const string InitialFit = "8396";
            public const string InitialFitAsHi = "11013";
            public const string Instrument = "8397";
            public const string Session = "7577";
            public const string RightEar = "2913";
            public const string LeftEar = "2914";
            #endregion Checkbox Texts

            #region Read Only Info Message
            public const string UseSessionInformation = "7580";
            public const string ReadOnlyMessage = "9907";
            public const string ReadInstrumentTooltip = "8442";
            #endregion Read Only Info Message

            #region Strings Changed Info Message

            public const string DowngradeWarning = "10857";
            public const string UpgradeWarning = "10858";

            #endregion Strings Changed Info Message

            #region CROS Related Strings

            public const string ConvertToHiTooltip = "11017";
            public const string RemoveCROSWarningTitle = "11020";
            public const string RemoveCROSWarningMessage = "11025";
            public const string ChangingToBilateralWarningMessage = "11134";
            public const string ConnectedNotCrosWarningMessage = "11135";
            public const string ToNotCrosWarningMessage = "11136";
            public const string ConnectedCrosTxRxMismatchWarningMessage = "11137";
            #endregion CROS Strings
        }

        public struct DataMismatchOption
        {
            public EarSide Side { get; set; }
            public string Value { get; set; }
        }

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IFittingAPIDeviceReadHandler _ReadHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IComponentFactory _ComponentFactory;
        private readonly IStateMachineScreenLayout _ScreenLayout;
        const string TimeFormat = "G";
        private EarSide _DeviceDifferentSide;
        private bool? _IsReadOnlyForTSGDevice;
        private EarSide _SimulationSide;
        private ILayoutViewModel _LayoutViewModel;
        private readonly IConfigMan _ConfigMan;
        /// <summary>
        /// Initial fit is the default selection until another option is chosen or preselected.
        /// </summary>
        private string _CurrentOption = ConnectionParameter.InitialFitSide;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private bool _IsUsingMonauralDevice;
        private bool _IsMonauralRxSide;
        private bool _IsMonauralTxSide;

        public FittingDataMismatchViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory statemachinePresentationFactory,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IFittingAPITransferSettingsHandler transferSettingHandler,
            IFittingAPIHostHandler hostHandler,
            IFittingAPIDeviceReadHandler readHandler,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIConnectionHandler connectionHandler,
            ISystemStateService systemStateService,
            IPresentationFactory presentationFactory,
            IComponentFactory componentFactory,
            IConfigMan configMan,
            IFittingAPICrosBiCrosHandler crosHandler
            )
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, statemachinePresentationFactory, systemStateService)
        {
            _ScreenLayout = screenLayout;
            _SessionHandler = sessionPropertiesHandler;
            _ReadHandler = readHandler;
            _HostHandler = hostHandler;
            _ConnectionValidator = connectionValidator;
            _ConnectionHandler = connectionHandler;
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _ConfigMan = configMan;
            _CrosBiCrosHandler = crosHandler;
        }

        /// <summary>
        /// Guards against rebuilding the screen when initialisation is requested again.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync();
                // Runs at Send priority so the warning section's visibility is settled right after
                // base initialisation has built the layout. Otherwise the section would show while
                // its title is still null.
                await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    HandleVisibility(_LayoutViewModel);
                }), System.Windows.Threading.DispatcherPriority.Send);
            }
        }

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Title);
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            var contentsPerSide = await base.CreateUserIteractionContentsCollection();

            // A monaural CROS device gets no information section. Since useSession and
            // readInstrument are also forced false for it, only the initial fit checkbox appears.
            if (!_IsUsingMonauralDevice)
            {
                var informationContent = PresentationFactory.CreateInteractionContentsPerSide();
                var interactionContent = PresentationFactory.CreateObjectItemsViewModel();

                await AddInformationContents(interactionContent);

                informationContent.Add(EarSide.Both, interactionContent);
                informationContent.HasPadding = false;
                contentsPerSide.Add(informationContent);
            }

            return contentsPerSide;
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide != null)
            {
                var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Horizontal;

                AddInteractionContents(itemsViewModel);

                interactionContentsPerSide.Add(ConcernedSide, itemsViewModel);
            }

            return Task.CompletedTask;
        }

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            var content = PresentationFactory.CreateLayoutContentObjectItemsContentViewModel(LayoutTypes.Information);

            content.Content.Title.Text = GetString(RuntimeStrings.Title);
            content.Content.Thumbnail.Content = ProgressStates.Information;

            // The command fires the async handler without awaiting it; the radio selection and
            // warning refresh happen once it completes.
            var setActionCommand = new DelegateCommand<string>(p => OnOptionSelected(p).Await());
            string currentOption = ConnectionParameter.InitialFitSide;
            var groupName = GetGroupName(ConcernedSide);
            // Without the parameter the side is None, so no CROS check runs and isCrosSelected
            // stays false.
            var fittingDataMismatchSide = Context.Parameters.Has(ConnectionParameter.FittingDataMismatchSide) ? Context.Parameters[ConnectionParameter.FittingDataMismatchSide].GetValueAs<EarSide>() : EarSide.None;
            bool isCrosSelected = false;

            if (fittingDataMismatchSide == EarSide.Both)
            {
                isCrosSelected = _ConnectionValidator.ConnectedDevicesCrosEnabled(EarSide.Left) || _ConnectionValidator.ConnectedDevicesCrosEnabled(EarSide.Right);
            }
            else if(EarSideExtentions.IsMonaural(fittingDataMismatchSide))
            {
                isCrosSelected = _ConnectionValidator.ConnectedDevicesCrosEnabled(fittingDataMismatchSide);
            }

            _IsMonauralRxSide = IsMonauralRxSide(fittingDataMismatchSide);
            _IsMonauralTxSide = IsMonauralTxSide(fittingDataMismatchSide);

            // Precedence: the monaural Rx side gets the convert tooltip text, then a monaural
            // device or any CROS-enabled connection gets the "as HI" text, and otherwise the plain
            // initial fit text. This string is used only by the checkbox branch below.
            var initialFitPropertyString = _IsMonauralRxSide ? RuntimeStrings.ConvertToHiTooltip : _IsUsingMonauralDevice || isCrosSelected ? RuntimeStrings.InitialFitAsHi : RuntimeStrings.InitialFit;
            var sessionSide = GetCanUseSessionSide();

            // Show "Use Session ..." only if at least one side also has a session down
            bool useSession = sessionSide != EarSide.None
                              &&
                              fittingDataMismatchSide.ReturnIntersecting(sessionSide) != EarSide.None
                              && !_IsUsingMonauralDevice;

            // Show "Read ..." and make sure we can read if read is one of the choices
            bool readInstrument = (_ReadHandler.CanReadAnyOfTheseSides(ConcernedSide)|| _IsReadOnlyForTSGDevice.GetValueOrDefault(false))
                                  &&
                                  ( !Context.Parameters.Has(ConnectionParameter.SimulateSide)&& _ConnectionValidator.CanReadCrosDevices(fittingDataMismatchSide))
                                  && !_IsUsingMonauralDevice;

            // With any Flex device connected, the general readability test is replaced by the
            // Flex-specific one, so read can be dropped here even if it passed above.
            if (readInstrument && _ConnectionHandler.IsAnyConnectedFlexDevice())
            {
                readInstrument = _ReadHandler.CanReadAnyOfTheseFlexSides(ConcernedSide);
            }

            if (readInstrument || useSession)
            {
                // With the session option available, a TA session or a CROS fit with two
                // Tx-capable products drops the initial fit choice entirely. Use Session is then
                // preselected both in the field and in the local used for the radio items, so
                // Continue acts on it without a click.
                if (useSession && (IsCrosPP1WithInitialFitRestricted() || RestrictInitialFit()))
                {
                    _CurrentOption = ConnectionParameter.UseSessionSide;
                    currentOption = _CurrentOption;
                }
                else
                {
                    content.Content.AddItem(GetRadioActionItem(setActionCommand, ConnectionParameter.InitialFitSide, RuntimeStrings.InitialFit, groupName, currentOption, automationId: FittingDataMismatchAutomationIds.GetItemsAutomationIds(ConnectionParameter.InitialFitSide)));
                }

                if (useSession)
                {
                    content.Content.AddItem(GetRadioActionItem(setActionCommand, ConnectionParameter.UseSessionSide, RuntimeStrings.Session, groupName, currentOption, GetSessionTime(), automationId: FittingDataMismatchAutomationIds.GetItemsAutomationIds(ConnectionParameter.UseSessionSide)));
                }
                if (readInstrument)
                {
                    content.Content.AddItem(GetRadioActionItem(setActionCommand, ConnectionParameter.ReadSide, RuntimeStrings.Instrument, groupName, currentOption, GetInstrumentTime(), automationId: FittingDataMismatchAutomationIds.GetItemsAutomationIds(ConnectionParameter.ReadSide)));
                }
            }
            else
            {
                // Fallback when neither session nor read is possible: initial fit is the only
                // outcome. The checkbox is built disabled, so it informs rather than offers a
                // choice.
                content.Content.AddItem(GetCheckboxActionItem(setActionCommand, ConnectionParameter.InitialFitSide, initialFitPropertyString, groupName, automationId: FittingDataMismatchAutomationIds.GetItemsAutomationIds(ConnectionParameter.InitialFitSide)));
            }

            itemsViewModel.AddContent(content);
        }

        private bool RestrictInitialFit()
        {
            bool restrictedSessionType = _SessionHandler.IsTAInSession;
            return restrictedSessionType;
        }

        private bool IsCrosPP1WithInitialFitRestricted()
        {
            var leftDevice = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
            var rightDevice = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();

            if (leftDevice == null || rightDevice == null)
            {
                return false;
            }

            // Missing product parameters make this false. Otherwise it is true only for a CROS
            // fitting where both products support Tx.
            return (_SessionHandler.FittingType == FittingTypes.CROS && leftDevice.IsCrosTxSupported && rightDevice.IsCrosTxSupported);
        }

        private bool IsMonauralRxSide(EarSide fittingDataMismatchSide)
        {
            var product = GetMismatchSideProduct(fittingDataMismatchSide);

            if (product == null)
            {
                return false;
            }

            // The Tx-side check comes first, so the handler's Tx side is never reported as Rx,
            // even when its product is CROS/BiCROS-capable without Tx.
            if (_CrosBiCrosHandler.TxSide.IsMonaural() && fittingDataMismatchSide == _CrosBiCrosHandler.TxSide)
            {
                return false;
            }

            return (_CrosBiCrosHandler.RxSide.IsMonaural() && fittingDataMismatchSide == _CrosBiCrosHandler.RxSide) || (product.IsCrosBiCrosSupported && !product.IsCrosTxSupported);
        }

        private bool IsMonauralTxSide(EarSide fittingDataMismatchSide)
        {
            var product = GetMismatchSideProduct(fittingDataMismatchSide);

            if (product == null)
            {
                return false;
            }

            return _CrosBiCrosHandler.TxSide.IsMonaural() && fittingDataMismatchSide == _CrosBiCrosHandler.TxSide && product.IsCrosTxSupported;
        }
        
        /// <summary>
        /// Null unless a monaural CROS device is used on a single ear. Because of this, the Rx and
        /// Tx flags stay false for binaural or None sides.
        /// </summary>
        private IProduct GetMismatchSideProduct(EarSide fittingDataMismatchSide)
        {
            if (!_IsUsingMonauralDevice || !fittingDataMismatchSide.IsMonaural())
            {
                return null;
            }

            return fittingDataMismatchSide == EarSide.Left ? Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>() : Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();
        }

        private IActionItemViewModel<IBindableCheckBoxViewModel<ObjectName>> GetCheckboxActionItem(ICommand command, string initialFitSide, string initialFitString, string groupName, string automationId)
        {
            var checkbox = PresentationFactory.CreateCheckBoxActionItem(command, GetString(initialFitString), ConcernedSide, true, automationId: automationId);

            if (_IsUsingMonauralDevice)
            {
                checkbox.ContentThumbnail.Content = ProgressStates.Information;
                checkbox.ContentThumbnail.ToolTip = GetString(RuntimeStrings.ConvertToHiTooltip);
            }

            checkbox.Content.Tag = ConcernedSide;
            checkbox.Content.IsVisible = true;
            checkbox.Content.IsEnabled = false;

            return checkbox;
        }

        protected override string GetConcernedSideParameter()
        {
            return ConnectionParameter.FittingDataMismatchSide;
        }

        /// <summary>
        /// IsBusy brackets the whole step. When the convert warning is declined, no action is
        /// raised and the screen stays. On a monaural Rx or Tx side, initial fit is not applied,
        /// but the action is still raised with whatever parameters were collected, possibly none.
        /// </summary>
        protected override async Task OnContinue()
        {
            var shouldContinue = true;

            CyveZoLogger.Instance.Log($"Workflow:: Continue with {_CurrentOption} option selected on fitting data mismatch screen", Category.Workflow);
            IsBusy = true;

            var parameters = new ParameterCollection();

            if (_CurrentOption == ConnectionParameter.UseSessionSide)
            {
                HandleUseSession(parameters);
            }
            else if (_CurrentOption == ConnectionParameter.ReadSide)
            {
                await HandleReadInstrument(parameters);
            }
            else
            {
                if (_IsUsingMonauralDevice)
                {
                    shouldContinue = await ShowConvertHiWarningAsync();
                }

                if (shouldContinue && !_IsMonauralRxSide && !_IsMonauralTxSide)
                {
                    HandleResetToInitialFit(parameters);
                }
            }

            if (shouldContinue)
            {
                await Context.RaiseActionPerformed(parameters);
            }

            IsBusy = false;
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            _DeviceDifferentSide = Context.Parameters["DeviceDifferentSide"].GetValueAs<EarSide>();
            _IsReadOnlyForTSGDevice = Context.Parameters[ConnectionParameter.IsReadOnlyForTSGDevice].GetValueAs<bool?>();
            _SimulationSide = Context.Parameters[ConnectionParameter.SimulateSide].GetValueAs<EarSide>();
            // A missing parameter leaves the flag false, because the comparison is against true.
            _IsUsingMonauralDevice = Context.Parameters[ConnectionParameter.UsingMonauralCrosDevice]?.GetValueAs<bool>() == true;
        }

        private async Task<bool> ShowConvertHiWarningAsync()
        {
            bool result = false;

            var messageDialogParameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.RemoveCROSWarningTitle) },
                { "MessageViewParameter", GetString(RuntimeStrings.RemoveCROSWarningMessage) }
            };

            // A missing dialog service yields ButtonResult.None, which counts as declining, so a
            // monaural device never converts without an explicit OK.
            var dialogResult = await (CyveZoDialogService?.ShowDialogAsync(CyveZo.Fuse2.UICommon.DialogNames.ChangeFittingTypeWarningView, messageDialogParameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

            result = dialogResult.Result == ButtonResult.OK;

            return result;
        }

        private async Task AddInformationContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                _LayoutViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
                _LayoutViewModel.Title.Text = await GetWarningText();
                _LayoutViewModel.Thumbnail.Content = ProgressStates.Information;
                var binadableContentControl = PresentationFactory.CreateBindableContentControlViewModel<ILayoutViewModel>(_LayoutViewModel);
                itemsViewModel.AddContent(binadableContentControl);
            }

        }

        private bool ShouldShowUseSessionWarning()
        {
            // A warning is due only for an ear that both differs in device and is reported by
            // WrongProductId for the connected products.
            var productWithCurrentTypeIdFromConnection = _ConnectionValidator.WrongProductId(RightProductInformation?.Product, LeftProductInformation?.Product, true);

            return (_DeviceDifferentSide.ContainsSide(EarSide.Left) && productWithCurrentTypeIdFromConnection.ContainsSide(EarSide.Left)) ||
                   (_DeviceDifferentSide.ContainsSide(EarSide.Right) && productWithCurrentTypeIdFromConnection.ContainsSide(EarSide.Right));
        }

        /// <summary>
        /// An upgrade means the session fitting rule supports speech targets, one side's platform
        /// support changed, and the session platform now lacks support for both ears.
        /// </summary>
        private bool IsSpeechTargetsSupportUpgrade()
        {
            var result = false;

            if (_ConnectionValidator.CanSessionFittingRuleSupportSpeechTargets())
            {
                var changedSide = _ConnectionValidator.PlatformForSpeechTargetSupportChangedSide(RightProductInformation?.Product, LeftProductInformation?.Product);

                if (changedSide != EarSide.None)
                {
                    result = !(_ConnectionValidator.CanSessionPlatformSupportSpeechTargets(EarSide.Both));
                }
            }

            return result;
        }

        /// <summary>
        /// A downgrade requires a pure tone stimulus plus a platform change where the session
        /// platform does support speech targets for both ears.
        /// </summary>
        private bool IsSpeechTargetsSupportDowngrade()
        {
            var result = false;

            if (_ConnectionValidator.CanSessionFittingRuleSupportSpeechTargets() && _SessionHandler.GetStimulusType() == StimulusTypes.PureTone)
            {
                var changedSide = _ConnectionValidator.PlatformForSpeechTargetSupportChangedSide(RightProductInformation?.Product, LeftProductInformation?.Product);

                if (changedSide != EarSide.None)
                {
                    result = _ConnectionValidator.CanSessionPlatformSupportSpeechTargets(EarSide.Both);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null, not an empty name, when no warning applies. HandleVisibility relies on
        /// that null to hide the section. Warnings are appended in a fixed order: upgrade,
        /// downgrade, use-session, then read.
        /// </summary>
        private async Task<ObjectName> GetWarningText()
        {
            ObjectName text = null;

            if (IsSpeechTargetsSupportUpgrade())
            {
                text = AddWarning(text, RuntimeStrings.UpgradeWarning);
            }

            if (_CurrentOption == ConnectionParameter.UseSessionSide && IsSpeechTargetsSupportDowngrade())
            {
                text = AddWarning(text, RuntimeStrings.DowngradeWarning);
            }

            if (_CurrentOption == ConnectionParameter.UseSessionSide && ShouldShowUseSessionWarning())
            {
                text = AddWarning(text, RuntimeStrings.UseSessionInformation);
            }

            if (_CurrentOption == ConnectionParameter.ReadSide)
            {
                text = AddWarning(text, await GetReadMessage());
            }

            return text;
        }

        /// <summary>
        /// The first warning creates the name. Each later one is preceded by a newline, so two
        /// warnings give "first" + NewLine + "second", with no leading or trailing break.
        /// </summary>
        private ObjectName AddWarning(ObjectName warning, string stringId)
        {
            if (warning == null)
            {
                warning = new ObjectName();
            }
            else
            {
                warning.StringValue += Environment.NewLine;
            }

            warning.StringValue += GetString(stringId).StringValue;
            return warning;
        }

        private async Task OnOptionSelected(string option)
        {
            _CurrentOption = option;

            if (_LayoutViewModel != null)
            {
                _LayoutViewModel.Title.Text = await GetWarningText();
                _LayoutViewModel.Thumbnail.Content = ProgressStates.Information;
                HandleVisibility(_LayoutViewModel);
            }
        }

        private IActionItemViewModel<IObjectItemsViewModel> GetRadioActionItem(
            ICommand command,
            string optionParameter,
            string nameStringId,
            string groupName,
            string currentOption,
            string timeStamp = null,
            string automationId = "")
        {
            var contentViewModel = PresentationFactory.CreateObjectItemsViewModel();
            contentViewModel.Orientation = ItemOrientation.Horizontal;
            var actionItemViewModel = _ComponentFactory.CreateActionItemViewModel<IObjectItemsViewModel>();
            actionItemViewModel.Content = contentViewModel;
            contentViewModel.AddContent(PresentationFactory.CreateRadioActionItem(command, optionParameter, currentOption, GetString(nameStringId), groupName, ConcernedSide, automationId: automationId));

            // The timestamp row is added only for a non-empty text. Initial fit passes none, and
            // an instrument with no valid dates shows just the radio button.
            if (!string.IsNullOrEmpty(timeStamp))
            {
                var textView = _PresentationFactory.CreateTextViewModel();
                textView.Text = timeStamp;
                contentViewModel.AddContent(textView);
            }

            return actionItemViewModel;
        }

        #region Date and Time string functions

        private string GetSessionTime()
        {
            // Falls back to the current local time when the host has no data timestamp, so the
            // session option always shows a time.
            var dateText = (_HostHandler.TimestampHostData?.LocalDateTime ?? DateTime.Now).ToString(TimeFormat, CultureInfo.CurrentCulture);

            return dateText;
        }

        /// <summary>
        /// Example: left text A and right text B, both non-empty and different, give "&lt;Right&gt;
        /// B &lt;Left&gt; A". Equal texts, or only one present, give the bare timestamp with no
        /// side label. If both are equal, left wins, which is the same text.
        /// </summary>
        private string GetInstrumentTime()
        {
            var leftInstrumentDateText = string.Empty;
            var rightInstrumentDateText = string.Empty;
            var instrumentDateText = string.Empty;

            // Get the date timestamp from the Hearing Instruments for left/right.
            if (ConcernedSide.ContainsSide(EarSide.Left))
            {
                leftInstrumentDateText = GetHearingInstrumentTimeStampForSide(EarSide.Left);
            }

            if (ConcernedSide.ContainsSide(EarSide.Right))
            {
                rightInstrumentDateText = GetHearingInstrumentTimeStampForSide(EarSide.Right);
            }

            // Show the left/right label in front of the date/time stamp
            // but only if they are different possibly from each other
            // if they are the same ... just exclude the sidelabel
            if (AreDatesDifferent(leftInstrumentDateText, rightInstrumentDateText))
            {
                // Show the left/right label in front of the date/time stamp
                rightInstrumentDateText = GetSideTimeString(RuntimeStrings.RightEar, rightInstrumentDateText, !string.IsNullOrEmpty(leftInstrumentDateText));
                leftInstrumentDateText = GetSideTimeString(RuntimeStrings.LeftEar, leftInstrumentDateText, !string.IsNullOrEmpty(rightInstrumentDateText));

                // Compose the two strings with a space in between,
                // Trim because at least one of them is empty
                instrumentDateText = (rightInstrumentDateText + " " + leftInstrumentDateText).Trim();
            }
            else
            {
                if (!string.IsNullOrEmpty(rightInstrumentDateText))
                {
                    instrumentDateText = rightInstrumentDateText;
                }

                if (!string.IsNullOrEmpty(leftInstrumentDateText))
                {
                    instrumentDateText = leftInstrumentDateText;
                }
            }

            return instrumentDateText;
        }

        private string GetHearingInstrumentTimeStampForSide(EarSide side)
        {
            string sideDateText = string.Empty;

            if (side.IsMonaural())
            {
                var sideTimeStamp = (side == EarSide.Left) ? _HostHandler.TimestampHIDataLeft?.DateTime : _HostHandler.TimestampHIDataRight?.DateTime;

                // DateTime.MinValue counts as no timestamp, giving an empty string, which later
                // suppresses the side label and the timestamp row.
                if (sideTimeStamp.HasValue && sideTimeStamp.Value != DateTime.MinValue)
                {
                    sideDateText = sideTimeStamp.Value.ToLocalTime().ToString(TimeFormat, CultureInfo.CurrentCulture);
                }
            }

            return sideDateText;
        }

        private bool AreDatesDifferent(string leftInstrumentDateText, string rightInstrumentDateText)
        {
            // True only when both sides have a timestamp and the texts differ; an empty side never
            // counts as different.
            return !string.IsNullOrEmpty(rightInstrumentDateText) && !string.IsNullOrEmpty(leftInstrumentDateText) && rightInstrumentDateText != leftInstrumentDateText;
        }

        private string GetSideTimeString(string sideStringId, string time, bool includeSideString)
        {
            if (!includeSideString)
            {
                return time;
            }

            return $"{GetString(sideStringId)} {time}";
        }

        #endregion Date and Time string functions

        /// <summary>
        /// The CROS swap check must run first, because it can widen ConcernedSide to Both. The
        /// pending status and the InitialFitSide parameter then cover both ears.
        /// </summary>
        private void HandleResetToInitialFit(ParameterCollection parameters)
        {
            if (_SessionHandler.FittingType == FittingTypes.CROS && ConcernedSide.IsMonaural())
            {
                ProcessCrosForSwap();
            }

            _SessionHandler.SetInstrumentConnectionStatus(ConcernedSide, InstrumentConnectionStatus.InitialFit);
            parameters.Add(ConnectionParameter.InitialFitSide, ConcernedSide);
        }

        private void ProcessCrosForSwap()
        {
            bool forceInitialFitToBinaural = false;

            if (IsCrosWithForcedTxSide(RightProductInformation?.Product, LeftProductInformation?.Product))
            {
                // IsCrosWithForcedTxSide guarantees exactly one product supports Tx, so the right
                // product alone decides the Tx side. A mismatch with the handler's current Tx side
                // forces a binaural initial fit.
                EarSide txSide = RightProductInformation.Product.IsCrosTxSupported ? EarSide.Right : EarSide.Left;
                forceInitialFitToBinaural = txSide != _CrosBiCrosHandler.TxSide;
            }

            if (forceInitialFitToBinaural)
            {
                ConcernedSide = EarSide.Both;
            }
        }

        private bool IsCrosWithForcedTxSide(IProduct product, IProduct otherProduct)
        {
            if (product == null || !product.IsCrosBiCrosSupported || otherProduct == null || !otherProduct.IsCrosBiCrosSupported)
            {
                return false;
            }

            return product.IsCrosTxSupported != otherProduct.IsCrosTxSupported;
        }

        /// <summary>
        /// Sides that already have a fresh instrument fit are excluded from reading. Those sides
        /// get an initial fit instead, unless they are already an active product side.
        /// </summary>
        private async Task HandleReadInstrument(ParameterCollection parameters)
        {
            // The argument false is passed as is; the returned side may be None, in which case
            // everything concerned is read.
            var instrumentFitSide = _ConnectionValidator.GetFreshInstrumentSide(false);
            var readInstrumentSelectedSide = ConcernedSide.ReturnExcluding(instrumentFitSide);

            if (readInstrumentSelectedSide.ContainsSide(EarSide.Left))
            {
                ValidateInstrumentSerialNumber(EarSide.Left);
            }

            if (readInstrumentSelectedSide.ContainsSide(EarSide.Right))
            {
                ValidateInstrumentSerialNumber(EarSide.Right);
            }

            if (readInstrumentSelectedSide != EarSide.None)
            {
                _SessionHandler.SetInstrumentConnectionStatus(readInstrumentSelectedSide, InstrumentConnectionStatus.ReadDevice);
                parameters.Add(ConnectionParameter.ReadSide, readInstrumentSelectedSide);

                bool isFromPairedDevice = await _ConnectionValidator.IsMonauralReadFromBinaurallyPairedDevice(readInstrumentSelectedSide);

                if (isFromPairedDevice)
                {
                    // Reading one side of a binaurally paired pair marks it read-only and locks
                    // the session against modification.
                    _SessionHandler.SetInstrumentStatus(readInstrumentSelectedSide, InstrumentStatus.ReadOnly);
                    _SessionHandler.CanModifySession = false;
                }

                if (instrumentFitSide != EarSide.None && !_SessionHandler.GetActiveProductSide().ContainsSide(instrumentFitSide))
                {
                    _SessionHandler.SetInstrumentConnectionStatus(instrumentFitSide, InstrumentConnectionStatus.InitialFit);
                    parameters.Add(ConnectionParameter.InitialFitSide, instrumentFitSide);
                }
            }
        }

        /// <summary>
        /// Example: ConnectSide Left, SimulateSide Right, session products on Left only,
        /// ConcernedSide Left. Mismatched is Both, and useSession is (Left+Right)∩Left = Left.
        /// InitialFit is Both∩Right = Right, unless the session or host already holds a Right
        /// product.
        /// </summary>
        private void HandleUseSession(ParameterCollection parameters)
        {
            var connectSide = Context.Parameters[ConnectionParameter.ConnectSide].GetValueAs<EarSide>();
            var simulationSide = Context.Parameters[ConnectionParameter.SimulateSide].GetValueAs<EarSide>();

            var mismatchedSides = connectSide.ReturnIncluding(simulationSide);
            var useSessionSide = ConcernedSide.ReturnIncluding(simulationSide).ReturnIntersecting(GetCanUseSessionSide());
            var initialFitSide = mismatchedSides.ReturnIntersecting(useSessionSide.ReturnOppositeSide());

            if (useSessionSide != EarSide.None)
            {
                _SessionHandler.SetInstrumentConnectionStatus(useSessionSide, InstrumentConnectionStatus.UseSession);
                parameters.Add(ConnectionParameter.UseSessionSide, useSessionSide);

                if (initialFitSide != EarSide.None && !_SessionHandler.GetSessionOrHostProductSide().ContainsSide(initialFitSide))
                {
                    _SessionHandler.SetInstrumentConnectionStatus(initialFitSide, InstrumentConnectionStatus.InitialFit);
                    parameters.Add(ConnectionParameter.InitialFitSide, initialFitSide);
                }
            }

            // Applies only to a pure tone session. Either speech-target change switches to pure
            // tone, and only the downgrade also asks for gains to be recalculated.
            if (_SessionHandler.GetStimulusType() == StimulusTypes.PureTone && _CurrentOption == ConnectionParameter.UseSessionSide)
            {
                if (IsSpeechTargetsSupportUpgrade())
                {
                    parameters.Add(ConnectionParameter.ChangeToPureTone, true);
                }

                if (IsSpeechTargetsSupportDowngrade())
                {
                    parameters.Add(ConnectionParameter.ChangeToPureTone, true);
                    parameters.Add(ConnectionParameter.RecalculateGains, true);
                }
            }
        }

        /// <summary>
        /// The first test is more specific than the third: Both with no CROS on the connected
        /// devices gives the bilateral warning, and any other Both gives the not-CROS warning. The
        /// returned value is a string id, resolved by AddWarning.
        /// </summary>
        private async Task<string> GetReadMessage()
        {
            var message = string.Empty;

            if (_ConnectionValidator.HasSessionOrSavedCROS())
            {
                var sideShouldChange = _ConnectionValidator.GetCrosMismatchingSide();

                if (sideShouldChange == EarSide.Both && _ConnectionValidator.ConnectedDevicesHaveNoCrosWhileSessionHasCros(EarSide.Both))
                {
                    // The Connected Instrument is single side CROS, and the session is Bilateral
                    message = RuntimeStrings.ChangingToBilateralWarningMessage;
                }
                else if (sideShouldChange.IsMonaural() && _ConnectionValidator.ConnectedDevicesHaveNoCrosWhileSessionHasCros(sideShouldChange))
                {
                    // The session is Monaural CROS and the connected partner is not CROS at all
                    message = RuntimeStrings.ConnectedNotCrosWarningMessage;
                }
                else if (sideShouldChange == EarSide.Both)
                {
                    // The connected partner is Monaural not CROS while the session is Binaural Device
                    message = RuntimeStrings.ToNotCrosWarningMessage;
                }
                else if (sideShouldChange.IsMonaural())
                {
                    // The user is trying to read a partner that have the wrong CROS state (different TX/RX mode)
                    message = RuntimeStrings.ConnectedCrosTxRxMismatchWarningMessage;
                }
                else
                {
                    // The instrument is read only (or not defined) on this side (whilst the session would be bilateral)
                    var isReadOnly = await _ConnectionValidator.IsMonauralReadFromBinaurallyPairedDevice(ConcernedSide);
                    message = isReadOnly ? RuntimeStrings.ReadOnlyMessage : RuntimeStrings.ReadInstrumentTooltip;
                }
            }
            else
            {
                var isReadOnly = await _ConnectionValidator.IsMonauralReadFromBinaurallyPairedDevice(ConcernedSide);
                message = isReadOnly ? RuntimeStrings.ReadOnlyMessage : RuntimeStrings.ReadInstrumentTooltip;
            }

            return message;
        }

        private void ValidateInstrumentSerialNumber(EarSide side)
        {
            if (_ConnectionValidator != null && side.IsMonaural())
            {
                // A serial mismatch on this ear marks it as a validation error before the pending
                // read status is set for the same side.
                if (_ConnectionValidator.GetDeviceWrongSerialSide().ContainsSide(side))
                {
                    _SessionHandler.SetInstrumentConnectionStatus(side, InstrumentConnectionStatus.SerialNumberMismatch);
                }
            }
        }

#if DEVICE_OPTION_RESTRICT_TO_BASIC_HAF // no such option here: 373's DeviceOptions (int, stored as the instrument's 32-bit OptionsForDevice) has every bit taken
        /// <summary>
        /// A spec file is switched only when the basic-HAF restriction differs between the saved
        /// and connecting product, and specifications are then reloaded from the saved product
        /// store.
        /// </summary>
        private void ValidateSpecTechFile(IActiveProduct sessionSavedActiveProduct, ProductInformation connectingActiveProduct)
        {
            if (sessionSavedActiveProduct != null && connectingActiveProduct != null)
            {
                var needReload = false;

                if (connectingActiveProduct.Product.HasDeviceOption(DeviceOptions.RestrictToBasicHAF) && !sessionSavedActiveProduct.HasDeviceOption(DeviceOptions.RestrictToBasicHAF))
                {
                    _SessionHandler.SwitchSpecFile(sessionSavedActiveProduct, true);
                    needReload = true;
                }
                else if (!connectingActiveProduct.Product.HasDeviceOption(DeviceOptions.RestrictToBasicHAF) && sessionSavedActiveProduct.HasDeviceOption(DeviceOptions.RestrictToBasicHAF))
                {
                    _SessionHandler.SwitchSpecFile(sessionSavedActiveProduct, false);
                    needReload = true;
                }

                if (needReload)
                {
                    _ConfigMan.LoadSpecifications(sessionSavedActiveProduct.ProductStore);
                }
            }
        }
#endif

        /// <summary>
        /// The result holds the ears for which the session has a product; None when the session has
        /// neither.
        /// </summary>
        private EarSide GetCanUseSessionSide()
        {
            EarSide validSessionSide = EarSide.None;

            if (_SessionHandler.GetProduct(EarSide.Left) != null)
            {
                validSessionSide.Include(EarSide.Left);
            }

            if (_SessionHandler.GetProduct(EarSide.Right) != null)
            {
                validSessionSide.Include(EarSide.Right);
            }

            return validSessionSide;
        }

        /// <summary>
        /// Without a CROS session this is always valid. With one, a differing device must match the
        /// other side's CROS/BiCROS and Tx capabilities. Otherwise the product must fit its role:
        /// Tx capable on the Tx side, BiCROS capable elsewhere.
        /// </summary>
        private bool CheckValidCrosSession(EarSide side)
        {
            var validSession = true;

            if (_ConnectionValidator.HasSessionOrSavedCROS())
            {
                validSession = false;
                var connectedProduct = _SessionHandler.GetProduct(side);
                var sideDifferentDevice = _DeviceDifferentSide.ContainsSide(side);

                if (sideDifferentDevice)
                {
                    var otherSideParameterString = side == EarSide.Right ? "RightProduct" : "LeftProduct";
                    var otherSideProduct = Context.Parameters[otherSideParameterString]?.GetValueAs<IProduct>();

                    if (connectedProduct != null && otherSideProduct != null)
                    {
                        validSession = connectedProduct.IsCrosBiCrosSupported == otherSideProduct.IsCrosBiCrosSupported && connectedProduct.IsCrosTxSupported == otherSideProduct.IsCrosTxSupported;
                    }
                }
                else
                {
                    if (connectedProduct != null)
                    {
                        var isTx = _CrosBiCrosHandler.IsTxSide(side);
                        validSession = (!isTx && connectedProduct.IsCrosBiCrosSupported)
                            || (isTx && connectedProduct.IsCrosTxSupported);
                    }
                }
            }

            return validSession;
        }

        /// <summary>
        /// Finds the lower-content section holding the bindable control that wraps this layout
        /// model; null when the layout has not been built or the model is not placed.
        /// </summary>
        private ISectionItem GetSection(ILayoutViewModel layoutViewModel)
        {
            if (_ScreenLayout?.LowerContentLayout?.Sections != null)
            {
                foreach (ISectionItem sectionItem in _ScreenLayout.LowerContentLayout.Sections)
                {
                    if (sectionItem.Content is IObjectItemsViewModel objectItems)
                    {
                        foreach (var item in objectItems.Items.ItemsSource)
                        {
                            if ((item as IBindableContentControlViewModel<ILayoutViewModel>)?.Content == layoutViewModel)
                            {
                                return sectionItem;
                            }
                        }
                    }
                }
            }

            return null;
        }

        private void HandleVisibility(ILayoutViewModel layoutViewModel)
        {
            if (layoutViewModel != null)
            {
                var section = GetSection(layoutViewModel);

                if (section != null)
                {
                    // The warning section is shown only while GetWarningText produced at least one
                    // line. A null title hides it, which happens when no warning applies to the
                    // selected option.
                    section.IsVisible = layoutViewModel.Title.Text != null;
                }
            }
        }
    }
}
