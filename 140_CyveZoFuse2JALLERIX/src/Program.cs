/*
 * Starts the application. It honours debug and splash switches from the command line and stops
 * early if another instance is running. It can show a splash screen on a separate thread, then
 * runs App on the main thread. The splash's close action is handed to App and is invoked again
 * once Run returns or a startup failure has been logged.
 */
using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using CyveZo.Fuse3.JALLERIX;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.JALLERIX.Extensions;
using CyveZo.XPlatform.Common;
using Debugger = System.Diagnostics.Debugger;
using SplashScreen = CyveZo.Fuse3.Theme.WPF.Controls.SplashScreen;

namespace CyveZo.Fuse2.JALLERIX
{
    public class Program
    {
        private const string I_DEBUG           = @"IDebug";
        private const string NO_SPLASH_SCREEN_ARG = @"noSplash";
        /// <summary>
        /// Set only when the splash is launched; with the noSplash switch it stays null, and both
        /// App and the final invoke receive null.
        /// </summary>
        private static        Action _CloseSplashAction;

        /// <summary>
        /// The starting point for the JALLERIX App
        /// </summary>
        [STAThread]
        [SecurityCritical]
        public static void Main()
        {
            try
            {
                // The first element is the executable path. Both switches are matched by
                // substring, so "-noSplash" and "/noSplash" behave alike.
                var args = Environment.GetCommandLineArgs();
                
                if (args.Any(arg => arg.Contains(I_DEBUG)) && !Debugger.IsAttached)
                {
                    Debugger.Launch();
                }
                
                // Ends the process with code 0, before any splash thread or window exists, when
                // ProcessExtensions.IsOnlyProcess reports false.
                if (!ProcessExtensions.IsOnlyProcess())
                {
                    Environment.Exit(0);
                }

                if (!args.Any(arg => arg.Contains(NO_SPLASH_SCREEN_ARG)))
                {
                    LaunchSplashScreen();
                }

                var app = new App(_CloseSplashAction);
                app.Run();
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.LogException(e);

                // Walks the InnerException chain, so each nested cause is logged after its outer
                // one: outer, then inner, then the inner's inner.
                var innerException = e;
                while (innerException?.InnerException != null)
                {
                    CyveZoLogger.Instance.LogException(innerException.InnerException);
                    innerException = innerException.InnerException;
                }

                if (Application.Current is App a)
                {
                    a.ShowErrorMessage(default(Brand?));
                }
            }
            finally
            {
                // Clean-up
                CyveZo.Fuse3.Exceptions.WPF.ExceptionHandler.Dispose();
            }

            _CloseSplashAction?.Invoke();
        }

        private static void LaunchSplashScreen()
        {
            CancellationTokenSource splashToken = null;
            
            // GetSplashValues always returns a brand, so .Value cannot throw here.
            var (brand, splashOptions) = GetSplashValues();
            var brandByCosntant = BrandMetadataMapper.GetBrandMetadataByBrandConstant(brand.Value).Brand;
            var splashType = brandByCosntant.ToBrandNamespace();
            var fontColor = brandByCosntant.GetBrandColor("TertiaryTextCyveZoColor");
            splashOptions.SplashAssembly       = splashType.Assembly;
            splashOptions.FontAssembly         = splashType.Assembly;
            splashOptions.SplashResourceName   = $"{splashType.Namespace}.{ThemeImages.ImagePathString}.{ThemeImages.SplashScreenImageString}";
            splashOptions.FontResourceName     = $"{splashType.Namespace}.{ThemeFonts.FontsPathString}.{ThemeFonts.MediumFontString}";
            splashOptions.Text                 = new AssemblyInfo().Version;
            splashOptions.GetOpaqueContent     = false;
            
            // WPF windows need an STA thread, and the main thread is kept for App. Blocking on
            // Show keeps this background thread busy until Show completes, and IsBackground keeps
            // it from holding the process open.
            var t = new Thread(() =>
            {
                splashToken = new CancellationTokenSource();
                var screen  = new SplashScreen();
                screen.Show(splashOptions, splashToken.Token).GetAwaiter().GetResult();
            })
            {
                IsBackground = true
            };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // splashToken is created inside the thread, so invoking this before the thread has run
            // does nothing, thanks to the null-conditional.
            _CloseSplashAction = () => { splashToken?.Cancel(); };
        }

        private static (BrandConstant?, SplashScreenOptions) GetSplashValues()
        {
            var splashScreenOptions = new SplashScreenOptions
            {
                FontColor       = System.Drawing.Color.White,
                FontStrokeColor = System.Drawing.Color.White
            };
            
            BrandConstant? brandConstant = BrandConstant.SmartFitDefault;
            
            return(brandConstant, splashScreenOptions);
        }
    }
}
