using CyveZo.Algorithm.Palpatine6;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class Palpatine6AfxdfsTests
    {
        [Fact]
        public void AfxdfsModesAreOfferedOnlyWithDataMeasuredForTheInputsMicrophones()
        {
            var modes = new[]
            {
                new DfsMode("Off", false, false, "Mild"),
                new DfsMode("AFX-DFS", true, false, "Mild"),
                new DfsMode("*InitFree", true, false, "Mild", false, true, DfsMode.AdaptionSpeed.Slow)
            };

            Assert.Equal(new[] { "Off" }, Afxdfs.SetDesiredAfxdfsModeDomain("Omni", DfsInitProp.TypeEmpty, 7000, 7000, modes));
            Assert.Equal(new[] { "Off", "AFX-DFS" }, Afxdfs.SetDesiredAfxdfsModeDomain("Omni", DfsInitProp.TypeOmni, 7000, 7000, modes));
            Assert.Equal(new[] { "Off" }, Afxdfs.SetDesiredAfxdfsModeDomain("AdaptiveDirectionality", DfsInitProp.TypeOmni, 7000, 7000, modes));
            Assert.Equal(new[] { "Off", "AFX-DFS" }, Afxdfs.SetDesiredAfxdfsModeDomain("AdaptiveDirectionality", DfsInitProp.TypeOmniAndDual, 7000, 7000, modes));
            Assert.Equal(new[] { "Off" }, Afxdfs.SetDesiredAfxdfsModeDomain("Omni", DfsInitProp.TypeOmni, 8000, 7000, modes));
        }
    }
}
