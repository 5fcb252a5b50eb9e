/*
 * Registers OpenTokService as the implementation of IOpenTokService through the caller's callback;
 * a null callback registers nothing.
 */
using CyveZo.Fuse2.OpenTokService.Interfaces;
using System;

namespace CyveZo.Fuse2.OpenTokService
{
    public static class OpenTokServiceInit
    {
        public static void PerformRegistration( Action<Type, Type> registration )
        {
            registration?.Invoke( typeof( IOpenTokService ), typeof( OpenTokService ) );
        }
    }
}
