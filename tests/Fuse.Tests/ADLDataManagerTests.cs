using System.Linq;
using CyveZo.Fuse.ADLDataManager;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;
using Xunit;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace Fuse.Tests
{
    public class ADLDataManagerTests
    {
        [Fact]
        public void SevenClassifiersBecomeFiveHandlesWithTheSpeechGroupsMovedTogether()
        {
            string[] ids = { "Vol.Quiet", "Vol.SpeechSoft", "Vol.SpeechLoud", "Vol.SpeechNoiseModerate", "Vol.SpeechNoiseLoud", "Vol.Noise", "Vol.Music" };
            var evft = new EVFT { ID = "EVFT.Vol", Enabled = true };
            for (int i = 0; i < ids.Length; i++)
            {
                evft.Classifiers.Add(new EVFTClassifier { ID = ids[i], ArrayIndex = i, Value = 0 });
            }
            var env = new Environment(1) { ID = "Basic", Features = new CyveZo.Fuse.Domain.Features() };
            env.Features.Add(evft.ID, evft);

            var handles = EVFTDataHelper.GetClassifierData(env, ClassifierHandleTypes.ClassifierHandle75, new StringServiceManager(), evft.ID, EarSide.LEFT_EAR);

            Assert.Equal(new[] { 1, 2, 2, 1, 1 }, handles.Select(h => h.IDs.Count));
            handles[1].Value = 3;
            Assert.Equal(new[] { 0, 3, 3, 0, 0, 0, 0 }, evft.Classifiers.Select(c => System.Convert.ToInt32(c.Value)));
            Assert.Equal(7, EVFTDataHelper.GetClassifierData(env, ClassifierHandleTypes.ClassifierHandle77, new StringServiceManager(), evft.ID, EarSide.LEFT_EAR).Count);
        }
    }
}
