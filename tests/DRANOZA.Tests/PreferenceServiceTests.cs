using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.FittingRules.Interfaces;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Fitting.Preferences.Implementations;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Preferences loaded from a preference file, changed and saved back.
    /// </summary>
    public class PreferenceServiceTests
    {
        [Fact]
        public async Task ChangedPreferenceIsSavedAndLoadedAgain()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(path, "<Market><Preferences><Pref ID=\"Channels\" DefaultValue=\"4\" /><Pref ID=\"Limiting\" DefaultValue=\"1\" /></Preferences></Market>");
            try
            {
                var service = new PreferenceService().AddPreferenceProvider(FileSystemPreferenceProvider.Create(new FileSystem(), path, new() { "Channels" }));
                Assert.Equal(2, (await service.LoadPreferences()).Count());
                Assert.Equal(4, service.GetValue<int>("Channels"));
                Assert.True(service.GetValue<bool>("Limiting"));

                service.GetPreference("Channels").EditValue = "8";
                await service.SavePreferences();

                var reloaded = new PreferenceService().AddPreferenceProvider(FileSystemPreferenceProvider.Create(new FileSystem(), path));
                await reloaded.LoadPreferences();
                Assert.Equal(8, reloaded.GetValue<int>("Channels"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task LoadedPediatricAudiogramInputsWithoutMethodsKeepTheCurrentMethods()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            try
            {
                var provider = PediatricPrefFileSystemProvider.Create(new FileSystem(), path, null);
                await provider.SavePreferences(new PediatricsPreferences { PreferenceAudiogramInputs = new PreferenceAudiogramInputs { DefaultMeasurementMethod = MeasurementMethod.ABRToneBurst } });
                var loaded = await provider.LoadPreferences();
                var current = new PediatricsPreferences
                {
                    PreferenceAudiogramInputs = new PreferenceAudiogramInputs { PreferenceMeasurementMethods = new() { new PreferenceMeasurementMethod { MeasurementMethod = MeasurementMethod.PureToneAudiometry } } }
                };

                current.UpdatePediatricsPreferences(loaded);

                Assert.Equal(MeasurementMethod.ABRToneBurst, current.PreferenceAudiogramInputs.DefaultMeasurementMethod);
                Assert.Equal(MeasurementMethod.PureToneAudiometry, Assert.Single(current.PreferenceAudiogramInputs.PreferenceMeasurementMethods).MeasurementMethod);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
