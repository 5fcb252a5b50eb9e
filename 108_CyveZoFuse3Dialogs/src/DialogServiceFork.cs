using Prism.Mvvm;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces.PrismFork;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Threading.Tasks;
using System.Windows;
using Unity;
using Unity.Resolution;
using System;
using System.Linq;
using System.Windows.Threading;
using System.ComponentModel;
using CyveZo.Fuse3.Presentation.Interfaces.Events;
using CyveZo.Fuse3.Dialogs.Extensions;


namespace CyveZo.Fuse3.Dialogs
{
    /// <summary>
    /// Implements <see cref="IDialogServiceFork"/> interface to show the dialog <see cref="IDialogWindow"/>.
    /// </summary>
    public class DialogServiceFork : IDialogServiceFork
    {
        /// <summary>
        /// Unity object.
        /// </summary>
        private readonly IUnityContainer _containerExtension;
        /// <summary>
        /// The current <see cref="Window"/> that displays the <see cref="IDialogWindow"/>.
        /// </summary>
        private IDialogWindow? _DialogWindow = null;

        /// <summary>
        /// This ctor injects the <see cref="IUnityContainer"/>.
        /// </summary>
        public DialogServiceFork(IUnityContainer containerExtension)
        {
            _containerExtension = containerExtension;
        }

        /// <summary>
        /// Wraps the Prism Show method for use with Prism MVVM requirements.
        /// </summary>
        public Task ShowAsync(string name, IDialogParameters parameters, Func<IDialogResult, Task>? callback, string? windowName = null, params ResolverOverride[] viewOverrides)
        {
            return ShowDialogInternalAsync(name, parameters, callback, null, false, windowName, viewOverrides);
        }

        /// <summary>
        /// Wraps the Prism ShowDialog method for use with Prism MVVM requirements.
        /// </summary>
        public Task ShowDialogAsync(string name, IDialogParameters parameters, Action<IDialogResult>? updateDialogResult, string? windowName = null, params ResolverOverride[] viewOverrides)
        {
            return ShowDialogInternalAsync(name, parameters, null, updateDialogResult, true, windowName, viewOverrides);
        }

        /// <summary>
        /// Wraps the Prism Show or ShowDialog method for use with Prism MVVM requirements.
        /// </summary>
        private Task ShowDialogInternalAsync(string name, IDialogParameters? parameters, Func<IDialogResult, Task>? callback, Action<IDialogResult>? updateDialogResult, bool isModal, string? windowName = null, params ResolverOverride[] viewOverrides)
        {
            if (parameters is null)
                parameters = new DialogParameters();

            // Each call replaces the stored window, so only the most recent dialog is tracked by
            // the cleanup.
            _DialogWindow = CreateDialogWindow(windowName);
            // Events are hooked before content is set and before the window is shown, so the
            // Loaded and Activated handlers are in place when the window first fires them.
            ConfigureDialogWindowEvents(_DialogWindow, parameters, callback, updateDialogResult);
            ConfigureDialogWindowContent(name, _DialogWindow, parameters, viewOverrides);

            // For a modal dialog the returned task completes only after the dialog closes, because
            // ShowDialog blocks until then.
            return ShowDialogWindow(_DialogWindow, isModal);
        }

        /// <summary>
        /// Shows the Dialog Window (non-MVVM).
        /// </summary>
        protected virtual Task ShowDialogWindow(IDialogWindow dialogWindow, bool isModal)
        {
            // A minimized main window cannot usefully own a dialog, so the main window is restored
            // first and the dialog is shown from the state-change handler.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                EventHandler? stateChangedHandler = null;
                stateChangedHandler = (s, e) =>
                {
                    // Unsubscribes first so the handler runs once per restore, and shows the window
                    // and mode captured for this call. Queued at Send priority rather than shown
                    // inline, so the main window finishes its state change before a modal loop starts.
                    Application.Current.MainWindow.StateChanged -= stateChangedHandler;
                    Application.Current.Dispatcher.BeginInvoke((Action)(() => ShowDialogWindowIfNotMinimized(dialogWindow, isModal).Await()), DispatcherPriority.Send);
                };
                Application.Current.MainWindow.StateChanged += stateChangedHandler;
                // A dialog that closed before the main window was restored is never shown.
                dialogWindow.Closed += (s, e) => Application.Current.MainWindow.StateChanged -= stateChangedHandler;
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                // Completes at once even for a modal dialog, so callers cannot await the dialog's
                // closing on this path.
                return Task.CompletedTask;
            }
            else
                return ShowDialogWindowIfNotMinimized(dialogWindow, isModal);
        }

