using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.CustomControls;
using Xunit;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class ProgramCouplerTests
    {
        // One side's programs as the domain holds them: slots numbered from 1, each program in its environment.
        internal static ProgramSlots SlotsOf(params Environment[] environments)
        {
            var slots = new ProgramSlots(null, null);
            for (int i = 0; i < environments.Length; i++)
            {
                var program = (Program)RuntimeHelpers.GetUninitializedObject(typeof(Program));
                typeof(Program).GetField("_Environment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(program, environments[i]);
                typeof(Program).GetField("_ProgramIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(program, i + 1);
                var slot = new ProgramSlot(i + 1, null);
                typeof(ProgramSlot).GetField("_Program", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(slot, program);
                slots.Add(slot);
            }
            return slots;
        }

        internal static Environment EnvironmentOf(string id, bool dai = false, bool visible = true)
        {
            var environment = new Environment(0) { ID = id, IsVisible = visible };
            if (dai)
                environment.Features["DAI"] = new Feature { ID = "DAI" };
            return environment;
        }

        // A product holding one side's slots as its programs.
        internal static ActiveProduct ProductOf(ProgramSlots slots)
        {
            var product = (ActiveProduct)RuntimeHelpers.GetUninitializedObject(typeof(ActiveProduct));
            typeof(ActiveProduct).GetProperty("AvailablePrograms").SetValue(product, slots);
            return product;
        }

        // The session's products holding the slots of each side (a missing side has no product).
        private static ProgramCouplerController ControllerOver(ProgramSlots left, ProgramSlots right)
        {
            var products = new Dictionary<EarSide, ActiveProduct>();
            foreach (var pair in new[] { (EarSide.LEFT_EAR, left), (EarSide.RIGHT_EAR, right) }.Where(p => p.Item2 != null))
            {
                products[pair.Item1] = ProductOf(pair.Item2);
            }
            var session = TalrelioTests.FakeSession.With(new()
            {
                ["GetActiveProduct"] = a => products.TryGetValue((EarSide)a[0], out var p) ? p : null,
            });
            return new ProgramCouplerController(session, null, ProgramType.Real);
        }

        [Fact]
        public void AfterAPasteTheDaiProgramsGoBackBehindTheOtherPrograms()
        {
            // A normal program pasted behind a DAI one: the controller's DAI reordering (run after each paste) puts
            // the DAI program last, the others keeping their order, each program taking its new place's number.
            ProgramSlots right = SlotsOf(EnvironmentOf("Basic"), EnvironmentOf("Dai", dai: true), EnvironmentOf("Music"));
            Program[] programs = right.Select(s => s.Program).ToArray();
            ProgramCouplerController controller = ControllerOver(null, right);

            controller.ReorderDAISlots();

            Assert.Equal(new[] { programs[0], programs[2], programs[1] }, right.Select(s => s.Program));
            Assert.Equal(new[] { 1, 2, 3 }, right.Select(s => s.Program.ProgramIndex));
            Assert.Same(programs[1], controller.Couplers[2].RightSlot.Program);
        }

        [Fact]
        public void AMovedProgramTakesItsNewPlaceOnBothSidesAndThePlacesAreCoupledAgain()
        {
            // The re-order dialog's apply: the third place's programs moved to the first, those between moving
            // down by one; each place then couples the programs now at it (the dialog finds them there again).
            ProgramSlots left = SlotsOf(EnvironmentOf("A"), EnvironmentOf("B"), EnvironmentOf("C"));
            ProgramSlots right = SlotsOf(EnvironmentOf("A"), EnvironmentOf("B"), EnvironmentOf("C"));
            ProgramCouplerController controller = ControllerOver(left, right);

            controller.MovePrograms(controller.Couplers[0], controller.Couplers[2], EarSide.BOTH_EARS);

            Assert.Equal(new[] { "C", "A", "B" }, left.Select(s => s.CurrentEnvironment.ID));
            Assert.Equal(new[] { "C", "A", "B" }, right.Select(s => s.CurrentEnvironment.ID));
            Assert.Equal(new[] { "C", "A", "B" }, controller.Couplers.Select(c => c.LeftSlot.CurrentEnvironment.ID));
            Assert.Equal(new[] { 1, 2, 3 }, controller.Couplers.Select(c => c.Order));
        }

        [Fact]
        public void APasteToASideNeedsTheSourcesEnvironmentAmongTheTargetSidesVisibleOnes()
        {
            // The paste dialog's choice of sides: a side takes the source's program only where its slot offers the
            // source's environment, visible (or its hidden ones allowed).
            ProgramSlots left = SlotsOf(EnvironmentOf("Music"), EnvironmentOf("Basic"));
            ProgramSlots right = SlotsOf(EnvironmentOf("Music"), EnvironmentOf("Basic"));
            left[1].Environments.Add(EnvironmentOf("Music"));
            right[1].Environments.Add(EnvironmentOf("Music", visible: false));
            ProgramCouplerController controller = ControllerOver(left, right);
            ProgramCoupler source = controller.Couplers[0], target = controller.Couplers[1];

            Assert.True(target.CanSetLeftToCurrentEnvironment(source.LeftSlot));
            Assert.False(target.CanSetRightToCurrentEnvironment(source.RightSlot));

            right[1].IsInvisibleEnvironmentsAllowed = true;
            Assert.True(target.CanSetRightToCurrentEnvironment(source.RightSlot));
            Assert.False(target.CanSetRightToCurrentEnvironment(null));
        }
    }
}
