/*
 * Runs a Blazor update dialog through a series of update states, using timed delays to produce the
 * results and progress. Opening the dialog starts a search, and the outcome rotates across four
 * results on successive opens. The download and unzip handlers each run a loop that raises
 * _Progress and re-renders through InvokeAsync(StateHasChanged). A finished unzip leads straight
 * into install, which ends the process. The steps share one CancellationTokenSource field: each
 * step creates it, DisoseToken disposes and clears it, and closing the dialog cancels it first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DRANOZA.Fitting.LaunchPad.Models;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Web.Localization.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace DRANOZA.Fitting.LaunchPad.Views.Components
{
    public partial class WebUpdateModal : ComponentBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Gates ShouldRender, so the component only redraws between DialogOpened and
        /// OnDialogClosed.
        /// </summary>
        private bool _ShouldRender;
        private CancellationTokenSource? _CancellationTokenSource;
        /// <summary>
        /// Percentage from 0 to 100, reset at the start of each progress loop.
        /// </summary>
        private int _Progress;
        /// <summary>
        /// Search counter that picks the next search outcome; it cycles 0, 1, 2, 3 and then back to
        /// 0.
        /// </summary>
        private int _Faker;
        private WebUpdateState _WebUpdateState;

        #endregion Fields

        #region Injected Services

        [Inject]
        public IPreferenceService PreferenceService { get; set; } = default!;

        [Inject]
        public IStringLocalizer<FittingLanguage> Lang { get; set; } = default!;

        #endregion Injected Services

        #region Parameters

        [Parameter]
        [EditorRequired]
        public string Id { get; set; } = default!;

        [Parameter]
        public EventCallback DialogClosed { get; set; }

        #endregion Parameters

        #region Public Methods

        /// <summary>
        /// Returns the search task, so the caller can await the delayed result.
        /// </summary>
        public Task DialogOpened()
        {
            _ShouldRender = true;
            _WebUpdateState = WebUpdateState.Searching;

            return FakeSearch();
        }

        public void Dispose()
        {
            DisoseToken();
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Overridden Methods

        protected override bool ShouldRender() => _ShouldRender;

        #endregion Overridden Methods

        #region Private Methods

        private Task OnDownload()
        {
            _WebUpdateState = WebUpdateState.Downloading;

            return FakeDownload();
        }

        /// <summary>
        /// Does nothing and changes no state.
        /// </summary>
        private Task OnCancel()
        {
            return Task.CompletedTask;
        }

        private Task OnInstall()
        {
            _WebUpdateState = WebUpdateState.Unzipping;

            return FakeUnzip();
        }

        private Task OnDialogClosed()
        {
            _ShouldRender = false;
            // Cancelling before disposing makes a running Task.Delay throw, which ends the active
            // loop through its catch block.
            _CancellationTokenSource?.Cancel();
            DisoseToken();

            return DialogClosed.InvokeAsync();
        }

        private async Task FakeDownload()
        {
            _Progress = 0;
            _CancellationTokenSource = new CancellationTokenSource();
            // The token is kept, as OnDialogClosed nulls the source while this loop runs.
            var token = _CancellationTokenSource.Token;

            try
            {
                while (_Progress < 100)
                {
                    // With 100 ticks of 100 ms each, a full download takes about 10 seconds.
                    await Task.Delay(100, token).ConfigureAwait(false);
                    _Progress++;
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                    // Ends the loop once the dialog closes mid-step, so the state does not reach
                    // ReadyToInstall.
                    token.ThrowIfCancellationRequested();
                }

                _WebUpdateState = WebUpdateState.ReadyToInstall;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
            catch
            {
            }

            // Runs on both completion and cancellation.
            DisoseToken();
        }

        private async Task FakeUnzip()
        {
            var error = false;
            _Progress = 0;
            _CancellationTokenSource = new CancellationTokenSource();
            var token = _CancellationTokenSource.Token;

            try
            {
                while (_Progress < 100)
                {
                    await Task.Delay(100, token).ConfigureAwait(false);
                    // Steps of 5 mean 20 ticks, so an unzip takes about 2 seconds.
                    _Progress += 5;
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                    token.ThrowIfCancellationRequested();
                }

                _WebUpdateState = WebUpdateState.Installing;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
            catch
            {
                // Stops a cancelled unzip from going on to install.
                error = true;
            }

            DisoseToken();

            // Disposal happens first because FakeInstall overwrites the shared source with a new
            // one.
            if (error == false)
            {
                await FakeInstall().ConfigureAwait(false);
            }
        }

        private async Task FakeInstall()
        {
            _CancellationTokenSource = new CancellationTokenSource();

            try
            {
                // The upper bound is exclusive, so the wait lasts 1000 to 4999 ms.
                var delay = System.Security.Cryptography.RandomNumberGenerator.GetInt32(1000, 5000);
                await Task.Delay(delay, _CancellationTokenSource?.Token ?? default).ConfigureAwait(false);
            }
            catch
            {
            }

            DisoseToken();
            // Ends the process with exit code 0, whether the wait ran out or was cancelled.
            Environment.Exit(0);
        }

        private async Task FakeSearch()
        {
            _CancellationTokenSource = new CancellationTokenSource();

            try
            {
                var delay = System.Security.Cryptography.RandomNumberGenerator.GetInt32(1000, 5000);
                // If the source is null, the fallback is CancellationToken.None and the wait
                // cannot be cancelled.
                await Task.Delay(delay, _CancellationTokenSource?.Token ?? default).ConfigureAwait(false);

                // Trace: a counter of 0 gives NotConnected and becomes 1; 1 gives NoUpdates; 2
                // gives Obsolete; 3 gives ReadyToDownload, is set to -1 and then incremented back
                // to 0.
                if (_Faker == 0)
                {
                    _WebUpdateState = WebUpdateState.NotConnected;
                }
                else if (_Faker == 1)
                {
                    _WebUpdateState = WebUpdateState.NoUpdates;
                }
                else if (_Faker == 2)
                {
                    _WebUpdateState = WebUpdateState.Obsolete;
                }
                else
                {
                    _WebUpdateState = WebUpdateState.ReadyToDownload;
                    _Faker = -1;
                }

                _Faker += 1;
                // Runs through InvokeAsync because ConfigureAwait(false) may resume this method
                // off the renderer's context.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
            catch
            {
            }

            DisoseToken();
        }

        /// <summary>
        /// Moves to the next enum value by its number and wraps at 8, so 7 goes to 0.
        /// </summary>
        private Task TransitionStates()
        {
            var state = (int)_WebUpdateState; 
            state += 1;

            if (state >= 8)
            {
                state = 0;
            }

            _WebUpdateState = (WebUpdateState)state;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Safe to call repeatedly, because the null check skips disposal once the field has been
        /// cleared.
        /// </summary>
        private void DisoseToken()
        {
            _CancellationTokenSource?.Dispose();
            _CancellationTokenSource = null;
            GC.SuppressFinalize(this);
        }

        #endregion Private Methods
    }
}
