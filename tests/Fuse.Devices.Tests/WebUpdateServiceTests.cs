using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CyveZo.Fuse.Library.WebUpdateService;
using Xunit;
using static CyveZo.Fuse.Library.WebUpdateService.WebUpdateService;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 269's web-update service registers the product with the update agent (stubs/UpdateAgent) and
    /// lists and downloads the updates the local update server (stubs/WebUpdateServer) serves.
    /// </summary>
    public sealed class WebUpdateServiceTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("webupdates").FullName;

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        internal static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public void ListsAndDownloadsTheServedUpdates()
        {
            Directory.CreateDirectory(Path.Combine(_Folder, "FUSE-A", "downloads"));
            File.WriteAllBytes(Path.Combine(_Folder, "FUSE-A", "FirmwarePack.exe"), Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            File.WriteAllText(Path.Combine(_Folder, "FUSE-A", "FirmwarePack.exe.properties"), "NP_SEVERITY=C\nNP_DESCRIPTION=Firmware for the new instruments\n");
            File.WriteAllText(Path.Combine(_Folder, "FUSE-A", "Languages.msi"), "language pack");
            string url = FreeUrl();

            using (var server = new WebUpdateServer.WebUpdateServer(url, _Folder))
            {
                server.Start();
                var manager = new WebUpdateManager("FUSE-A", "4.2.0", url, LanguageEnum.German);

                Assert.True(manager.IsRegistered);
                Assert.Contains("Registration.Version=4.2.0", server.Profiles["FUSE-A"]);
                var updates = manager.GetWebUpdates().ToList();
                Assert.Equal(new[] { "FirmwarePack", "Languages" }, updates.Select(u => u.UpdateName));
                Assert.True(updates[0].IsCritical && updates[0].IsUpdate);
                Assert.Equal("Firmware for the new instruments", updates[0].Description);
                Assert.False(updates[1].IsCritical);

                string path;
                Assert.False(updates[0].IsDownloadComplete(out path));
                var completed = new List<int>();
                updates[0].OnDownloadComplete += (sender, e) => completed.Add(e.Result);
                updates[0].Download(true, false, Path.Combine(_Folder, "FUSE-A", "downloads"));

                Assert.Equal(new[] { 0 }, completed);
                Assert.True(updates[0].IsDownloadComplete(out path));
                Assert.Equal(File.ReadAllBytes(Path.Combine(_Folder, "FUSE-A", "FirmwarePack.exe")), File.ReadAllBytes(path));
            }
        }

        /// <summary>
        /// The web updater's silent download (no destination: the agent's folder) is found again by
        /// the next run's listing, which starts it queued as downloaded; its install runs the update
        /// with its command line and reports the update's exit code.
        /// </summary>
        [Fact]
        public void ADownloadIsFoundAgainAndInstalled()
        {
            string product = "FUSE-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(_Folder, product));
            File.WriteAllText(Path.Combine(_Folder, product, "Setup.sh"), "#!/bin/sh\necho \"$1\" > \"$0.ran\"\nexit 3\n");
            File.WriteAllText(Path.Combine(_Folder, product, "Setup.sh.properties"), "NP_COMMAND_LINE=/qn\n");
            string url = FreeUrl();

            using (var server = new WebUpdateServer.WebUpdateServer(url, _Folder))
            {
                server.Start();
                string path;
                var downloaded = new WebUpdateManager(product, "4.2.0", url, LanguageEnum.English).GetWebUpdates().Single();
                downloaded.Download(true, false, string.Empty);
                Assert.True(downloaded.IsDownloadComplete(out path));
                try
                {
                    var listed = new WebUpdateManager(product, "4.2.0", url, LanguageEnum.English).GetWebUpdates().Single();
                    string listedPath;
                    Assert.True(listed.IsDownloadComplete(out listedPath));
                    var completed = new List<int>();
                    listed.OnUpdateComplete += (sender, e) => completed.Add(e.Result);

                    Assert.True(listed.Execute());
                    Assert.Equal(new[] { 3 }, completed);
                    Assert.Equal("/qn", File.ReadAllText(listedPath + ".ran").Trim());
                }
                finally
                {
                    Directory.Delete(Path.GetDirectoryName(path), true);
                }
            }
        }

        [Fact]
        public void AnUnreachableServerGivesNoUpdates()
        {
            var manager = new WebUpdateManager("FUSE-B", "4.2.0", FreeUrl(), LanguageEnum.English);

            Assert.True(manager.IsRegistered);
            Assert.False(manager.IsConnected());
            Assert.Null(manager.GetWebUpdates());
        }
    }
}
