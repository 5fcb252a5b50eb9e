/*
 * Drives a modal message dialog whose content comes entirely from an IMessageViewParameter passed
 * under the "MessageViewParameter" key when the dialog opens. OnDialogOpened fills the footer with
 * a progress bar, up to three labeled buttons and an optional do-not-show checkbox, sets the
 * layout title and thumbnail, and keeps the caller's delegates. A button press marks the view
 * model as closing, writes the checkbox value into DialogParameters, awaits its delegate and
 * requests close with Yes, No or Cancel. When the dialog closes any other way, OnDialogClosed runs
 * the delegates flagged for that path, but only if Initialize armed it and no button cleared it.
 */
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.Fuse3.Automation.Dialog;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.Dialogs
{
    public class MessageViewModel
        : BaseViewModel, IMessageViewModel
    {
        /// <summary>
        /// Factories are kept so InitializeParameters can build footer items after construction.
        /// </summary>
        private readonly IComponentFactory? _ComponentFactory;
        private readonly IPresentationFactory? _PresentationFactory;
        private readonly IBindableFactory? _BindableFactory;

        /// <summary>
        /// UniqueId of the do-not-show checkbox, set only when a DoNotShowLabel was given; button
        /// handlers use it to find the checkbox again.
        /// </summary>
        private string? _DoNotShowId;
        private Func<Task>? _PositiveAction;
        private Func<Task>? _NeutralAction;
        private Func<Task>? _NegativeAction;
        private Func<Task>? _CloseAction;
        private Func<Task<bool>>? _CanCloseFunction;
        /// <summary>
        /// Armed by Initialize and cleared by each button handler, so OnDialogClosed runs the
        /// close-path delegates only for closes that did not come from a button.
        /// </summary>
        private bool _ShouldExecuteCloseAction;
        /// <summary>
        /// Stays empty unless the parameter supplies a non-blank id; while empty,
        /// LogActionAnalytics logs nothing.
        /// </summary>
        private string _AutomationId;
        private bool _IsClosing;

        private bool _IsCloseEnabled = true;

        public MessageViewModel(IStringServiceManager stringServiceManager,
                                ICyveZoDialogService cyvezoDialogService,
                                IComponentFactory componentFactory,
                                IPresentationFactory presentationFactory,
                                IBindableFactory bindableFactory)
            : base(stringServiceManager, cyvezoDialogService)
        {
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;

            // The footer, layout and progress bar are created only when a component factory was
            // injected; the progress bar itself comes from the bindable factory.
            if (_ComponentFactory != null)
            {
                FooterViewModel = _ComponentFactory.CreateFooterViewModel();
                FooterViewModel.IsBreakPointBasedOnParent = true;
                FooterViewModel.FooterType = FooterType.Modal;

                LayoutViewModel = _ComponentFactory.CreateLayoutViewModel();

                ProgressViewModel = _BindableFactory.CreateBindableProgressBarViewModel();
            }

            _AutomationId = string.Empty;
        }

        /// <summary>
        /// EnableUI turns this off while a button delegate runs, and the button handler turns it
        /// back on just before requesting close.
        /// </summary>
        public bool IsCloseEnabled
        {
            get { return _IsCloseEnabled; }
            set { SetProperty(ref _IsCloseEnabled, value); }
        }

        /// <summary>
        /// Every footer command's can-execute is !IsClosing and observes this property, so setting
        /// it to true disables all buttons and the checkbox at once and blocks a second press while
        /// a delegate is awaited.
        /// </summary>
        public bool IsClosing
        {
            get { return _IsClosing; }
            private set { SetProperty(ref _IsClosing, value); }
        }

        public IFooterViewModel FooterViewModel { get; }

        public ILayoutViewModel LayoutViewModel { get; }

        public IBindableProgressBarViewModel ProgressViewModel { get; }

        #region data from IMessageViewParameter

        /// <summary>
        /// Copied from the parameter in InitializeParameters; they choose which delegates
        /// OnDialogClosed runs on a close that did not come from a button.
        /// </summary>
        public bool IsPositiveActionTriggeredOnCloseAction { get; private set; }
        public bool IsNeutralActionTriggeredOnCloseAction { get; private set; }
        public bool IsNegativeActionTriggeredOnCloseAction { get; private set; }

        /// <summary>
        /// Copied from the parameter; each decides whether its button may report a checked
        /// do-not-show box as true.
        /// </summary>
        public bool IsDoNotShowTriggeredOnPositiveAction { get; private set; }
        public bool IsDoNotShowTriggeredOnNeutralAction { get; private set; }
        public bool IsDoNotShowTriggeredOnNegativeAction { get; private set; }

        #endregion

        /// <summary>
        /// A caller-supplied predicate replaces the base decision entirely; without one the base
        /// rule applies.
        /// </summary>
        public override Task<bool> CanCloseDialog()
        {
            if (_CanCloseFunction != null)
            {
                return _CanCloseFunction();
            }

            return base.CanCloseDialog();
        }

        public override async Task OnDialogOpened(IDialogParameters parameters)
        {
            // Base handling runs first, then the footer and layout are populated from the
            // parameters.
            await base.OnDialogOpened(parameters);

            await InitializeParameters(parameters);
        }

        public override async Task OnDialogClosed()
        {
            // Set first so no footer command can start while the close-path delegates run.
            IsClosing = true;

            if (_ShouldExecuteCloseAction)
            {
                // Order is positive, neutral, negative, then the close action with no flag; each
                // is awaited before the next, and several run if several flags are set. Example:
                // positive and negative flags set with both delegates present runs positive, then
                // negative, then CloseAction.
                if (IsPositiveActionTriggeredOnCloseAction && _PositiveAction != null)
                {
                    await _PositiveAction();
                }

                if (IsNeutralActionTriggeredOnCloseAction && _NeutralAction != null)
                {
                    await _NeutralAction();
                }

                if (IsNegativeActionTriggeredOnCloseAction && _NegativeAction != null)
                {
                    await _NegativeAction();
                }

                if (_CloseAction != null)
                {
                    await _CloseAction();
                }

                LogActionAnalytics();
            }

            await base.OnDialogClosed();
        }

        public override void Initialize()
        {
            base.Initialize();

            // Arms the close path; without this call OnDialogClosed never runs the close-path
            // delegates.
            _ShouldExecuteCloseAction = true;
        }

        public override Task RaiseRequestClose(IDialogResult? dialogResult = null, object? cyvezoDialogService = null)
        {
            // Every close request is passed to the logger before the base class handles it;
            // requests without a result log nothing.
            LogActionAnalytics(dialogResult);

            return base.RaiseRequestClose(dialogResult, cyvezoDialogService);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Cleared on dispose so the view model no longer holds the caller's delegates or
            // anything they capture.
            _PositiveAction = null;
            _NeutralAction = null;
            _NegativeAction = null;
            _CloseAction = null;

            _CanCloseFunction = null;
        }

        private IBindableTextBlockViewModel CreateButtonText(object text)
        {
            // Button captions stay on one line and are cut with a character-level ellipsis when
            // too long.
            var buttonText = _BindableFactory!.CreateBindableTextBlockViewModel();
            buttonText.TextWrapping = TextWrapping.NoWrap;
            buttonText.TextTrimming = TextTrimming.CharacterEllipsis;
            buttonText.Text = text;
            return buttonText;
        }

        private async Task InitializeParameters(IDialogParameters parameters)
        {
            // A missing key or a null value falls through to the else branch, which closes the
            // dialog at once.
            var messageViewParameters = parameters.SafeTryGetValue<IMessageViewParameter>("MessageViewParameter", out var isFound);
            if (messageViewParameters != null && isFound)
            {
                //Setting Progress
                ProgressViewModel.IsCollapsedWhenDisabled = true;
                // Added to the footer first and kept hidden until EnableUI enables it during a
                // button delegate; it is indeterminate because the delegate reports no progress.
                ProgressViewModel.IsEnabled = false;
                ProgressViewModel.IsIndeterminate = true;
                ProgressViewModel.HorizontalAlignment = HorizontalAlignment.Center;
                FooterViewModel.AddFooterItem(ProgressViewModel, false);

                // A button exists only for a non-null label, so a dialog has zero to three of
                // them, added in the order positive, negative, neutral.
                if (messageViewParameters.PositiveLabel != null)
                {
                    var vm = _PresentationFactory!.CreateFooterButtonViewModel();
                    vm.SetContent(CreateButtonText(messageViewParameters.PositiveLabel));
                    vm.IsVisible = messageViewParameters.PositiveLabel != null;
                    // Runs the async handler and can execute only while IsClosing is false;
                    // ObservesProperty re-queries that whenever IsClosing changes.
                    vm.Command = new AnalyticsDelegateCommand(() => OnPositive().Await(),
                                                              () => !IsClosing,
                                                              DialogAutomationIds.PositiveAction,
                                                              Category.Audit)
                        .ObservesProperty(() => IsClosing);
                    vm.AutomationId = DialogAutomationIds.PositiveAction;
                    FooterViewModel.AddFooterItem(vm, false);
                }

                if (messageViewParameters.NegativeLabel != null)
                {
                    var vm = _PresentationFactory!.CreateFooterButtonViewModel();
                    vm.SetContent(CreateButtonText(messageViewParameters.NegativeLabel));
                    vm.IsVisible = messageViewParameters.NegativeLabel != null;
                    vm.Command = new AnalyticsDelegateCommand(() => OnNegative().Await(),
                                                              () => !IsClosing,
                                                              DialogAutomationIds.NegativeAction,
                                                              Category.Audit)
                        .ObservesProperty(() => IsClosing);
                    vm.AutomationId = DialogAutomationIds.NegativeAction;
                    FooterViewModel.AddFooterItem(vm, false);
                }

                if (messageViewParameters.NeutralLabel != null)
                {
                    var vm = _PresentationFactory!.CreateFooterButtonViewModel();
                    vm.SetContent(CreateButtonText(messageViewParameters.NeutralLabel));
                    vm.IsVisible = messageViewParameters.NeutralLabel != null;
                    vm.Command = new AnalyticsDelegateCommand(() => OnNeutral().Await(),
                                                              () => !IsClosing,
                                                              DialogAutomationIds.NeutralAction,
                                                              Category.Audit)
                        .ObservesProperty(() => IsClosing);
                    vm.AutomationId = DialogAutomationIds.NeutralAction;
                    FooterViewModel.AddFooterItem(vm, false);
                }

                #region DoNotShow

                if (messageViewParameters.DoNotShowLabel != null)
                {
                    // The checkbox starts in the parameter's IsDoNotShow state and is added with
                    // the flag true, the same flag GetFooterItem uses later to look it up by id.
                    var checkVm = _BindableFactory!.CreateBindableCheckBoxViewModel<ITextViewModel>();
                    var textVm = _PresentationFactory!.CreateTextViewModel();
                    textVm.Text = messageViewParameters.DoNotShowLabel;
                    textVm.FontForeground = PresentationBrush.Primary;
                    textVm.TextWrapping = TextWrapping.NoWrap;
                    textVm.TextTrimming = TextTrimming.WordEllipsis;
                    checkVm.Content = textVm;
                    checkVm.IsVisible = messageViewParameters.DoNotShowLabel != null;
                    checkVm.IsChecked = messageViewParameters.IsDoNotShow;
                    // The command's body is empty; it only supplies the closing gate and the
                    // automation id to AnalyticsDelegateCommand.
                    checkVm.Command = new AnalyticsDelegateCommand(() => { }, () => !IsClosing, DialogAutomationIds.DoNotShowAction, Category.Audit)
                        .ObservesProperty(() => IsClosing);
                    checkVm.AutomationId = DialogAutomationIds.DoNotShowAction;

                    FooterViewModel.AddFooterItem(checkVm, true);

                    _DoNotShowId = checkVm.UniqueId;
                }

                #endregion

                // Walks every primary footer item and sets each footer button to the Normal type;
                // other items are left as they are.
                if (FooterViewModel.PrimaryFooterItems?.Items?.ItemsSource != null)
                {
                    for (int i = FooterViewModel.PrimaryFooterItems.Items.ItemsSource.Count - 1; i >= 0; i--)
                    {
                        if (FooterViewModel.PrimaryFooterItems.Items.ItemsSource[i] is IFooterButtonViewModel vm)
                        {
                            vm.FooterButtonType = FooterButtonType.Normal;
                        }
                    }
                }

                // Delegates are stored only here, so any handler that runs before parameters
                // arrive finds them null and skips them.
                _PositiveAction = messageViewParameters.PositiveAction;
                _NeutralAction = messageViewParameters.NeutralAction;
                _NegativeAction = messageViewParameters.NegativeAction;
                _CloseAction = messageViewParameters.CloseAction;
                _CanCloseFunction = messageViewParameters.CanCloseFunction;

                // The message becomes the single-line title, trimmed at word boundaries.
                LayoutViewModel.Title.Text = messageViewParameters.Message;
                LayoutViewModel.Title.TextWrapping = TextWrapping.NoWrap;
                LayoutViewModel.Title.TextTrimming = TextTrimming.WordEllipsis;
                LayoutViewModel.Thumbnail.Content = messageViewParameters.Thumbnail;
                LayoutViewModel.Thumbnail.SetHeight(MaterialAllSizes.SC);

                IsPositiveActionTriggeredOnCloseAction = messageViewParameters.IsPositiveActionTriggeredOnCloseAction;
                IsNeutralActionTriggeredOnCloseAction = messageViewParameters.IsNeutralActionTriggeredOnCloseAction;
                IsNegativeActionTriggeredOnCloseAction = messageViewParameters.IsNegativeActionTriggeredOnCloseAction;

                IsDoNotShowTriggeredOnPositiveAction = messageViewParameters.IsDoNotShowTriggeredOnPositiveAction;
                IsDoNotShowTriggeredOnNeutralAction = messageViewParameters.IsDoNotShowTriggeredOnNeutralAction;
                IsDoNotShowTriggeredOnNegativeAction = messageViewParameters.IsDoNotShowTriggeredOnNegativeAction;

                // A blank id leaves the empty default in place, which turns off analytics logging.
                if (!string.IsNullOrWhiteSpace(messageViewParameters.AutomationId))
                {
                    _AutomationId = messageViewParameters.AutomationId;
                }
            }
            else
            {
                // With no parameters there is nothing to show, so the dialog asks to close with no
                // result.
                await RaiseRequestClose();
            }
        }

        /// <summary>
        /// Writes the do-not-show choice into DialogParameters so it travels with the DialogResult
        /// that the button handler creates.
        /// </summary>
        private void AddDoNoShowParameterValue(bool canDoNotShow)
        {
            var vm = FooterViewModel.GetFooterItem(_DoNotShowId!, true);

            // Nothing is written when the checkbox is not found or is hidden.
            if (vm is IBindableCheckBoxViewModel<ITextViewModel> checkbox && checkbox.IsVisible)
            {
                var parameters = new DialogParameters();
                // True only if the button's trigger flag is set and the box is checked; an unset
                // check state counts as false. Example: a checked box with
                // IsDoNotShowTriggeredOnNegativeAction false gives false for the negative button.
                parameters.Add("IsDoNotShow", canDoNotShow && checkbox.IsChecked.GetValueOrDefault());

                DialogParameters.MergeParameters(parameters);
            }
        }

        /// <summary>
        /// Shared button sequence: lock the UI, record do-not-show, disarm the close path, await
        /// the delegate, then request close; the result is Yes here, Cancel for neutral and No for
        /// negative.
        /// </summary>
        private async Task OnPositive()
        {
            IsClosing = true;
            EnableUI(false);

            AddDoNoShowParameterValue(IsDoNotShowTriggeredOnPositiveAction);

            // Cleared before the delegate runs, so if the delegate itself leads to a close,
            // OnDialogClosed does not run the delegates again.
            _ShouldExecuteCloseAction = false;

            if (_PositiveAction != null)
            {
                await _PositiveAction();
            }

            // Closing is re-enabled before the request so the close control is usable again once
            // the delegate has finished.
            IsCloseEnabled = true;

            await RaiseRequestClose(new DialogResult(ButtonResult.Yes, DialogParameters));
        }

        private async Task OnNeutral()
        {
            IsClosing = true;
            EnableUI(false);

            AddDoNoShowParameterValue(IsDoNotShowTriggeredOnNeutralAction);

            _ShouldExecuteCloseAction = false;

            if (_NeutralAction != null)
            {
                await _NeutralAction();
            }

            IsCloseEnabled = true;

            await RaiseRequestClose(new DialogResult(ButtonResult.Cancel, DialogParameters));
        }

        private async Task OnNegative()
        {
            IsClosing = true;
            EnableUI(false);

            AddDoNoShowParameterValue(IsDoNotShowTriggeredOnNegativeAction);

            _ShouldExecuteCloseAction = false;

            if (_NegativeAction != null)
            {
                await _NegativeAction();
            }

            IsCloseEnabled = true;

            await RaiseRequestClose(new DialogResult(ButtonResult.No, DialogParameters));
        }

        /// <summary>
        /// Logs only when there is both an automation id and a result; the event name is the id
        /// followed by " Message Dialog Action", with the analytics item under the "Dialog" key.
        /// Example: id "Save" with a Yes result logs "Save Message Dialog Action".
        /// </summary>
        private void LogActionAnalytics(IDialogResult? dialogResult = null)
        {
            // Log analytics that an action was triggered from this Dialog.
            if (!string.IsNullOrWhiteSpace(_AutomationId) && dialogResult != null)
            {
                var analyticsItem = new DialogAnalyticsItem
                {
                    Id = _AutomationId,
                    IsOpened = null,
                    DialogResult = dialogResult
                };

                if (!string.IsNullOrWhiteSpace(analyticsItem.Id))
                {
                    var properties = new Dictionary<object, object>
                    {
                        { "Dialog", analyticsItem }
                    };

                    CyveZoAnalytics.Instance.Log($"{analyticsItem.Id} Message Dialog Action", Category.Audit, properties);
                }
            }
        }

        /// <summary>
        /// Disabling turns off closing and shows the progress bar; enabling does the reverse.
        /// </summary>
        private void EnableUI(bool isEnabled)
        {
            IsCloseEnabled = isEnabled;
            ProgressViewModel.IsEnabled = !isEnabled;
        }
    }
}
