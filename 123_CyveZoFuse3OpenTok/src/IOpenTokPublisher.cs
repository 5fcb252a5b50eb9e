/*
 * Contract for the local publisher shown in an embedded browser. Nine methods have a *Completed
 * event with the same stem, including CycleVideoAsync and SetAudioSourceAsync. SetStyleAsync,
 * PublishAudio and PublishVideo have none, and DestroyAsync pairs with Destroyed. The remaining
 * events are named after device access, lifecycle and stream changes, and GetStatsException is the
 * only exception event.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.OpenTok
{
    public interface IOpenTokPublisher : IWebBrowserBase
    {
        event OpenTokDeviceEventHandler CycleVideoCompleted;
        event ObjectEventHandler GetAudioSourceCompleted;
        event StringEventHandler GetImageDataCompleted;
        event OpenTokPublisherStatsEventHandler GetStatsCompleted;
        event OpenTokStyleEventHandler GetStyleCompleted;
        event StringEventHandler SetAudioSourceCompleted;
        event IntegerEventHandler VideoHeightCompleted;
        event IntegerEventHandler VideoWidthCompleted;
        event OpenTokResolutionEventHandler VideoSizeCompleted;
        event OpenTokEventHandler AccessAllowed;
        event OpenTokEventHandler AccessDenied;
        event OpenTokEventHandler AccessDialogClosed;
        event OpenTokEventHandler AccessDialogOpened;
        event OpenTokEventHandler Destroyed;
        event OpenTokMediaStoppedEventHandler MediaStopped;
        /// <summary>
        /// StreamCreated and StreamDestroyed also appear on IOpenTokSession with the same handler
        /// type.
        /// </summary>
        event OpenTokStreamEventHandler StreamCreated;
        event OpenTokStreamEventHandler StreamDestroyed;
        event OpenTokVideoDimensionsChangedEventHandler VideoDimensionsChanged;
        event OpenTokVideoElementCreatedEventHandler VideoElementCreated;
        event OpenTokGetStatsExceptionEventHandler GetStatsException;

        Task<JavascriptResponse> CycleVideoAsync();
        Task<JavascriptResponse> DestroyAsync();
        Task<JavascriptResponse> GetAudioSourceAsync();
        Task<JavascriptResponse> GetImageDataAsync();
        Task<JavascriptResponse> GetStatsAsync();
        Task<JavascriptResponse> GetStyleAsync();
        /// <summary>
        /// PublishAudio and PublishVideo lack the Async suffix the other methods carry, though they
        /// return a Task too; each takes its new value as a bool.
        /// </summary>
        Task<JavascriptResponse> PublishAudio(bool value);
        Task<JavascriptResponse> PublishVideo(bool value);
        Task<JavascriptResponse> SetAudioSourceAsync(string deviceId);
        Task<JavascriptResponse> SetStyleAsync(OpenTokStyle style);
        Task<JavascriptResponse> VideoHeightAsync();
        Task<JavascriptResponse> VideoWidthAsync();
        Task<JavascriptResponse> VideoSizeAsync();

    }
}
