/*
 * Shows live call statistics for the local published stream and the remote subscribed stream as
 * two styled text blocks. StartStats subscribes to the OpenTok wrapper's stats events and starts a
 * background loop that requests stats every ten seconds. The handlers marshal each result onto the
 * WPF dispatcher thread, where the matching text block is rebuilt. Each value line also shows its
 * change since the previous sample, kept in the _Pevious fields. StopStats unsubscribes, cancels
 * the loop and clears both blocks; InitializeWrapper must be called before StartStats, because
 * subscribing dereferences the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.TeleAudiology.Interfaces;

using TextWrapping = CyveZo.Fuse3.Bindable.Interfaces.TextWrapping;
using TextTrimming = CyveZo.Fuse3.Bindable.Interfaces.TextTrimming;
using FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight;
using FontSize = CyveZo.Fuse3.Presentation.Interfaces.FontSize;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class StatsViewModel : BaseViewModel, IStatsViewModel
    {
        /// <summary>
        /// Creates every text, run and newline inline view model this class displays.
        /// </summary>
        private readonly IPresentationFactory _PresentationFactory;
        /// <summary>
        /// Stays null until InitializeWrapper runs, so StartStats (and ToggleStats) before that
        /// call throws in SubscribeToEvents.
        /// </summary>
        private IOpenTokJSWrapperViewModel _OpenTokJSWrapperViewModel;
        /// <summary>
        /// Serves as the running flag: non-null means the polling loop and event subscriptions are
        /// active, and null means stopped.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;
        /// <summary>
        /// Last publisher sample shown, used as the baseline for the change column. StopStats does
        /// not clear it, so after a restart the first differences are measured against the sample
        /// from before the stop.
        /// </summary>
        private OpenTokPublisherStat _PeviousPublisherStats;
        private OpenTokSubscriberStat _PeviousSubscriberStats;
        private bool _IsDisposed;

        /// <summary>
        /// Text block rebuilt from each publisher sample; its InlineCollection holds header runs,
        /// value runs and newline runs in display order.
        /// </summary>
        public ITextViewModel PublisherStats { get; }

        public ITextViewModel SubscriberStats { get; }

        /// <summary>
        /// Style source for section headers. Each new header run copies only its FontSize and
        /// FontWeight, so replacing this changes the look of runs built afterwards.
        /// </summary>
        public IRunViewModel HeaderRunTemplate { get; set; }

        /// <summary>
        /// Style source for value lines, used by GetRun the same way HeaderRunTemplate is used by
        /// GetHeaderRun.
        /// </summary>
        public IRunViewModel RunTemplate { get; set; }

        public StatsViewModel(IPresentationFactory presentationFactory)
        {
            ArgumentValidator.VerifyParamsNonNull(presentationFactory);
            _PresentationFactory = presentationFactory;
            // The factory must be assigned before these calls, because CreateStats and the run
            // getters use it.
            PublisherStats = CreateStats();
            SubscriberStats = CreateStats();
            // Both templates are still null at this point, so GetHeaderRun and GetRun take their
            // default branch and the templates start as H3, Heavy runs.
            HeaderRunTemplate = GetHeaderRun();
            RunTemplate = GetRun();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Only stores the wrapper; events are attached later in StartStats. Replacing it while
        /// stats run would make StopStats detach from the new wrapper rather than the one
        /// subscribed.
        /// </summary>
        public void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel)
        {
            _OpenTokJSWrapperViewModel = openTokJSWrapperViewModel;
        }

        public void ToggleStats()
        {
            // Whether a token source exists decides the direction, so repeated toggles alternate
            // between StartStats and StopStats.
            if (_CancellationTokenSource == null)
            {
                StartStats();
            }
            else
            {
                StopStats();
            }
        }

        public void StartStats()
        {
            // Guarding on the token source makes a second StartStats call do nothing rather than
            // attach handlers twice and start a second loop.
            if (_CancellationTokenSource == null)
            {
                // Handlers are attached before the loop starts, so the result of the first
                // GetStats request is not missed.
                SubscribeToEvents();
                _CancellationTokenSource = new CancellationTokenSource();
                // The loop runs on a thread-pool thread and is not awaited. StartStats returns at
                // once, and cancellation is the only way to end the loop.
                Task.Run(() => StatsThread(_CancellationTokenSource.Token));
            }
        }

        public void StopStats()
        {
            if (_CancellationTokenSource != null)
            {
                // Detaching first means stats that complete later no longer reach the handlers;
                // the clears below then empty both displays.
                UnsubscribeToEvents();
                // Cancellation is checked only at the top of each loop pass, so a loop that is
                // inside the ten-second delay ends after the delay runs out.
                _CancellationTokenSource?.Cancel();
                _CancellationTokenSource?.Dispose();
                _CancellationTokenSource = null;
                // Clear empties the collection; RefreshInlines is then called so the bound text
                // block redraws as empty.
                PublisherStats.InlineCollection.Clear();
                PublisherStats.RefreshInlines();
                SubscriberStats.InlineCollection.Clear();
                SubscriberStats.RefreshInlines();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first. The _IsDisposed guard makes repeated Dispose calls
            // stop the stats only once.
            base.Dispose(disposing);
            if (!_IsDisposed)
            {
                // StopStats touches managed objects (events, the token source, collections), so it
                // runs only on an explicit Dispose and not from a finalizer.
                if (disposing)
                {
                    StopStats();
                }
                _IsDisposed = true;
            }
        }

        private ITextViewModel CreateStats()
        {
            ITextViewModel stats = _PresentationFactory.CreateTextViewModel();
            // Each block gets its own new collection, so the later Clear and Add calls work on a
            // collection that is never null and not shared between the two blocks.
            stats.InlineCollection = new System.Collections.ObjectModel.ObservableCollection<IBindableInlineViewModel>();
            stats.TextWrapping = TextWrapping.WrapWithOverflow;
            stats.TextTrimming = TextTrimming.CharacterEllipsis;
            return stats;
        }
        /// <summary>
        /// Builds a fresh header run for each use. It copies size and weight from HeaderRunTemplate
        /// when one is set, otherwise uses H3 and Heavy, then lets the optional action finish the
        /// run (here always setting Text). The action runs after styling, so it could also override
        /// the style.
        /// </summary>
        private IRunViewModel GetHeaderRun(Action<IRunViewModel> action = null)
        {
            IRunViewModel run = _PresentationFactory.CreateRunViewModel();
            if (HeaderRunTemplate is null)
            {
                run.FontSize = FontSize.H3;
                run.FontWeight = FontWeight.Heavy;
            }
            else
            {
                run.FontSize = HeaderRunTemplate.FontSize;
                run.FontWeight = HeaderRunTemplate.FontWeight;
            }
            action?.Invoke(run);
            return run;
        }

        /// <summary>
        /// Same as GetHeaderRun but styled from RunTemplate; with both templates at their
        /// constructor defaults, header and value runs look the same.
        /// </summary>
        private IRunViewModel GetRun(Action<IRunViewModel> action = null)
        {
            IRunViewModel run = _PresentationFactory.CreateRunViewModel();
            if (RunTemplate is null)
            {
                run.FontSize = FontSize.H3;
                run.FontWeight = FontWeight.Heavy;
            }
            else
            {
                run.FontSize = RunTemplate.FontSize;
                run.FontWeight = RunTemplate.FontWeight;
            }
            action?.Invoke(run);
            return run;
        }

        /// <summary>
        /// Every handler attached here must be detached in UnsubscribeToEvents with the same
        /// delegate, or later StartStats calls would add duplicate handlers.
        /// </summary>
        private void SubscribeToEvents()
        {
            _OpenTokJSWrapperViewModel.OpenTok.OpenTokException += OpenTok_OpenTokException; ;
            _OpenTokJSWrapperViewModel.OpenTokPublisher.GetStatsCompleted += OpenTokPublisher_GetStatsCompleted;
            _OpenTokJSWrapperViewModel.OpenTokPublisher.GetStatsException += OpenTokPublisher_GetStatsException;
            _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetStatsCompleted += OpenTokSubscriber_GetStatsCompleted;
            _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetStatsException += OpenTokSubscriber_GetStatsException;
        }

        private void UnsubscribeToEvents()
        {
            _OpenTokJSWrapperViewModel.OpenTok.OpenTokException -= OpenTok_OpenTokException;
            _OpenTokJSWrapperViewModel.OpenTokPublisher.GetStatsCompleted -= OpenTokPublisher_GetStatsCompleted;
            _OpenTokJSWrapperViewModel.OpenTokPublisher.GetStatsException -= OpenTokPublisher_GetStatsException;
            _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetStatsCompleted -= OpenTokSubscriber_GetStatsCompleted;
            _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetStatsException -= OpenTokSubscriber_GetStatsException;
        }
        private void OpenTokPublisher_GetStatsCompleted(object sender, CyveZo.Fuse3.Shared.Common.EventArgs<List<OpenTokPublisherStats>> e)
        {
            // Only the first publisher entry in the list is shown. A null or empty list leaves the
            // current display unchanged.
            if (e?.Value != null && e.Value.Count > 0)
            {
                // The event may be raised off the UI thread, so rebuilding the bound collection is
                // sent to the dispatcher. A null Stats on the first entry still redraws the header
                // alone.
                RunOnUIThread(() => { PopulatePublisherStat(e.Value[0]?.Stats); });
            }
        }

        private void OpenTokSubscriber_GetStatsCompleted(object sender, CyveZo.Fuse3.Shared.Common.EventArgs<OpenTokSubscriberStat> e)
        {
            if (e?.Value != null)
            {
                RunOnUIThread(() => { PopulateSubscriberStat(e.Value); });
            }
        }

        /// <summary>
        /// A failed publisher stats request clears only the publisher block; the subscriber block
        /// keeps its last values.
        /// </summary>
        private void OpenTokPublisher_GetStatsException(object sender, OpenTokGetStatsExceptionEventArgs e)
        {
            RunOnUIThread(() =>
            {
                PublisherStats.InlineCollection.Clear();
                PublisherStats.RefreshInlines();
            });
        }
        private void OpenTokSubscriber_GetStatsException(object sender, OpenTokGetStatsExceptionEventArgs e)
        {
            RunOnUIThread(() =>
            {
                SubscriberStats.InlineCollection.Clear();
                SubscriberStats.RefreshInlines();
            });
        }
        /// <summary>
        /// A general OpenTok error clears both blocks, because no side's display can be relied on
        /// afterwards.
        /// </summary>
        private void OpenTok_OpenTokException(object sender, OpenTokExceptionEventArgs e)
        {
            RunOnUIThread(() =>
            {
                PublisherStats.InlineCollection.Clear();
                PublisherStats.RefreshInlines();
                SubscriberStats.InlineCollection.Clear();
                SubscriberStats.RefreshInlines();
            });
        }

        /// <summary>
        /// Rebuilds the publisher block from scratch: clear and redraw empty, add the "Publisher
        /// Stats" header and a newline, append the value lines, then refresh once more so the bound
        /// view shows the new inlines.
        /// </summary>
        private void PopulatePublisherStat(OpenTokPublisherStat openTokStats)
        {
            PublisherStats.InlineCollection.Clear();
            PublisherStats.RefreshInlines();
            IRunViewModel run = GetHeaderRun(p => { p.Text = "Publisher Stats"; });
            PublisherStats.InlineCollection.Add(run);
            PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
            PopulatePublisherStats(openTokStats);
            PublisherStats.RefreshInlines();
        }

        /// <summary>
        /// With a null sample nothing is added and the baseline is kept, so the next real sample is
        /// compared with the last one actually shown.
        /// </summary>
        private void PopulatePublisherStats(OpenTokPublisherStat openTokStats)
        {
            if (openTokStats != null)
            {
                if (openTokStats != null)
                {
                    // Timestamps are divided by 1000 before the difference, and the change is
                    // shown in seconds with an "s" suffix. For example, previous 20000 and current
                    // 30000 become 20 and 30, giving "+10s". On the first sample the baseline is
                    // null, so the line ends with a bare "s".
                    IRunViewModel run = GetRun(p => { p.Text = $"{nameof(openTokStats.Timestamp)}: {openTokStats.GetTimestampFromEpoch()} | {GetDifferenceString(_PeviousPublisherStats?.Timestamp / 1000, openTokStats.Timestamp / 1000)}s"; });
                    PublisherStats.InlineCollection.Add(run);
                    // Each present section adds a newline, a header run, then a newline before
                    // every value line, giving lines like "BytesSent: 12345 | +678". nameof yields
                    // only the property name, such as "BytesSent".
                    if (openTokStats.Video != null)
                    {
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetHeaderRun(p => { p.Text = "Video"; });
                        PublisherStats.InlineCollection.Add(run);
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.BytesSent)}: {openTokStats.Video.BytesSent} | {GetDifferenceString(_PeviousPublisherStats?.Video?.BytesSent, openTokStats.Video.BytesSent)}"; });
                        PublisherStats.InlineCollection.Add(run);
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.PacketsSent)}: {openTokStats.Video.PacketsSent} | {GetDifferenceString(_PeviousPublisherStats?.Video?.PacketsSent, openTokStats.Video.PacketsSent)}"; });
                        PublisherStats.InlineCollection.Add(run);
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.PacketsLost)}: {openTokStats.Video.PacketsLost} | {GetDifferenceString(_PeviousPublisherStats?.Video?.PacketsLost, openTokStats.Video.PacketsLost)}"; });
                        PublisherStats.InlineCollection.Add(run);
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.FrameRate)}: {openTokStats.Video.FrameRate} | {GetDifferenceString(_PeviousPublisherStats?.Video?.FrameRate, openTokStats.Video.FrameRate)}"; });
                        PublisherStats.InlineCollection.Add(run);
                    }
                    // The publisher audio section shows only bytes sent and packets lost.
                    if (openTokStats.Audio != null)
                    {
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetHeaderRun(p => { p.Text = "Audio"; });
                        PublisherStats.InlineCollection.Add(run);
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Audio.BytesSent)}: {openTokStats.Audio.BytesSent} | {GetDifferenceString(_PeviousPublisherStats?.Audio?.BytesSent, openTokStats.Audio.BytesSent)}"; });
                        PublisherStats.InlineCollection.Add(run);
                        PublisherStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Audio.PacketsLost)}: {openTokStats.Audio.PacketsLost} | {GetDifferenceString(_PeviousPublisherStats?.Audio?.PacketsLost, openTokStats.Audio.PacketsLost)}"; });
                        PublisherStats.InlineCollection.Add(run);
                    }
                }
                // The new sample becomes the baseline only after all of its lines are built, so
                // every difference above uses the older sample.
                _PeviousPublisherStats = openTokStats;
            }
        }

        /// <summary>
        /// The subscriber counterpart of PopulatePublisherStat; it uses the same clear, header,
        /// body and refresh order on the SubscriberStats block.
        /// </summary>
        private void PopulateSubscriberStat(OpenTokSubscriberStat openTokStats)
        {
            SubscriberStats.InlineCollection.Clear();
            SubscriberStats.RefreshInlines();
            IRunViewModel run = GetHeaderRun(p => { p.Text = "Subscriber Stats"; });
            SubscriberStats.InlineCollection.Add(run);
            SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
            PopulateSubscriberStats(openTokStats);
            SubscriberStats.RefreshInlines();
        }
        /// <summary>
        /// Same layout as the publisher body, but with received counters. Its audio section has
        /// three lines, because it also shows packets received.
        /// </summary>
        private void PopulateSubscriberStats(OpenTokSubscriberStat openTokStats)
        {
            if (openTokStats != null)
            {
                if (openTokStats != null)
                {
                    // Same seconds-based timestamp difference as the publisher, measured against
                    // _PeviousSubscriberStats.
                    IRunViewModel run = GetRun(p => { p.Text = $"{nameof(openTokStats.Timestamp)}: {openTokStats.GetTimestampFromEpoch()} | {GetDifferenceString(_PeviousSubscriberStats?.Timestamp / 1000, openTokStats.Timestamp / 1000)}s"; });
                    SubscriberStats.InlineCollection.Add(run);
                    if (openTokStats.Video != null)
                    {
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetHeaderRun(p => { p.Text = "Video"; });
                        SubscriberStats.InlineCollection.Add(run);
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.BytesReceived)}: {openTokStats.Video.BytesReceived} | {GetDifferenceString(_PeviousSubscriberStats?.Video?.BytesReceived, openTokStats.Video.BytesReceived)}"; });
                        SubscriberStats.InlineCollection.Add(run);
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.PacketsReceived)}: {openTokStats.Video.PacketsReceived} | {GetDifferenceString(_PeviousSubscriberStats?.Video?.PacketsReceived, openTokStats.Video.PacketsReceived)}"; });
                        SubscriberStats.InlineCollection.Add(run);
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.PacketsLost)}: {openTokStats.Video.PacketsLost} | {GetDifferenceString(_PeviousSubscriberStats?.Video?.PacketsLost, openTokStats.Video.PacketsLost)}"; });
                        SubscriberStats.InlineCollection.Add(run);
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Video.FrameRate)}: {openTokStats.Video.FrameRate} | {GetDifferenceString(_PeviousSubscriberStats?.Video?.FrameRate, openTokStats.Video.FrameRate)}"; });
                        SubscriberStats.InlineCollection.Add(run);
                    }
                    if (openTokStats.Audio != null)
                    {
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetHeaderRun(p => { p.Text = "Audio"; });
                        SubscriberStats.InlineCollection.Add(run);
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Audio.BytesReceived)}: {openTokStats.Audio.BytesReceived} | {GetDifferenceString(_PeviousSubscriberStats?.Audio?.BytesReceived, openTokStats.Audio.BytesReceived)}"; });
                        SubscriberStats.InlineCollection.Add(run);
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Audio.PacketsReceived)}: {openTokStats.Audio.PacketsReceived} | {GetDifferenceString(_PeviousSubscriberStats?.Audio?.PacketsReceived, openTokStats.Audio.PacketsReceived)}"; });
                        SubscriberStats.InlineCollection.Add(run);
                        SubscriberStats.InlineCollection.Add(_PresentationFactory.CreateNewLineBindableRunViewModel());
                        run = GetRun(p => { p.Text = $"{nameof(openTokStats.Audio.PacketsLost)}: {openTokStats.Audio.PacketsLost} | {GetDifferenceString(_PeviousSubscriberStats?.Audio?.PacketsLost, openTokStats.Audio.PacketsLost)}"; });
                        SubscriberStats.InlineCollection.Add(run);
                    }
                }
                // The baseline is updated last, as on the publisher side, so the differences above
                // compare with the previous subscriber sample.
                _PeviousSubscriberStats = openTokStats;
            }
        }

        /// <summary>
        /// Returns an empty string unless both values are present, so the first sample after a
        /// start shows no change. Each value is rounded to a whole number before subtracting. For
        /// example, 29.6 and 30.4 both round to 30, giving "0", while 100 then 95 gives "-5".
        /// </summary>
        private string GetDifferenceString(double? previous, double? current)
        {
            var retValue = string.Empty;
            if (previous.HasValue && current.HasValue)
            {
                double difference = Math.Round(current.Value, 0) - Math.Round(previous.Value, 0);
                retValue = difference.ToString();
                // Only positive differences get a sign added; negative ones already carry "-" from
                // ToString, and zero stays "0".
                if (difference > 0)
                {
                    retValue = $"+{retValue}";
                }
            }
            return retValue;
        }

        /// <summary>
        /// The loop ignores GetStats' result; the displays change only through the subscribed
        /// completed and exception events. Each pass waits for the request to finish and then a
        /// further 10000 ms, so passes are at least ten seconds apart.
        /// </summary>
        private async Task StatsThread(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await _OpenTokJSWrapperViewModel.OpenTokTeleAudiology.GetStats();
                // The delay takes no token, so cancelling during the wait does not cut it short.
                await Task.Delay(10000);
            }
        }

        /// <summary>
        /// Runs the action inline when already on the application's dispatcher thread, otherwise
        /// queues it with BeginInvoke and returns without waiting. Queued actions therefore run
        /// later and in dispatcher order; Send is the default priority.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            // A null action is ignored.
            if (action != null)
            {
                var dispatcher = Application.Current.Dispatcher;
                if (dispatcher.CheckAccess())
                {
                    action.Invoke();
                }
                else
                {
                    dispatcher.BeginInvoke(action, priority);
                }
            }
        }
    }
}
