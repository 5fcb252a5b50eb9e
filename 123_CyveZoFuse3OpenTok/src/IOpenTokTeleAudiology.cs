/*
 * One-call contract combining session setup and connection, where the publisher and subscriber
 * properties are optional and default to null. Dispose here returns a browser response rather than
 * implementing IDisposable.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok.Models;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.OpenTok
{

    public interface IOpenTokTeleAudiology : IWebBrowserBase
    {
        Task<JavascriptResponse> InitializeAndConnectToSession(string apiKey, string sessionId, string token, OpenTokPublisherProperties? publisherOptions = null, OpenTokSubscriberProperties? subscriberOptions = null);
        Task<JavascriptResponse> Dispose();
        Task<JavascriptResponse> GetStats();
        Task<JavascriptResponse> HidePublisher();
        Task<JavascriptResponse> ShowPublisher();
    }
}
