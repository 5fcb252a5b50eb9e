// Stand-in for the update agent, the local COM server that the web-update service (269) reaches
// through its coclasses (USAgentClass, ProfileMgrClass, which 010's interop lacks)
// and the notifications it hands out (010's Notification and NotificationCollection). It keeps each
// product's registration for the process, asks the update server at the product's notification URL
// (stubs/WebUpdateServer) for the product's notifications, downloads an update's file (by default into
// its own folder for the product, where a later listing finds the download again) and starts it.
// An agent error carries the agent's code as ErrorCode (13000: the product is not registered with the
// agent).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MitaRo
{
    public class USAgentClass
    {
        internal const int ProductNotRegisteredWithAgent = 13000;
        private const string VersionValue = "Version";

        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private static readonly ConcurrentDictionary<string, Registration> Registrations = new ConcurrentDictionary<string, Registration>();

        private class Registration
        {
            public string ServerUrl;
            public bool Enabled = true;
            public int IntervalDays = 1;
            public DateTime LastCheck = DateTime.MinValue;
            public readonly ConcurrentDictionary<string, string> Values = new ConcurrentDictionary<string, string>();
        }

        public void Register(string productCode, string version, LanguageCode language, string serverUrl, string instance, bool allUsers, string targetDirectory)
        {
            var registration = new Registration { ServerUrl = serverUrl };
            registration.Values[VersionValue] = version;
            Registrations[productCode] = registration;
        }

        public void Unregister(string productCode, string instance, bool allUsers)
        {
            Registrations.TryRemove(productCode, out _);
        }

        public void SetNotificationServerURL(string productCode, string serverUrl)
        {
            Get(productCode).ServerUrl = serverUrl;
        }

        public string GetValue(string productCode, string name)
        {
            string value;
            return Get(productCode).Values.TryGetValue(name, out value) ? value : string.Empty;
        }

        public void SetValue(string productCode, string name, string value)
        {
            Get(productCode).Values[name] = value;
        }

        public void EnableService(string productCode, bool enable)
        {
            Get(productCode).Enabled = enable;
        }

        public bool IsServiceEnabled(string productCode)
        {
            return Get(productCode).Enabled;
        }

        public bool HasIntervalElapsed(string productCode)
        {
            var registration = Get(productCode);
            return DateTime.UtcNow - registration.LastCheck >= TimeSpan.FromDays(registration.IntervalDays);
        }

        public int GetIntervalElapse(string productCode)
        {
            return Get(productCode).IntervalDays;
        }

        public void SetIntervalElapse(string productCode, int days)
        {
            Get(productCode).IntervalDays = days;
        }

        /// <summary>
        /// Connected when the product's notification server answers.
        /// </summary>
        public bool IsConnectedToNotificationServer(string productCode)
        {
            try
            {
                using (var response = Http.GetAsync(Get(productCode).ServerUrl).GetAwaiter().GetResult())
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (HttpRequestException)
            {
                return false;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
        }

        public NotificationCollection GetNotificationCollection(string productCode)
        {
            var registration = Get(productCode);
            string text = Http.GetStringAsync(ServerPath(registration.ServerUrl, "notifications?product=" + Uri.EscapeDataString(productCode))).GetAwaiter().GetResult();
            registration.LastCheck = DateTime.UtcNow;

            var notices = new List<Notification>();
            foreach (var block in text.Replace("\r", string.Empty).Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var notice = new AgentNotification(productCode);
                foreach (var line in block.Split('\n').Where(l => l.Contains('=')))
                {
                    NotificationProperty property;
                    if (Enum.TryParse(line.Substring(0, line.IndexOf('=')), out property))
                    {
                        notice.SetProperty(property, line.Substring(line.IndexOf('=') + 1));
                    }
                }
                notice.FindDownload();
                notices.Add(notice);
            }

            return new AgentNotificationCollection(notices);
        }

        internal static string ServerUrl(string productCode)
        {
            return Get(productCode).ServerUrl;
        }

        internal static string ServerPath(string serverUrl, string path)
        {
            return (serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/") + path;
        }

        private static Registration Get(string productCode)
        {
            Registration registration;
            if (productCode == null || !Registrations.TryGetValue(productCode, out registration))
            {
                throw new COMException("The product is not registered with the agent.", ProductNotRegisteredWithAgent);
            }

            return registration;
        }
    }

    /// <summary>
    /// A product's registration profile: groups of values, uploaded to the product's server.
    /// </summary>
    public class ProfileMgrClass
    {
        private readonly Dictionary<string, Dictionary<string, string>> _Groups = new Dictionary<string, Dictionary<string, string>>();

        public void IProfileMgr7_AddGroup(string productCode, string group)
        {
            if (!_Groups.ContainsKey(productCode + "/" + group))
            {
                _Groups[productCode + "/" + group] = new Dictionary<string, string>();
            }
        }

        public void IProfileMgr7_SetValue(string productCode, string group, string name, string value)
        {
            Dictionary<string, string> values;
            if (!_Groups.TryGetValue(productCode + "/" + group, out values))
            {
                throw new COMException("No such profile group: " + group);
            }

            values[name] = value;
        }

        public void UploadCollection(string productCode)
        {
            var profile = new StringBuilder();
            foreach (var group in _Groups.Where(g => g.Key.StartsWith(productCode + "/")))
            {
                foreach (var value in group.Value)
                {
                    profile.Append(group.Key.Substring(productCode.Length + 1)).Append('.').Append(value.Key).Append('=').Append(value.Value).Append('\n');
                }
            }

            string url = USAgentClass.ServerPath(USAgentClass.ServerUrl(productCode), "profile?product=" + Uri.EscapeDataString(productCode));
            USAgentClass.Http.PostAsync(url, new StringContent(profile.ToString())).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }
    }

    public class AgentNotificationCollection : NotificationCollection
    {
        private readonly List<Notification> _Notices;

        internal AgentNotificationCollection(List<Notification> notices)
        {
            _Notices = notices;
        }

        public IEnumerator GetEnumerator()
        {
            return _Notices.GetEnumerator();
        }
    }

    /// <summary>
    /// One update or message from the server. An update (type "1") is downloaded from its
    /// NP_DOWNLOAD_URL to NP_LOCAL_FILENAME and started with NP_COMMAND_LINE.
    /// </summary>
    public class AgentNotification : Notification
    {
        private const string UpdateType = "1";
        private const int DownloadFailed = 1;

        private readonly string _ProductCode;
        private readonly ConcurrentDictionary<NotificationProperty, string> _Properties = new ConcurrentDictionary<NotificationProperty, string>();
        private CancellationTokenSource _Download;

        public event _INotificationEvents6_OnDownloadBeginEventHandler OnDownloadBegin;
        public event _INotificationEvents6_OnProgressChangedEventHandler OnProgressChanged;
        public event _INotificationEvents6_OnDownloadCompleteEventHandler OnDownloadComplete;
        public event _INotificationEvents6_OnUpdateBeginEventHandler OnUpdateBegin;
        public event _INotificationEvents6_OnUpdateCompleteEventHandler OnUpdateComplete;

        internal AgentNotification(string productCode)
        {
            _ProductCode = productCode;
        }

        private string AgentFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "UpdateAgent", _ProductCode); }
        }

        private string FileName
        {
            get { return Path.GetFileName(Uri.UnescapeDataString(new Uri(GetProperty(NotificationProperty.NP_DOWNLOAD_URL)).AbsolutePath)); }
        }

        /// <summary>
        /// An update downloaded earlier into the agent's folder for the product is found there again.
        /// </summary>
        internal void FindDownload()
        {
            if (IsUpdate() && File.Exists(Path.Combine(AgentFolder, FileName)))
            {
                SetProperty(NotificationProperty.NP_LOCAL_FILENAME, Path.Combine(AgentFolder, FileName));
            }
        }

        public string GetProperty(NotificationProperty property)
        {
            string value;
            return _Properties.TryGetValue(property, out value) ? value : string.Empty;
        }

        public void SetProperty(NotificationProperty property, string value)
        {
            _Properties[property] = value;
        }

        public bool IsUpdate()
        {
            return GetProperty(NotificationProperty.NP_TYPE) == UpdateType;
        }

        public bool IsMessage()
        {
            return !IsUpdate();
        }

        public bool IsDownloadInProgress()
        {
            return _Download != null;
        }

        /// <summary>
        /// Downloads into destination, or into the agent's folder for the product when none is given;
        /// in the background the call returns at once, else the download and its events run on the
        /// caller's thread.
        /// </summary>
        public bool Download(bool silent, bool background, string destination = "")
        {
            if (_Download != null)
            {
                return false;
            }

            _Download = new CancellationTokenSource();
            string folder = string.IsNullOrEmpty(destination) ? AgentFolder : destination;
            var cancel = _Download.Token;
            if (background)
            {
                Task.Run(() => Transfer(folder, cancel));
            }
            else
            {
                Transfer(folder, cancel);
            }

            return true;
        }

        private void Transfer(string folder, CancellationToken cancel)
        {
            int result = 0;
            Fire(() => OnDownloadBegin?.Invoke());
            try
            {
                var url = new Uri(GetProperty(NotificationProperty.NP_DOWNLOAD_URL));
                string file = Path.Combine(folder, FileName);
                Directory.CreateDirectory(folder);

                var started = Stopwatch.StartNew();
                using (var response = USAgentClass.Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel).GetAwaiter().GetResult())
                using (var source = response.EnsureSuccessStatusCode().Content.ReadAsStream(cancel))
                using (var target = File.Create(file))
                {
                    long total = response.Content.Headers.ContentLength ?? 0;
                    var buffer = new byte[81920];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cancel.ThrowIfCancellationRequested();
                        target.Write(buffer, 0, read);
                        double seconds = Math.Max(started.Elapsed.TotalSeconds, 0.001);
                        int percent = total > 0 ? (int)(target.Length * 100 / total) : 100;
                        double rate = target.Length / 1024.0 / seconds;
                        string remaining = TimeSpan.FromSeconds(rate > 0 ? (total - target.Length) / 1024.0 / rate : 0).ToString(@"hh\:mm\:ss");
                        Fire(() => OnProgressChanged?.Invoke((int)target.Length, percent, rate.ToString("0") + " KB/s", remaining));
                    }
                }

                if (!OperatingSystem.IsWindows())
                {
                    File.SetUnixFileMode(file, File.GetUnixFileMode(file) | UnixFileMode.UserExecute);
                }
                SetProperty(NotificationProperty.NP_LOCAL_FILENAME, file);
            }
            catch (Exception)
            {
                result = DownloadFailed;
            }
            finally
            {
                _Download = null;
            }

            Fire(() => OnDownloadComplete?.Invoke(result));
        }

        public void CancelUpdate()
        {
            _Download?.Cancel();
        }

        /// <summary>
        /// Starts the downloaded update with its command line and waits for it.
        /// </summary>
        public void Execute()
        {
            string file = GetProperty(NotificationProperty.NP_LOCAL_FILENAME);
            if (!File.Exists(file))
            {
                throw new COMException("The update is not downloaded.");
            }

            Fire(() => OnUpdateBegin?.Invoke());
            using (var process = Process.Start(new ProcessStartInfo(file, GetProperty(NotificationProperty.NP_COMMAND_LINE)) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Fire(() => OnUpdateComplete?.Invoke(process.ExitCode));
            }
        }

        /// <summary>
        /// Tells one event's sinks; as with a COM event source, a sink's failure doesn't stop the agent.
        /// </summary>
        private static void Fire(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception)
            {
            }
        }

        public void DownloadAndExecute()
        {
            Download(true, false);
            Execute();
        }

        // The agent's authentication, scheduling and launcher hooks, which no caller uses.
        Array INotification6.GetAuthenticationParameters() { throw new NotSupportedException(); }
        int INotification6.Authenticate(ref object saValues, ref object bstrResponse) { throw new NotSupportedException(); }
        void INotification6.AutoAuthenticate() { throw new NotSupportedException(); }
        bool INotification6.IsNextUse() { throw new NotSupportedException(); }
        void INotification6.SetComplete(bool bDeleteLocalFile) { throw new NotSupportedException(); }
        void INotification6.SetLauncherInterface(ILauncher pLauncher) { throw new NotSupportedException(); }
        string INotification6.GetDownloadErrorDescription(int LanguageID) { throw new NotSupportedException(); }
        bool INotification6.__ScheduleDownload() { throw new NotSupportedException(); }
    }
}
