using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.TextBasedWizard;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using Prism.Ioc;
using Unity;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class TextBasedWizardTests
    {
        [Fact]
        public void TheWizardsModuleShipsAndItsRegistrationsResolveItsMenu()
        {
            ModuleCatalogTests.Shipped(typeof(TextBasedWizardModule));

            // The start's registrations: the shell's regions, its menus and the session handler are the start's.
            var (registry, container) = FittingScreensTests.StartRegistrations();

            var wizard = container.Resolve<TextBasedWizardModule>();
            wizard.RegisterTypes(registry);

            // The menu provider the registry resolves; the view's TBWViewModel takes only the start's
            // registrations (its commands take WPF's key events, so it is not built here).
            Assert.IsType<TextBasedWizardMenuProvider>(container.Resolve<ITextBasedWizardMenuProvider>());
        }

        [Fact]
        public async Task ASolutionsGainOffsetsReachTheSimulatedProductsCurrentProgram()
        {
            // TBWViewModel's apply (built only with WPF's key events) hands the chosen solution to the
            // framework's ApplySolution; here the started framework, with a simulated left product.
            var (container, _) = await StateMachineTests.StartPlay();
            var framework = container.Resolve<IFittingFrameWorkAPI>();
            // The handlers RegistrationState creates once the start goes on past the launch.
            framework.CreateRemainingHandlers(container.Resolve<IConfigMan>());
            var program = new Program(null, EarSide.Left, 1);
            var gains = new DomainCurve(CurveType.Gain, InputLevel.Soft);
            foreach (short frequency in new short[] { 500, 1000, 2000 })
            {
                gains.CurvePoints.Add(new DomainPoint(frequency, 20));
            }
            program.Gains = new CurveCollection { gains };
            var product = new ActiveProduct { EarSide = EarSide.Left };
            product.AllPrograms.Add(program);
            await framework.Simulation.InitializeSessionFromActiveProducts(null, product);
            await framework.Programs.SetActiveProgramIndexAsync(EarSide.Left, 1);
            var solution = new TBWSolution();
            solution.Offsets.Add(new SoundInputLevel { SoundLevel = InputLevelDecibels.DB65, Value = "500 (0) 1000 (3) 2000 (-2)" });

            await framework.Features.ApplySolution(EarSide.Left, solution);

            var soft = program.Gains.Single(c => c.SoundInputLevel == InputLevel.Soft);
            Assert.Equal(new[] { 20.0, 23, 18 }, soft.CurvePoints.Select(p => p.Intensity));
        }
    }
}
