/*
 * Migration page view that sets its view model and then adjusts the embedded Chromium browser
 * found inside its content.
 */
using CefSharp;
using CefSharp.Wpf;
using CyveZo.Fuse2.SignIn.ViewModels;
using CyveZo.Fuse2.UICommon;
using System.Windows.Controls;
using CefSharp.Wpf.Experimental;

namespace CyveZo.Fuse2.SignIn.Views
{
    /// <summary>
    /// Interaction logic for MigrationPageView.xaml
    /// </summary>
    public partial class MigrationPageView : ContentPresenter
    {
        public MigrationPageView(MigrationPageViewModel vmodel)
        {
            DataContext = vmodel;

            InitializeComponent();

            // The lookup must come after InitializeComponent, because the browser child only
            // exists once the XAML is loaded. If no browser is found, both adjustments are
            // skipped.
            ChromiumWebBrowser? chromiumWebBrowser = MigrationPageContentPresenter.FindChild<ChromiumWebBrowser>();

            if (chromiumWebBrowser != null)
            {
                // Applies CefSharp's experimental popup mouse transform to this browser.
                ExperimentalExtensions.UsePopupMouseTransform(chromiumWebBrowser);

                if (chromiumWebBrowser.BrowserSettings != null)
                    chromiumWebBrowser.BrowserSettings.LocalStorage = CefState.Disabled;
            }
        }
    }
}
