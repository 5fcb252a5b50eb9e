using System;
using System.Linq;
using CyveZo.Fuse2.Config;
using Xunit;

namespace JALLERIX.Tests
{
    public class SyneNiaTests
    {
        [Fact]
        public void NavigationTreeIsBuiltFromTheShippedFileAndDrivesNavigation()
        {
            // The shipped settings name the data folder relative to the program's folder, which the
            // start makes the current directory.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            var syneNia = new CyveZo.Fuse2.SyneNia.SyneNia(ConfigMan.Instance);
            syneNia.Initialize();

            var main = syneNia.GetNavigationItems("MainScreenNavigation").Select(i => i.NavigationID);
            Assert.Equal(new[] { "Patient", "Instruments", "Fitting", "AdvancedFeatures", "DeviceControls", "Summary" }, main);
            var speech = syneNia.GetNavigationItem("Speech");
            Assert.Equal("AdvancedFeatures", speech.ParentID);

            var navigated = false;
            syneNia.SetupNavigationItem("Speech", () => navigated = true, "AdvancedFeaturesSpeechView");
            speech.NavigateCommand.Execute(null);
            Assert.True(navigated);

            syneNia.DisableNavigation();
            Assert.False(syneNia.GetNavigationItem("Patient").IsEnabled);
            Assert.False(speech.IsEnabled);
        }
    }
}
