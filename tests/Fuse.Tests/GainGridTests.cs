using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.FittingControls;
using CyveZo.Fuse.UI.GainGridControl;
using Xunit;
using static Fuse.Tests.TalrelioTests;

namespace Fuse.Tests
{
    /// <summary>
    /// 256's gain grid rules: a step on the selected cells written into the program, and the linked ears' handle layouts.
    /// Its view models' commands (264's <c>DelegateCommand</c>) need WPF, so the grids here are the designer's (no session)
    /// and the page's own handlers are followed through the code.
    /// </summary>
    // The synchronizer records into 239's one UndoRedo, which SupportTests uses too; the program records from one thread.
    [Collection("Logger")]
    public class GainGridTests
    {
        /// <summary>
        /// A program that keeps the curves set on it.
        /// </summary>
        public class FakeProgram : DispatchProxy
        {
            public Dictionary<string, object> Values = new();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name.StartsWith("set_"))
                {
                    Values[method.Name.Substring(4)] = args[0];
                    return null;
                }
                if (method.Name.StartsWith("get_") && Values.TryGetValue(method.Name.Substring(4), out var value))
                    return value;
                return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
            }
        }

        private static readonly double[] NineFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

        private static IProgram ProgramWithFlatGains(CurveCompressionMode mode)
        {
            var program = DispatchProxy.Create<IProgram, FakeProgram>();
            var gains = new CurveCollection();
            foreach (var level in new[] { InputLevels.DB50, InputLevels.DB65, InputLevels.DB80 })
                gains.Add(new SysCurve(NineFrequencies, CurveTypes.Gain, level, 20));
            program.Gains = gains;
            program.MPO = new CurveCollection();
            program.CurrentCompressionMode = mode;
            return program;
        }

        private static GainGridViewModel GridWithSoftCellSelected(double frequency)
        {
            var grid = new GainGridViewModel(null, null, EarSide.RIGHT_EAR, false);
            var cell = new GainCellViewModel { CurveType = CurveTypes.Response, InputLevel = InputLevels.DB50, BoundPoint = new SysCurvePoint(frequency, 20), AncestorsGroup = "RIGHT_EARGainGroup" };
            grid.SelectedCells = new List<IGainCell> { cell };
            return grid;
        }

        [Fact]
        public void AStepOnTheSelectedCellsChangesOnlyTheirLevelAndFrequencyUnlessTheProgramIsLinear()
        {
            var session = FakeSession.With(new() { ["get_ShowInputLevel65"] = _ => true });

            var program = ProgramWithFlatGains(CurveCompressionMode.WDRC);
            new GridWithDomainSynchronizer(session, program, GridWithSoftCellSelected(1000)).ModifyDomainCurvesValues(3, false);
            Assert.Equal(23, program.Gains.GetCurveByInputLevel(InputLevels.DB50)[1000]);
            Assert.Equal(20, program.Gains.GetCurveByInputLevel(InputLevels.DB50)[750]);
            Assert.Equal(20, program.Gains.GetCurveByInputLevel(InputLevels.DB80)[1000]);

            // Linear: every level is the soft one, so all of them take the step.
            program = ProgramWithFlatGains(CurveCompressionMode.Linear);
            new GridWithDomainSynchronizer(session, program, GridWithSoftCellSelected(1000)).ModifyDomainCurvesValues(-4, false);
            Assert.All(program.Gains, curve => Assert.Equal(16, curve[1000]));
            Assert.Equal(3, program.Gains.Count());
        }

        [Fact]
        public void ARowWithoutItsCurveStillTakesItsCellsSoTheRowsAfterItKeepTheirPlaces()
        {
            // No soft (50) response and no MPO curve; the rows are titled as GainGridViewModel titles them.
            var curves = new CurveCollection
            {
                new SysCurve(NineFrequencies, CurveTypes.Response, InputLevels.DB65, 20),
                new SysCurve(NineFrequencies, CurveTypes.Response, InputLevels.DB80, 10),
                new SysCurve(NineFrequencies, CurveTypes.CR, InputLevels.Undefined, 2),
            };
            var properties = new GainGridProperties
            {
                HasCR = true, HasMPO = true, Frequencies = NineFrequencies.ToList(), Side = EarSide.RIGHT_EAR, HasMidInputLevel = true,
                InputLevels = new List<InputLevels> { InputLevels.DB65, InputLevels.DB80 }, RowTitles = new List<string> { "65", "80", "CR", "MPO" },
            };
            var strings = FakeSession.With<IStringServiceManager>(new() { ["GetString"] = a => new ObjectName(0, "s" + a[0]) });
            var cells = new ObservableCollection<IGainCell>();

            new CellCollectionMaker(strings, properties, curves).SetRunTimeData(cells);

            Assert.Equal(5 * 10, cells.Count);
            Assert.All(cells.Select((c, i) => (c, i)), x => Assert.Equal((x.i / 10, x.i % 10), (x.c.Row, x.c.Column)));
            Assert.Equal(InputLevels.DB65, ((GainCellViewModel)cells[2 * 10 + 1]).InputLevel);
            Assert.Null(((GainCellViewModel)cells[4 * 10 + 1]).BoundPoint);
        }

        [Fact]
        public void ALinkedEarTakesTheSameHandleLayoutOrItsFallback()
        {
            var right = new GainGridViewModel(null, null, EarSide.RIGHT_EAR, false);
            var left = new GainGridViewModel(null, null, EarSide.LEFT_EAR, false);
            right.HandlesSet[GainHandleTypes.Min] = GainHandleSizes.GainHandle4;
            right.HandlesSet[GainHandleTypes.Mid] = GainHandleSizes.GainHandle9;
            right.HandlesSet[GainHandleTypes.Max] = GainHandleSizes.GainHandle17;
            left.HandlesSet[GainHandleTypes.Min] = GainHandleSizes.GainHandle3;
            left.HandlesSet[GainHandleTypes.Mid] = GainHandleSizes.GainHandle9;
            var changed = new List<EarSide>();
            right.HandleChanged += g => changed.Add(g.Side);
            var link = new GainGridsSynchronizer(right, left, FakeSession.With(new()));

            right.SetHandleByType(GainHandleTypes.Mid);
            link.SyncHandleType();
            Assert.Equal(GainHandleTypes.Mid, left.SelectedHandleType);
            Assert.Equal(9, left.SelectedHandleSize);

            // The other ear has no maximum layout: after the maximum it takes its minimum.
            right.SetHandleByType(GainHandleTypes.Max);
            link.SyncHandleType();
            Assert.Equal(GainHandleTypes.Min, left.SelectedHandleType);
            Assert.Equal(3, left.SelectedHandleSize);
            Assert.Equal(new[] { EarSide.RIGHT_EAR, EarSide.RIGHT_EAR }, changed);

            // A layout the ear does not offer is ignored.
            left.SetHandleByType(GainHandleTypes.Max);
            Assert.Equal(GainHandleTypes.Min, left.SelectedHandleType);
        }
    }
}
