/*
 * Drives an OpenTok JavaScript object inside a CefSharp browser and turns its replies into .NET
 * events. Each request method passes a function path built from OBJECT_LOCATION to the base
 * class's CallJavaScript and returns that task. The public Callback methods work in the other
 * direction. Each one takes a raw payload, deserializes it with OpenTokJsonSettings, raises the
 * matching Completed or Exception event and logs what arrived. Nothing links a callback to the
 * request that caused it, so a handler attached late misses events that were already raised.
 * ObjectToBind and ResolveObjects give the base class this instance and its binding name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CefSharp;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using EventArgs = CyveZo.Fuse3.Shared.Common.EventArgs<bool>;

namespace CyveZo.Fuse3.OpenTok
{
    public class OpenTok : WebBrowserBase, IOpenTok
    {
        public OpenTok(ICyveZoLogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Prefix for every function path in this class. For example,
        /// CheckSystemRequirementsFunction becomes
        /// window.teleAudiology.openTok.checkSystemRequirements.
        /// </summary>
        private const string OBJECT_LOCATION = @"window.teleAudiology.openTok.";

        public event OpenTokScreenSharingCapabilityResponseEventHandler CheckScreenSharingCapabilityCompleted;
        public event BooleanEventHandler CheckSystemRequirementsCompleted;
        public event OpenTokDeviceCollectionEventHandler GetDevicesCompleted;
        public event OpenTokCodecEventHandler GetSupportedCodecsCompleted;
        public event ObjectEventHandler GetUserMediaCompleted;
        public event EventHandler PublishedInitialized;
        public event EventHandler SessionInitialized;
        public event StringEventHandler IssueReported;
        public event OpenTokExceptionEventHandler GetDevicesException;
        public event OpenTokPublishExceptionEventHandler InitPublisherException;
        public event OpenTokExceptionEventHandler ReportIssueException;
        public event OpenTokExceptionEventHandler OpenTokException;

        #region Request
        private static readonly string CheckSystemRequirementsFunction = OBJECT_LOCATION + "checkSystemRequirements";

        public Task<JavascriptResponse> CheckScreenSharingCapabilityAsync()
        {
            return CallJavaScript(CheckScreenSharingCapabilityFunction);
        }

        private static readonly string CheckScreenSharingCapabilityFunction = OBJECT_LOCATION + "checkScreenSharingCapability";

        public Task<JavascriptResponse> CheckSystemRequirementsAsync()
        {
            return CallJavaScript(CheckSystemRequirementsFunction);
        }

        private static readonly string GetDevicesFunction = OBJECT_LOCATION + "getDevices";

        public Task<JavascriptResponse> GetDevicesAsync()
        {
            return CallJavaScript(GetDevicesFunction);
        }

        private static readonly string GetSupportedCodecsFunction = OBJECT_LOCATION + "getSupportedCodecs";

        public Task<JavascriptResponse> GetSupportedCodecsAsync()
        {
            return CallJavaScript(GetSupportedCodecsFunction);
        }

        private static readonly string GetUserMediaFunction = OBJECT_LOCATION + "getUserMedia";

        public Task<JavascriptResponse> GetUserMediaAsync(OpenTokMediaOptions options)
        {
            // Passes the result of SafeSerializeOpenTokObject, not the options object itself. The
            // same 3 argument as the other parameterized calls comes before the payload.
            return CallJavaScript(GetUserMediaFunction, 3, OpenTokJsonSettings.SafeSerializeOpenTokObject(options));
        }

        private static readonly string InitPublisherFunction = OBJECT_LOCATION + "initPublisher";

        public Task<JavascriptResponse> InitPublisherAsync()
        {
            return CallJavaScript(InitPublisherFunction);
        }

        private static readonly string InitSessionFunction = OBJECT_LOCATION + "initSession";

        public Task<JavascriptResponse> InitSessionAsync(string apiKey, string sessionId)
        {
            // Both strings are passed through unchanged, in this order.
            return CallJavaScript(InitSessionFunction, 3, apiKey, sessionId);
        }

        private static readonly string LogFunction = OBJECT_LOCATION + "log";

        public Task<JavascriptResponse> LogAsync(string message)
        {
            return CallJavaScript(LogFunction, 3, message);
        }

        private static readonly string SetLogLevelFunction = OBJECT_LOCATION + "setLogLevel";

        public Task<JavascriptResponse> SetLogLevelAsync(OpenTokLogLevel logLevel)
        {
            // The enum is sent as its underlying int. Renumbering or reordering OpenTokLogLevel
            // therefore changes the number the JavaScript side receives.
            return CallJavaScript(SetLogLevelFunction, 3, (int)logLevel);
        }

        private static readonly string ReportIssueFunction = OBJECT_LOCATION + "reportIssue";

        public Task<JavascriptResponse> ReportIssueAsync()
        {
            return CallJavaScript(ReportIssueFunction);
        }

        private static readonly string UnblockAudioFunction = OBJECT_LOCATION + "unblockAudio";

        public Task<JavascriptResponse> UnblockAudioAsync()
        {
            return CallJavaScript(UnblockAudioFunction);
        }

        private static readonly string UpgradeSystemRequirementsFunction = OBJECT_LOCATION + "upgradeSystemRequirements";

        public Task<JavascriptResponse> UpgradeSystemRequirementsAsync()
        {
            return CallJavaScript(UpgradeSystemRequirementsFunction);
        }
        #endregion

        #region Response
        public void CheckScreenSharingCapabilityCallback(string response)
        {
            // The payload is deserialized only when a handler is attached; with no listeners it is
            // just logged. The later ?.Invoke reads the field again, so a last handler removed
            // between the check and the call causes no exception. The same pattern repeats in the
            // callbacks below.
            if (CheckScreenSharingCapabilityCompleted != null)
            {
                OpenTokScreenSharingCapabilityResponse openTokScreenSharingCapabilityResponse = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokScreenSharingCapabilityResponse>(response);
                EventArgs<OpenTokScreenSharingCapabilityResponse> eventArgs = new EventArgs<OpenTokScreenSharingCapabilityResponse>(openTokScreenSharingCapabilityResponse);
                CheckScreenSharingCapabilityCompleted?.Invoke(this, eventArgs);
            }

            // Logging runs whether or not any handler exists.
            Log($"{nameof(response)}: {response}");
        }

        public void CheckSystemRequirementsCallback(bool number)
        {
            if (CheckSystemRequirementsCompleted != null)
            {
                // The bool is wrapped in EventArgs<bool> through the alias above, with no
                // deserialization.
                EventArgs eventArgs = new EventArgs(number);
                CheckSystemRequirementsCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(number)}: {number}");
        }

        public void GetDevicesCallback(string error, string devices)
        {
            // Either event counts as a listener. Both payloads are parsed before the branch. A
            // non-null exception object goes to GetDevicesException and suppresses
            // GetDevicesCompleted; otherwise the devices list is raised.
            if (GetDevicesCompleted != null || GetDevicesException != null)
            {
                OpenTokExceptionEventArgs exception = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokExceptionEventArgs>(error);
                EventArgs<List<OpenTokDevice>> eventArgs = new EventArgs<List<OpenTokDevice>>(OpenTokJsonSettings.SafeDeserializeOpenTokObject<List<OpenTokDevice>>(devices));
                
                if (exception != null)
                {
                   GetDevicesException?.Invoke(this, exception);
                }
                else
                {
                    GetDevicesCompleted?.Invoke(this, eventArgs);
                }
            }
            
            // The literal string "null" is logged like a missing error. With error "null" and
            // devices "[...]", the log reads devices: [...]. Any other error text is logged
            // instead of the devices.
            Log(error != null && error != "null" ? $"error: {error}" : $"devices: {devices}");
        }

        public void GetSupportedCodecsCallback(string codecs)
        {
            if (GetSupportedCodecsCompleted != null)
            {
                EventArgs<OpenTokCodecEventArgs> eventArgs = new EventArgs<OpenTokCodecEventArgs>(OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokCodecEventArgs>(codecs));
                GetSupportedCodecsCompleted?.Invoke(this, eventArgs);
            }
           
            Log($"codecs: {codecs}");
        }

        public void GetUserMediaCallback(object mediaStream)
        {
            if (GetUserMediaCompleted != null)
            {
                EventArgs<object> eventArgs = new EventArgs<object>(mediaStream);
                GetUserMediaCompleted?.Invoke(this, eventArgs);
            }

            Log($"{nameof(mediaStream)}: {mediaStream}");
        }

        public void InitPublisherCallback(string error)
        {
            if (PublishedInitialized != null || InitPublisherException != null)
            {
                // The only payload is error. A non-null deserialized object raises
                // InitPublisherException; otherwise PublishedInitialized fires with no data.
                OpenTokPublishExceptionEventArgs e = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokPublishExceptionEventArgs>(error);
               
                if (e != null)
                {
                    InitPublisherException?.Invoke(this, e);
                }
                else
                {
                    // Written in full because EventArgs is aliased to EventArgs<bool> in this
                    // file.
                    PublishedInitialized?.Invoke(this, System.EventArgs.Empty);
                }
            }

            Log(error != null && error != "null" ? $"error: {error}" : "Publisher Created");
        }

        public void InitSessionCallback()
        {
            // No subscriber check is needed here, because there is nothing to deserialize.
            SessionInitialized?.Invoke(this, System.EventArgs.Empty);
            Log("Session Created");
        }

        public void ReportIssueCallback(string error, string id)
        {
            if (IssueReported != null || ReportIssueException != null)
            {
                // Same split as GetDevicesCallback. On the success path the id reaches
                // IssueReported as a plain string.
                OpenTokExceptionEventArgs e = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokExceptionEventArgs>(error);
                EventArgs<string> eventArgs = new EventArgs<string>(id);
                
                if (e != null)
                {
                    ReportIssueException?.Invoke(this, e);
                }
                else
                {
                    IssueReported?.Invoke(this, eventArgs);
                }
            }

            Log(error != null && error != "null" ? $"error: {error}" : $"id: {id}");
        }
        
        public void ExceptionCallback(string eventt)
        {
            if (OpenTokException != null)
            {
                // There is no error or success split here. Whatever the deserializer returns is
                // passed to OpenTokException.
                OpenTokExceptionEventArgs openTokError = OpenTokJsonSettings.SafeDeserializeOpenTokObject<OpenTokExceptionEventArgs>(eventt);
                OpenTokException?.Invoke(this, openTokError);
            }

            Log($"{nameof(eventt)}: {eventt}");
        }
        #endregion

        protected override object ObjectToBind()
        {
            // Hands this instance to the base class as the object to bind, so the public Callback
            // methods above are what it works with.
            return this;
        }

        protected override IList<string> ResolveObjects()
        {
            // The single name the base class resolves for this object. OpenTokPublisher returns
            // its own, different name.
            return new List<string> { "OpenTokBindingObject" };
        }
    }
}
