/*
 * Runs an optional caller-supplied setup action, then turns off CefSharp's automatic shutdown on
 * process exit.
 */
using System;
using CefSharp;

namespace CyveZo.Fuse3.OpenTok.CefSharp
{
    public static class OpenTokCefSettings
    {
        public static void InitializeCefSharp(Action action = null)
        {
            action?.Invoke();
            CefSharpSettings.ShutdownOnExit = false;
        }
    }


}
