using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse.Support;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class NoahHostTests
    {
        [Fact]
        public void TheNoahHostStoresTheAudiogramsAsANoahSessionAndReadsThemBack()
        {
            // 231's NoahHost opens Noah through 038's COM helper, which does not run here, so its save and load go
            // through their steps: the audiograms written as Noah's format-200 audiometric session (300's records) into
            // an audiogram action of the module server (the stand-in's ActionClass), and read back as
            // ConvertActionToAudiograms reads the audiogram action it gets from Noah.
            Logger.Initialize("FuseTests");
            var left = new Audiogram(EarSide.LEFT_EAR);
            left.GetConventionalACCurve()[1000] = 45;
            left.BoneConduction[1000] = 30;
            var right = new Audiogram(EarSide.RIGHT_EAR);
            right.GetConventionalACCurve()[2000] = 62.5;
            right.GetConventionalLDLCurve()[2000] = 105;
            right.GetInSituACCurve()[500] = 40;

            ModuleServer.Action action = new ModuleServer.ActionClass();
            action.DataType.Code = (int)NoahStorageIndex.NoahAudiogram;
            action.DataType.Format = 200;
            action.PublicData = new NoahAudiogramWriter(left, right).Write();

            var read = new NoahAudiometricSessionType200().ReadAudiograms((byte[])action.PublicData);

            var readLeft = read.Single(a => a.EarSide == EarSide.LEFT_EAR);
            var readRight = read.Single(a => a.EarSide == EarSide.RIGHT_EAR);
            Assert.Equal(new double[] { 1000 }, readLeft.GetConventionalACCurve().AssignedFrequencies);
            Assert.Equal(45, readLeft.GetConventionalACCurve()[1000]);
            Assert.Equal(30, readLeft.BoneConduction[1000]);
            Assert.Equal(62.5, readRight.GetConventionalACCurve()[2000]);
            Assert.Equal(105, readRight.GetConventionalLDLCurve()[2000]);
            // The in-situ threshold (its own transducer and the aided condition) comes back as in-situ, not conventional.
            Assert.Equal(40, readRight.GetInSituACCurve()[500]);
            Assert.DoesNotContain(500.0, readRight.GetConventionalACCurve().AssignedFrequencies);
            Assert.True(readLeft.UsingHostAudiogram);
        }
    }
}
