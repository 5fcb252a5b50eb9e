// Stand-in for CefSharp (the embedded Chromium browser): the process-wide start and shutdown of the
// browser engine. No engine runs here; Initialize keeps the settings it was given.
using System.Collections.Generic;
using CefSharp.Wpf;

namespace CefSharp
{
    public static class Cef
    {
        public static bool? IsInitialized { get; private set; }

        public static CefSettings? Settings { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            if (IsInitialized == true)
            {
                return false;
            }

            Settings = settings;
            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// The store of cookies all browsers share; it holds none here.
        /// </summary>
        public static ICookieManager GetGlobalCookieManager()
        {
            return CookieManager;
        }

        private static readonly ICookieManager CookieManager = new EmptyCookieManager();

        private class EmptyCookieManager : ICookieManager
        {
            public bool DeleteCookies(string url, string name) => true;
        }

        public static void ShutdownWithoutChecks()
        {
            IsInitialized = false;
        }
    }

    public static class CefSharpSettings
    {
        public static bool ShutdownOnExit { get; set; } = true;
    }

    public enum LogSeverity
    {
        Default,
        Verbose,
        Info,
        Warning,
        Error,
        Fatal,
        Disable = 99
    }

    /// <summary>
    /// Command-line switches for the engine; a switch may stand without a value.
    /// </summary>
    public class CommandLineArgDictionary : Dictionary<string, string>
    {
        public void Add(string key)
        {
            Add(key, string.Empty);
        }
    }

    public class CefCustomScheme
    {
        public string? SchemeName { get; set; }
        public string? DomainName { get; set; }
        public ISchemeHandlerFactory? SchemeHandlerFactory { get; set; }
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings
    {
        private readonly List<CefCustomScheme> _CustomSchemes = new List<CefCustomScheme>();

        public string? CachePath { get; set; }
        public string? RootCachePath { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public CommandLineArgDictionary CefCommandLineArgs { get; } = new CommandLineArgDictionary();
        public IEnumerable<CefCustomScheme> CefCustomSchemes => _CustomSchemes;

        public void RegisterScheme(CefCustomScheme scheme)
        {
            _CustomSchemes.Add(scheme);
        }
    }
}
