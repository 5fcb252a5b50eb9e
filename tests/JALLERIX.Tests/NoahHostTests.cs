using System.Linq;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Xunit;

namespace JALLERIX.Tests
{
    public class NoahHostTests
    {
        [Fact]
        public void AnAudiogramWrittenInNoahsBinaryFormReadsBackPerEar()
        {
            var left = new Audiogram(EarSide.Left, new short[] { 500, 1000, 2000 });
            left.AirConduction.CurvePoints[0].Intensity = 30;
            left.AirConduction.CurvePoints[1].Intensity = 45.5;
            ((IAudiogramPoint)left.AirConduction.CurvePoints[1]).IsMasked = true;
            ((IAudiogramPoint)left.AirConduction.CurvePoints[1]).MaskingIntensity = 60;
            var right = new Audiogram(EarSide.Right, new short[] { 500, 1000 });
            right.BoneConduction.CurvePoints[1].Intensity = 20;

            byte[] session = new NoahAudiogramWriter(left, right).Write();
            var audiograms = new NoahAudiometricSessionType200().ReadAudiograms(session);

            Assert.Equal(36128, session.Length);
            var leftAir = audiograms[0].AirConduction.CurvePoints.Cast<IAudiogramPoint>().ToList();
            Assert.Equal(new[] { 500.0, 1000.0 }, leftAir.Select(p => (double)p.Frequency));
            Assert.Equal(new[] { 30.0, 45.5 }, leftAir.Select(p => p.Intensity));
            Assert.Equal(new[] { false, true }, leftAir.Select(p => p.IsMasked));
            Assert.Null(audiograms[0].BoneConduction);
            Assert.Equal(20.0, audiograms[1].BoneConduction.CurvePoints.Single().Intensity);
            Assert.Null(audiograms[1].GetConventionalACCurve());
        }

        [Fact]
        public void RemCurvesWrittenForTheMeasurementModuleReadBackFromNoahsRemRecord()
        {
            var target = new DomainCurve(CurveType.Target, new short[] { 500, 1000 }, InputLevel.Medium, 0);
            target.CurvePoints[1].Intensity = 12.37;
            var curves = new CurveCollection { target };

            var rem = new NoahREMWriter(curves, EarSide.Left, 2002).Write().ToTRemData200();

            Assert.Equal(2002, rem.Target[0].ManufCode);
            Assert.Equal(new short[] { 500, 1000 }, rem.Target[0].Target.Take(2).Select(p => p.TargetFreq));
            Assert.Equal(new short[] { 0, 123 }, rem.Target[0].Target.Take(2).Select(p => p.TargetGain));
            Assert.Equal(-32767, rem.Target[0].Target[2].TargetFreq);
            Assert.Equal(-32767, rem.Target[1].ManufCode);
            Assert.Equal(TSignalOutput_REM.so_NU, rem.REUR.MeasCond.SignalOutput);
            Assert.Null(new NoahREMWriter(curves, EarSide.Left, 2003).Write());
        }
    }
}
