using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Notifications;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using DevOpsService;
using Prism.Ioc;
using Xunit;

namespace JALLERIX.Tests
{
    /// <summary>
    /// The update check of a -w start (301's checker's steps over its session, 057's agent) against the DevOps stand-in
    /// on 127.0.0.1, with the settings and market preferences that ship with 140; the internet check is pointed at it.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class WebUpdateTests
    {
        [Fact]
        public async Task TheStartListsTheNewerVersionOnTheServerWhichDownloadsAndAnObsoleteVersionIsReported()
        {
            var folder = Directory.CreateTempSubdirectory("devops").FullName;
            var zip = Path.Combine(folder, "Obrirex", "US", "Web", "2.0", "update.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            File.WriteAllBytes(zip, Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray());
            File.WriteAllLines(Path.Combine(folder, "Obrirex", "US", "obsolete.txt"), new[] { "0.9" });
            var options = new DevOpsServiceOptions();
            options.AddFolder(folder);
            await using var server = DevOpsServiceStub.Create("http://127.0.0.1:0", options);
            await server.StartAsync();
            var url = server.Urls.First() + "/";
            AppContext.SetData("InternetCheckUri", url);

            Environment.CurrentDirectory = AppContext.BaseDirectory;
            JALLERIXBackgroundService.Initialize(null);
            var configMan = (ConfigMan)Activator.CreateInstance(typeof(ConfigMan), nonPublic: true);
            await JALLERIXBackgroundService.ExecutePhase1();
            await JALLERIXBackgroundService.GetTask("InitializeConfigMan");
            Assert.Equal("http://127.0.0.1:5090/", configMan.GetApplicationPreference("DevOpsURI"));
            // The stand-in listens on a free port here: the shipped address is moved to it.
            var settings = (System.Configuration.Configuration)typeof(ConfigMan).GetField("_ConfApp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(configMan);
            settings.AppSettings.Settings["DevOpsURI"].Value = url;

            // The checker's own method names WPF's Application (it publishes an obsolete version on WPF's dispatcher),
            // which does not load here, so its steps are taken as it takes them (DevOpsWebUpdateChecker.cs:127-190).
            Assert.True(configMan.AllowWebUpdates && configMan.PreferenceServiceNew.GetValue<bool>("EnableWebUpdates"));
            Assert.True(configMan.IsProductUpdateEnabled());
            var session = new WebUpdateSession(configMan.GetApplicationPreference("DevOpsURI"), configMan.GetApplicationPreference("DevOpsKey"),
                configMan.GetApplicationPreference("Brand"), configMan.GetApplicationPreference("Market"),
                configMan.GetApplicationPreference("ProductVersion"), configMan.GetApplicationPreference("DevOpsMarketDbVersion"), CyveZoLogger.Instance);
            Assert.True(await session.IsInternetUp());
            Assert.False(await session.IsMarketUpdateAvailable());
            Assert.True(await session.IsUpdateAvailable(true, false));
            Assert.Equal("update.zip", session.CurrentUpdateInfo.DisplayName);

            // The update dialog's session downloads it.
            var download = await session.DownloadUpdateAsync(null, CancellationToken.None);
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(download.LocalFileName));
            File.Delete(download.LocalFileName);

            Assert.False(await session.IsObsolete());
            Assert.True(await new WebUpdateSession(url, "local", "Obrirex", "US", "0.9", "1", CyveZoLogger.Instance).IsObsolete());
            AppContext.SetData("InternetCheckUri", null);
            Directory.Delete(folder, true);
        }
    }
}
