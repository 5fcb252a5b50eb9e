using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.InSitu;
using CyveZo.Fuse2.InSitu.ViewModels;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Prism.Ioc;
using Xunit;
using static JALLERIX.Tests.LandingPageViewModelTests;

namespace JALLERIX.Tests
{
    /// <summary>
    /// 295's in-situ audiometry: its module from the program's catalog and registrations, and its
    /// preparation screen.
    /// </summary>
    [Collection(nameof(ContainerLocator))]
    public class InSituTests
    {
        private static IContainerRegistry Registrations(IFittingAPISessionPropertiesHandler session = null)
        {
            var registry = BeepsVCTests.Registrations(Fake.Of<IFittingAPIFeaturesHandler>(), session);
            registry.RegisterInstance(Fake.Of<IUndoRedoService>());
            registry.RegisterInstance(Fake.Of<IFittingAPISatisfyHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIInSituProgramHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIPhysicalPropertiesHandler>());
            registry.RegisterInstance(Fake.Of<IFittingAPIInSituPreparationHandler>(new() { ["IsConnectionStateValidForInSitu"] = _ => true }));
            // The right instrument is connected and supports in-situ audiometry.
            var product = Fake.Of<IProduct>(new() { ["get_IsInSituSupported"] = _ => true });
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionHandler>(new()
            {
                ["GetProductFromDeviceInformation"] = args => Equals(args[0], EarSide.Right) ? product : null,
                ["get_ConnectedSide"] = _ => EarSide.Right,
            }));
            return registry;
        }

        [Fact]
        public void InSituShipsAndTheStartsRegistrationsBuildItsModuleMenuAndPreparation()
        {
            ModuleCatalogTests.Shipped(typeof(InSituModule));

            // RegisterTypes names the dialogs' WPF views, and the audiometry screen's view model (its side
            // view models' parent) builds a WPF TranslateTransform, so they are followed through the code;
            // the module, its menu provider and the preparation screen's view model take only the start's
            // registrations.
            Registrations();
            var container = ContainerLocator.Container;
            Assert.NotNull(container.Resolve<InSituModule>());
            Assert.NotNull(container.Resolve<InsituMenuProvider>());
            Assert.NotNull(container.Resolve<InSituPrepViewModel>().StartInSituCommand);
        }

        [Fact]
        public void ClosingThePreparationDropsASideWithTooFewThresholdsAndGoesBackToTheLaunchPad()
        {
            var removed = new List<EarSide>();
            var steps = new List<string>();
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_LeftActiveProduct"] = _ => Fake.Of<IActiveProduct>(),
                ["get_RightActiveProduct"] = _ => Fake.Of<IActiveProduct>(),
                ["HasAudiogramForSide"] = _ => true,
                ["RemoveFittingForSideAsync"] = args => { removed.Add((EarSide)args[0]); return Task.CompletedTask; },
            });
            var registry = Registrations(session);
            // The left audiogram has fewer than the two points a side needs.
            registry.RegisterInstance(Fake.Of<IFittingAPIConnectionValidation>(new() { ["GetMissingAudiogramMinimumPointsSide"] = _ => EarSide.Left }));
            var connection = Fake.Of<IFittingAPIConnectionHandler>(new()
            {
                ["DisconnectAsync"] = args => { steps.Add("Disconnect" + args[0]); return Task.CompletedTask; },
            });
            registry.RegisterInstance(Fake.Of<IFittingFrameWorkAPI>(new()
            {
                ["get_SessionProperties"] = _ => session,
                ["get_Connection"] = _ => connection,
                ["get_ConnectionValidation"] = _ => ContainerLocator.Container.Resolve<IFittingAPIConnectionValidation>(),
            }));
            registry.RegisterInstance(Fake.Of<ISystemStateService>(new()
            {
                ["RequestLaunchPad"] = _ => { steps.Add("LaunchPad"); return Task.CompletedTask; },
                ["ActivateVoidState"] = _ => { steps.Add("Void"); return Task.CompletedTask; },
                ["ActivateFittingSession"] = _ => { steps.Add("Fitting"); return Task.CompletedTask; },
            }));
            var preparation = ContainerLocator.Container.Resolve<InSituPrepViewModel>();

            preparation.CloseCommand.Execute();

            Assert.Equal(new[] { EarSide.Left }, removed);
            Assert.Equal(new[] { "LaunchPad", "DisconnectBoth", "Void" }, steps);
            Assert.False(preparation.IsBusy);
        }

        [Fact]
        public async Task AToneOnAnInstrumentWithoutAToneDoneCommandCompletes()
        {
            // The right instrument's in-situ program (289's, as the program handler makes it) starts
            // tones but has no ToneDone command to report them done.
            var commands = new List<string>();
            var program = Fake.Of<IProgramWrapper>(new()
            {
                ["CommandExist"] = args => (string)args[0] == "InSitu.StartTone",
                ["ExecuteCommandAsync"] = args => { commands.Add((string)args[0]); return Task.FromResult<object>(true); },
            });
            var devicePrograms = Fake.Of<IDevicePrograms>(new() { ["CreateProgram"] = _ => program });
            var type = typeof(CyveZo.Fuse2.FittingFrameWorkAPI.FittingFrameWorkAPI).Assembly.GetType("CyveZo.Fuse2.FittingFrameWorkAPI.InSituProgram");
            var inSitu = Activator.CreateInstance(type, devicePrograms, EarSide.Right, false);
            var completed = false;
            type.GetEvent("ToneCompleted").AddEventHandler(inSitu, new EventHandler<EventArgs>((_, _) => completed = true));

            var tone = Task.Run(() => (Task)type.GetMethod("StartTone").Invoke(inSitu, new object[] { InSituToneMode.PureTone, (short)1000, 40.0, 500 }));

            Assert.Same(tone, await Task.WhenAny(tone, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.True(completed);
            Assert.Equal(new[] { "InSitu.StartTone" }, commands);
        }
    }
}
