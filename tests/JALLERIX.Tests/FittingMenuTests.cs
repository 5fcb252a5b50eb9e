using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Fitting;
using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using DRANOZA.Fitting.Preferences;
using Prism.Ioc;
using Unity;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// 288's fitting menus: its menu provider from the start's registrations, and when its target
    /// rule entry can be opened.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class FittingMenuTests
    {
        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, true, false)]
        [InlineData(false, false, false)]
        public void TheTargetRuleEntryNeedsAnActiveProductAndNoConnectedBesideSimulatedSide(bool mixed, bool product, bool enabled)
        {
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["IsOneSideConnectedOneSideSimulated"] = _ => mixed,
                ["get_LeftActiveProduct"] = _ => product ? Fake.Of<IActiveProduct>() : null,
                ["get_RightActiveProduct"] = _ => null,
            });
            var items = new List<ICyveZoMenuItem>();
            var registry = SessionScreensTests.ProgramRegistrations(session);
            registry.RegisterInstance(Fake.Of<IMenuService>(new() { ["RegisterMenu"] = a => { items.Add((ICyveZoMenuItem)a[0]); return null; } }));
            registry.RegisterInstance(Fake.Of<IFittingAPIFittingRuleHandler>(new() { ["GetAllFittingRules"] = _ => new List<RulePrefValue>() }));
            registry.RegisterInstance(Fake.Of<IFittingAPIHostHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIDfsCalibrationHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPISatisfyHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>());

            // The menus are built on WPF's dispatcher once set up; BuildMenus is what it runs.
            var menus = Assert.IsType<FittingMenuProvider>(ContainerLocator.Container.Resolve<FittingMenuProvider>());
            menus.BuildMenus();

            Assert.Equal(enabled, items.Single(i => i.ID == "FittingTargetRule").Command.CanExecute(null));
        }

        [Fact]
        public void TheCustomTargetRuleGridShowsARulesOffsetsAndZeroForTheLevelsItLacks()
        {
            // The dialog the target-rule entry opens, from the start's registrations.
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new() { ["GainFrequencies"] = _ => new short[] { 500, 1000 } });
            SessionScreensTests.ProgramRegistrations(session).RegisterInstance(Fake.Of<IFittingAPIGainHandler>());
            var dialog = ContainerLocator.Container.Resolve<CustomTargetRuleViewModel>();
            var medium = new DomainCurve { SoundInputLevel = InputLevel.Medium };
            medium[1000] = 5;

            dialog.CustomRule = new RulePrefValue { NameId = new NameID { Id = "-1", DefaultValue = "Mine" }, Offsets = new CurveCollection { medium } };

            // Row 0 holds the frequencies, column 0 the levels: soft, medium, loud.
            object Cell(int row, int column) => dialog.CurveCells.Single(c => c.Row == row && c.Column == column).Content;
            Assert.Equal("5", Cell(2, 2));
            Assert.Equal("0", Cell(2, 1));
            Assert.Equal("0", Cell(1, 2));
            Assert.Equal("0", Cell(3, 1));
        }

        [Fact]
        public async Task ChoosingTheTargetRuleAlreadySelectedLeavesTheCallersCulture()
        {
            // The start's framework with its handlers (phase Essential68); the entry sets the rule it was given.
            var (container, _) = await StateMachineTests.StartPlay();
            StateMachineTests.RegisterRemainingFrameworkHandlers(container);
            var rules = container.Resolve<IFittingAPIFittingRuleHandler>();
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            try
            {
                rules.TargetRule = rules.TargetRule;

                Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
