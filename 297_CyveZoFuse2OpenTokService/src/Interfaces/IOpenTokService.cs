/*
 * Declares the tele-audiology session contract: sign-in, request and consent checks that return
 * bool, session creation that fills the API key, session ID and token, error notification, status
 * polling and ending the session.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.OpenTokService.Interfaces
{
    public interface IOpenTokService
    {
        int ApiKey { get; }
        string SessionID { get; }
        string Token { get; }
        ObjectName ErrorStatus { get; }
        Task<bool> SignIn();
        Task<bool> ValidateCreateSessionRequest();
        Task<bool> ValidatePatientConsent(string countryCode);
        Task<bool> CreateSession();
        Task Notify( string connectionId, string errorMessage, string errorCode = null );
        Task SaveFirstLiveAssistSession();
        void EndSession();
        Task<LiveAssistCallPatientStatus> GetSessionStatus();
    }
}
