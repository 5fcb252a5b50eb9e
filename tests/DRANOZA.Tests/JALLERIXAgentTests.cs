using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevOpsService;
using DRANOZA.DevOps.Agents.JALLERIX;
using DRANOZA.DevOps.Common.API.Constants;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The DevOps update client against the local DevOps stand-in on 127.0.0.1.
    /// </summary>
    public class JALLERIXAgentTests : IAsyncLifetime
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("devops").FullName;
        private readonly DevOpsServiceOptions _Options = new DevOpsServiceOptions();
        private Microsoft.AspNetCore.Builder.WebApplication _Server;
        private string _Url;

        public async Task InitializeAsync()
        {
            var update = Path.Combine(_Folder, "B", "M", "Web", "2.0", "update.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(update));
            File.WriteAllBytes(update, Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());
            _Options.AddFolder(_Folder);
            _Server = DevOpsServiceStub.Create("http://127.0.0.1:0", _Options);
            await _Server.StartAsync();
            _Url = _Server.Urls.First() + "/";
        }

        public async Task DisposeAsync()
        {
            await _Server.StopAsync();
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public async Task ListsNewerUpdatesAndDownloadsOne()
        {
            using var agent = new JALLERIXAgent();
            agent.Initialize(_Url, "local", null);

            Assert.Empty(await agent.GetAllUpdatesAsync("B", "M", "2.0"));
            var update = Assert.Single(await agent.GetAllUpdatesAsync("B", "M", "1.5"));
            Assert.Equal(UpdateType.Web, update.Type);

            float progress = 0;
            var download = await agent.GetUpdateDownloadAsync("B", "M", "1.5", update.Id.ToString(), new Progress<float>(p => progress = p), CancellationToken.None);
            Assert.Equal(File.ReadAllBytes(Path.Combine(_Folder, "B", "M", "Web", "2.0", "update.zip")), File.ReadAllBytes(download.LocalFileName));
            Assert.True(Guid.TryParse(download.EventId, out _));
            File.Delete(download.LocalFileName);
        }

        [Fact]
        public async Task RejectsWrongKeyAndReportsFailedDownload()
        {
            using var agent = new JALLERIXAgent();
            agent.Initialize(_Url, "wrong", null);

            Assert.Empty(await agent.GetAllUpdatesAsync("B", "M", "1.5"));
            var download = await agent.GetUpdateDownloadAsync("B", "M", "1.5", "1", null, CancellationToken.None);
            Assert.Equal(401, download.DownloadError);
            Assert.Null(download.LocalFileName);
        }
    }
}