        private Task ShowDialogWindowIfNotMinimized(IDialogWindow dialogWindow, bool isModal)
        {
            if (isModal)
            {
                dialogWindow.ShowDialog();
            }
            else
            {
                dialogWindow.Show();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates the Dialog Window (non-MVVM).
        /// </summary>
        protected virtual IDialogWindow CreateDialogWindow(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return _containerExtension.Resolve<IDialogWindow>();
            else
                return _containerExtension.Resolve<IDialogWindow>(name);
        }

        /// <summary>
        /// Configures the Dialog Window Content (MVVM).
        /// </summary>
        protected virtual void ConfigureDialogWindowContent(string dialogName, IDialogWindow window, IDialogParameters parameters, params ResolverOverride[]? viewOverrides)
        {
            // A null override array takes the plain named resolve; an empty array goes through the
            // overload that accepts overrides.
            var view = viewOverrides is null ? _containerExtension.Resolve<object>(dialogName) : _containerExtension.Resolve<object>(dialogName, viewOverrides);
            if (view is not FrameworkElement dialogContent)
                throw new NullReferenceException("A dialog's content must be a FrameworkElement");

            // Auto-wiring is turned on only when the view has no DataContext and wiring was never
            // set, so an explicit false or a view model supplied in advance is kept.
            if (dialogContent is FrameworkElement frameworkElement && frameworkElement.DataContext == null)
            {
                if (ViewModelLocator.GetAutoWireViewModel(frameworkElement) == null)
                    ViewModelLocator.SetAutoWireViewModel(frameworkElement, true);
            }

            // The view model must exist by this point, so the auto-wiring above has to attach it
            // when the view is built.
            if (dialogContent.DataContext is not ICyveZoDialogAware viewModel)
                throw new NullReferenceException("A dialog's ViewModel must implement the ICyveZoDialogAware interface");

            ConfigureDialogWindowProperties(window, dialogContent, viewModel);      
            // OnDialogOpened runs after content and owner are set but before the window is shown.
            Prism.Common.MvvmHelpers.ViewAndViewModelAction<ICyveZoDialogAware>(viewModel, d => d.OnDialogOpened(parameters));
        }

        /// <summary>
        /// Configures the Dialog Window events.
        /// </summary>
        protected virtual void ConfigureDialogWindowEvents(IDialogWindow dialogWindow, IDialogParameters parameters, Func<IDialogResult, Task>? callback, Action<IDialogResult>? updateDialogResult)
        {
            var window = dialogWindow as Window;
            EventHandler<RequestCloseEventArgs> requestCloseHandler = (s, e) =>
            {
                // A null event argument leaves the result null; the closed handler later replaces
                // it with ButtonResult.None.
                dialogWindow.Result = e?.DialogResult; ;
                dialogWindow.Close();
            };

            RoutedEventHandler? loadedHandler = null;
            loadedHandler = (o, e) =>
            {
                // The close request is hooked on Loaded, once, because the view model is reached
                // through the window only after content is set.
                dialogWindow.Loaded -= loadedHandler;
                var viewModel = dialogWindow.GetDialogViewModel();
                viewModel.RequestClose += requestCloseHandler;
            };
            dialogWindow.Loaded += loadedHandler;

            EventHandler? activatedHandler = null;
            activatedHandler = (o, e) =>
            {
                if (window is not null)
                    window.Activated -= activatedHandler;

                // Owner is set again on first activation, in case no suitable owner was loaded
                // when the properties were configured.
                SetOwner(dialogWindow);
            };
            if (window is not null)
                window.Activated += activatedHandler;

            bool closeConfirmed = false;
            CancelEventHandler? closingHandler = null;
            closingHandler = (o, e) =>
            {
                // An answer CanCloseDialog has not yet given cancels this close; the window is
                // then closed again once it has returned true.
                if (!closeConfirmed)
                {
                    Task<bool> canClose = dialogWindow.GetDialogViewModel().CanCloseDialog();
                    bool isPending = !canClose.IsCompleted;
                    if (isPending)
                        e.Cancel = true;
                    canClose.Await(p =>
                    {
                        if (!p)
                            e.Cancel = true;
                        else if (isPending)
                        {
                            closeConfirmed = true;
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => dialogWindow.Close()));
                        }
                    });
                    if (isPending)
                        return;
                }
                _DialogWindow?.Owner?.Activate();
            };
            dialogWindow.Closing += closingHandler;

            EventHandler? closedHandler = null;
            closedHandler = (o, e) =>
            {

                if (window is not null)
                    window.Activated -= activatedHandler;

                // Every handler is detached on close so the window and view model do not stay
                // reachable through these events.
                dialogWindow.Closed -= closedHandler;
                dialogWindow.Closing -= closingHandler;
                dialogWindow.GetDialogViewModel().RequestClose -= requestCloseHandler;

                dialogWindow.GetDialogViewModel().OnDialogClosed().Await(() =>
                {
                    // Guarantees a non-null result for the callbacks when the window was closed
                    // without a close request.
                    if (dialogWindow.Result is null)
                        dialogWindow.Result = new DialogResult(ButtonResult.None, parameters);

                    updateDialogResult?.Invoke(dialogWindow.Result);

                    Action cleanup = () =>
                    {
                        (dialogWindow.DataContext as IDisposable)?.Dispose();
                        dialogWindow.DataContext = null;

                        (dialogWindow.Content as IDisposable)?.Dispose();
                        dialogWindow.Content = null;

                        (_DialogWindow as IDisposable)?.Dispose();
                        _DialogWindow = null;
                    };

                    // When a callback is given, cleanup waits for it to finish, so the callback
                    // can still read the window's content and DataContext.
                    if (callback is object)
                    {
                        callback(dialogWindow.Result).Await(() =>
                        {
                            cleanup.RunOnUIThreadAsync(DispatcherPriority.Send).Await();
                        });
                    }
                    else
                    {
                        cleanup.RunOnUIThreadAsync(DispatcherPriority.Send).Await();
                    }
                });
            };
            dialogWindow.Closed += closedHandler;
        }

