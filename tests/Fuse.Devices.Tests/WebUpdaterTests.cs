using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.WebUpdateService;
using Xunit;
using static CyveZo.Fuse.Library.WebUpdateService.WebUpdateService;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 384 (WebUpdater.exe), as 001 starts it: with 220's settings (CyveZo.Fuse.Config.dll.config) and the language of
    /// its strings. UpdaterSession is built by its static constructor from the command line and shows WPF's message box
    /// on a failure (no instance of it can be made here), so its steps run on the shipped files: the keys its GetSettings
    /// reads with First, the strings its LoadStringService loads (431's service over &lt;DataPath&gt;/&lt;language&gt;.xlf), and
    /// the update UpdateDetails lists and downloads through 269 from the update server (stubs/WebUpdateServer), after
    /// which SetInstallReadyFlag rewrites the settings' ReadyToInstall entry (followed through the code).
    /// </summary>
    public sealed class WebUpdaterTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("webupdater").FullName;

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void TheShippedSettingsAndStringsLoadAndAnUpdateIsListedAndDownloaded()
        {
            List<XElement> entries = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "CyveZo.Fuse.Config.dll.config")).Descendants("add").ToList();
            Dictionary<string, string> settings = entries.ToDictionary(a => a.Attribute("key").Value, a => a.Attribute("value").Value);
            Assert.Subset(settings.Keys.ToHashSet(), new HashSet<string> { "Brand", "ProductCode", "DefaultLanguage", "DataPath", "ProductVersion", "WebUpdateServerURL", "ProcessName", "ReadyToInstall" });
            Assert.StartsWith("http://127.0.0.1:", settings["WebUpdateServerURL"]);
            Assert.Equal("false", settings["ReadyToInstall"]);

            // LoadStringService (the language 001 passes is its own strings' language, DefaultLanguage).
            IStringServiceManager strings = new StringServiceManager();
            strings.Language = settings["DefaultLanguage"];
            strings.SetDataPath(Path.Combine(AppContext.BaseDirectory, settings["DataPath"]));
            Assert.True(strings.IsServiceValid());

            string product = settings["ProductCode"];
            Directory.CreateDirectory(Path.Combine(_Folder, "server", product));
            File.WriteAllText(Path.Combine(_Folder, "server", product, "Update.msi"), "update");
            string url = WebUpdateServiceTests.FreeUrl();
            using (var server = new WebUpdateServer.WebUpdateServer(url, Path.Combine(_Folder, "server")))
            {
                server.Start();
                WebUpdate update = new WebUpdateManager(product, settings["ProductVersion"], url, (LanguageEnum)9).GetWebUpdates().Single();
                var results = new List<int>();
                update.OnDownloadComplete += (sender, e) => results.Add(e.Result);
                update.Download(true, false, Path.Combine(_Folder, "downloads"));

                string path;
                Assert.Equal(new[] { 0 }, results);
                Assert.True(update.IsDownloadComplete(out path));
                Assert.Equal("update", File.ReadAllText(path));
            }
        }
    }
}
