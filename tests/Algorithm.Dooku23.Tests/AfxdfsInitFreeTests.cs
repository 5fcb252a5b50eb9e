using System.IO;
using CyveZo.Algorithm.Dooku2;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class AfxdfsInitFreeTests
    {
        [Fact]
        public void RecipeFollowsInputModeAndShadowMode()
        {
            AfxdfsInitFree.SetAfxdfsInitFreeEnableRecipe(true, "Bass2FocusHyperCardioid", "Normal", "Off", out var recipe);
            Assert.Equal("On.Dual", recipe);
            AfxdfsInitFree.SetAfxdfsInitFreeEnableRecipe(true, "Bass2FocusHyperCardioid", "*Off", "Off", out recipe);
            Assert.Equal("Off", recipe);
            AfxdfsInitFree.SetAfxdfsInitFreeEnableRecipe(true, "Mic1Unequalized", "Normal", "Off", out recipe);
            Assert.Equal("Off", recipe);
        }

        [Fact]
        public void DesiredInitFreeIsPersistedAsShort()
        {
            var stream = new MemoryStream();
            AfxdfsInitFree.AfxdfsInitFreeEncoder(true).Write(stream);
            stream.Position = 0;

            Assert.True(AfxdfsInitFree.AfxdfsInitFreeDecoder(stream));
        }
    }
}
