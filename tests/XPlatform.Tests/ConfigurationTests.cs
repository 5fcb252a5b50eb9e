using System.IO;
using CyveZo.XPlatform.Configuration;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace XPlatform.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void LoaderLayersCommandLineAndConfigFileSettings()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"Mode\" value=\"File\" /></appSettings></configuration>");
            var options = new ConfigurationLoaderOptions { AddEnvironmentVariables = false, GetCommandLineArgs = new[] { "--Mode=Cmd", "--Region=EU" } };
            options.AssemblyList.Clear();
            options.AssemblyConfigFileList.Add(file);

            ConfigurationLoader.Load(new ConfigurationBuilder(), options);

            Assert.Equal("File", ConfigurationLoader.Configuration["Mode"]);
            Assert.Equal("EU", ConfigurationLoader.Configuration["Region"]);
        }
    }
}
