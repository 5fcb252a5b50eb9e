// Stand-in for the web-update server behind the update agent (MitaRo's USAgentClass) and the web
// updater (384). It serves the updates found in a folder laid out <folder>/<ProductCode>/<file> on a
// local address (127.0.0.1): each file is one update notification, whose properties (the agent's
// NotificationProperty names) come from the file itself and from an optional <file>.properties of
// "NP_NAME=value" lines. Endpoints: GET / (is the service up), GET notifications?product=<code>
// (the notifications, "NP_NAME=value" lines, one blank line after each), GET files/<code>/<file>
// (an update's file), POST profile?product=<code> (a product's registration profile, kept).
// Run: dotnet run --project stubs/WebUpdateServer -- http://127.0.0.1:5095/ <update-folder>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace WebUpdateServer
{
    public sealed class WebUpdateServer : IDisposable
    {
        private const string PropertiesExtension = ".properties";

        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _Prefix;
        private readonly string _Folder;

        public WebUpdateServer(string prefix, string folder)
        {
            _Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            _Folder = folder;
            _Listener.Prefixes.Add(_Prefix);
        }

        /// <summary>
        /// The profiles posted, by product code.
        /// </summary>
        public ConcurrentDictionary<string, string> Profiles { get; } = new ConcurrentDictionary<string, string>();

        public void Start()
        {
            _Listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private async Task Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Write(context.Response, 500, ex.Message);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Substring(new Uri(_Prefix).AbsolutePath.Length);
            string product = request.QueryString["product"];

            if (path.Length == 0)
            {
                Write(context.Response, 200, "WebUpdateServer");
            }
            else if (path == "notifications" && product != null)
            {
                Write(context.Response, 200, string.Concat(Notifications(product).Select(n => string.Concat(n.Select(p => p.Key + "=" + p.Value + "\n")) + "\n")));
            }
            else if (path.StartsWith("files/"))
            {
                string file = Path.Combine(_Folder, Uri.UnescapeDataString(path.Substring("files/".Length)));
                if (!File.Exists(file) || !Path.GetFullPath(file).StartsWith(Path.GetFullPath(_Folder)))
                {
                    Write(context.Response, 404, "no such update");
                    return;
                }

                context.Response.ContentLength64 = new FileInfo(file).Length;
                using (var stream = File.OpenRead(file))
                {
                    stream.CopyTo(context.Response.OutputStream);
                }
                context.Response.Close();
            }
            else if (path == "profile" && product != null && request.HttpMethod == "POST")
            {
                using (var reader = new StreamReader(request.InputStream))
                {
                    Profiles[product] = reader.ReadToEnd();
                }
                Write(context.Response, 200, "stored");
            }
            else
            {
                Write(context.Response, 404, "unknown request");
            }
        }

        /// <summary>
        /// The notifications of a product: one per update file in its folder.
        /// </summary>
        private IEnumerable<Dictionary<string, string>> Notifications(string product)
        {
            string folder = Path.Combine(_Folder, product);
            if (!Directory.Exists(folder))
            {
                yield break;
            }

            foreach (var file in Directory.GetFiles(folder).Where(f => !f.EndsWith(PropertiesExtension)).OrderBy(f => f, StringComparer.Ordinal))
            {
                var info = new FileInfo(file);
                var properties = new Dictionary<string, string>
                {
                    ["NP_ID"] = Path.GetFileNameWithoutExtension(file),
                    ["NP_TITLE"] = Path.GetFileNameWithoutExtension(file),
                    ["NP_TYPE"] = "1",
                    ["NP_PRODUCT_CODE"] = product,
                    ["NP_DOWNLOAD_URL"] = _Prefix + "files/" + Uri.EscapeDataString(product) + "/" + Uri.EscapeDataString(info.Name),
                    ["NP_DOWNLOAD_SIZE"] = (info.Length / 1024.0).ToString("0.0", CultureInfo.InvariantCulture),
                    ["NP_START_DATE"] = info.LastWriteTimeUtc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                };

                if (File.Exists(file + PropertiesExtension))
                {
                    foreach (var line in File.ReadAllLines(file + PropertiesExtension).Where(l => l.Contains('=')))
                    {
                        properties[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                    }
                }

                yield return properties;
            }
        }

        private static void Write(HttpListenerResponse response, int status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: WebUpdateServer <http://127.0.0.1:port/> <update-folder>");
                return;
            }

            using (var server = new WebUpdateServer(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine("Serving the updates in " + args[1] + " on " + args[0] + "; Enter ends.");
                Console.ReadLine();
            }
        }
    }
}
