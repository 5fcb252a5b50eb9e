using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Noah4Host;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using ModuleApiProxyLib;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;
using FiveHundred = CyveZo.Fuse2.Noah4Host.FiveHundred;

namespace JALLERIX.Tests
{
    // The office system (stand-in) is one for the process, which NoahSessionTests opens its patients in too.
    [Collection(nameof(Prism.Ioc.ContainerLocator))]
    public class NoahHostTests
    {
        // The host's Connect reads Noah's installed version from the Windows registry: the office system (a stand-in,
        // patient 17 open) is connected as Connect connects it and the host is left connected.
        private static async Task<NoahHost> ConnectedHost()
        {
            const int moduleId = 4242;
            var office = ModuleApiLib.Instance;
            office.OpenPatient = new SharedLib.Models.Patient { Id = 17, FirstName = "Ada", LastName = "Lind" };
            await office.Connect(moduleId, false, false);
            // The description strings (no string table loaded here) read as their ids.
            var strings = Fake.Of<IStringServiceManager>(new() { ["GetString"] = a => new ObjectName(-1, (string)a[0]) });
            var configMan = Fake.Of<IConfigMan>(new() { ["get_NoahModuleId"] = _ => moduleId, ["get_StrServiceManager"] = _ => strings });
            var host = new NoahHost(configMan, new HostHelper(), CyveZoLogger.Instance, null);
            typeof(NoahHost).GetField("_Connected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, true);
            return host;
        }

        [Fact]
        public async Task AFittingSavedIntoTheOpenPatientsSessionLoadsBack()
        {
            var host = await ConnectedHost();
            var helper = new HostHelper();
            var stored = helper.CreatePersistableObject();
            stored.DataType = HostObjectTypes.FittingData_Left;
            stored.XMLData = "<Product ID=\"P-1\" EarSide=\"Left\"><Programs><Program Location=\"1\"><Environment ID=\"E-1\"><Feature ID=\"F-1\" Value=\"3\" /></Environment></Program></Programs></Product>";
            var fitting = helper.CreateFittingDataFactory(new System.Collections.Generic.List<CyveZo.Fuse2.Hosts.Interfaces.IPersistableHostObject> { stored });
            var saved = DateTimeOffset.Now;

            Assert.True(await host.Save(null, fitting, null, null, "Model L", null, HostSaveType.InOffice, HostSaveType.InOffice,
                null, null, null, saved, null));
            var patient = await host.LoadPatient();
            var loaded = (FittingDataFactory)await host.LoadFittingDataFactory();

            Assert.Equal("Lind", patient.LastName);
            Assert.Equal("P-1", loaded.LeftProductID);
            Assert.Equal("3", loaded.FittingData.ActiveProducts.Single().Programs.Single().Environment.Features.Single().Value);
            Assert.Equal("P-1", ((FittingDataFactory)await host.LoadFittingDataFactory(saved)).LeftProductID);
            Assert.Null(await host.LoadFittingDataFactory(saved.AddDays(-1)));
        }

        [Fact]
        public async Task ATransparentSelectionOfAPatientNoahDoesNotOpenFails()
        {
            // The office system (stand-in) switches to no other patient, so its open patient stays the current one.
            var host = await ConnectedHost();

            Assert.False(await host.SelectTransparently(18, 0, null, null));
        }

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
            Assert.Empty(audiograms[0].BoneConduction.CurvePoints);
            Assert.Equal(20.0, audiograms[1].BoneConduction.CurvePoints.Single().Intensity);
            Assert.Empty(audiograms[1].GetConventionalACCurve().CurvePoints);
        }

        [Fact]
        public void AMaskedDiscomfortLevelInNoahsXmlFormReadsBackAtItsOwnLevel()
        {
            var session = new FiveHundred.PRIVEVEXAudiometricStandard
            {
                UncomfortableLevel = new[] { new FiveHundred.PRIVEVEXAudiometricStandardUncomfortableLevel
                {
                    AudMeasurementConditions = new FiveHundred.AudioMetricMeasurementConditions_Type { StimulusSignalOutput = FiveHundred.SignalOutput_Type.AirConductorLeft, StimulusdBWeighting = FiveHundred.dBweighting_Type.HL },
                    TonePoints = new[] { new FiveHundred.TonePoints_Type { StimulusFrequency = "1000", StimulusLevel = 100, MaskingFrequency = "1000", MaskingLevel = 60, MaskingLevelSpecified = true } },
                } },
            };
            using var stream = new System.IO.MemoryStream();
            new System.Xml.Serialization.XmlSerializer(typeof(FiveHundred.PRIVEVEXAudiometricStandard)).Serialize(stream, session);

            var audiograms = new NoahAudiometricSessionType500().ReadAudiograms(stream.ToArray());

            var point = (IAudiogramPoint)audiograms[0].GetConventionalLDLCurve().CurvePoints.Single();
            Assert.Equal(100, point.Intensity);
            Assert.Equal(60, point.MaskingIntensity);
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

        [Fact]
        public void AnInsertionGainCurveKeepsItsMeasurementConditionInNoahsRemRecord()
        {
            var gain = new DomainCurve(CurveType.InsertionGain, new short[] { 500, 1000 }, InputLevel.Soft, 0);

            var rem = new NoahREMWriter(new CurveCollection { gain }, EarSide.Left, 2002, PowerBands.HA3Final).Write().ToTRemData200();

            Assert.Equal(650, rem.REIR[0].MeasCond.SignalLevel);
            Assert.Equal(TMeasurement_REM.meas_InsertGain_C, rem.REIR[0].MeasCond.Measurement);
        }
    }
}
