/*
 * Groups an authorization address and a redirect address with a TaskCompletionSource<Uri>. Anyone
 * awaiting its Task resumes once a Uri result, exception or cancellation is set on it.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.SignIn.Navigation
{
    public class PartnerNavigationProperties
    {
        public PartnerNavigationProperties(Uri authorizationUri, Uri redirectUri, TaskCompletionSource<Uri> tcsUri)
        {
            AuthorizationUri = authorizationUri;
            RedirectUri = redirectUri;
            NavigationTaskCompletionSource = tcsUri;
        }

        public Uri AuthorizationUri { get; set; }
        public Uri RedirectUri { get; set; }

        public TaskCompletionSource<Uri> NavigationTaskCompletionSource { get; set; }
    }
}
