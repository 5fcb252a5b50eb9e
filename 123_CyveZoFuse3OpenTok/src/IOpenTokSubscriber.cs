/*
 * Contract for a subscriber to a remote stream in an embedded browser. Nine getters report through
 * a *Completed event with the same stem, such as IsAudioBlockedAsync and IsAudioBlockedCompleted,
 * while the seven setters and toggles have none. Other events follow audio blocking, connection,
 * video enable and disable, dimension and element changes, and GetStatsException covers stats.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using OpenTokResolution = CyveZo.Fuse3.OpenTok.Models.OpenTokResolution;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.OpenTok
{
    public interface IOpenTokSubscriber : IWebBrowserBase
    {
        event IntegerEventHandler GetAudioVolumeCompleted;
        event StringEventHandler GetImageDataCompleted;
        event OpenTokSubscriberStatsEventHandler GetStatsCompleted;
        event OpenTokStreamEventHandler GetStreamCompleted;
        event OpenTokStyleEventHandler GetStyleCompleted;
        event BooleanEventHandler IsAudioBlockedCompleted;
        event IntegerEventHandler VideoHeightCompleted;
        event IntegerEventHandler VideoWidthCompleted;
        event OpenTokResolutionEventHandler VideoSizeCompleted;
        event OpenTokEventHandler AudioBlocked;
        event OpenTokEventHandler AudioUnblocked;
        event OpenTokStreamEventHandler Connected;
        event OpenTokStreamEventHandler Destroyed;
        event OpenTokStreamEventHandler Disconnected;
        event OpenTokVideoDimensionsChangedEventHandler VideoDimensionsChanged;
        /// <summary>
        /// VideoDisabled and VideoEnabled share one handler type, while VideoDisableWarning and
        /// VideoDisableWarningLifted use the plain OpenTokEventHandler.
        /// </summary>
        event OpenTokVideoEnabledChangedEventHandler VideoDisabled;
        event OpenTokEventHandler VideoDisableWarning;
        event OpenTokEventHandler VideoDisableWarningLifted;
        event OpenTokVideoElementCreatedEventHandler VideoElementCreated;
        event OpenTokVideoEnabledChangedEventHandler VideoEnabled;
        event OpenTokGetStatsExceptionEventHandler GetStatsException;


        Task<JavascriptResponse> GetAudioVolumeAsync();
        Task<JavascriptResponse> GetImageDataAsync();
        Task<JavascriptResponse> GetStatsAsync();
        Task<JavascriptResponse> GetStreamAsync();
        Task<JavascriptResponse> GetStyleAsync();
        Task<JavascriptResponse> IsAudioBlockedAsync();
        Task<JavascriptResponse> RestrictFrameRateAsync(bool isRestricted);
        /// <summary>
        /// SetAudioVolumeAsync and GetAudioVolumeCompleted both use int for the volume.
        /// </summary>
        Task<JavascriptResponse> SetAudioVolumeAsync(int volume);
        /// <summary>
        /// Takes a plain int; OpenTokFrameRate in Common offers 30, 15, 7 and 1 as named constants
        /// for it.
        /// </summary>
        Task<JavascriptResponse> SetPreferredFrameRateAsync(int frameRate);
        Task<JavascriptResponse> SetPreferredResolutionAsync(OpenTokResolution resolution);
        Task<JavascriptResponse> SetStyleAsync(OpenTokStyle style);
        Task<JavascriptResponse> SubscribeToAudioAsync(bool isSubscribed);
        Task<JavascriptResponse> SubscribeToVideoAsync(bool isSubscribed);
        Task<JavascriptResponse> VideoHeightAsync();
        Task<JavascriptResponse> VideoWidthAsync();
        Task<JavascriptResponse> VideoSizeAsync();

    }
}
