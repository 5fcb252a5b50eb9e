using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class BeepsVcTests
    {
        [Fact]
        public void TurningTheLowBatteryWarningOffOnOneSideTurnsThatSidesLowBatterySteeringOff()
        {
            // 253's battery-warning beeps row over the instrument's features (the feature service the program's service
            // factory hands out, answering from a table here; the beeps screen's builder and views need WPF).
            var features = new List<IFeature>();
            ObjectName warningName = new ObjectName(0, "Warning"), steeringName = new ObjectName(0, "Steering");
            foreach (EarSide side in new[] { EarSide.LEFT_EAR, EarSide.RIGHT_EAR })
            {
                features.Add(new MelodyFeature { ID = "MelodyPlayer.LowBatWarningLevel", Side = side, Name = warningName, Enabled = true, Value = 3 });
                features.Add(new Feature { ID = "MelodyPlayer.LowBatterySteeringEnabled", Side = side, Name = steeringName, Enabled = true, Value = true });
            }
            var written = new List<Tuple<string, string, EarSide, object>>();
            var service = TalrelioTests.FakeSession.With<IFeatureService>(new()
            {
                ["SetFeatureValue"] = a => { written.Add(Tuple.Create("value", (string)a[0], (EarSide)a[1], a[2])); return null; },
                ["SetFeatureIsEnabled"] = a => { written.Add(Tuple.Create("enabled", (string)a[0], (EarSide)a[1], a[2])); return null; },
            });
            var retrieval = TalrelioTests.FakeSession.With<IFeatureRetrievalService>(new()
            {
                ["Get"] = a => features.Where(f => f.Side == (EarSide)a[0]).Where((Func<IFeature, bool>)a[1]).ToList()
            });
            var factory = TalrelioTests.FakeSession.With<IServiceFactory>(new()
            {
                ["GetFeatureService"] = _ => service,
                ["GetFeatureRetrievalService"] = _ => retrieval,
                ["GetSession"] = _ => TalrelioTests.FakeSession.With(new()),
            });
            var warning = new BatteryWarningViewMode(factory, new Dictionary<EarSide, IMelodyPlayingService> { [EarSide.LEFT_EAR] = null, [EarSide.RIGHT_EAR] = null });
            Assert.True(warning.Header.Child.LeftFeature.IsEnabled);
            written.Clear();

            warning.Header.LeftFeature.IsEnabled = false;

            Assert.Contains(Tuple.Create("enabled", "MelodyPlayer.LowBatWarningLevel", EarSide.LEFT_EAR, (object)false), written);
            Assert.Contains(Tuple.Create("enabled", "MelodyPlayer.LowBatterySteeringEnabled", EarSide.LEFT_EAR, (object)false), written);
            Assert.Contains(Tuple.Create("value", "MelodyPlayer.LowBatterySteeringEnabled", EarSide.LEFT_EAR, (object)false), written);
            Assert.DoesNotContain(written, w => w.Item3 == EarSide.RIGHT_EAR);
            Assert.True(warning.Header.Child.RightFeature.IsEnabled);

            // An instrument without the steering feature: the row has no child, and the warning is still written.
            features.RemoveAll(f => f.ID == "MelodyPlayer.LowBatterySteeringEnabled");
            warning = new BatteryWarningViewMode(factory, new Dictionary<EarSide, IMelodyPlayingService> { [EarSide.LEFT_EAR] = null, [EarSide.RIGHT_EAR] = null });
            Assert.Null(warning.Header.Child);
            written.Clear();

            warning.Header.LeftFeature.IsEnabled = false;

            Assert.Contains(Tuple.Create("enabled", "MelodyPlayer.LowBatWarningLevel", EarSide.LEFT_EAR, (object)false), written);
        }
    }
}
