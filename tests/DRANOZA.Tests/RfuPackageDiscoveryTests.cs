using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRANOZA.Rfu.Service.Client;
using DRANOZA.Rfu.Service.Client.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// RFU package discovery in the configured folders and the package check, through the
    /// registered RFU client.
    /// </summary>
    public class RfuPackageDiscoveryTests : IDisposable
    {
        private readonly string _Folder = Directory.CreateTempSubdirectory("rfu").FullName;
        private readonly IRfuClientService _Client;

        public RfuPackageDiscoveryTests()
        {
            foreach (var name in new[] { "RIC3005E.2.3.1.0.rfu", "RIC3005E.2.3.4.0.rfu", "RIC3005E.2.5.0.0.rfu", "RIC3005E.3.0.0.0.rfu", "RIC4000E.9.0.0.0.rfu", "RIC3005E.4.0.0.0.txt" })
            {
                File.WriteAllText(Path.Combine(_Folder, name), "{}");
            }

            _Client = new ServiceCollection().RegisterRfuServiceClient().BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IRfuClientService>();
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        private async Task<string> Find(string cdiName, bool isMajorCheck = false, bool isMinorCheck = false)
        {
            var file = await _Client.GetProductUpdatePackageAsync(new List<string> { _Folder, Path.Combine(_Folder, "missing") }, cdiName, isMajorCheck, isMinorCheck);
            return file == null ? null : Path.GetFileName(file);
        }

        [Fact]
        public async Task NewestPackageThatTheVersionChecksAllowIsFound()
        {
            Assert.Equal("RIC3005E.3.0.0.0.rfu", await Find("RIC3005E.2.3.1.0.rfu"));
            Assert.Equal("RIC3005E.2.5.0.0.rfu", await Find("RIC3005E.2.3.1.0", isMajorCheck: true));
            Assert.Equal("RIC3005E.2.3.4.0.rfu", await Find("RIC3005E.2.3.1.0", isMajorCheck: true, isMinorCheck: true));
            Assert.Null(await Find("RIC3005E.3.0.0.1"));
            Assert.Null(await Find("RIC9999E.1.0.0.0"));
        }

        [Fact]
        public async Task PackageWithoutAValidSignatureIsNotValid()
        {
            var unsigned = $"{{\"PackageCertificate\":\"{Convert.ToBase64String(new byte[300])}\",\"FirmwareData\":{{\"FirmwareVersion\":\"1.0.0.0\"}}}}";

            Assert.False(await _Client.IsRFUPackageDataValid(unsigned));
            Assert.False(await _Client.IsRFUPackageDataValid("not a package"));
        }
    }
}
