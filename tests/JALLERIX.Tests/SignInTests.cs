using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.SignIn;
using CyveZo.Fuse2.SignIn.Caching;
using CyveZo.Fuse2.SignIn.Events;
using CyveZo.Fuse2.SignIn.ViewModels;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Encryption.Extensions;
using Microsoft.Identity.Client;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Xunit;
using Fake = JALLERIX.Tests.LandingPageViewModelTests.Fake;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class SignInTests
    {
        private static IContainerExtension<Unity.IUnityContainer> NewContainer()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            JALLERIXBackgroundService.Initialize(null);
            return (IContainerExtension<Unity.IUnityContainer>)ContainerLocator.Current;
        }

        [Fact]
        public async Task TheSignInModuleRegistersTheCloudClientOnceTheStartHasRegisteredTheCloudServices()
        {
            var container = NewContainer();
            var cloud = Fake.Of<ICloudServices>(new()
            {
                ["GetUri"] = args => Task.FromResult((CloudServicesUris)args[0] == CloudServicesUris.ClientId ? Guid.NewGuid().ToString().ToSecureString() : "https://login.example.com".ToSecureString()),
            });
            // What 310's RegistrationState registers in its phase, after the modules' own registrations.
            JALLERIXBackgroundService.RegisterAction(() => Task.Run(() => container.RegisterInstance(cloud)), "RegisterCloudServices", Phase.Essential69);
            new SignInModule(null, null, CyveZoLogger.Instance, null, null, container).RegisterTypes(container);

            await JALLERIXBackgroundService.ExecutePendingPhases();
            await JALLERIXBackgroundService.GetTask("SignInModule.RegisterTypes");

            var client = container.Resolve<IPublicClientApplication>();
            Assert.Same(client, container.Resolve<IPublicClientApplication>());
            Assert.Same(client.UserTokenCache, container.Resolve<ITokenCache>());
            Assert.IsType<FileTokenRepository>(container.Resolve<ITokenRepository>());
        }

        [Fact]
        public async Task ASelectedStoreKeepsTheFittersTokenAndNameButNoStoreKeepsNothing()
        {
            var container = NewContainer();
            string storedStore = null;
            var auth = Fake.Of<IAuthenticationServices>(new() { ["SerializeToken"] = args => { storedStore = (string)args[2]; return Task.CompletedTask; } });
            var signIn = new SignInBaseViewModel(null, null, auth, null, null, new EventAggregator(), CyveZoLogger.Instance, container.Instance, null);
            var token = new SecureToken("access", "refresh") { FirstName = "Ann", LastName = "Lee" };

            await signIn.SaveStoreIdAndToken(new SignInPayload { Token = token, StoreID = "" });
            Assert.Null(storedStore);
            Assert.Null(signIn.Name);

            await signIn.SaveStoreIdAndToken(new SignInPayload { Token = token, StoreID = "7" });
            Assert.Equal("7", storedStore);
            Assert.Equal("Ann Lee", signIn.Name);
        }

        /// <summary>
        /// The partner sign-in page as MSAL's web UI navigates to it, between the authorization
        /// address and the redirect the sign-in client waits for.
        /// </summary>
        private static (SignInPartnerPageViewModel Page, TaskCompletionSource<Uri> Redirected) PartnerPage()
        {
            var container = NewContainer();
            var page = new SignInPartnerPageViewModel(new StringServiceManager(), null, null, container.Instance, CyveZoLogger.Instance, null, new EventAggregator(), null, null);
            var redirected = new TaskCompletionSource<Uri>();
            page.OnNavigatedTo(new NavigationContext(null, new Uri("SignInPartnerPage", UriKind.Relative), new NavigationParameters
            {
                { "AuthorizationUri", new Uri("https://login.example.com/authorize") },
                { "RedirectUri", new Uri("https://app.example.com/redirect") },
                { "TaskCompletionSource", redirected },
                { "Mode", "Save" },
            }));
            return (page, redirected);
        }

        [Fact]
        public async Task ThePartnerPageHandsTheAuthorizationCodeBackToTheSignInClient()
        {
            var (page, redirected) = PartnerPage();

            page.AddressUri = new Uri("https://login.example.com/mfa");
            Assert.False(redirected.Task.IsCompleted);
            page.AddressUri = new Uri("https://app.example.com/redirect?code=abc");
            Assert.Equal(page.AddressUri, await redirected.Task);
            Assert.False(page.HasSignInError);
        }

        [Fact]
        public async Task CancellingAtThePartnerPageCancelsTheSignIn()
        {
            var (page, redirected) = PartnerPage();

            page.AddressUri = new Uri("https://app.example.com/redirect?access_denied=AADB2C90091");
            await Assert.ThrowsAsync<TaskCanceledException>(() => redirected.Task);
        }

        [Fact]
        public async Task CancellingAtThePartnerPageCancelsTheSignInWhenTheDenialComesAsTheError()
        {
            var (page, redirected) = PartnerPage();

            page.AddressUri = new Uri("https://app.example.com/redirect?error=access_denied&error_description=AADB2C90091%3a+The+user+has+cancelled+entering+self-asserted+information.");
            await Assert.ThrowsAsync<TaskCanceledException>(() => redirected.Task);
            Assert.False(page.HasSignInError);
        }

        [Fact]
        public void ASignInTheCloudFailsWithAServerErrorIsNotAccepted()
        {
            Assert.Equal(ResultStatus.Unreachable, System.Net.HttpStatusCode.InternalServerError.ToLoginStatus());
        }
    }
}
