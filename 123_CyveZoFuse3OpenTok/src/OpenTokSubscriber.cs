using CefSharp;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using OpenTokResolution = CyveZo.Fuse3.OpenTok.Models.OpenTokResolution;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.OpenTok
{
    /// <summary>
    /// Wraps the page's subscriber object. Each *Async method evaluates a function under
    /// OBJECT_LOCATION. The page reports results and OpenTok events back by calling the public
    /// callback methods on this instance, which is bound under the name in ResolveObjects.
    /// </summary>
    public class OpenTokSubscriber : WebBrowserBase, IOpenTokSubscriber
    {
        /// <summary>
        /// The trailing dot lets a member name be appended to form a full path, for example
        /// "window.teleAudiology.openTokSession.openTokSubscriber.getStats". The page must expose
        /// the object at exactly this path, or every call below fails on all its attempts.
        /// </summary>
        private const string OBJECT_LOCATION = "window.teleAudiology.openTokSession.openTokSubscriber.";

        #region JavaScript functions/methods

        private static readonly string GetAudioVolumeFunction = OBJECT_LOCATION + "getAudioVolume";
        private static readonly string GetImageDataFunction = OBJECT_LOCATION + "getImgData";
        private static readonly string GetStreamFunction = OBJECT_LOCATION + "getStream";
        private static readonly string GetStatsFunction = OBJECT_LOCATION + "getStats";
        private static readonly string GetStyleDataFunction = OBJECT_LOCATION + "getStyle";
        private static readonly string IsAudioBlockedFunction = OBJECT_LOCATION + "isAudioBlocked";
        private static readonly string RestrictFramerateFunction = OBJECT_LOCATION + "restrictFrameRate";
        private static readonly string SetAudioVolumeFunction = OBJECT_LOCATION + "setAudioVolume";
        private static readonly string SetPreferredFramerateFunction = OBJECT_LOCATION + "setPreferredFrameRate";
        private static readonly string SetPreferredResolutionFunction = OBJECT_LOCATION + "setPreferredResolution";
        private static readonly string SetStyleFunction = OBJECT_LOCATION + "setStyle";
        private static readonly string SubscribeToAudioFunction = OBJECT_LOCATION + "subscribeToAudio";
        private static readonly string SubscribeToVideoFunction = OBJECT_LOCATION + "subscribeToVideo";
        private static readonly string VideoHeight = OBJECT_LOCATION + "videoHeight";
        private static readonly string VideoWidth = OBJECT_LOCATION + "videoWidth";
        private static readonly string VideoSize = OBJECT_LOCATION + "videoSize";

        #endregion

        #region JavaScript Returns

        /// <summary>
        ///     Volume Returns
        /// </summary>
        public event IntegerEventHandler GetAudioVolumeCompleted;

        /// <summary>
        /// ImageData Returns
        /// </summary>
        public event StringEventHandler GetImageDataCompleted;

        /// <summary>
        /// Stats Returns
        /// </summary>
        public event OpenTokSubscriberStatsEventHandler GetStatsCompleted;

        /// <summary>
        /// StreamString Returns
        /// </summary>
        public event OpenTokStreamEventHandler GetStreamCompleted;

        /// <summary>
        /// StyleData Returns
        /// </summary>
        public event OpenTokStyleEventHandler GetStyleCompleted;

        /// <summary>
        /// Audio Blocked Returns
        /// </summary>
        public event BooleanEventHandler IsAudioBlockedCompleted;

        /// <summary>
        /// Video Height Returns
        /// </summary>
        public event IntegerEventHandler VideoHeightCompleted;

        /// <summary>
        /// Video Width Returns
        /// </summary>
        public event IntegerEventHandler VideoWidthCompleted;

        /// <summary>
        /// Video Size Returns
        /// </summary>
        public event OpenTokResolutionEventHandler VideoSizeCompleted;

        #endregion

        #region JavaScript Override callbacks events

        /// <summary>
        ///     Occurs when audio has been blocked from playing.
        /// </summary>
        public event OpenTokEventHandler AudioBlocked;

        /// <summary>
        ///     Occurs when the audio has been unblocked from playing.
        /// </summary>
        public event OpenTokEventHandler AudioUnblocked;

        /// <summary>
        /// OpenTokStream [ConnectionId] connected.
        /// </summary>
        public event OpenTokStreamEventHandler? Connected;

        /// <summary>
        /// OpenTokStream [ConnectionId] destroyed.
        /// </summary>  
        public event OpenTokStreamEventHandler? Destroyed;

        /// <summary>
        /// OpenTokStream [ConnectionId] disconnected.
        /// </summary>  
        public event OpenTokStreamEventHandler Disconnected;

        /// <summary>
        ///     Occurs when the dimensions of the video for the subscriber change
        /// </summary>
        public event OpenTokVideoDimensionsChangedEventHandler VideoDimensionsChanged;

        /// <summary>
        /// 		This event is dispatched when subscriber's video is disabled because of 
        ///		poor network connection.
        /// </summary>
        public event OpenTokVideoEnabledChangedEventHandler VideoDisabled;

        /// <summary>
        /// 		This event is dispatched when subscriber's video was last disabled because of 
        ///		poor network connection.
        /// </summary>
        public event OpenTokEventHandler VideoDisableWarning;

        /// <summary>
        /// 		This event is dispatched when subscriber's video was last disabled because of 
        ///		poor network connection.
        /// </summary>
        public event OpenTokEventHandler VideoDisableWarningLifted;

        /// <summary>
        ///     Occurs when the subscriber's video element has been created and is valid to modify (this.element)
        ///     This event should be used to modify the video element before it has been displayed to the end user.
        /// </summary>
        public event OpenTokVideoElementCreatedEventHandler VideoElementCreated;

        /// <summary>
        /// 		This event is dispatched when subscriber's video was last enabled because of 
        ///		poor network connection.
        /// </summary>
        public event OpenTokVideoEnabledChangedEventHandler VideoEnabled;

        /// <summary>
        /// 		This event is dispatched when the subscriber's stats are incorrect
        /// </summary>
        public event OpenTokGetStatsExceptionEventHandler GetStatsException;

        #endregion

        /// <summary>
        /// Logging goes through WebBrowserBase.Log, which writes only when
        /// OpenTokSettings.IsLogingEnabled is set.
        /// </summary>
        public OpenTokSubscriber(ICyveZoLogger logger) : base(logger)
        {
        }

        #region JavaScript functions/methods

        /// <summary>
        ///     Gets the volume level.
        /// </summary>
        public Task<JavascriptResponse> GetAudioVolumeAsync()
        {
            // 3 is the total number of attempts, not extra retries after a first one (see
            // CallJavaScript). Besides this response, the page can report the value through
            // GetAudioVolumeCallback, which raises GetAudioVolumeCompleted.
            return CallJavaScript(GetAudioVolumeFunction, 3);
        }

        /// <summary>
        ///     SubscriberImageData
        /// </summary>
        public Task<JavascriptResponse> GetImageDataAsync()
        {
            // Besides this response, the page can report the image through GetImageDataCallback.
            return CallJavaScript(GetImageDataFunction, 3);
        }

        /// <summary>
        ///     SubscriberStream
        /// </summary>
        public Task<JavascriptResponse> GetStreamAsync()
        {
            return CallJavaScript(GetStreamFunction, 3);
        }

        /// <summary>
        ///     Returns the stats for the subscription. See Stats list
        /// </summary>
        public Task<JavascriptResponse> GetStatsAsync()
        {
            // Besides this response, the page can report through GetStatsCallback, which raises
            // either GetStatsCompleted or GetStatsException.
            return CallJavaScript(GetStatsFunction, 3);
        }

        /// <summary>
        ///     get style data from page
        /// </summary>
        public Task<JavascriptResponse> GetStyleAsync()
        {
            return CallJavaScript(GetStyleDataFunction, 3);
        }

        /// <summary>
        ///     Gets the status of callee's audio playback; true if it is blocked or false if it is not.
        /// </summary>
        public Task<JavascriptResponse> IsAudioBlockedAsync()
        {
            return CallJavaScript(IsAudioBlockedFunction, 3);
        }

        /// <summary>
        ///     Restricts the frame rate of the subscriber's video 
        /// </summary>
        /// <param name="isRestricted">Whether to restrict</param>
        public Task<JavascriptResponse> RestrictFrameRateAsync(bool isRestricted)
        {
            // The flag is handed to EvaluateScriptAsync as an argument, not written into the
            // script text.
            return CallJavaScript(RestrictFramerateFunction, 3, isRestricted);
        }

        /// <summary>
        ///     Sets the volume level.
        /// </summary>
        /// <param name="volume">The volume to set - set on a scale fromzero to 100.</param>
        public Task<JavascriptResponse> SetAudioVolumeAsync(int volume)
        {
            // The value is forwarded unchanged: nothing here clamps it to 0–100, so the page
            // receives whatever is passed.
            return CallJavaScript(SetAudioVolumeFunction, 3, volume);
        }

        /// <summary>
        ///     Sets the preferred framerate for the Subscriber's audio-video feed. 
        /// </summary>
        public Task<JavascriptResponse> SetPreferredFrameRateAsync(int frameRate)
        {
            return CallJavaScript(SetPreferredFramerateFunction, 3, frameRate);
        }

        /// <summary>
        ///     Sets the preferred resolution for the Subscriber's audio-video feed.
        /// </summary>
        public Task<JavascriptResponse> SetPreferredResolutionAsync(OpenTokResolution resolution)
        {
            // The resolution goes through SafeSerializeOpenTokObject, so the page receives its
            // serialized form rather than a bound .NET object.
            return CallJavaScript(SetPreferredResolutionFunction, 3,
                OpenTokJsonSettings.SafeSerializeOpenTokObject(resolution));
        }

        /// <summary>
        ///     Sets style of the subscriber on the page
        /// </summary>
        /// <param name="style">The style object</param>
        public Task<JavascriptResponse> SetStyleAsync(OpenTokStyle style)
        {
            // As with the resolution, the style reaches the page in serialized form.
            return CallJavaScript(SetStyleFunction, 3,
                OpenTokJsonSettings.SafeSerializeOpenTokObject(style));
        }

        /// <summary>
        ///     Invokes the <see cref="OpenTokSubscriber.SubscribeToAudioAsync" /> method. Sets the subscribeToAudio property of
        ///     the Subscriber object.
        /// </summary>
        /// <param name="isSubscribed">Whether to subscribe or not</param>
        public Task<JavascriptResponse> SubscribeToAudioAsync(bool isSubscribed)
        {
            return CallJavaScript(SubscribeToAudioFunction, 3, isSubscribed);
        }

        /// <summary>
        ///     Invokes the <see cref="OpenTokSubscriber.SubscribeToVideoAsync" /> method. Sets the SubscribeToVideo property of
        ///     the Subscriber object.
        /// </summary>
        /// <param name="isSubscribed">Whether to subscribe or not</param>
        public Task<JavascriptResponse> SubscribeToVideoAsync(bool isSubscribed)
        {
            return CallJavaScript(SubscribeToVideoFunction, 3, isSubscribed);
        }

        /// <summary>
        ///     Gets the height, in pixels, of the subscriber's video stream. 
        /// </summary>
        public Task<JavascriptResponse> VideoHeightAsync()
        {
            return CallJavaScript(VideoHeight, 3);
        }

        /// <summary>
        ///     Gets the width, in pixels, of the subscriber's video stream.
        /// </summary>
        public Task<JavascriptResponse> VideoWidthAsync()
        {
            return CallJavaScript(VideoWidth, 3);
        }

        /// <summary>
        ///     Gets the size, in pixels, of the subscriber's video stream. 
        /// </summary>
        public Task<JavascriptResponse> VideoSizeAsync()
        {
            return CallJavaScript(VideoSize, 3);
        }

        #endregion

        #region JavaScript Callbacks

        /// <summary>
        ///     GetAudioVolume completed
        /// </summary>
        /// <param name="volume">Int value.</param>
        [ExcludeFromCodeCoverage]
        public void GetAudioVolumeCallback(int volume)
        {
            // Building the event args is skipped when nobody listens, but the value is logged
            // either way.
            if (GetAudioVolumeCompleted != null)
            {
                var eventArgs = new EventArgs<int>(volume);
                GetAudioVolumeCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(volume)}: {volume}", Category.Debug);
        }

        /// <summary>
        ///     GetImageData Completed
        /// </summary>
        /// <param name="image">The image data.</param>
        [ExcludeFromCodeCoverage]
        public void GetImageDataCallback(string image)
        {
            if (GetImageDataCompleted != null)
            {
                var eventArgs = new EventArgs<string>(image);
                GetImageDataCompleted?.Invoke(this, eventArgs);
            }

            // The full image data is written to the debug log, so entries can be large.
            Log($"image: {image}", Category.Debug);
        }

        /// <summary>
        ///     GetStream Completed
        /// </summary>
        /// <param name="stream">Subscriber stream object</param>
        [ExcludeFromCodeCoverage]
        public void GetStreamCallback(string stream)
        {
            if (GetStreamCompleted != null)
            {
                // Only Stream is filled here. Other fields of the args keep their defaults.
                var eventArgs = new OpenTokStreamEventArgs()
                {
                    Stream = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStream>(stream)
                };
                GetStreamCompleted?.Invoke(this, eventArgs);
            }

            Log($"stream: {stream}", Category.Debug);
        }

        /// <summary>
        /// GetStats Completed
        /// </summary>
        /// <param name="error">Error object returned by the page.</param>
        /// <param name="stats">Stats object returned by the page.</param>
        [ExcludeFromCodeCoverage]
        public void GetStatsCallback(string error, string stats)
        {
            // Both payloads are parsed if either event has a listener, because the error decides
            // which of the two fires.
            if (GetStatsCompleted != null || GetStatsException != null)
            {
                // Stats are deserialized even when an error is present and will take precedence.
                var exceptionEventArgs = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokGetStatsExceptionEventArgs>(error);
                var eventArgs =
                     new EventArgs<OpenTokSubscriberStat>(
                         OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokSubscriberStat>(stats));
                
                // An error that deserializes to a non-null object raises only GetStatsException.
                // GetStatsCompleted fires only when it does not, even if stats were also supplied.
                if (exceptionEventArgs != null)
                {
                    GetStatsException?.Invoke(this, exceptionEventArgs);
                }
                else
                {
                    GetStatsCompleted?.Invoke(this, eventArgs);
                }
            }

            // Both a null reference and the literal text "null" count as no error here. This
            // callback logs at Info, while the others log at Debug.
            Log((error != null && error != "null") ? $"error: {error}" : $"stats: {stats}", Category.Info);
        }

        /// <summary>
        /// GetStyle Completed
        /// </summary>
        /// <param name="style">Object with style data.</param>
        [ExcludeFromCodeCoverage]
        public void GetStyleCallback(string style)
        {
            if (GetStyleCompleted != null)
            {
                // A style string that fails to parse still raises the event, carrying whatever
                // SafeDeserializeOpenTokObject returned.
                var openTokStyle = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStyle>(style);
                GetStyleCompleted?.Invoke(this, new EventArgs<OpenTokStyle>(openTokStyle));
            }

            Log($"style: {style}", Category.Debug);
        }

        /// <summary>
        /// IsAudioBlocked Completed
        /// </summary>
        /// <param name="isBlocked">The status of the audio.</param>
        [ExcludeFromCodeCoverage]
        public void IsAudioBlocked(bool isBlocked)
        {
            // Unlike the other result callbacks, this one has no Callback suffix. The page reaches
            // it through the binding by this exact name.
            if (IsAudioBlockedCompleted != null)
            {
                var eventArgs = new EventArgs<bool>(isBlocked);
                IsAudioBlockedCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(isBlocked)}: {isBlocked}", Category.Debug);
        }

        /// <summary>
        /// VideoHeight Completed
        /// </summary>
        /// <param name="height">Int value.</param>
        [ExcludeFromCodeCoverage]
        public void VideoHeightCallback(int height)
        {
            if (VideoHeightCompleted != null)
            {
                var eventArgs = new EventArgs<int>(height);
                VideoHeightCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(height)}: {height}", Category.Debug);
        }

        /// <summary>
        /// VideoWidth Completed
        /// </summary>
        /// <param name="width">Int value.</param>
        [ExcludeFromCodeCoverage]
        public void VideoWidthCallback(int width)
        {
            if (VideoWidthCompleted != null)
            {
                var eventArgs = new EventArgs<int>(width);
                VideoWidthCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(width)}: {width}", Category.Debug);
        }

        /// <summary>
        /// Video Size Complete
        /// </summary>
        /// <param name="resolution">Object with resolution.</param>
        [ExcludeFromCodeCoverage]
        public void VideoSizeCallback(string resolution)
        {
            if (VideoSizeCompleted != null)
            {
                // The page sends the size as a string, which is parsed into an OpenTokResolution
                // before the event is raised.
                var videoSize = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokResolution>(resolution);
                VideoSizeCompleted?.Invoke(this, new EventArgs<OpenTokResolution>(videoSize));
            }

            Log($"resolution: {resolution}", Category.Debug);
        }

        #endregion

        #region JavaScript Override Callbacks

        /// <summary>
        /// Override callbacks receive the page's event object as a string in eventt and forward it
        /// as typed event args.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void AudioBlockedCallback(string eventt)
        {
            if (AudioBlocked != null)
            {
                var eventArgs =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
                AudioBlocked?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }
        public void AudioLevelUpdatedCallback(string eventt)
        {

        }

        [ExcludeFromCodeCoverage]
        public void AudioUnblockedCallback(string eventt)
        {
            if (AudioUnblocked != null)
            {
                var eventArgs =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
                AudioUnblocked?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void ConnectedCallback(string eventt, string stream)
        {
            if (Connected != null)
            {
                // The event data and the stream arrive as separate strings. The parsed stream is
                // attached to the parsed event args before raising.
                var eventArgs =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamEventArgs>(eventt);
                eventArgs.Stream =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStream>(stream);
                Connected?.Invoke(this, eventArgs);
                Log($"eventt: {eventt}", Category.Debug);
            }
        }

        [ExcludeFromCodeCoverage]
        public void DestroyedCallback(string eventt, string stream)
        {
            if (Destroyed != null)
            {
                // Same shape as Connected: the event and the stream are parsed separately and then
                // combined.
                var eventArgs =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamEventArgs>(eventt);
                eventArgs.Stream =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStream>(stream);
                Destroyed?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void DisconnectedCallback(string eventt, string stream)
        {
            if (Disconnected != null)
            {
                // Same shape as Connected: the event and the stream are parsed separately and then
                // combined.
                var eventArgs =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamEventArgs>(eventt);
                eventArgs.Stream =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStream>(stream);
                Disconnected?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void VideoDimensionsChangedCallback(string eventt)
        {
            if (VideoDimensionsChanged != null)
            {
                // Handlers receive the dimensions as parsed from the page's event string.
                var eventArgs =
                    OpenTokJsonSettings
                        .SafeDeserializeOpenTokObject<OpenTokVideoDimensionsChangedEventArgs>(eventt);
                VideoDimensionsChanged?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void VideoDisabledCallback(string eventt)
        {
            if (VideoDisabled != null)
            {
                // VideoDisabled and VideoEnabled share OpenTokVideoEnabledChangedEventArgs. Which
                // event is raised tells handlers the direction of the change.
                var eventArgs =
                    OpenTokJsonSettings
                        .SafeDeserializeOpenTokObject<
                            OpenTokVideoEnabledChangedEventArgs>(eventt);
                VideoDisabled?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void VideoDisableWarningCallback(string eventt)
        {
            if (VideoDisableWarning != null)
            {
                // The warning and its lifting carry only the generic OpenTokEventArgs.
                var eventArgs =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
                VideoDisableWarning?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void VideoDisableWarningLiftedCallback(string eventt)
        {
            if (VideoDisableWarningLifted != null)
            {
                var eventArgs =
                    OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokEventArgs>(eventt);
                VideoDisableWarningLifted?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void VideoElementCreatedCallback(string eventt)
        {
            if (VideoElementCreated != null)
            {
                // Handlers get a deserialized copy of the page's event data, not the live video
                // element.
                var eventArgs =
                    OpenTokJsonSettings
                        .SafeDeserializeOpenTokObject<OpenTokVideoElementCreatedEventArgs>(
                            eventt);
                VideoElementCreated?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        [ExcludeFromCodeCoverage]
        public void VideoEnabledCallback(string eventt)
        {
            if (VideoEnabled != null)
            {
                var eventArgs =
                    OpenTokJsonSettings
                        .SafeDeserializeOpenTokObject<
                            OpenTokVideoEnabledChangedEventArgs>(eventt);
                VideoEnabled?.Invoke(this, eventArgs);
            }

            Log($"eventt: {eventt}", Category.Debug);
        }

        #endregion

        /// <summary>
        /// The instance itself is bound, so its public methods, including the *Async callers, are
        /// exposed to the page.
        /// </summary>
        protected override object? ObjectToBind()
        {
            return this;
        }

        protected override System.Collections.Generic.IList<string> ResolveObjects()
        {
            // The page must request this name for its callbacks to reach this instance. The match
            // in WebBrowserBase ignores case.
            return new System.Collections.Generic.List<string>()
            {
                "OpenTokSubscriberBindingObject"
            };
        }
    }
}
