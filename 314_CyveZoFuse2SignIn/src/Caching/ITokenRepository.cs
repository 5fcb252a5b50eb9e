/*
 * Callbacks that fill a token cache before access and persist it afterwards.
 */
using Microsoft.Identity.Client;

namespace CyveZo.Fuse2.SignIn.Caching
{
    public interface ITokenRepository
    {
        void LoadToken(TokenCacheNotificationArgs args);
        void SaveToken(TokenCacheNotificationArgs args);
    }
}
