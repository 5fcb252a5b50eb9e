using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Tsg.Models;
using CyveZo.Fuse.UI.Tsg.ViewModels;
using Xunit;
using static Fuse.Tests.TalrelioTests;

namespace Fuse.Tests
{
    /// <summary>
    /// 267's TSG side over its side model, the feature service answering from a table.
    /// </summary>
    public class TsgTests
    {
        [Fact]
        public void ASideWritesItsNoiseLevelWithinItsLimits()
        {
            var written = new List<object>();
            var service = FakeSession.With<ITsgFeatureService>(new() { ["SetFeatureValue"] = a => { written.Add(a[2]); return null; } });
            var model = new SideTsgModel(FakeSession.With(new()), service, FakeSession.With<IFeatureSynchronizer>(new()), EarSide.RIGHT_EAR);
            var side = new SideTsgViewModel(null, model) { Maximum = 90, UpperCap = 80 };

            side.NoiseLevel = 95;
            side.NoiseLevel = -5;
            side.NoiseLevel = 42.6;

            Assert.Equal(new object[] { 80, 0, 43 }, written);
        }
    }
}
