/*
 * Defines a sign-in page view model whose only behaviour is forwarding optional string and dialog
 * services to its base class.
 */
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Web;
using CefSharp;
using CefSharp.Wpf;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using Microsoft.Identity.Client;
namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class SignInMainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Both parameters default to null, so it can be built without arguments; each value passes
        /// unchanged to the base constructor.
        /// </summary>
        public SignInMainPageViewModel(IStringServiceManager stringServiceManager = null, ICyveZoDialogService cyvezoDialogService = null) :base(stringServiceManager, cyvezoDialogService)
        {
        }
    }
}