        /// <summary>
        /// Configures the Dialog Window properties (MVVM).
        /// </summary>
        protected virtual void ConfigureDialogWindowProperties(IDialogWindow window, FrameworkElement dialogContent, ICyveZoDialogAware viewModel)
        {
            var style = Dialog.GetWindowStyle(dialogContent);
            if (style is not null)
                window.Style = style;

            window.Content = dialogContent;
            window.DataContext = viewModel;

            SetOwner(window);
        }

        private void SetOwner(IDialogWindow window)
        {
            // An owner that is already set is kept; without an application there are no windows to
            // choose from.
            if (window?.Owner is null && Application.Current is not null)
            {
                // Try setting the Owner from the active window, then the last other dialog window,
                // then the main window.
                try
                {
                    // Add to Owner if there is an Active Window
                    Window? owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
                    SetOwner(window, owner);

                    // Add to Owner if the Owner was not set and there is a Last Window
                    if (window.Owner is null)
                    {
                        // The latest other dialog window is used, so a dialog opened from another
                        // dialog stacks above it.
                        owner = Application.Current.Windows.OfType<Window>()
                            .LastOrDefault(x =>
                            x is IDialogWindow &&
                            !ReferenceEquals(x, window));
                        SetOwner(window, owner);

                        // Add to Owner if the Owner was not set and there IS a Main Window
                        if (window.Owner is null)
                        {
                            owner = Application.Current.MainWindow;
                            SetOwner(window, owner);
                        }
                    }
                }
                catch
                {
                    // Ignore if an Owner could not be set.
                }
            }
        }

        private void SetOwner(IDialogWindow window, Window? owner)
        {
            // A window cannot own itself, and an owner that is not loaded or whose message view
            // model is closing is skipped so the dialog does not follow a window that is going
            // away.
            if (window is not null && owner is not null && !ReferenceEquals(window, owner))
                if (owner.IsLoaded && !(owner.DataContext is IMessageViewModel { IsClosing: true }))
                    window.Owner = owner;
        }
    }
}
