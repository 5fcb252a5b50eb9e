/*
 * Relative rendezvous paths; TeleAudiologySession serves the session POST and status GET,
 * LiveAssistanceStatus both GET and POST.
 */
namespace CyveZo.XPlatform.CloudAgentDesktop.Rendezvous
{
    class RDVEndPoints
    {
        internal const string TeleAudiologySession = "rdv/api/session";
        internal const string TeleAudiologySessionError = "rdv/api/session/error";
        internal const string Telekey = "rdv/api/telekey";
        internal const string LiveAssistanceStatus = "rdv/api/hi/la/status";
    }
}
