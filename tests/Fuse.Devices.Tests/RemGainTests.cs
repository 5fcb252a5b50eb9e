using System.Linq;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.RealEarMeasurement;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 243's REM gain step as <c>RemProgram.ApplyResponse</c> makes it: the measured response's
    /// shortfall from the speech target raises the gains, the power bands keep their levels, and
    /// the result goes out as the Ratatosk curves written to <c>CompressorGain</c> (223).
    /// </summary>
    public class RemGainTests
    {
        public class NoSession : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        private static SysCurve Flat(double gain, InputLevels level = InputLevels.Undefined) =>
            new SysCurve(new double[] { 750, 1000, 2000, 4000 }, CurveTypes.UCL, level, gain);

        [Fact]
        public void ResponseBelowTargetRaisesTheGainsWrittenToTheInstrument()
        {
            var handler = new RemCurveHandler(DispatchProxy.Create<ISession, NoSession>(), InputLevels.DB65,
                new[] { InputLevels.DB50, InputLevels.DB65, InputLevels.DB80 });
            var response = Flat(17);
            response[4000] = 26;
            var offset = handler.GetSysCurveOffset(Flat(20), response);
            Assert.False(handler.EvaluateCurveResult(offset));

            var gains = handler.ApplyOffsetToGains(
                new CurveCollection { Flat(10, InputLevels.DB50), Flat(10, InputLevels.DB65), Flat(1, InputLevels.DB80) }, offset);
            handler.ConvertGainsToInstrumentGains(gains, PowerBands.TwoPowerBands_5080);
            var written = gains.ToAlgoCurve();

            Assert.Equal(2, written.Length);
            Assert.Equal(new double[] { 13, 13, 13, 4 }, written[0].Decibels.ToArray());
            Assert.Equal(new double[] { 4, 4, 4, 0 }, written[1].Decibels.ToArray());
        }
    }
}
