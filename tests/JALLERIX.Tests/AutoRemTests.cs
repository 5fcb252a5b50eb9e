using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.AutoREM2.Backend;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using ModuleApiProxyLib;
using Privevex.IMC2.DataDefinitions;
using SharedLib.Models;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// 036's AutoREM steps on the REM equipment behind the office system's IMC server (a stand-in):
    /// the module started through the Noah host, its bridge for one ear.
    /// </summary>
    public class AutoRemTests
    {
        [Fact]
        public async Task AnUnaidedMeasurementOfOneEarReadsItsGainsFromTheProbe()
        {
            var equipment = ModuleApiLib.Instance.RemEquipment;
            equipment.LeftUnaided[1000] = 12;
            equipment.LeftUnaided[2000] = 15.5;
            equipment.RightUnaided[1000] = 3;
            var module = new Module { ModuleId = 7, Name = "REM", Protocols = new List<Protocol> { new Protocol { Number = 2 } } };
            var remHost = new RemHostNoah(new NoahHost(null, null, CyveZoLogger.Instance, null), null, CyveZoLogger.Instance);
            Assert.True(await remHost.StartRemModuleAsync(module));
            var instrument = Fake.Of<IFittingAPIREMHandler>(new() { ["SetInstrumentGains"] = _ => Task.FromResult(true) });
            var bridge = remHost.CreateRemBridge(EarSide.Left, instrument);
            var ended = new TaskCompletionSource<RemFinishedOperationEventsArgs>();
            bridge.ReugMeasurementEnded += (_, e) => ended.TrySetResult(e);

            Assert.Equal(IMC2RetParam.OcerOk, await bridge.PrepareDevice());
            Assert.Equal(IMC2RetParam.OcerOk, await bridge.PerformUnaidedGainMeasurement(TSignalType.SpeechNoise, InputLevel.Medium, 65));
            var result = await ended.Task.WaitAsync(TimeSpan.FromSeconds(20));

            Assert.Equal(new[] { 12.0, 15.5 }, new[] { result.LeftCurve[1000], result.LeftCurve[2000] });
            Assert.Equal(TSide.Left, equipment.Conditions.Side);
            Assert.Equal(TMeasurementIdentification.UnaidedResponse, equipment.Conditions.MeasurementIdentification);
            Assert.Equal(65, equipment.Conditions.SignalLevel);
        }
    }
}
