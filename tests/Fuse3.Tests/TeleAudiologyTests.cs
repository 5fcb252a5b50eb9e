using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.OpenTokService.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.OpenTok.CefSharp;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States;
using CyveZo.Fuse3.TeleAudiology.ViewModels;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using DRANOZA.Fitting.Preferences;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Xunit;

namespace Fuse3.Tests
{
    public class TeleAudiologyTests
    {
        /// <summary>The fitting session's handler, with a user who still has to sign in.</summary>
        public class SignedOutSession : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_TeleaudiologyStatus" ? TeleaudiologyStatus.RequiresLogin
                : targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }

        // The views' states with their navigation left out (the region navigation needs WPF's
        // dispatcher); the cleanup's and the start's own work is navigation's too.
        private sealed class QuietVerifyInternetConnectionState : VerifyInternetConnectionState { public QuietVerifyInternetConnectionState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietInitializationState : InitializationState { public QuietInitializationState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietSignInState : SignInState { public QuietSignInState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietCreateSessionState : CreateSessionState { public QuietCreateSessionState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietConsentValidationState : ConsentValidationState { public QuietConsentValidationState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietLoadWebBrowserState : LoadWebBrowserState { public QuietLoadWebBrowserState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietDeviceSelectionState : DeviceSelectionState { public QuietDeviceSelectionState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietSessionState : SessionState { public QuietSessionState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietPublisherState : PublisherState { public QuietPublisherState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietSubscriberState : SubscriberState { public QuietSubscriberState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietConnectedState : ConnectedState { public QuietConnectedState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietSubscriberCloudFailedState : SubscriberCloudFailedState { public QuietSubscriberCloudFailedState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietCleanupState : CleanupState { public QuietCleanupState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r, IEventAggregator e) : base(c, l, r, e) { } protected override Task HandleStateActivation() => Task.CompletedTask; }
        private sealed class QuietStartState : StartState { public QuietStartState(ITeleAudiologyContext c, ICyveZoLogger l, IRegionManager r) : base(c, l, r) { } protected override Task HandleStateActivation() => Task.CompletedTask; }

        /// <summary>
        /// A call started as the start button does, with the views' reports up to the one that
        /// invites the patient; the OpenTok service, the browser and the fitting framework are fakes.
        /// </summary>
        private async Task<ITeleAudiologyContext> CallThePatient()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var registry = (IContainerRegistry)ContainerLocator.Current;
            registry.RegisterInstance(Fake.Of<ICyveZoLogger>());
            registry.RegisterInstance(Fake.Of<IAnalyticsLogger>());
            registry.RegisterInstance(Fake.Of<IRegionManager>());
            registry.RegisterInstance<IEventAggregator>(new EventAggregator());
            registry.RegisterInstance(Fake.Of<ISystemStateService>());
            registry.RegisterInstance(Fake.Of<IPreferenceService>());
            registry.RegisterInstance(Fake.Of<IOpenTokService>());
            registry.RegisterInstance(Fake.Of<IOpenTokJSWrapperViewModel>());
            registry.RegisterInstance(DispatchProxy.Create<IFittingAPISessionPropertiesHandler, SignedOutSession>());
            registry.RegisterSingleton<ITeleAudiologyContext, TeleAudiologyContext>();
            foreach (var quiet in typeof(TeleAudiologyTests).GetNestedTypes(BindingFlags.NonPublic))
            {
                registry.Register(quiet.BaseType, quiet);
            }

            var context = ContainerLocator.Container.Resolve<ITeleAudiologyContext>();
            await context.InitiateTeleAudiology();
            var steps = new (string Report, Type Next)[]
            {
                ("HasInternet", typeof(InitializationState)),
                ("PatientName", typeof(SignInState)),
                ("IsSignedIn", typeof(CreateSessionState)),
                ("IsSessionCreated", typeof(ConsentValidationState)),
                ("IsConsentValidated", typeof(LoadWebBrowserState)),
                ("IsBrowserLoaded", typeof(DeviceSelectionState)),
                ("VideoSelection", typeof(SessionState)),
                ("IsOpenTokSessionCreated", typeof(PublisherState)),
                ("IsPublisherCreated", typeof(SubscriberState)),
            };
            Assert.IsAssignableFrom<VerifyInternetConnectionState>(context.CurrentState);
            foreach (var step in steps)
            {
                await context.RaiseActionPerformed(new ParameterCollection { { step.Report, true } });
                Assert.IsAssignableFrom(step.Next, context.CurrentState);
            }

            return context;
        }

        [Fact]
        public async Task ACallGoesFromTheInvitationToConnectedAndEndsBackAtTheStart()
        {
            var context = await CallThePatient();

            await context.RaiseActionPerformed(new ParameterCollection { { "IsSubscriberCreated", true } });
            Assert.IsAssignableFrom<ConnectedState>(context.CurrentState);

            // The session ends: the cleanup, then back at the start.
            await context.RaiseActionPerformed();
            Assert.IsAssignableFrom<CleanupState>(context.CurrentState);
            await context.RaiseActionPerformed();
            Assert.IsAssignableFrom<StartState>(context.CurrentState);
        }

