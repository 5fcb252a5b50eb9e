/*
 * Contract for the top-level OpenTok object driven through an embedded browser. Each method
 * returns a JavascriptResponse from the browser call. Each *Completed event shares its stem with
 * one of the methods, such as GetDevicesAsync and GetDevicesCompleted. The *Exception events
 * follow the same naming, plus a general OpenTokException. The browser binding and script runner
 * come from IWebBrowserBase.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using System;
using System.Threading.Tasks;
namespace CyveZo.Fuse3.OpenTok
{
    public interface IOpenTok : IWebBrowserBase
    {
        event OpenTokScreenSharingCapabilityResponseEventHandler CheckScreenSharingCapabilityCompleted;
        event BooleanEventHandler CheckSystemRequirementsCompleted;
        event OpenTokDeviceCollectionEventHandler GetDevicesCompleted;
        event OpenTokCodecEventHandler GetSupportedCodecsCompleted;
        event ObjectEventHandler GetUserMediaCompleted;
        event EventHandler PublishedInitialized;
        event EventHandler SessionInitialized;
        event StringEventHandler IssueReported;
        event OpenTokExceptionEventHandler GetDevicesException;
        event OpenTokPublishExceptionEventHandler InitPublisherException;
        event OpenTokExceptionEventHandler ReportIssueException;
        event OpenTokExceptionEventHandler OpenTokException;

        Task<JavascriptResponse> CheckScreenSharingCapabilityAsync();
        Task<JavascriptResponse> CheckSystemRequirementsAsync();
        Task<JavascriptResponse> GetDevicesAsync();
        Task<JavascriptResponse> GetSupportedCodecsAsync();
        Task<JavascriptResponse> GetUserMediaAsync(OpenTokMediaOptions options);
        Task<JavascriptResponse> InitPublisherAsync();
        /// <summary>
        /// Takes only the key and session id; no token is part of this call.
        /// </summary>
        Task<JavascriptResponse> InitSessionAsync(string apiKey, string sessionId);
        Task<JavascriptResponse> LogAsync(string message);
        Task<JavascriptResponse> ReportIssueAsync();
        Task<JavascriptResponse> SetLogLevelAsync(OpenTokLogLevel logLevel);
        Task<JavascriptResponse> UnblockAudioAsync();
        Task<JavascriptResponse> UpgradeSystemRequirementsAsync();
    }
}
