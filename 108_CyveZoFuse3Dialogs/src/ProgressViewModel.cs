using Prism.Services.Dialogs;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces.PrismFork;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Dialogs
{
    /// <summary>
    /// Used by the <see cref="ProgressView"/> component.
    /// </summary>
    public class ProgressViewModel : BaseViewModel, IProgressViewModel
    {
        /// <summary>
        /// The <see cref="IPresentationFactory"/> instance.
        /// </summary>
        private readonly IPresentationFactory _PresentationFactory;

        /// <summary>
        /// The <see cref="IBindableFactory"/> instance.
        /// </summary>
        private readonly IBindableFactory _BindableFactory;

        /// <summary>
        /// Gets the <see cref="TextViewModel"/>.
        /// </summary>
        public ITextViewModel TextViewModel { get; }

        /// <summary>
        /// Gets the <see cref="IBindableProgressBarViewModel"/>.
        /// </summary>
        public IBindableProgressBarViewModel ProgressBarViewModel { get; }

        /// <summary>
        /// Action to occur.
        /// </summary>
        private Func<Task>? _Action;
        /// <summary>
        /// Whether to run the task.
        /// </summary>
        private bool _IsRunInTask;
        /// <summary>
        /// Whether to run the safe method.
        /// </summary>
        private bool _IsSafeExecution;

        /// <summary>
        /// Ctor.
        /// </summary>
        public ProgressViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IPresentationFactory presentationFactory, IBindableFactory bindableFactory) : base(stringServiceManager, cyvezoDialogService)
        {
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;
            // The factories may be null, leaving these view models null; every later use checks
            // for that.
            TextViewModel = _PresentationFactory?.CreateTextViewModel();
            if (TextViewModel is not null)
            {
                TextViewModel.FontSize = FontSize.Small;
            }
            ProgressBarViewModel = _BindableFactory?.CreateBindableProgressBarViewModel();
            if (ProgressBarViewModel is not null)
            {
                // Indeterminate by default until the dialog parameter says otherwise.
                ProgressBarViewModel.IsIndeterminate = true;
            }
        }


        /// <summary>
        /// Called when the dialog view is opened.
        /// </summary>
        public override async Task OnDialogOpened(IDialogParameters parameters)
        {
            await base.OnDialogOpened(parameters);
            await InitializeParameters(parameters);

            // With IsRunInTask the action starts on a thread-pool thread, so it does not run on
            // the UI thread.
            if (_IsRunInTask)
                await ExecuteActionInTaskAsync();
            else
                await ExecuteSafeActionOrActionAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// This method initializes the parameters used to show and format the dialog.
        /// </summary>
        private async Task InitializeParameters(IDialogParameters parameters)
        {
            // The parameter is looked up under the name ProgressViewParameter, so callers must add
            // it under exactly that key.
            var progressViewParameter = parameters.SafeTryGetValue<IProgressViewParameter>(nameof(ProgressViewParameter), out bool isSuccess);
            if (progressViewParameter is not null && isSuccess)
            {
                if (TextViewModel is not null)
                {
                    TextViewModel.Text = progressViewParameter.Text;
                }
                if (ProgressBarViewModel is not null)
                {
                    ProgressBarViewModel.IsIndeterminate = progressViewParameter.IsIndeterminate;
                }

                _IsRunInTask = progressViewParameter.IsRunInTask;
                _IsSafeExecution = progressViewParameter.IsSafeExecution;
                _Action = progressViewParameter.Action;
            }
            else
            {
                // Without a valid parameter the dialog closes at once and no action runs.
                await RaiseRequestClose(null);
            }
        }

        /// <summary>
        /// Executes the delegated action in a background task.
        /// </summary>
        private Task ExecuteActionInTaskAsync()
        {
            return Task.Run(async () =>
            {
                await ExecuteSafeActionOrActionAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Executes the delegated action, either safely or directly.
        /// </summary>
        private async Task ExecuteSafeActionOrActionAsync()
        {
            if (_IsSafeExecution)
            {
                await ExecuteSafeActionAsync().ConfigureAwait(false);
            }
            else
            {
                await ExecuteActionAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Executes the delegated action and then closes the dialog.
        /// </summary>
        private async Task ExecuteActionAsync()
        {
            // With no action the dialog is never closed by this view model.
            if (_Action is not null)
            {
                await _Action().ConfigureAwait(false);
                // Closing is dispatched to the UI thread at ContextIdle, after pending input and
                // layout work, because the awaited action may have finished on another thread.
                await Application.Current.Dispatcher.BeginInvoke((Action)(() => RaiseRequestClose(null).Await()), DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// Executes the delegated action ignoring any exception and then closes the dialog.
        /// </summary>
        private async Task ExecuteSafeActionAsync()
        {
            if (_Action is not null)
            {
                try
                {
                    // Any exception from the action is swallowed, and the finally block still
                    // closes the dialog.
                    await _Action().ConfigureAwait(false);
                }
                catch { }
                finally
                {
                    await Application.Current.Dispatcher.BeginInvoke((Action)(() => RaiseRequestClose(null).Await()), DispatcherPriority.ContextIdle);
                }
            }
        }
    }
}
