/*
 * Declares a disposable network-quality checker. It takes a settable OpenTok wrapper and a
 * duration in milliseconds, has separate start and stop calls for publisher and subscriber stats,
 * and per-media check toggles. It reports four poor-network flags and an overall IsNetworkPoor
 * query.
 */
using System;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface INetworkQualityChecker : IDisposable
{
    IOpenTokJSWrapperViewModel OpenTokJSWrapperViewModel { get; set; }

    /// <summary>
    /// The duration is an int of milliseconds, so its range is capped at int.MaxValue.
    /// </summary>
    int DurationInMilliseconds { get; set; }

    bool IsPublisherVideoNetworkPoor { get; }

    bool IsSubscriberVideoNetworkPoor { get; }

    bool IsPublisherAudioNetworkPoor { get; }

    bool IsSubscriberAudioNetworkPoor { get; }

    void StartPublisherStats();

    void StartSubscriberStats();

    void StopPublisherStats();

    void StopSubscriberStats();

    void ShouldCheckPublisherVideo(bool isChecked);

    void ShouldCheckPublisherAudio(bool isChecked);

    void ShouldCheckSubscriberVideo(bool isChecked);

    void ShouldCheckSubscriberAudio(bool isChecked);

    bool IsNetworkPoor();
}
