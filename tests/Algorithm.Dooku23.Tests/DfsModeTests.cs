using System;
using CyveZo.Algorithm.Dooku2;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class DfsModeTests
    {
        [Fact]
        public void ConfiguredModesParseAndNameTheDisableMode()
        {
            var serializer = new DfsModeSerializer();
            var off = (DfsMode)serializer.Deserialize("Off; False; False; None; False; None");
            var dual = serializer.FromString("Dual;True;True;Fixed;True;Dual");

            Assert.Equal("Off;False;False;None;False;None", serializer.Serialize(off));
            Assert.True(dual.AfxdfsEnable && dual.AfgcEnable && dual.InitFreeMode);
            Assert.Equal("Fixed", dual.AfgcMode);
            AfxdfsInitFree.SetupNameForDisableAfxdfs(new[] { off, dual }, out var disableName);
            Assert.Equal("Off", disableName);

            Assert.Throws<ArgumentException>(() => DfsMode.Parse("Dual;True;True;Fixed;True"));
            Assert.Throws<ArgumentException>(() => DfsMode.Parse("Dual;Yes;True;Fixed;True;Dual"));
        }
    }
}
