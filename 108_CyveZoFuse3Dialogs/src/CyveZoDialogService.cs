/*
 * Wraps a Prism-style dialog service so that each shown dialog also gets identifying parameters,
 * opened and closed analytics entries, and DialogOpenedEvent and DialogClosedEvent publications
 * carrying the list of open dialog ids. All work on WPF windows goes through
 * ThreadingExtensions.RunOnUIThreadAsync. Show requests are dropped unless the main window is
 * visible or forceShow is set. Lookups, title updates and close requests scan
 * Application.Current.Windows, skipping the main window and any window whose DataContext is not
 * ICyveZoDialogAware, and match on its DialogId. No list of dialogs is stored; the open-dialog
 * list is rebuilt from the window collection each time it is needed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.Analytics.Data.Models;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Dialogs.Extensions;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces.PrismFork;
using CyveZo.Fuse3.Presentation.Interfaces;
using Unity;
using Unity.Resolution;

namespace CyveZo.Fuse3.Dialogs
{
    public class CyveZoDialogService : ICyveZoDialogService
    {
        /// <summary>
        /// Receives the name, the prepared parameters, the window name and the view overrides and
        /// does the actual showing; this class only adds bookkeeping around it.
        /// </summary>
        private readonly IDialogServiceFork _DialogServiceFork;
        /// <summary>
        /// May be null, so every use goes through ?. and a missing logger just means nothing is
        /// logged.
        /// </summary>
        private readonly IAnalyticsLogger _AnalyticsLogger;
        /// <summary>
        /// May be null, in which case the opened and closed events are simply not published.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Unity's OptionalDependency lets the logger and aggregator be injected as null when they
        /// are not registered, while the dialog service itself is required.
        /// </summary>
        public CyveZoDialogService(
            IDialogServiceFork dialogService,
            [OptionalDependency] IAnalyticsLogger analyticsLogger,
            [OptionalDependency] IEventAggregator eventAggregator)
        {
            _DialogServiceFork = dialogService;
            _AnalyticsLogger = analyticsLogger;
            _EventAggregator = eventAggregator;
        }

        /// <summary>
        /// Shows a modeless dialog. Parameters are stamped before the UI-thread hop; on the UI
        /// thread the open list is rebuilt, the new name appended and published, and an opened
        /// entry logged. The wrapped ShowAsync then gets a callback that logs the close, runs the
        /// caller's callback and publishes the closed list.
        /// </summary>
        public Task ShowAsync(
            string name,
            IDialogParameters parameters = null,
            Func<IDialogResult, Task> callback = null,
            bool isBlur = false,
            string windowName = null,
            string automationId = null,
            bool forceShow = false,
            params ResolverOverride[] viewOverrides)
        {
            // Runs on the calling thread and adds keys to the caller's parameters object; with
            // null parameters nothing is added.
            InitializeParameters(name, parameters, isBlur, automationId, windowName);

            return ThreadingExtensions.RunOnUIThreadAsync(() =>
            {
                // IsVisible != true also treats a missing Application or MainWindow (null) as
                // invisible, so with no main window the request is silently dropped and the
                // returned task still completes.
                if (!forceShow && Application.Current?.MainWindow?.IsVisible != true)
                {
                    // ignore when main window is invisible unless forceShow is true
                    return;
                }

                GetDialogsOpenedAsync().Await(dialogsOpened =>
                {
                    // Original Dialog Service can't track dialogs opened for the same pop-up/window
                    // manually track them, add dialog, then pass on to be shown
                    dialogsOpened.Add(name);
                    // Publishing happens before the wrapped service is asked to show the dialog,
                    // and DialogType.Modeless marks this path.
                    _EventAggregator?.GetEvent<DialogOpenedEvent>()?.Publish(new DialogEventArgs(DialogType.Modeless, dialogsOpened));

                    // A blank automationId makes LogAnalytics do nothing, so only dialogs given an
                    // automation id produce analytics entries.
                    DialogAnalyticsItem analyticsItem = new DialogAnalyticsItem { Id = automationId, IsOpened = true };
                    LogAnalytics(analyticsItem);

                    _DialogServiceFork.ShowAsync(
                        name,
                        parameters,
                        async (dialogResult) =>
                        {
                            // Reassigns the captured local instead of changing the already logged
                            // opened item, so that entry keeps IsOpened true.
                            analyticsItem = new DialogAnalyticsItem { Id = automationId, IsOpened = false };
                            LogAnalytics(analyticsItem);
                            // A null caller callback becomes Task.CompletedTask, so the closed
                            // event is still published after this await.
                            await (callback?.Invoke(dialogResult) ?? Task.CompletedTask);

                            // Original Dialog Service can't track dialogs opened for the same pop-up/window
                            // manually track them, add dialog, then publish it
                            GetDialogsOpenedAsync().Await(dialogsOpened =>
                            {
                                _EventAggregator?.GetEvent<DialogClosedEvent>()
                                    ?.Publish(new DialogEventArgs(DialogType.Modeless, dialogsOpened));
                            });
                        },
                        windowName,
                        viewOverrides).Await();
                });
            });
        }

        /// <summary>
        /// Modal counterpart of ShowAsync that also returns the dialog's result; isBlur defaults to
        /// true here, unlike ShowAsync.
        /// </summary>
        public async Task<IDialogResult> ShowDialogAsync(
            string name,
            IDialogParameters parameters = null,
            bool isBlur = true,
            string windowName = null,
            string automationId = null,
            bool forceShow = false,
            params ResolverOverride[] viewOverrides)
        {
            // Default result when the dialog is never shown, e.g. the main window is hidden:
            // ButtonResult.None with the caller's parameters, which by then hold the keys added by
            // InitializeParameters.
            var dialogResult = new DialogResult(ButtonResult.None, parameters);
            // Passed to the wrapped service as its result callback; it copies Result and
            // Parameters into a new DialogResult stored in the captured local returned at the end.
            void updateDialogResult(IDialogResult result)
            {
                dialogResult = new DialogResult(result.Result, result.Parameters);
            }

            InitializeParameters(name, parameters, isBlur, automationId, windowName);

            await ThreadingExtensions.RunOnUIThreadAsync(() =>
            {
                if (!forceShow && Application.Current?.MainWindow?.IsVisible != true)
                {
                    // ignore when main window is invisible unless forceShow is true
                    return;
                }

                // Same opened-list handling as ShowAsync, but tagged DialogType.Modal.
                GetDialogsOpenedAsync().Await(dialogsOpened =>
                {
                    // Original Dialog Service can't track dialogs opened for the same pop-up/window
                    // manually track them, add dialog, then pass on to be shown
                    dialogsOpened.Add(name);
                    // Same opened-list publication as ShowAsync but tagged DialogType.Modal so
                    // subscribers can tell modal from modeless dialogs.
                    _EventAggregator?.GetEvent<DialogOpenedEvent>()?.Publish(new DialogEventArgs(DialogType.Modal, dialogsOpened));

                    DialogAnalyticsItem analyticsItem = new DialogAnalyticsItem { Id = automationId, IsOpened = true };
                    LogAnalytics(analyticsItem);

                    // The close analytics and closed event run in the continuation passed to Await
                    // for the wrapped ShowDialogAsync task, not in the result callback.
                    _DialogServiceFork.ShowDialogAsync(name, parameters, updateDialogResult, windowName, viewOverrides).Await(() =>
                    {
                        analyticsItem = new DialogAnalyticsItem { Id = automationId, IsOpened = false };
                        LogAnalytics(analyticsItem);

                        // Original Dialog Service can't track dialogs opened for the same pop-up/window
                        // manually track them, add dialog, then publish it
                        GetDialogsOpenedAsync()
                            .Await(dialogsOpened =>
                            {
                                _EventAggregator?.GetEvent<DialogClosedEvent>()?.Publish(new DialogEventArgs(DialogType.Modal, dialogsOpened));
                            });
                    });
                });
            });

            // Holds whatever updateDialogResult last stored, or the None default if it never ran.
            return dialogResult;
        }

        /// <summary>
        /// Sets Title on one dialog's view model: with a blank dialogId the first dialog-aware
        /// window found gets it, otherwise the first whose DialogId matches ignoring case. If
        /// nothing matches, nothing changes.
        /// </summary>
        public Task UpdateDialogTitleAsync(object title, string dialogId = null)
        {
            return ThreadingExtensions.RunOnUIThreadAsync(() =>
                    {
                        var allWindows = Application.Current?.Windows;
                        if (allWindows is not null)
                        {
                            // Walks from the last window in Application.Windows back, so the
                            // newest match wins; the main window and windows without an
                            // ICyveZoDialogAware DataContext never match.
                            for (int i = allWindows.Count - 1; i >= 0; i--)
                            {
                                ICyveZoDialogAware dialogAwareViewModel = GetCyveZoDialogAwareFromWindow(allWindows[i]);

                                if (dialogAwareViewModel != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(dialogId))
                                    {
                                        // A null DialogId yields false through ?? false, so a view
                                        // model without an id never matches a non-blank dialogId.
                                        if (!(dialogAwareViewModel.DialogId?.Equals(dialogId, StringComparison.OrdinalIgnoreCase) ?? false))
                                        {
                                            continue;
                                        }
                                    }

                                    dialogAwareViewModel.Title = title;

                                    // Returning stops the scan, so at most one view model receives
                                    // the title.
                                    return;
                                }
                            }
                        }
                    });
        }

        /// <summary>
        /// Same scan and matching as UpdateDialogTitleAsync; a blank dialogId asks whether any
        /// dialog-aware window is open at all.
        /// </summary>
        public async Task<bool> IsDialogOpenAsync(string dialogId = null)
        {
            // Written inside the UI-thread action and read after the await, which completes once
            // the action has run.
            var isDialogOpen = false;

            await ThreadingExtensions.RunOnUIThreadAsync(() =>
            {
                var allWindows = Application.Current?.Windows;
                if (allWindows is not null)
                {
                    for (int i = allWindows.Count - 1; i >= 0; i--)
                    {
                        ICyveZoDialogAware dialogAwareViewModel = GetCyveZoDialogAwareFromWindow(allWindows[i]);

                        if (dialogAwareViewModel != null)
                        {
                            if (!string.IsNullOrWhiteSpace(dialogId))
                            {
                                if (!(dialogAwareViewModel.DialogId?.Equals(dialogId, StringComparison.OrdinalIgnoreCase) ?? false))
                                {
                                    continue;
                                }
                            }

                            isDialogOpen = true;

                            return;
                        }
                    }
                }
            });


            return isDialogOpen;
        }

        /// <summary>
        /// Asks only the first window found, scanning from the end, whose DialogId equals dialogId
        /// ignoring case to close with dialogResult; a null dialogId matches nothing because
        /// string.Equals with a null argument is false.
        /// </summary>
        public Task RaiseRequestCloseDialogAsync(string dialogId, IDialogResult dialogResult = null)
        {
            return ThreadingExtensions.RunOnUIThreadAsync(() =>
                    {
                        var allWindows = Application.Current?.Windows;
                        if (allWindows is not null)
                        {
                            for (int i = allWindows.Count - 1; i >= 0; i--)
                            {
                                ICyveZoDialogAware dialogAwareViewModel = GetCyveZoDialogAwareFromWindow(allWindows[i]);

                                if (dialogAwareViewModel?.DialogId?.Equals(dialogId, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    dialogAwareViewModel.RaiseRequestClose(dialogResult).Await();

                                    return;
                                }
                            }
                        }
                    });
        }

        /// <summary>
        /// Asks every dialog-aware window except those with an excluded id to close with a null
        /// result; ids are compared ignoring case, and null or empty excludedDialogIds closes all
        /// of them.
        /// </summary>
        public Task RaiseRequestCloseAllDialogsAsync(params string[] excludedDialogIds)
        {
            return ThreadingExtensions.RunOnUIThreadAsync(() =>
            {
                var allWindows = Application.Current?.Windows;
                if (allWindows is not null)
                {
                    for (int i = allWindows.Count - 1; i >= 0; i--)
                    {
                        ICyveZoDialogAware dialogAwareViewModel = GetCyveZoDialogAwareFromWindow(allWindows[i]);
                        // Reset for each window; a null view model never matches an exclusion but
                        // is then skipped by the null check below.
                        var shouldClose = true;

                        if (excludedDialogIds != null)
                        {
                            for (int y = 0; y < excludedDialogIds.Length; y++)
                            {
                                if (dialogAwareViewModel?.DialogId?.Equals(excludedDialogIds[y], StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    shouldClose = false;
                                    break;
                                }
                            }
                        }

                        if (shouldClose && dialogAwareViewModel != null)
                        {
                            dialogAwareViewModel.RaiseRequestClose(null).Await();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Counts only windows, other than the main window, whose DataContext is
        /// ICyveZoDialogAware.
        /// </summary>
        public async Task<int> GetTotalDialogsOpenedAsync()
        {
            int totalDialogs = 0;

            await ThreadingExtensions.RunOnUIThreadAsync(() =>
                    {
                        WindowCollection windows = Application.Current?.Windows;
                        if (windows is not null)
                        {
                            for (int i = windows.Count - 1; i >= 0; i--)
                            {
                                // Application.Current is dereferenced without ?. here because
                                // windows was just read from it and checked for null.
                                if (windows[i] != Application.Current.MainWindow)
                                {
                                    FrameworkElement window = windows[i];
                                    if (window is not null)
                                    {
                                        // Ignoring dialogs that don't support ICyveZoDialogAware
                                        if (window.DataContext is ICyveZoDialogAware)
                                        {
                                            // We only want to count the dialogs in the eyes of ICyveZoDialogAware
                                            totalDialogs += 1;
                                        }
                                    }
                                }
                            }
                        }
                    });

            return totalDialogs;
        }

        /// <summary>
        /// Returns DialogIds in reverse Application.Windows order; null ids and duplicates are kept
        /// as found, e.g. two windows with id A give A, A. ShowAsync and ShowDialogAsync build
        /// their event lists from this.
        /// </summary>
        public async Task<IList<string>> GetDialogsOpenedAsync()
        {
            IList<string> dialogs = new List<string>();

            await ThreadingExtensions.RunOnUIThreadAsync(() =>
                    {
                        WindowCollection windows = Application.Current?.Windows;
                        if (windows is not null)
                        {
                            for (int i = windows.Count - 1; i >= 0; i--)
                            {
                                if (windows[i] != Application.Current.MainWindow)
                                {
                                    FrameworkElement window = windows[i];
                                    if (window is not null)
                                    {
                                        // Ignoring dialogs that don't support ICyveZoDialogAware
                                        if (window.DataContext is ICyveZoDialogAware vm)
                                        {
                                            // We only want to count the dialogs in the eyes of ICyveZoDialogAware
                                            dialogs.Add(vm.DialogId);
                                        }
                                    }
                                }
                            }
                        }
                    });

            return dialogs;
        }

        /// <summary>
        /// Returns the matching Window as object, or null; unlike the other lookups DialogId is
        /// compared with ==, which is case-sensitive, and a null dialogId matches a view model
        /// whose DialogId is null.
        /// </summary>
        public async Task<object> GetDialogByIdAsync(string dialogId)
        {
            Window window = null;

            await ThreadingExtensions.RunOnUIThreadAsync(() =>
            {
                WindowCollection windows = Application.Current?.Windows;
                if (windows is not null)
                {
                    for (int i = windows.Count - 1; i >= 0; i--)
                    {
                        if (windows[i] != Application.Current.MainWindow)
                        {
                            FrameworkElement frameworkElement = windows[i];
                            if (frameworkElement is not null)
                            {
                                // Ignoring dialogs that don't support ICyveZoDialogAware
                                if (frameworkElement.DataContext is ICyveZoDialogAware dialogAware)
                                {
                                    if (dialogAware.DialogId == dialogId)
                                    {
                                        window = windows[i];
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return window;
        }

        /// <summary>
        /// Finds the dialog with dialogId, asks one window it owns to close, then calls
        /// closeHandler with the found view model as sender.
        /// </summary>
        public Task ActualRaiseRequestCloseDialogAsync(string dialogId, IDialogResult dialogResult = null, EventHandler<Presentation.Interfaces.Events.RequestCloseEventArgs> closeHandler = null)
        {
            return ThreadingExtensions.RunOnUIThreadAsync(() =>
                    {
                        var allWindows = Application.Current?.Windows;
                        if (allWindows is not null)
                        {
                            ICyveZoDialogAware toBeClosedDialog = null;
                            Window toBeClosedWindow = null;

                            // Forward order matters: a later window matching dialogId replaces the
                            // earlier match, and only windows after the current match are checked
                            // for being owned by it.
                            for (int i = 0; i < allWindows.Count; i++)
                            {
                                ICyveZoDialogAware dialogAwareViewModel = GetCyveZoDialogAwareFromWindow(allWindows[i]);

                                if (dialogAwareViewModel?.DialogId?.Equals(dialogId, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    toBeClosedDialog = dialogAwareViewModel;
                                    toBeClosedWindow = allWindows[i];
                                }
                                else if (toBeClosedWindow is not null)
                                {
                                    // The first owned window with a dialog-aware view model is
                                    // asked to close with a null result and the loop ends, so at
                                    // most one child is closed.
                                    if (allWindows[i].Owner == toBeClosedWindow)
                                    {
                                        dialogAwareViewModel = GetCyveZoDialogAwareFromWindow(allWindows[i]);

                                        if (dialogAwareViewModel != null)
                                        {
                                            dialogAwareViewModel.RaiseRequestClose(null).Await();

                                            break;
                                        }
                                    }
                                }
                            }

                            // Runs whenever Application.Windows exists, even with no match, when
                            // the sender is null; the found dialog itself is not asked to close
                            // here, and dialogResult reaches the handler inside
                            // RequestCloseEventArgs.
                            closeHandler?.Invoke(toBeClosedDialog, new Presentation.Interfaces.Events.RequestCloseEventArgs(dialogResult));
                        }
                    });
        }

        #region Private Methods

        /// <summary>
        /// Stamps identifying keys into the caller's parameters so the wrapped service can read
        /// them back from the shown dialog.
        /// </summary>
        private void InitializeParameters(string name, IDialogParameters parameters = null, bool isBlur = false, string automationId = null, string windowName = null)
        {
            if (parameters is not null)
            {
                // used for DialogServiceFork to be able to retrieved opened dialog's name via window provider event on DialogAware.RequestClose
                parameters.Add("DialogId", name);
                // used for DialogServiceFork to be able to retrieved whether dialog has isBlur parameter
                parameters.Add("BlurParentDialog", isBlur);
                // used for DialogServiceFork to be able to retrieved opened dialog's automation id via window provider event
                parameters.Add("AutomationId", automationId);

                // Only the exact window name HiddenRendererDialogWindow gets fixed Left and Top
                // values added.
                if (windowName == "HiddenRendererDialogWindow")
                {
                    parameters.Add("Left", 1073741823.5);
                    parameters.Add("Top", 1073741823.5);
                }
            }
        }

        /// <summary>
        /// Returns null for the main window, a null window, or a DataContext that is not
        /// ICyveZoDialogAware; Application.Current must not be null here.
        /// </summary>
        private ICyveZoDialogAware GetCyveZoDialogAwareFromWindow(Window window)
        {
            ICyveZoDialogAware dialogAwareViewModel = null;

            if (window != Application.Current.MainWindow)
            {
                FrameworkElement frameworkElement = window;
                if (frameworkElement is not null)
                {
                    dialogAwareViewModel = frameworkElement.DataContext as ICyveZoDialogAware;
                }
            }

            return dialogAwareViewModel;
        }

        /// <summary>
        /// Logs nothing for a null item or a blank Id. For Id SaveDlg with IsOpened true the
        /// message is "SaveDlg Dialog Opened" at Debug, with the item under the key Dialog.
        /// </summary>
        private void LogAnalytics(DialogAnalyticsItem analyticsItem)
        {
            if (!string.IsNullOrWhiteSpace(analyticsItem?.Id))
            {
                IDictionary<object, object> analytics = new Dictionary<object, object> { { "Dialog", analyticsItem } };
                // A null IsOpened counts as closed.
                var logTye = analyticsItem.IsOpened.HasValue && analyticsItem.IsOpened.Value ? "Dialog Opened" : "Dialog Closed";

                _AnalyticsLogger?.Log(analyticsItem.Id + " " + logTye, XPlatform.Logging.Interfaces.Category.Debug, analytics);
            }
        }

        #endregion
    }
}