        [Fact]
        public async Task AnInvitationThePatientDeclinesShowsWhyAndEndsTheCall()
        {
            var context = await CallThePatient();

            await context.RaiseActionPerformed(new ParameterCollection { { "IsSubscriberCloudFailed", LiveAssistCallPatientStatus.Declined } });
            Assert.IsAssignableFrom<SubscriberCloudFailedState>(context.CurrentState);
            await context.RaiseActionPerformed();
            Assert.IsAssignableFrom<CleanupState>(context.CurrentState);
        }
            [Fact]
        public async Task TheRefusalScreenSaysWhyThePatientCannotTakeTheCall()
        {
            var context = await CallThePatient();
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "en-US.xlf"),
                "<xliff><file target-language=\"en-US\"><body>" +
                "<trans-unit id=\"10606\"><source>Patient unavailable</source><target /></trans-unit>" +
                "<trans-unit id=\"10607\"><source>Permissions denied</source><target /></trans-unit>" +
                "<trans-unit id=\"10608\"><source>Calling error</source><target /></trans-unit>" +
                "</body></file></xliff>");
            var strings = new StringServiceManager { Language = "en-US" };
            strings.SetDataPath(dir);
            var stringService = new StringServiceViewModel(strings);
            var components = new ComponentFactory(stringService, null, new PresentationFactory(strings), new BindableFactory(), null, null, strings);

            string MessageFor(LiveAssistCallPatientStatus status)
            {
                context.Parameters.Remove("IsSubscriberCloudFailed");
                context.Parameters.Add("IsSubscriberCloudFailed", status);
                var screen = new SubscriberCloudFailedViewModel(stringService, null, new EventAggregator(), components, new BindableFactory(), Fake.Of<ICyveZoLogger>());
                screen.OnNavigatedTo(new NavigationContext(null, new Uri("SubscriberCloudFailedView", UriKind.Relative), new NavigationParameters { { "Context", context } }));
                return screen.GetErrorMessage().StringValue;
            }

            Assert.Equal("Patient unavailable", MessageFor(LiveAssistCallPatientStatus.Declined));
            Assert.Equal("Permissions denied", MessageFor(LiveAssistCallPatientStatus.PermissionsDenied));
            Assert.Equal("Calling error", MessageFor(LiveAssistCallPatientStatus.Error));
        }

        [Fact]
        public void TheCallsDeviceChoiceCountsMicrophonesAsAudioAndCamerasAsVideo()
        {
            var strings = new StringServiceManager { Language = "en-US" };
            var bindables = new BindableFactory();
            var components = new ComponentFactory(new StringServiceViewModel(strings), null, new PresentationFactory(strings), bindables, null, null, strings);
            var devices = new ConnectedDeviceSelectionViewModel(strings, null, new PresentationFactory(strings), bindables, components, null);

            // Two microphones and no camera.
            devices.AudioDevices.Content.AddContent(bindables.CreateBindableRadioButtonViewModel<ITextViewModel>());
            devices.AudioDevices.Content.AddContent(bindables.CreateBindableRadioButtonViewModel<ITextViewModel>());

            Assert.True(devices.HasMultipleAudioDevices());
            Assert.False(devices.HasMultipleVideoDevices());
            Assert.True(devices.HasNoVideoDevices());
            Assert.False(devices.HasNoAudioDevices());
        }

        /// <summary>The browser's default menu as the engine hands it to the handler (public: the call's setup registers the non-public nested types).</summary>
        public sealed class DefaultMenu : global::CefSharp.IMenuModel
        {
            public List<string> Items { get; } = new List<string> { "Back", "Forward", "Print", "View source" };
            public bool Clear() { Items.Clear(); return true; }
        }

        [Fact]
        public void ARightClickInTheCallBrowserShowsNoContextMenu()
        {
            var handler = new ChromiumNoContextMenu();
            var menu = new DefaultMenu();

            handler.OnBeforeContextMenu(null, null, null, null, menu);
            // False leaves the showing to the engine, which shows the model as it is now.
            Assert.False(handler.RunContextMenu(null, null, null, null, menu, null));

            Assert.Empty(menu.Items);
        }

        [Fact]
        public async Task TwoInternetChecksAtOnceBothAnswerWhenTheFirstProbeIsSlow()
        {
            // The check's address: its first answer comes after more than the five seconds the
            // second check waits for its turn, the later ones at once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var served = 0;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    var first = Interlocked.Increment(ref served) == 1;
                    _ = Task.Run(async () =>
                    {
                        using (client)
                        {
                            var stream = client.GetStream();
                            var request = new byte[4096];
                            await stream.ReadAsync(request, 0, request.Length);
                            if (first)
                            {
                                await Task.Delay(TimeSpan.FromSeconds(6));
                            }
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 14\r\nConnection: close\r\n\r\nMicrosoft NCSI");
                            await stream.WriteAsync(answer, 0, answer.Length);
                        }
                    });
                }
            });
            AppContext.SetData("InternetCheckUri", $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            try
            {
                var slow = InternetConnectionHelper.CheckInternetConnection();
                await Task.Delay(500);
                var waiting = InternetConnectionHelper.CheckInternetConnection();

                Assert.True(await waiting);
                Assert.True(await slow);
            }
            finally
            {
                AppContext.SetData("InternetCheckUri", null);
                listener.Stop();
            }
        }
    }
}
