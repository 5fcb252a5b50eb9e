/*
 * Prism module that wires up cloud sign-in. RegisterTypes queues a background action, tagged with
 * the BEFORE_SHOW_UI phase, that resolves ICloudServices and reads the login URL, client ID,
 * redirect URI, tenant and profile. It then registers an MSAL public client application, its user
 * token cache and a file-based token repository. OnInitialized waits for that action and the
 * "LoadPreferences" task, reads the RFT and live-assist flags from configuration, and registers
 * the sign-in views with regions and dialogs. Dialog registration reuses the registry captured in
 * RegisterTypes, so it relies on RegisterTypes having run first.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.SignIn.Caching;
using CyveZo.Fuse2.SignIn.Views;
using CyveZo.Fuse3.Configuration.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Encryption.Extensions;
using CyveZo.XPlatform.Logging.Interfaces;
using RegionNames = CyveZo.Fuse2.UICommon.RegionNames;
using ViewNames = CyveZo.Fuse2.UICommon.DialogNames;

namespace CyveZo.Fuse2.SignIn
{
    public class SignInModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly ICyveZoLogger _Logger;
        /// <summary>
        /// Config and preferences may be null. When _ConfigMan is null both feature flags stay
        /// false and InitializeViews registers nothing.
        /// </summary>
        private readonly IConfigMan? _ConfigMan;
        private readonly IPreferenceService? _PreferenceService;
        /// <summary>
        /// Set in OnInitialized's continuation. Either flag enables the shared sign-in views, and
        /// RFT alone adds the save-remote-service views.
        /// </summary>
        private bool _IsRftEnabled;
        private bool _IsLiveAssistEnabled;
        private readonly IContainerProvider _Container;

        /// <summary>
        /// Assigned inside the background action, not in the constructor, so it stays null until
        /// that action runs.
        /// </summary>
        private ICloudServices? _CloudServices;
        /// <summary>
        /// Kept so InitializeViews can register dialogs after RegisterTypes has already returned.
        /// </summary>
        private IContainerRegistry? _ContainerRegistry;

        public SignInModule(IRegionManager regionManager,
                            ICyveZoDialogService cyvezoDialogService,
                            ICyveZoLogger logger,
                            IConfigMan? configMan,
                            IPreferenceService? preferenceService,
                            IContainerProvider container)
        {
            _RegionManager = regionManager;
            _CyveZoDialogService = cyvezoDialogService;
            _Logger = logger;
            _ConfigMan = configMan;
            _PreferenceService = preferenceService;
            _Container = container;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            _ContainerRegistry = containerRegistry;

            // The action is registered under the key "SignInModule.RegisterTypes". OnInitialized
            // looks up the same key, so the two strings must stay identical.
            JALLERIXBackgroundService.RegisterAction(() => Task.Run(() =>
            {
                _CloudServices = _Container.Resolve<ICloudServices>();

                // Each GetUri call blocks on its task, which happens inside Task.Run and not on
                // the caller's thread. If a call returns null, the ?. leaves the value null
                // instead of throwing.
                var cloudLoginUrl = _CloudServices.GetUri(CloudServicesUris.LoginUrl).GetAwaiter().GetResult()?.ToUnsecureString();
                var cloudClientId = _CloudServices.GetUri(CloudServicesUris.ClientId).GetAwaiter().GetResult()?.ToUnsecureString();
                var cloudRedirectUri = _CloudServices.GetUri(CloudServicesUris.RedirectUri).GetAwaiter().GetResult()?.ToUnsecureString();
                var cloudTenant = _CloudServices.GetUri(CloudServicesUris.Tenant).GetAwaiter().GetResult()?.ToUnsecureString();
                var cloudProfile = _CloudServices.GetUri(CloudServicesUris.Profile).GetAwaiter().GetResult()?.ToUnsecureString();
 
                // The factory captures the five values read above and builds the client when
                // IPublicClientApplication is first resolved. The authority has the form
                // L/tfp/T/P, so login URL "L", tenant "T" and profile "P" give "L/tfp/T/P".
                containerRegistry.RegisterSingleton<IPublicClientApplication>(cp =>
                {
                    var publicClientApplication = PublicClientApplicationBuilder
                  .Create(cloudClientId)
                  .WithB2CAuthority($"{cloudLoginUrl}/tfp/{cloudTenant}/{cloudProfile}")
                  .WithLogging(TestMSALLogging, logLevel: LogLevel.Verbose, enablePiiLogging: false, enableDefaultPlatformLogging: true)
                  .WithRedirectUri(cloudRedirectUri!)
                  .Build();

                    return publicClientApplication;
                });

                // Each resolve of ITokenCache returns the UserTokenCache of the singleton client
                // application.
                containerRegistry.Register<ITokenCache>(cp =>
                {
                    var clientApplication = cp.Resolve<IPublicClientApplication>();

                    return clientApplication.UserTokenCache;
                });

                containerRegistry.Register<ITokenRepository, FileTokenRepository>();
            }), nameof(SignInModule) + "." + nameof(RegisterTypes), Phase.BEFORE_SHOW_UI);
        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Both prerequisite tasks are fetched by name. Preferences must be loaded and the MSAL
            // types registered before the views are set up.
            var loadpreferencesTask = JALLERIXBackgroundService.GetTask("LoadPreferences");

            var registerTypes = JALLERIXBackgroundService.GetTask(nameof(SignInModule) + "." + nameof(RegisterTypes));

            // ContinueWith is used without options, so the continuation runs whether the two tasks
            // succeed, fault or are cancelled.
            Task.WhenAll(
                tasks: new[] { registerTypes, loadpreferencesTask })
            .ContinueWith(t =>
            {
                // If _ConfigMan is null, both flags fall back to false.
                _IsRftEnabled = _ConfigMan?.IsRftServiceEnabled() ?? false;
                _IsLiveAssistEnabled = _ConfigMan?.IsLiveAssistEnabled() ?? false;

                InitializeViews();

                _Logger.Log("SignInModule loaded successfully");
            });
        }

        private void InitializeViews()
        {
            if (_ConfigMan == null)
                return;

            // StoreView, SignInPartnerPage and the migration views are registered in several
            // regions, and SignInView in more than one. Removing a line only affects that one
            // region.
            if (_IsRftEnabled || _IsLiveAssistEnabled)
            {

                _RegionManager.RegisterViewWithRegion(RegionNames.SignInContent, typeof(SignInView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInContent, typeof(SignInPartnerPage));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInContent, typeof(StoreView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInContent, typeof(MigrationPromptView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInContent, typeof(MigrationPageView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInContent, typeof(MigrationResultView));

                _RegionManager.RegisterViewWithRegion(RegionNames.SignInDialogRegion, typeof(SignInDirectionView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInDialogRegion, typeof(SignInIXDETORView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInDialogRegion, typeof(StoreView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInDialogRegion, typeof(SignInPartnerPage));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInDialogRegion, typeof(MigrationPromptView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInDialogRegion, typeof(MigrationPageView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInDialogRegion, typeof(MigrationResultView));

                _RegionManager.RegisterViewWithRegion(RegionNames.SignInSaveRegion, typeof(SignInDirectionFullView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInSaveRegion, typeof(SignInPartnerFullView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInSaveRegion, typeof(SignInStoreFullView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SignInSaveRegion, typeof(SignInIXDETORFullView));

                _RegionManager.RegisterViewWithRegion(RegionNames.ConnectionFlowRootRegion, typeof(SignInView));
                _RegionManager.RegisterViewWithRegion(RegionNames.ConnectionFlowRootRegion, typeof(SignInPartnerPage));
                _RegionManager.RegisterViewWithRegion(RegionNames.ConnectionFlowRootRegion, typeof(StoreView));

                _RegionManager.RegisterViewWithRegion(RegionNames.MenuRightRegion, typeof(SignInButtonView));

                // The `!` assumes RegisterTypes stored the registry.
                // CloudMajorFirmwareVersionNotSupportedView is registered under a literal name
                // instead of a ViewNames constant.
                _ContainerRegistry!.RegisterDialog<SignInMainView>(ViewNames.SignInMainView);
                _ContainerRegistry.RegisterDialog<SignInMainPage>(ViewNames.SignInMainPage);
                _ContainerRegistry.RegisterDialog<SignInPartnerPage>(ViewNames.SignInPartnerPage);
                _ContainerRegistry.RegisterDialog<StoreView>(ViewNames.StoreView);
                _ContainerRegistry.RegisterDialog<CloudMajorFirmwareVersionNotSupportedView>("CloudMajorFirmwareVersionNotSupportedView");
                _ContainerRegistry.RegisterDialog<MigrationPromptView>(ViewNames.MigrationPromptView);
                _ContainerRegistry.RegisterDialog<MigrationPageView>(ViewNames.MigrationPageView);
            }
            else
                _Logger.Log("SignInModule: Cloud service is not available");

            // RFT alone adds the sign-in, partner and store views to the save-remote-service
            // region. Live assist alone does not.
            if (_IsRftEnabled)
            {
                _RegionManager.RegisterViewWithRegion(RegionNames.SaveRemoteServiceRegion, typeof(SignInView));
                _RegionManager.RegisterViewWithRegion(RegionNames.SaveRemoteServiceRegion, typeof(SignInPartnerPage));
                _RegionManager.RegisterViewWithRegion(RegionNames.SaveRemoteServiceRegion, typeof(StoreView));
            }
        }

        /// <summary>
        /// Has the shape of MSAL's logging callback. The level and PII flag are ignored, and each
        /// message is logged at Debug, prefixed with "Cloud::" and a newline.
        /// </summary>
        private void TestMSALLogging(LogLevel logLevel, string message, bool containsPii)
        {
            _Logger.Log("Cloud::" + Environment.NewLine + message, Category.Debug);
        }

    }
}
