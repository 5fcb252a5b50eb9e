#define ENABLE_SCREEN_CAPTURE

#if ENABLE_SCREEN_CAPTURE
using System.IO;
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Threading;

using System.Windows.Media;
#endif


namespace CyveZo.Fuse2.Prism.PrismExtension
{
    public class ScreenCaptureBehavior : global::Prism.Regions.RegionBehavior
    {
        protected override void OnAttach()
        {
            Region!.NavigationService.Navigated += OnNavigating;
        }

        private async void OnNavigating(object? sender, global::Prism.Regions.RegionNavigationEventArgs e)
        {
            await CaptureScreen(e.Uri.OriginalString);
        }
        private Task CaptureScreen(string screenName)
        {
            return CaptureMainWindow(screenName);
        }

        private async Task CaptureMainWindow(string screenName)
        {
            await CaptureElement(Application.Current.MainWindow);
            await ScreensEmitter.EmitScreenData(screenName);
        }

        private async Task CaptureElement(FrameworkElement window)
        {
#if ENABLE_SCREEN_CAPTURE
            RenderTargetBitmap renderTarget;
            try
            {
                if (window.IsLoaded)
                {
                    renderTarget = GetTargetBitmap(window);

                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        renderTarget.Render(window);
                    }), DispatcherPriority.ContextIdle);

                    SaveRenderAsImage(renderTarget);
                }
            }
            catch (Exception)
            {
            }
#endif
        }

        private void SaveRenderAsImage(RenderTargetBitmap renderTarget)
        {
            var PngEncoder = new PngBitmapEncoder();
            PngEncoder.Frames.Add(BitmapFrame.Create(renderTarget));

            var imagepath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "medusascreen.png");
            if (File.Exists(imagepath)) // if file exists we will remove the existing file
                File.Delete(imagepath);

            using var outstream = new FileStream(imagepath, FileMode.OpenOrCreate, FileAccess.Write);

            PngEncoder.Save(outstream);
        }

        private RenderTargetBitmap GetTargetBitmap(UIElement element)
        {
            double actualHeight = element.RenderSize.Height;
            double actualWidth = element.RenderSize.Width;

            double dpi = 200;
            double dpiScale = dpi / 96;
            RenderTargetBitmap resultBitmap = null;

            RenderTargetBitmap rtb = new RenderTargetBitmap(
                  (int)(actualWidth * dpiScale),
                  (int)(actualHeight * dpiScale),
                  dpi, dpi, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(element);
                ctx.DrawRectangle(vb, null, new Rect(new Point(), new Point(actualWidth, actualHeight)));
            }
            rtb.Render(dv);

            return rtb;
        }
    }
}
