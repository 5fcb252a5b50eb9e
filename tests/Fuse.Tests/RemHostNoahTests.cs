using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI.CustomControls;
using Xunit;

namespace Fuse.Tests
{
    public class RemHostNoahTests
    {
        [Fact]
        public void EachRemDriverGetsItsOwnHostAdapterAndOthersNone()
        {
            // The REM host's adapters as 253's assembler picks them by driver type.
            var host = new RecordingRemHost();
            var assembler = new RemHostNoahAssembler(host);

            // The Aurical adapter starts nothing itself and saves under its own driver type.
            IRemHostNoah aurical = assembler.GetRemHostNoah(RemDriverType.AuricalPlus);
            Assert.True(aurical.StartRemModule(EarSide.LEFT_EAR));
            Assert.Empty(host.Started);
            Assert.True(aurical.Save(new CurveCollection(), EarSide.RIGHT_EAR));
            Assert.Equal(new[] { (int)RemDriverType.AuricalPlus }, host.SavedModules);

            // The FreeFit adapter starts the host's module for one ear and refuses both ears.
            IRemHostNoah freeFit = assembler.GetRemHostNoah(RemDriverType.FreeFitAurical);
            Assert.True(freeFit.StartRemModule(EarSide.RIGHT_EAR));
            Assert.Equal(new[] { RemDriverType.FreeFitAurical }, host.Started);
            Assert.Throws<ArgumentException>(() => freeFit.StartRemModule(EarSide.BOTH_EARS));

            Assert.Null(assembler.GetRemHostNoah(RemDriverType.Audioscan));
        }

        private class RecordingRemHost : IRemHost
        {
            public List<RemDriverType> Started { get; } = new List<RemDriverType>();
            public List<int> SavedModules { get; } = new List<int>();

            public bool IsRemAvailable() => true;
            public bool IsRemAvailable(RemDriverType driver) => true;
            public bool StartRemModule(RemDriverType DriverId, EarSide side, int left, int top, int right, int bottom) { Started.Add(DriverId); return true; }
            public bool StopRemModule() => true;
            public bool SaveRemAction(CurveCollection REMCurves, EarSide Side, int ModuleId) { SavedModules.Add(ModuleId); return true; }
            public bool SaveRemData() => true;
            public T GetClientControl<T>() where T : class => null;
            public RemDriverType GetRemDriver(string driverId) => RemDriverType.AuricalPlus;
        }
    }
}
