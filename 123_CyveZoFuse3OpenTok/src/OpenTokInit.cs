/*
 * Registers the five OpenTok interfaces with their implementations through a caller-supplied
 * registration delegate, then starts CefSharp.
 */
using System;
using CyveZo.Fuse3.OpenTok.CefSharp;

namespace CyveZo.Fuse3.OpenTok
{
    public static class OpenTokInit
    {
        public static void PerformRegistration(Action<Type, Type> registration, Action cefSharpSettingsAction)
        {
            if (registration != null)
            {
                registration?.Invoke(typeof(IOpenTok), typeof(OpenTok));
                registration?.Invoke(typeof(IOpenTokPublisher), typeof(OpenTokPublisher));
                registration?.Invoke(typeof(IOpenTokSubscriber), typeof(OpenTokSubscriber));
                registration?.Invoke(typeof(IOpenTokSession), typeof(OpenTokSession));
                registration?.Invoke(typeof(IOpenTokTeleAudiology), typeof(OpenTokTeleAudiology));
            }

            // Runs even when registration is null, so CefSharp setup happens in either case.
            OpenTokCefSettings.InitializeCefSharp(cefSharpSettingsAction);
        }
    }
}
