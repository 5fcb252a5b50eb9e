/*
 * Polls OpenTok publisher and subscriber statistics on background tasks and flags video and audio
 * as poor for each side. StartPublisherStats and StartSubscriberStats attach stats event handlers
 * and start a loop that calls GetStatsAsync every DurationInMilliseconds. Each result arrives
 * through an event, and CheckNetworkQuality compares it with the previous sample to get a
 * packet-loss ratio and a bitrate. The Stop methods detach the handlers, cancel the loop and clear
 * the samples and flags. OpenTokJSWrapperViewModel must be set before starting, because handlers
 * are attached only at start.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Extension;
using CyveZo.Fuse3.OpenTok;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.TeleAudiology.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels;

public class NetworkQualityChecker : INetworkQualityChecker
{
    private readonly ICyveZoLogger _Logger;

    /// <summary>
    /// A null source means that side is stopped. StartStats acts only when it is null, so a
    /// repeated Start call never launches a second polling loop.
    /// </summary>
    private CancellationTokenSource _PublisherCancellationTokenSource;
    private CancellationTokenSource _SubscriberCancellationTokenSource;

    /// <summary>
    /// Each check measures the change between consecutive samples. The first sample after a start,
    /// reset or failed request gives no verdict, because the previous sample is still null.
    /// </summary>
    private Stats _PreviousPublisherVideoStats;
    private Stats _CurrentPublisherVideoStats;
    private Stats _PreviousSubscriberVideoStats;
    private Stats _CurrentSubscriberVideoStats;

    private Stats _PreviousPublisherAudioStats;
    private Stats _CurrentPublisherAudioStats;
    private Stats _PreviousSubscriberAudioStats;
    private Stats _CurrentSubscriberAudioStats;

    /// <summary>
    /// When a flag is off, the matching Poor property is forced to false, but the previous sample
    /// is still updated. Video starts enabled in the constructor; audio starts disabled by default.
    /// </summary>
    private bool _IsPublisherVideoChecked;
    private bool _IsPublisherAudioChecked;
    private bool _IsSubscriberVideoChecked;
    private bool _IsSubscriberAudioChecked;

    private bool _IsDisposed;

    public IOpenTokJSWrapperViewModel OpenTokJSWrapperViewModel { get; set; }
    /// <summary>
    /// The wait loop sleeps in whole seconds, so the real interval rounds up. For example, 2500
    /// gives sleeps at 0, 1000 and 2000 ms and exits at about 3000 ms.
    /// </summary>
    public int DurationInMilliseconds { get; set; }

    public bool IsPublisherVideoNetworkPoor { get; private set; }
    public bool IsSubscriberVideoNetworkPoor { get; private set; }
    public bool IsPublisherAudioNetworkPoor { get; private set; }
    public bool IsSubscriberAudioNetworkPoor { get; private set; }

    public NetworkQualityChecker(ICyveZoLogger logger)
    {
        _Logger = logger;
        DurationInMilliseconds = 3000;
        _IsPublisherVideoChecked = true;
        _IsSubscriberVideoChecked = true;
    }

    public void StartPublisherStats()
    {
        // StartStats assigns the field through the ref parameter before Task.Run, so this lambda
        // can read a non-null source when it runs.
        StartStats(
            ref _PublisherCancellationTokenSource,
            () => SubscribeToPublisherEvents(),
            () => PublisherStatsThread(_PublisherCancellationTokenSource.Token)
            );
    }

    public void StartSubscriberStats()
    {
        StartStats(
            ref _SubscriberCancellationTokenSource,
            () => SubscribeToSubscriberEvents(),
            () => SubscriberStatsThread(_SubscriberCancellationTokenSource.Token)
            );
    }

    public void StopPublisherStats()
    {
        // Handlers are detached before cancelling. The loop checks its token only at the top of
        // each iteration, so it exits after its current wait, and any late result is no longer
        // handled.
        StopStats(
            ref _PublisherCancellationTokenSource,
            () => UnsubscribeToPublisherEvents(),
            () => ResetPublisherStats()
            );
    }

    public void StopSubscriberStats()
    {
        StopStats(
            ref _SubscriberCancellationTokenSource,
            () => UnsubscribeToSubscriberEvents(),
            () => ResetSubscriberStats()
            );
    }

    /// <summary>
    /// Changing the flag clears this stream's stored samples, so the next verdict needs two fresh
    /// samples.
    /// </summary>
    public void ShouldCheckPublisherVideo(bool isChecked)
    {
        _IsPublisherVideoChecked = isChecked;
        ResetPublisherVideoStats();
    }

    public void ShouldCheckPublisherAudio(bool isChecked)
    {
        _IsPublisherAudioChecked = isChecked;
        ResetPublisherAudioStats();
    }

    public void ShouldCheckSubscriberVideo(bool isChecked)
    {
        _IsSubscriberVideoChecked = isChecked;
        ResetSubscriberVideoStats();
    }

    public void ShouldCheckSubscriberAudio(bool isChecked)
    {
        _IsSubscriberAudioChecked = isChecked;
        ResetSubscriberAudioStats();
    }

    /// <summary>
    /// True if any of the four streams is currently judged poor.
    /// </summary>
    public bool IsNetworkPoor()
    {
        return IsPublisherVideoNetworkPoor || IsSubscriberVideoNetworkPoor || IsPublisherAudioNetworkPoor || IsSubscriberAudioNetworkPoor;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// _IsDisposed turns a second call into a no-op. Both sides are stopped only when called from
    /// Dispose().
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_IsDisposed)
        {
            if (disposing)
            {
                StopPublisherStats();
                StopSubscriberStats();
            }
            _IsDisposed = true;
        }
    }

    /// <summary>
    /// Subscribes first and then creates the token source, so the loop started by the action can
    /// read its token. The task is not awaited.
    /// </summary>
    private void StartStats(ref CancellationTokenSource cancellationTokenSource, Action subscribeAction, Action action)
    {
        if (cancellationTokenSource == null)
        {
            if (subscribeAction != null)
            {
                subscribeAction();
            }
            cancellationTokenSource = new CancellationTokenSource();
            Task.Run(action);
        }
    }

    /// <summary>
    /// Does nothing if the side was never started or is already stopped. Resetting after nulling
    /// the source leaves the flags false while stopped.
    /// </summary>
    private void StopStats(ref CancellationTokenSource cancellationTokenSource, Action unsubscribeAction, Action resetAction)
    {
        if (cancellationTokenSource != null)
        {
            if (unsubscribeAction != null)
            {
                unsubscribeAction();
            }
            cancellationTokenSource.Cancel();
            cancellationTokenSource.Dispose();
            cancellationTokenSource = null;
            if (resetAction != null)
            {
                resetAction();
            }
        }
    }

    private void SubscribeToPublisherEvents()
    {
        // If the wrapper or publisher is null at start, no handlers are attached. A publisher that
        // appears later is still polled by the loop, but its results are not processed.
        if (OpenTokJSWrapperViewModel?.OpenTokPublisher is IOpenTokPublisher publisher)
        {
            publisher.GetStatsCompleted += OpenTokPublisher_GetStatsCompleted;
            publisher.GetStatsException += OpenTokPublisher_GetStatsException;
        }
    }

    private void SubscribeToSubscriberEvents()
    {
        if (OpenTokJSWrapperViewModel?.OpenTokSubscriber is IOpenTokSubscriber subscriber)
        {
            subscriber.GetStatsCompleted += OpenTokSubscriber_GetStatsCompleted;
            subscriber.GetStatsException += OpenTokSubscriber_GetStatsException;
        }
    }

    private void UnsubscribeToPublisherEvents()
    {
        if (OpenTokJSWrapperViewModel?.OpenTokPublisher is IOpenTokPublisher publisher)
        {
            publisher.GetStatsCompleted -= OpenTokPublisher_GetStatsCompleted;
            publisher.GetStatsException -= OpenTokPublisher_GetStatsException;
        }
    }

    /// <summary>
    /// Detaches from whatever subscriber the wrapper holds now; a different instance than the one
    /// subscribed to keeps its handlers.
    /// </summary>
    private void UnsubscribeToSubscriberEvents()
    {
        if (OpenTokJSWrapperViewModel?.OpenTokSubscriber is IOpenTokSubscriber subscriber)
        {
            subscriber.GetStatsCompleted -= OpenTokSubscriber_GetStatsCompleted;
            subscriber.GetStatsException -= OpenTokSubscriber_GetStatsException;
        }
    }

    private void OpenTokPublisher_GetStatsCompleted(object sender, Shared.Common.EventArgs<System.Collections.Generic.List<OpenTokPublisherStats>> e)
    {
        // Publisher stats arrive as a list, and only the first entry is used. A null or empty list
        // is treated as a missing sample.
        CheckNetworkQuality(e?.Value != null && e.Value.Count > 0 ? e.Value[0].Stats : null);
    }

    private void OpenTokSubscriber_GetStatsCompleted(object sender, Shared.Common.EventArgs<OpenTokSubscriberStat> e)
    {
        CheckNetworkQuality(e?.Value);
    }

    private void OpenTokPublisher_GetStatsException(object sender, OpenTokGetStatsExceptionEventArgs e)
    {
        // A failed request becomes a null sample. That clears both verdicts to false and also
        // clears the previous samples, so the next success has no baseline.
        CheckNetworkQuality((OpenTokPublisherStat)null);
    }

    private void OpenTokSubscriber_GetStatsException(object sender, OpenTokGetStatsExceptionEventArgs e)
    {
        CheckNetworkQuality((OpenTokSubscriberStat)null);
    }

    private void PublisherStatsThread(CancellationToken token)
    {
        Stopwatch stopWatch = new Stopwatch();
        while (!token.IsCancellationRequested)
        {
            if (OpenTokJSWrapperViewModel?.OpenTokPublisher is IOpenTokPublisher publisher)
            {
                // Blocks this background thread until the request completes; the data itself comes
                // back through the GetStatsCompleted event.
                publisher.GetStatsAsync().Wait();
            }
            stopWatch.Restart();
            while (stopWatch.ElapsedMilliseconds < DurationInMilliseconds)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }

        }
    }
    private void SubscriberStatsThread(CancellationToken token)
    {
        Stopwatch stopWatch = new Stopwatch();
        while (!token.IsCancellationRequested)
        {
            if (OpenTokJSWrapperViewModel?.OpenTokSubscriber is IOpenTokSubscriber subscriber)
            {
                subscriber.GetStatsAsync().Wait();
            }
            stopWatch.Restart();
            while (stopWatch.ElapsedMilliseconds < DurationInMilliseconds)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }
    }

    private void ResetPublisherStats()
    {
        ResetPublisherVideoStats();
        ResetPublisherAudioStats();
    }

    private void ResetPublisherVideoStats()
    {
        _PreviousPublisherVideoStats = null;
        _CurrentPublisherVideoStats = null;
        IsPublisherVideoNetworkPoor = false;
    }

    private void ResetPublisherAudioStats()
    {
        _PreviousPublisherAudioStats = null;
        _CurrentPublisherAudioStats = null;
        IsPublisherAudioNetworkPoor = false;
    }

    private void ResetSubscriberStats()
    {
        ResetSubscriberVideoStats();
        ResetSubscriberAudioStats();
    }

    private void ResetSubscriberVideoStats()
    {
        _PreviousSubscriberVideoStats = null;
        _CurrentSubscriberVideoStats = null;
        IsSubscriberVideoNetworkPoor = false;
    }

    private void ResetSubscriberAudioStats()
    {
        _PreviousSubscriberAudioStats = null;
        _CurrentSubscriberAudioStats = null;
        IsSubscriberAudioNetworkPoor = false;
    }

    /// <summary>
    /// The order matters: convert the current sample, judge it against the previous one, then store
    /// it as previous for the next call.
    /// </summary>
    private void CheckNetworkQuality(OpenTokPublisherStat openTokStats)
    {
        _CurrentPublisherVideoStats = openTokStats?.ToVideoStats();
        if (_IsPublisherVideoChecked)
        {
            IsPublisherVideoNetworkPoor = CheckNetworkQuality(_CurrentPublisherVideoStats, _PreviousPublisherVideoStats, true, true, CheckVideoQuality);
        }
        else
        {
            IsPublisherVideoNetworkPoor = false;
        }
        _PreviousPublisherVideoStats = _CurrentPublisherVideoStats;

        _CurrentPublisherAudioStats = openTokStats?.ToAudioStats();
        if (_IsPublisherAudioChecked)
        {
            IsPublisherAudioNetworkPoor = CheckNetworkQuality(_CurrentPublisherAudioStats, _PreviousPublisherAudioStats, true, false, CheckAudioQuality);
        }
        else
        {
            IsPublisherAudioNetworkPoor = false;
        }
        _PreviousPublisherAudioStats = _CurrentPublisherAudioStats;
    }

    private void CheckNetworkQuality(OpenTokSubscriberStat openTokStats)
    {
        _CurrentSubscriberVideoStats = openTokStats?.ToVideoStats();
        if (_IsSubscriberVideoChecked)
        {
            IsSubscriberVideoNetworkPoor = CheckNetworkQuality(_CurrentSubscriberVideoStats, _PreviousSubscriberVideoStats, false, true, CheckVideoQuality);
        }
        else
        {
            IsSubscriberVideoNetworkPoor = false;
        }
        _PreviousSubscriberVideoStats = _CurrentSubscriberVideoStats;

        _CurrentSubscriberAudioStats = openTokStats?.ToAudioStats();
        if (_IsSubscriberAudioChecked)
        {
            IsSubscriberAudioNetworkPoor = CheckNetworkQuality(_CurrentSubscriberAudioStats, _PreviousSubscriberAudioStats, false, false, CheckAudioQuality);
        }
        else
        {
            IsSubscriberAudioNetworkPoor = false;
        }
        _PreviousSubscriberAudioStats = _CurrentSubscriberAudioStats;
    }

    private bool CheckNetworkQuality(Stats currentStats, Stats previousStats, bool isPublisher, bool isVideo, Func<double, double, bool, bool> function)
    {
        bool isNetworkPoor = false;
        // Both samples must exist; otherwise the result is false (not poor) and nothing is logged.
        if (currentStats != null && previousStats != null)
        {
            // Network Quality
            long packetsLost = currentStats.PacketsLost - previousStats.PacketsLost;
            // Example: previous 10 lost and 990 sent, current 40 lost and 1960 sent. That gives 30
            // lost and 970 sent, 1000 in total, so packetDelta is 0.03.
            long packetsSentReceived = currentStats.PacketsSentReceived - previousStats.PacketsSentReceived;
            long packetTotal = packetsLost + packetsSentReceived;
            double packetDelta = 0.0;
            // A zero total or zero loss leaves the ratio at 0.0, which also avoids dividing by
            // zero.
            if (packetTotal > 0 && packetsLost > 0)
            {
                packetDelta = ((double)packetsLost / packetTotal);
            }
            double bytesSentReceived = currentStats.BytesSentReceived - previousStats.BytesSentReceived;
            // Dividing by 1000 treats Timestamp as milliseconds. Example: 30000 bytes over 2000 ms
            // gives 8 × 30000 / 2 = 120000 bits per second.
            double timeStamp = (currentStats.Timestamp - previousStats.Timestamp) / 1000.0;
            long bandwidth = 0;
            // If no time passed or the byte count did not grow, bandwidth stays 0, and the quality
            // functions ignore a bandwidth of 0.
            if (timeStamp > 0 && bytesSentReceived > 0)
            {
                bandwidth = (long)((8.0 * bytesSentReceived) / timeStamp);
            }

            // A null quality function yields false.
            isNetworkPoor = function?.Invoke(bandwidth, packetDelta, isPublisher) ?? false;

            // The log line reports the computed deltas and verdict only when the TeleAudiology
            // logging setting is enabled.
            if (TeleAudiologySettings.IsLogingEnabled)
            {
                string publisherOrSubscriber = isPublisher ? "Publisher" : "Subscriber";
                string videoOrAudio = isVideo ? "Video" : "Audio";
                _Logger.Log("Network Quality",
                    $"{publisherOrSubscriber} | {videoOrAudio}{Environment.NewLine}" +
                    $"{nameof(packetsLost)} {packetsLost}{Environment.NewLine}" +
                    $"packetsSendReceived {packetsSentReceived}{Environment.NewLine}" +
                    $"{nameof(packetTotal)} {packetTotal}{Environment.NewLine}" +
                    $"{nameof(packetDelta)} {packetDelta}{Environment.NewLine}" +
                    $"{nameof(bytesSentReceived)} {bytesSentReceived}{Environment.NewLine}" +
                    $"{nameof(timeStamp)} {timeStamp}{Environment.NewLine}" +
                    $"{nameof(bandwidth)} {bandwidth}{Environment.NewLine}" +
                    $"{nameof(isNetworkPoor)} {isNetworkPoor}", Category.Info);
            }
        }
        return isNetworkPoor;
    }

    private bool CheckVideoQuality(double bandwidth, double packetDelta, bool isPublisher)
    {
        bool isVideoPoor = false;
        // && binds tighter than ||, so this is (subscriber and 0 < bandwidth < 150000) or loss
        // above 3%. The publisher is judged by loss alone. With the numbers above, a subscriber at
        // 120000 bps is poor, while a 0.03 loss ratio by itself is not, because the comparison is
        // strict.
        if (!isPublisher && bandwidth > 0 && bandwidth < 150000 || packetDelta > 0.03)
        {
            isVideoPoor = true;
        }
        return isVideoPoor;
    }

    private bool CheckAudioQuality(double bandwidth, double packetDelta, bool isPublisher)
    {
        bool isAudioPoor = false;
        // Same form as the video rule, with a 25000 bps floor for subscribers and a 5% loss limit
        // for both sides.
        if (!isPublisher && bandwidth > 0 && bandwidth < 25000 || packetDelta > 0.05)
        {
            isAudioPoor = true;
        }
        return isAudioPoor;
    }

}
