using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ConsolePrograms.Tests
{
    public class ModuleApiServiceTests
    {
        [Fact]
        public void TestAddsABoundCertificateAndRenewReplacesIt()
        {
            var home = ProgramRunner.TempDirectory();
            var bindings = Path.Combine(home, "sslcert");
            var environment = new Dictionary<string, string>
            {
                ["HOME"] = home,
                ["NETSH_SSLCERT_FILE"] = bindings,
                ["PATH"] = Path.Combine(ProgramRunner.RepositoryRoot, "stubs", "netsh") + ":" + System.Environment.GetEnvironmentVariable("PATH"),
            };
            string[] StoredThumbprints() => Directory.GetFiles(Path.Combine(home, ".dotnet", "corefx", "cryptography", "x509stores", "root"))
                .Select(Path.GetFileNameWithoutExtension).ToArray();
            string[] BoundThumbprints() => File.ReadAllLines(bindings).Select(line => line.Split(' ')[1]).Distinct().ToArray();

            var test = ProgramRunner.Run("ModuleApiService.dll", "--test", environment);

            Assert.Equal(0, test.ExitCode);
            var created = Assert.Single(StoredThumbprints());
            Assert.Equal(new[] { created }, BoundThumbprints());
            Assert.Equal(25, File.ReadAllLines(bindings).Length);

            ProgramRunner.Run("ModuleApiService.dll", "--renew", environment);

            var renewed = Assert.Single(StoredThumbprints());
            Assert.NotEqual(created, renewed);
            Assert.Equal(new[] { renewed }, BoundThumbprints());
        }
    }
}
