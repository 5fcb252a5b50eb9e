/*
 * MSAL custom web UI that does not open a browser itself. It navigates a Prism region to a target
 * page and passes that page the authorization URI, the redirect URI and a TaskCompletionSource.
 * The returned task finishes only when the page sets a result on that source, so MSAL's
 * authorization step waits for the page. IsInSave, IsShutdownRequested and IsInMigration are read
 * when the call is made, so they must be set beforehand.
 */
using Microsoft.Identity.Client.Extensibility;
using Prism.Regions;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace CyveZo.Fuse2.SignIn.Web
{
    public class EmbeddedChromiumBrowser : ICustomWebUi
    {
        private readonly IRegionManager _RegionManager;
        private readonly string _RegionName;
        private readonly string _TargetPage;
        private readonly string _Username;

        public EmbeddedChromiumBrowser(IRegionManager regionManager, string regionName, string targetPage, string username)
        {
            _RegionManager = regionManager;
            _RegionName = regionName;
            _TargetPage = targetPage;
            _Username = username;
        }

        public bool IsInSave { get; set; }
        public bool IsShutdownRequested { get; set; }
        public bool IsInMigration { get; set; }

        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            // The page receives this source under "TaskCompletionSource" and is responsible for
            // completing it with the final redirect URI.
            TaskCompletionSource<Uri> taskCompletionSource = new TaskCompletionSource<Uri>();

            var navigationParameters = new NavigationParameters
            {
                { "AuthorizationUri", authorizationUri },
                { "RedirectUri", redirectUri },
                { "TaskCompletionSource", taskCompletionSource },
                { "Username", _Username },
                { "IsInMigration", IsInMigration }
            };

            // "Mode" and "WillExit" are added only when their flag is true. Otherwise the
            // receiving page finds no such key.
            if (IsInSave)
                navigationParameters.Add("Mode", "Save");

            if (IsShutdownRequested)
                navigationParameters.Add("WillExit", IsShutdownRequested);

            // BeginInvoke runs the navigation on the UI thread whichever thread calls, and does
            // not wait. The task is therefore returned before navigation happens.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _RegionManager!.RequestNavigate(_RegionName, new Uri(_TargetPage, UriKind.Relative), navigationParameters);
            }));

            return taskCompletionSource.Task;
        }
    }
}
