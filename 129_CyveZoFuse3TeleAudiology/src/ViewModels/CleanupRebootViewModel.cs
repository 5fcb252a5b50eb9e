/*
 * Cleanup-after-reboot step. It shows the inherited start button disabled with its progress
 * indicator, disables the "Home" menu, and starts a background wait of up to 30 seconds. When the
 * wait ends it re-enables "Home" and raises the context's action-performed step. Dispose cancels
 * the wait, which also ends the loop and still runs OnThreadFinished. _CancellationTokenSource
 * limits each instance to one running wait.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using Prism.Events;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class CleanupRebootViewModel : StartViewModel, ICleanupRebootViewModel
    {
        /// <summary>
        /// Converted to 30000 ms in StartThreadAsync.
        /// </summary>
        private const int TIME_OUT_IN_SECONDS = 30;
        private readonly IMenuService _MenuService;

        private CancellationTokenSource? _CancellationTokenSource;

        public CleanupRebootViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IComponentFactory componentFactory,
            IBindableFactory bindableFactory,
            IMenuService menuService
            ) : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory)
        {
            this._MenuService = menuService;
        }

        public override void Initialize()
        {
            base.Initialize();
            InitializeStartButton();
            _MenuService?.DisableMenu("Home");
            // The task is not awaited, so Initialize returns while the wait continues in the
            // background.
            StartThreadAsync(TIME_OUT_IN_SECONDS);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The delay inside the loop ignores the token, so cancellation is noticed only at the
            // next loop check, up to about one second later.
            StopThread();
        }

        private void InitializeStartButton()
        {
            StartButton.IsEnabled = false;
            SetStartButtonProgressVisibility(true);
        }

        private async Task StartThreadAsync(int timeoutTimeSpanInSeconds)
        {
            // A second call while a token source exists does nothing.
            if (_CancellationTokenSource == null)
            {
                _CancellationTokenSource = new CancellationTokenSource();
                // Because of ConfigureAwait(false), the code after the wait, including
                // OnThreadFinished, is not marshalled back to the calling thread.
                await OnThreadAsync(timeoutTimeSpanInSeconds*1000, _CancellationTokenSource.Token).ConfigureAwait(false);
            }
        }

        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                // Clearing the field makes a repeated StopThread a no-op and lets StartThreadAsync
                // start a new wait.
                _CancellationTokenSource = null;
            }
        }

        private async Task OnThreadAsync(int timeoutTimeSpanInMilliseconds, CancellationToken token)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            while (!token.IsCancellationRequested)
            {
                // Elapsed time is checked once per second. With 30000 ms the loop breaks on the
                // first check after 30000 ms have passed, around the 31st second.
                if (stopWatch.ElapsedMilliseconds > timeoutTimeSpanInMilliseconds)
                {
                    break;
                }

                await Task.Delay(1000).ConfigureAwait(false);
            }
            stopWatch.Stop();
            await OnThreadFinished();
        }

        private Task OnThreadFinished()
        {
            // Undoes the DisableMenu call made in Initialize before the context moves to its next
            // action.
            _MenuService?.EnableMenu("Home");
            return this.Context.RaiseActionPerformed();
        }
    }
}
