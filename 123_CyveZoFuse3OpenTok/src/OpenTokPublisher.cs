/*
 * Wraps the publisher part of the OpenTok JavaScript object in a CefSharp browser, using the same
 * request and callback pattern as the OpenTok class. Request methods pass a function path under
 * OBJECT_LOCATION to CallJavaScript and return its task. Replies come back through the public
 * Callback methods. Those methods deserialize JSON payloads into model or event-argument types,
 * raise the matching event and then log the payload. The second group of callbacks turns publisher
 * notifications such as access, stream and video-element changes into .NET events. ObjectToBind
 * and ResolveObjects give the base class this instance and its own binding name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using OpenTokResolution = CyveZo.Fuse3.OpenTok.Models.OpenTokResolution;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CefSharp;

namespace CyveZo.Fuse3.OpenTok
{
    using EventArgs = CyveZo.Fuse3.Shared.Common.EventArgs<object>;

    public class OpenTokPublisher : WebBrowserBase, IOpenTokPublisher
    {
        public OpenTokPublisher(ICyveZoLogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Publisher functions sit one level deeper than the OpenTok class. For example,
        /// DestroyFunction becomes window.teleAudiology.openTokSession.openTokPublisher.destroy.
        /// </summary>
        private const string OBJECT_LOCATION = @"window.teleAudiology.openTokSession.openTokPublisher.";

        #region Events

        /// <summary>
        /// The Completed events answer the requests below, and GetStatsException pairs with
        /// GetStatsCompleted. The Access, Destroyed, MediaStopped, Stream and Video ones are raised
        /// by the callbacks in the Events callbacks region.
        /// </summary>
        public event OpenTokDeviceEventHandler CycleVideoCompleted;
        public event ObjectEventHandler GetAudioSourceCompleted;
        public event StringEventHandler GetImageDataCompleted;
        public event OpenTokPublisherStatsEventHandler GetStatsCompleted;
        public event OpenTokStyleEventHandler GetStyleCompleted;
        public event StringEventHandler SetAudioSourceCompleted;
        public event IntegerEventHandler VideoHeightCompleted;
        public event IntegerEventHandler VideoWidthCompleted;
        public event OpenTokResolutionEventHandler VideoSizeCompleted;
        public event Events.OpenTokEventHandler AccessAllowed;
        public event Events.OpenTokEventHandler AccessDenied;
        public event Events.OpenTokEventHandler AccessDialogClosed;
        public event Events.OpenTokEventHandler AccessDialogOpened;
        public event Events.OpenTokEventHandler Destroyed;      
        public event OpenTokMediaStoppedEventHandler MediaStopped;        
        public event OpenTokStreamEventHandler StreamCreated;
        public event OpenTokStreamEventHandler StreamDestroyed;     
        public event OpenTokVideoDimensionsChangedEventHandler VideoDimensionsChanged;
        public event OpenTokVideoElementCreatedEventHandler VideoElementCreated;
        public event OpenTokGetStatsExceptionEventHandler GetStatsException;
        #endregion

        #region Request
        private static readonly string CycleVideoFunction = OBJECT_LOCATION + "cycleVideo";

        public Task<JavascriptResponse> CycleVideoAsync()
        {
            return CallJavaScript(CycleVideoFunction);
        }

        private static readonly string DestroyFunction = OBJECT_LOCATION + "destroy";

        public Task<JavascriptResponse> DestroyAsync()
        {
            return CallJavaScript(DestroyFunction);
        }

        private static readonly string GetAudioSourceFunction = OBJECT_LOCATION + "getAudioSource";

        public Task<JavascriptResponse> GetAudioSourceAsync()
        {
            return CallJavaScript(GetAudioSourceFunction);
        }

        /// <summary>
        /// The JavaScript name is getImgData, not getImageData. Renaming this member does not
        /// change the path that is called.
        /// </summary>
        private static readonly string GetImageDataFunction = OBJECT_LOCATION + "getImgData";

        public Task<JavascriptResponse> GetImageDataAsync()
        {
            return CallJavaScript(GetImageDataFunction);
        }

        private static readonly string GetStatsFunction = OBJECT_LOCATION + "getStats";

        public Task<JavascriptResponse> GetStatsAsync()
        {
            return CallJavaScript(GetStatsFunction);
        }

        private static readonly string GetStyleDataFunction = OBJECT_LOCATION + "getStyle";

        public Task<JavascriptResponse> GetStyleAsync()
        {
            return CallJavaScript(GetStyleDataFunction);
        }

        private static readonly string PublishAudioFunction = OBJECT_LOCATION + "publishAudio";

        /// <summary>
        /// Unlike the other requests, this method and PublishVideo have no Async suffix, but both
        /// still return the CallJavaScript task. The bool is passed through unchanged.
        /// </summary>
        public Task<JavascriptResponse> PublishAudio(bool value)
        {
            return CallJavaScript(PublishAudioFunction, 3, value);
        }

        private static readonly string PublishVideoFunction = OBJECT_LOCATION + "publishVideo";

        public Task<JavascriptResponse> PublishVideo(bool value)
        {
            return CallJavaScript(PublishVideoFunction, 3, value);
        }

        private static readonly string SetAudioSourceFunction = OBJECT_LOCATION + "setAudioSource";

        public Task<JavascriptResponse> SetAudioSourceAsync(string deviceId)
        {
            return CallJavaScript(SetAudioSourceFunction, 3, deviceId);
        }

        private static readonly string SetStyleFunction = OBJECT_LOCATION + "setStyle";

        public Task<JavascriptResponse> SetStyleAsync(OpenTokStyle style)
        {
            // Serialized the same way as the media options in the OpenTok class, so the JavaScript
            // side gets the serializer's output rather than the OpenTokStyle object.
            return CallJavaScript(SetStyleFunction, 3, OpenTokJsonSettings.SafeSerializeOpenTokObject(style));
        }

        /// <summary>
        /// This field and the next two hold function paths despite their names. Their replies
        /// arrive through VideoHeightCallback, VideoWidthCallback and VideoSizeCallback.
        /// </summary>
        private static readonly string VideoHeight = OBJECT_LOCATION + "videoHeight";

        public Task<JavascriptResponse> VideoHeightAsync()
        {
            return CallJavaScript(VideoHeight);
        }
        
        private static readonly string VideoWidth = OBJECT_LOCATION + "videoWidth";

        public Task<JavascriptResponse> VideoWidthAsync()
        {
            return CallJavaScript(VideoWidth);
        }
        
        private static readonly string VideoSize = OBJECT_LOCATION + "videoSize";

        public Task<JavascriptResponse> VideoSizeAsync()
        {
            return CallJavaScript(VideoSize);
        }
        #endregion
        #region Response
        public void CycleVideoCallback(string deviceId)
        {
            if (CycleVideoCompleted != null)
            {
                // Although the parameter is named deviceId, it is parsed as a whole OpenTokDevice
                // rather than used as a raw id string.
                EventArgs<OpenTokDevice> eventArgs = new EventArgs<OpenTokDevice>(OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokDevice>(deviceId));
                CycleVideoCompleted?.Invoke(this, eventArgs);
            }

            Log($"deviceId: {deviceId}");
        }

        public void GetAudioSourceCallback(object mediaStreamTrack)
        {
            if (GetAudioSourceCompleted != null)
            {
                // The media stream track object is forwarded as received, with no deserialization.
                EventArgs eventArgs = new EventArgs(mediaStreamTrack);
                GetAudioSourceCompleted?.Invoke(this, eventArgs);
            }
            Log($"{nameof(mediaStreamTrack)}: {mediaStreamTrack}");
        }

        public void GetImageDataCallback(string image)
        {
            if (GetImageDataCompleted != null)
            {
                // The image string is forwarded unchanged; only the log below prints it.
                EventArgs<string> eventArgs = new EventArgs<string>(image);
                GetImageDataCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(image)}: {image}");
        }

        public void GetStatsCallback(string error, string stats)
        {
            if (GetStatsCompleted != null || GetStatsException != null)
            {
                // Same split as the OpenTok device and issue callbacks. A non-null exception
                // object raises GetStatsException and suppresses GetStatsCompleted, even though
                // the stats list has already been parsed.
                OpenTokGetStatsExceptionEventArgs exception = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokGetStatsExceptionEventArgs>(error);
                EventArgs<List<OpenTokPublisherStats>> eventArgs = new EventArgs<List<OpenTokPublisherStats>>(OpenTokJsonSettings.SafeDeserializeOpenTokObject<List<OpenTokPublisherStats>>(stats));
               
                if(exception != null)
                {
                    GetStatsException?.Invoke(this, exception);
                }
                else
                {
                    GetStatsCompleted?.Invoke(this, eventArgs);
                }
            }
            
            // Unlike the other callbacks, this one passes Category.Debug explicitly.
            Log(error != null && error != "null" ? $"error: {error}" : $"stats: {stats}", Category.Debug);
        }

        public void GetStyleCallback(string style)
        {
            if (GetStyleCompleted != null)
            {
                OpenTokStyle openTokStyle = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStyle>(style);
                GetStyleCompleted?.Invoke(this, new EventArgs<OpenTokStyle>(openTokStyle));
            }

            Log($"style: {style}");
        }

        public void SetAudioSourceCallback(string error)
        {
            if (SetAudioSourceCompleted != null)
            {
                // The error string is passed to SetAudioSourceCompleted unparsed and with no
                // exception event. Handlers therefore receive null or "null" in the cases the log
                // below reports as Success, and must tell success from failure themselves.
                EventArgs<string> eventArgs = new EventArgs<string>(error);
                SetAudioSourceCompleted?.Invoke(this, eventArgs);
            }

            Log(error != null && error != "null" ? $"error: {error}" : "Success");
        }

        public void VideoHeightCallback(int height)
        {
            if (VideoHeightCompleted != null)
            {
                // Height and width arrive as ints, so they are wrapped directly with nothing to
                // parse.
                EventArgs<int> eventArgs = new EventArgs<int>(height);
                VideoHeightCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(height)}: {height}");
        }

        public void VideoWidthCallback(int width)
        {
            if (VideoWidthCompleted != null)
            {
                EventArgs<int> eventArgs = new EventArgs<int>(width);
                VideoWidthCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(width)}: {width}");
        }
        
        public void VideoSizeCallback(string resolution)
        {
            if (VideoSizeCompleted != null)
            {
                // The resolution payload is parsed into the Models OpenTokResolution pinned by the
                // alias at the top.
                OpenTokResolution openTokResolution = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokResolution>(resolution);
                VideoSizeCompleted?.Invoke(this, new EventArgs<OpenTokResolution>(openTokResolution));
            }

            Log($"resolution: {resolution}");
        }

        #region Events callbacks
        public void AccessAllowedCallback(string eventt)
        {
            if (AccessAllowed != null)
            {
                // Written as Events.OpenTokEventArgs so the type from the Events namespace is
                // used. The three access callbacks below deserialize the same way and differ only
                // in which event they raise.
                Events.OpenTokEventArgs accessAllowed = OpenTokJsonSettings.SafeDeserializeOpenTokObject<Events.OpenTokEventArgs>(eventt);
                AccessAllowed?.Invoke(this, accessAllowed);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void AccessDeniedCallback(string eventt)
        {
            if (AccessDenied != null)
            {
                Events.OpenTokEventArgs accessAllowed = OpenTokJsonSettings.SafeDeserializeOpenTokObject<Events.OpenTokEventArgs>(eventt);
                AccessDenied?.Invoke(this, accessAllowed);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void AccessDialogClosedCallback(string eventt)
        {
            if (AccessDialogClosed != null)
            {
                Events.OpenTokEventArgs accessAllowed = OpenTokJsonSettings.SafeDeserializeOpenTokObject<Events.OpenTokEventArgs>(eventt);
                AccessDialogClosed?.Invoke(this, accessAllowed);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void AccessDialogOpenedCallback(string eventt)
        {
            if (AccessDialogOpened != null)
            {
                Events.OpenTokEventArgs accessAllowed = OpenTokJsonSettings.SafeDeserializeOpenTokObject<Events.OpenTokEventArgs>(eventt);
                AccessDialogOpened?.Invoke(this, accessAllowed);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void AudioLevelUpdatedCallback(string eventt)
        {

        }

        public void DestroyedCallback(string eventt)
        {
            if (Destroyed != null)
            {
                // Same deserialization as the access callbacks, raised on Destroyed.
                Events.OpenTokEventArgs destroyed = OpenTokJsonSettings.SafeDeserializeOpenTokObject<Events.OpenTokEventArgs>(eventt);
                Destroyed?.Invoke(this, destroyed);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void MediaStoppedCallback(string eventt)
        {
            if (MediaStopped != null)
            {
                // MediaStopped uses its own event-argument type, so the payload is parsed into
                // OpenTokMediaStoppedEventArgs.
                OpenTokMediaStoppedEventArgs mediaStopped = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokMediaStoppedEventArgs>(eventt);
                MediaStopped?.Invoke(this, mediaStopped);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void StreamCreatedCallback(string eventt)
        {
            if (StreamCreated != null)
            {
                // StreamCreated and StreamDestroyed share OpenTokStreamEventArgs and differ only
                // in the event raised.
                OpenTokStreamEventArgs streamCreated = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamEventArgs>(eventt);
                StreamCreated?.Invoke(this, streamCreated);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void StreamDestroyedCallback(string eventt)
        {
            if (StreamDestroyed != null)
            {
                OpenTokStreamEventArgs streamCreated = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokStreamEventArgs>(eventt);
                StreamDestroyed?.Invoke(this, streamCreated);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void VideoDimensionsChangedCallback(string eventt)
        {
            if (VideoDimensionsChanged != null)
            {
                // Parsed into OpenTokVideoDimensionsChangedEventArgs before being raised.
                OpenTokVideoDimensionsChangedEventArgs videoDimensionsChanged = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokVideoDimensionsChangedEventArgs>(eventt);
                VideoDimensionsChanged?.Invoke(this, videoDimensionsChanged);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }

        public void VideoElementCreatedCallback(string eventt)
        {
            if (VideoElementCreated != null)
            {
                // Parsed into OpenTokVideoElementCreatedEventArgs; the local name is reused from
                // the previous callback.
                OpenTokVideoElementCreatedEventArgs videoDimensionsChanged = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokVideoElementCreatedEventArgs>(eventt);
                VideoElementCreated?.Invoke(this, videoDimensionsChanged);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }
        #endregion
        #endregion

        protected override object ObjectToBind()
        {
            // Gives the base class this instance as the bound object, so the Callback methods
            // above are the ones it works with.
            return this;
        }

        protected override IList<string> ResolveObjects()
        {
            // A distinct name from the OpenTok class, so each bound object is resolved under its
            // own name.
            return new List<string> { "OpenTokPublisherBindingObject" };
        }
    }
}
