using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.RealEarMeasurement;
using CyveZo.Fuse.Library.RealEarMeasurement.AutoRemWizard;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;
using PrileNor;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// 237's automated REM on the FreeFit driver: the initializer takes the host's IMC client control (the REM
    /// equipment stand-in) and builds the device service, whose command sequences set up and start the
    /// measurements and whose listeners read the equipment's data packets back as gains.
    /// </summary>
    public class AutoRemTests
    {
        public class Host : DispatchProxy
        {
            public static object Equipment;
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == nameof(IRemHost.GetClientControl) ? Equipment : null;
        }

        public class NoPreferences : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        private static IRemDeviceService Initialize(ImcRemEquipment.ImcRemEquipment equipment, EarSide side)
        {
            Host.Equipment = equipment;
            var initializer = new AutoREMInitializer(DispatchProxy.Create<IRemHost, Host>(),
                DispatchProxy.Create<IConfigMan, NoPreferences>());
            Assert.True(initializer.Initialize(RemDriverType.FreeFitAurical, side,
                ProbeConfiguration.LeftAndRightProbesPresent, OutputPort.InternalSpeaker));
            var service = initializer.REMDeviceSvc;
            Assert.Equal(RemDeviceID.AuricalFreeFit, service.RemDevice);
            service.Initialize(side);
            return service;
        }

        private static ImcRemEquipment.ImcRemEquipment Ear()
        {
            var equipment = new ImcRemEquipment.ImcRemEquipment(0x0E);
            foreach (var (frequency, unaided, aided) in new[] { (1000, 2.0, 12.0), (2000, 12.0, 25.0), (4000, 15.0, 30.0) })
            {
                equipment.LeftUnaided[frequency] = unaided;
                equipment.LeftAided[frequency] = aided;
                equipment.RightUnaided[frequency] = unaided - 1;
                equipment.RightAided[frequency] = aided + 5;
            }
            return equipment;
        }

        [Fact]
        public void UnaidedThenAidedMeasurementOfTheLeftEarReadsTheEarsGains()
        {
            var equipment = Ear();
            var service = Initialize(equipment, EarSide.LEFT_EAR);

            Assert.Equal(RemOperationResult.SuccessOrReady, service.PerformMeasurement(MeasurementMode.Fourier, 700, 1100));
            Assert.Equal((1, 7, 700), (equipment.Measurement, equipment.SignalType, equipment.SignalLevel));
            var unaided = service.GetMeasurementData(MeasurementMode.Fourier);
            Assert.True(unaided.IsFinished());
            Assert.Equal(new[] { 20, 120, 150 }, new[] { unaided.Raw[1000], unaided.Raw[2000], unaided.Raw[4000] });

            Assert.Equal(RemOperationResult.SuccessOrReady, service.PerformMeasurement(MeasurementMode.Insertion, 700, 1100));
            Assert.Equal(3, equipment.Measurement);
            var aided = service.GetMeasurementData(MeasurementMode.Insertion);
            Assert.Equal(new[] { 120, 250, 300 }, new[] { aided.Raw[1000], aided.Raw[2000], aided.Raw[4000] });

            Assert.Equal(RemOperationResult.SuccessOrReady, service.StopMeasuring());
            Assert.False(equipment.IsMeasuring);
        }

        [Fact]
        public void ABinauralMeasurementSplitsAtTheFrequencyDropIntoLeftAndRight()
        {
            var service = Initialize(Ear(), EarSide.BOTH_EARS);

            service.PerformMeasurement(MeasurementMode.Insertion, 650, 1100);

            Assert.Equal(250, service.GetLeftMeasurementData(MeasurementMode.Insertion).Raw[2000]);
            Assert.Equal(300, service.GetRightMeasurementData(MeasurementMode.Insertion).Raw[2000]);
            Assert.True(service.IsLeftSideMeasurement);
        }

        [Fact]
        public void ALevelOutside40To90DbKeepsThePreviousLevel()
        {
            var equipment = Ear();
            var service = Initialize(equipment, EarSide.RIGHT_EAR);

            service.PerformMeasurement(MeasurementMode.Fourier, 950, 1100);

            Assert.Equal((2, 650), (equipment.Measurement, equipment.SignalLevel));
            Assert.Equal(110, service.GetMeasurementData(MeasurementMode.Fourier).Raw[2000]);
        }

        /// <summary>The equipment, whose status query answers not ready (1) while it measures.</summary>
        public class BusyWhileMeasuring : ImcRemEquipment.ImcRemEquipment, IMCClientCtrl
        {
            public BusyWhileMeasuring() : base(0x0E) { }

            void IIMCClientCtrl.IMCCmd(int CommandID, int lParam, ref object pvData, ref int pResult)
            {
                if (CommandID == 3 && IsMeasuring)
                    pResult = 1;
                else
                    IMCCmd(CommandID, lParam, ref pvData, ref pResult);
            }
        }

        [Fact]
        public void StoppingARunningMeasurementStopsItThoughTheEquipmentReportsNotReady()
        {
            var equipment = new BusyWhileMeasuring();
            var service = Initialize(equipment, EarSide.LEFT_EAR);
            service.PerformMeasurement(MeasurementMode.Fourier, 650, 1100);
            Assert.True(equipment.IsMeasuring);

            Assert.Equal(RemOperationResult.SuccessOrReady, service.StopMeasuring());
            Assert.False(equipment.IsMeasuring);
        }

        /// <summary>Stands in for RemBridge (its DispatcherTimer needs WPF): records the calls it gets.</summary>
        public class Bridge : DispatchProxy
        {
            public readonly List<string> Calls = new List<string>();
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name);
                return targetMethod.ReturnType == typeof(RemOperationResult) ? RemOperationResult.SuccessOrReady : null;
            }
        }

        [Fact]
        public void StoppingASpeakerCalibrationCancelsItAndStartsNoNewOne()
        {
            var bridge = DispatchProxy.Create<IRemBridge, Bridge>();
            var calibration = new CalibrationBackend(bridge);

            calibration.StartCalibration();
            calibration.StopCalibration();

            Assert.Equal(new[] { "set_TestInputLevel", "PerformTubeCalibration", "CancelCurrentRemOperation" }, ((Bridge)(object)bridge).Calls);
        }

        [Fact]
        public void AMeasurementYieldsItsDefinedPointsFrom100HzEachTimeItIsEnumerated()
        {
            var values = Enumerable.Repeat(Measurement.Undefined, Measurement.Size).ToArray();
            values[0] = 200;
            values[80] = 650;
            var measurement = new Measurement(values);

            var expected = new[] { new MeasurementPoint(100, 200), new MeasurementPoint(1000, 650) };
            Assert.Equal(expected, measurement.Cast<MeasurementPoint>().ToArray());
            Assert.Equal(expected, measurement.Cast<MeasurementPoint>().ToArray());
        }
    }
}
