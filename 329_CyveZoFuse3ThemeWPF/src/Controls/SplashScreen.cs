/*
 * Shows a borderless splash window built from an embedded image resource and optionally fades it
 * in and out. Show drives a fixed pipeline: it loads the bitmap, scales it against the screen and
 * converts it to 32-bit ARGB. It then draws an outlined caption near the bottom-right of the
 * visible content, turns the result into a GDI bitmap handle and pushes it to a layered popup with
 * UpdateLayeredWindow. The bitmaps, handles and private font collection live in fields so that
 * ReleaseDisplayResources and Dispose can free them on every exit path. Most failures are
 * swallowed, so a broken resource simply results in no splash.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Fuse3.Native;
using CyveZo.Fuse3.Native.Common;

namespace CyveZo.Fuse3.Theme.WPF.Controls;

[SupportedOSPlatform("windows")]
public class SplashScreen : IDisposable
{
    #region Fields

    /// <summary>
    /// Holds the embedded caption font. It stays alive after LoadFont returns and is released by
    /// the next LoadFont call or by Dispose.
    /// </summary>
    private PrivateFontCollection? _PrivateFontCollection;

    /// <summary>
    /// Image decoded from the resource; Resize may hand this same instance back as the scaled
    /// bitmap.
    /// </summary>
    private Bitmap? _OriginalBitmap;

    private Bitmap? _ScaledBitmap;

    /// <summary>
    /// 32bpp ARGB copy that the caption is drawn onto and that the GDI handle is created from.
    /// </summary>
    private Bitmap? _ArgbBitmap;

    /// <summary>
    /// GDI bitmap handle that SetBitmap selects into a memory DC on every frame; freed with
    /// DeleteObject.
    /// </summary>
    private nint _Hbitmap;

    /// <summary>
    /// Layered popup window handle; zero means no window exists.
    /// </summary>
    private nint _Hwnd;

    #endregion

    #region Methods

    public async Task Show(SplashScreenOptions options, CancellationToken cancellationToken = default)
    {
        // Frees anything left from an earlier Show so that a repeated call does not leak handles
        // or bitmaps.
        ReleaseDisplayResources();

        // The cursor is applied before loading starts and again in the finally block after
        // cleanup.
        var loadingCursor = NativeMethods.LoadCursor(IntPtr.Zero, NativeMethods.IDC.IDC_ARROW);

        try
        {
            if (loadingCursor != IntPtr.Zero)
            {
                NativeMethods.SetCursor(loadingCursor);
            }

            try
            {
                _OriginalBitmap = await TryLoadBitmap(options.SplashAssembly, options.SplashResourceName, cancellationToken).ConfigureAwait(false);

                // A null bitmap means the resource was missing or undecodable; returning still
                // runs the finally block and so Dispose.
                if (_OriginalBitmap is null || cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                _ScaledBitmap = Resize(_OriginalBitmap, options.SizeFactor);
                _ArgbBitmap   = EnsureArgb(_ScaledBitmap);

                // With GetOpaqueContent the caption is anchored to the visible part of the image
                // instead of the full canvas, which matters for images with transparent margins.
                var content = options.GetOpaqueContent ? GetOpaqueContentBounds(_ArgbBitmap)
                                                       : new Rectangle(0, 0, _ArgbBitmap.Width, _ArgbBitmap.Height);

                await OverlayText(_ArgbBitmap, content, options.FontAssembly, options.FontResourceName, options.Text, options.FontSize, options.FontColor, options.FontStrokeColor, cancellationToken).ConfigureAwait(false);

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                _Hbitmap = CreateSplashHBitmap(_ArgbBitmap);

                var splashSize = _ArgbBitmap.Size;

                _Hwnd = CreateSplashWindow(splashSize.Width, splashSize.Height, options.IsTopMost);

                // CreateWindowEx returned no window, so there is nothing to draw into.
                if (_Hwnd == IntPtr.Zero)
                {
                    return;
                }

                if (options.FadeIn)
                {
                    await Animate(_Hwnd, _Hbitmap, splashSize, true, options.FadeInDurationMs, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Without a fade the image is shown at full constant opacity in one update.
                    SetBitmap(_Hwnd, _Hbitmap, splashSize, alpha: 255);
                }

                var sw = Stopwatch.StartNew();

                try
                {
                    // The delay is DisplayDurationMs minus the time since the stopwatch started,
                    // which is about zero here, so 2000 gives roughly 2000 ms. Math.Max keeps a
                    // negative setting from reaching Task.Delay, which throws on values below -1.
                    // Cancellation is swallowed so that the fade-out below still runs.
                    await Task.Delay(Math.Max(0, options.DisplayDurationMs - (int)sw.ElapsedMilliseconds), cancellationToken).ConfigureAwait(false);
                }
                catch
                {
                    // ignored
                }

                if (options.FadeOut)
                {
                    // No token is passed, so once reached the fade-out plays its full length even
                    // after cancellation.
                    await Animate(_Hwnd, _Hbitmap, splashSize, false, options.FadeOutDurationMs).ConfigureAwait(false);
                }

                // Alpha 0 makes the window fully invisible before Dispose destroys it.
                SetBitmap(_Hwnd, _Hbitmap, splashSize, 0);
            }
            catch
            {
                // ignored
            }
        }
        finally
        {
            // Reached on every path, including the early returns and swallowed exceptions, so all
            // display resources and the font collection are released.
            Dispose();

            if (loadingCursor != IntPtr.Zero)
            {
                NativeMethods.SetCursor(loadingCursor);
            }
        }
    }

    /// <summary>
    /// Finds the tight box around pixels whose alpha is above 16. The pixels are copied once into a
    /// pooled buffer and then every pixel is scanned in row order.
    /// </summary>
    private Rectangle GetOpaqueContentBounds(Bitmap bmp)
    {
        var disposeClone = false;
        var bitmap       = bmp;

        // A non-ARGB input is converted to a temporary clone so the byte layout below (alpha at
        // offset 3 of each 4-byte pixel) holds; only that clone is disposed afterwards.
        if (bmp.PixelFormat != PixelFormat.Format32bppArgb)
        {
            bitmap = bmp.Clone(new Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format32bppArgb);
            disposeClone = true;
        }

        try
        {
            // Min starts at the far edge and max at 0, so the first opaque pixel sets all four
            // bounds.
            var minX = bitmap.Width;
            var maxX = 0;
            var minY = bitmap.Height;
            var maxY = 0;

            var bitmapData = bitmap.LockBits(new(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            try
            {
                var width  = bitmap.Width;
                var height = bitmap.Height;
                var stride = bitmapData.Stride;
                var size   = stride * height;

                // The rented array may be longer than size; only the first size bytes are copied
                // and read.
                var raw = ArrayPool<byte>.Shared.Rent(size);

                try
                {
                    // This one line copies the memory in one go
                    Marshal.Copy(bitmapData.Scan0, raw, 0, size);

                    for (var y = 0; y < height; y++)
                    {
                        // Rows are addressed through Stride, not width times 4, because each row
                        // in locked bitmap data may include padding.
                        var row = y * stride;

                        for (var x = 0; x < width; x++)
                        {
                            var pix   = row + x * 4;
                            var alpha = raw[pix + 3];

                            // Pixels with alpha of 16 or less count as transparent, so faint edges
                            // or shadows do not widen the bounds.
                            if (alpha <= 16)
                            {
                                continue;
                            }

                            if (x < minX)
                            {
                                minX = x;
                            }

                            if (x > maxX)
                            {
                                maxX = x;
                            }

                            if (y < minY)
                            {
                                minY = y;
                            }

                            if (y > maxY)
                            {
                                maxY = y;
                            }
                        }
                    }
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(raw);
                }
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }

            // When nothing is opaque, minX stays at width and maxX at 0, so the full bitmap is
            // returned; a single opaque column or row also falls back. The limits are inclusive,
            // so opaque x 10..89 and y 5..54 give FromLTRB(10, 5, 90, 55), an 80×50 rectangle.
            return minX >= maxX || minY >= maxY ? new(0, 0, bitmap.Width, bitmap.Height) : Rectangle.FromLTRB(minX, minY, maxX + 1, maxY + 1);
        }
        finally
        {
            if (disposeClone)
            {
                bitmap.Dispose();
            }
        }
    }

    /// <summary>
    /// Converts the ARGB bitmap into a GDI bitmap handle that the caller owns; it is deleted in
    /// ReleaseDisplayResources.
    /// </summary>
    private nint CreateSplashHBitmap(Bitmap argbBitmap)
    {
        return argbBitmap.GetHbitmap(Color.FromArgb(0));
    }

    /// <summary>
    /// Returns null instead of throwing for a null assembly, a missing resource, cancellation or
    /// undecodable data.
    /// </summary>
    private async Task<Bitmap?> TryLoadBitmap(Assembly? asm, string name, CancellationToken cancellationToken = default)
    {
        Bitmap? result = null;

        try
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                Stream? stream = null;

                try
                {
                    stream = asm?.GetManifestResourceStream(name);
                }
                catch
                {
                    stream = null;
                }

                if (stream is not null)
                {
                    await using (stream)
                    {
                        // The resource is buffered into memory first, because Image.FromStream
                        // needs its stream to stay open for the image's lifetime.
                        var mem = new MemoryStream();

                        await using (mem)
                        {
                            try
                            {
                                await stream.CopyToAsync(mem, cancellationToken).ConfigureAwait(false);

                                mem.Position = 0;

                                using var image = Image.FromStream(mem);

                                // Copying into a new Bitmap detaches the result from the stream
                                // and image, both of which are disposed when this block ends.
                                result = new(image);
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }
            }
        }
        catch
        {
            // ignored
        }

        return result;
    }

    private Bitmap Resize(Bitmap bmp, float sizeFactor)
    {
        // A factor of exactly 1 skips scaling and returns the same instance, bypassing the
        // screen-size cap.
        if (sizeFactor == 1f)
        {
            return bmp;
        }

        var screenWidth  = (float)NativeMethods.GetSystemMetrics(0);
        var screenHeight = (float)NativeMethods.GetSystemMetrics(1);

        // Max size is 2/3 the screen dimension
        var factor = Math.Min(Math.Min(screenWidth * 0.67f / bmp.Width, screenHeight * 0.67f / bmp.Height), sizeFactor);

        // Truncation can reach zero for tiny factors, so each side is held to at least one pixel.
        var width  = Math.Max(1, (int)(bmp.Width * factor));
        var height = Math.Max(1, (int)(bmp.Height * factor));

        var bitmap = new Bitmap(width, height);

        using var graphics = Graphics.FromImage(bitmap);

        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        graphics.DrawImage(bmp, 0, 0, width, height);

        return bitmap;
    }

    private Bitmap EnsureArgb(Bitmap bmp)
    {
        // Both branches return a new bitmap, so the caption drawn onto it never touches
        // _ScaledBitmap and each can be disposed on its own.
        return bmp.PixelFormat != PixelFormat.Format32bppArgb ? bmp.Clone(new(0, 0, bmp.Width, bmp.Height), PixelFormat.Format32bppArgb) : (Bitmap)bmp.Clone();
    }

    private async Task OverlayText(Bitmap bmp, Rectangle scaledContentBounds, Assembly? asm, string name, string? text, float size, Color color, Color stroke, CancellationToken cancellationToken = default)
    {
        // Empty text or cancellation leaves the bitmap unchanged. Any failure while drawing is
        // swallowed, so the splash still appears without a caption.
        if (!string.IsNullOrEmpty(text) && !cancellationToken.IsCancellationRequested)
        {
            try
            {
                using var graphics = Graphics.FromImage(bmp);

                graphics.SmoothingMode     = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                // LoadFont returns null only when cancellation is seen before loading, in which
                // case no text is drawn.
                using var font = await LoadFont(asm, name, size, cancellationToken).ConfigureAwait(false);

                if (font is not null)
                {
                    var txtSize = graphics.MeasureString(text, font);

                    // Text Left/Top position
                    var px = scaledContentBounds.Right - txtSize.Width - 6f;
                    // Places the text box 6 pixels inside the bottom-right corner of the content
                    // bounds. For example, with right 400, bottom 300 and text measuring 120×30,
                    // the text starts at (274, 264).
                    var py = scaledContentBounds.Bottom - txtSize.Height - 6f;

                    // Clamp
                    px = Math.Max(6f, Math.Min(px, bmp.Width - txtSize.Width - 6f));
                    // The text is kept at least 6 pixels inside the bitmap on every side. If the
                    // text is wider or taller than the bitmap, Math.Max wins and the text starts
                    // at 6.
                    py = Math.Max(6f, Math.Min(py, bmp.Height - txtSize.Height - 6f));

                    using var path = new System.Drawing.Drawing2D.GraphicsPath();

                    // AddString takes the em size in pixels while Font.Size is in points, so it is
                    // scaled by DPI; at 96 DPI a 12 pt font becomes 16 px.
                    var emSize = font.Size * graphics.DpiY / 72f;

                    using (var format = StringFormat.GenericDefault)
                    {
                        using (var format2 = (StringFormat)format.Clone())
                        {
                            path.AddString(text, font.FontFamily, (int)font.Style, emSize, new PointF(px, py), format2);
                        }
                    }

                    // The outline width is one sixth of the point size, with a minimum of 1, so a
                    // 12 pt font gets a 2-pixel stroke.
                    var strokeWidth = Math.Max(1f, font.Size / 6f);

                    if (stroke != Color.Transparent)
                    {
                        using var pen = new Pen(stroke, strokeWidth)
                        {
                            LineJoin = System.Drawing.Drawing2D.LineJoin.Round,
                            StartCap = System.Drawing.Drawing2D.LineCap.Round,
                            EndCap   = System.Drawing.Drawing2D.LineCap.Round
                        };

                        // The outline is drawn before the fill, so the fill covers the inner half
                        // of the stroke and only the outer half stays visible.
                        graphics.DrawPath(pen, path);
                    }

                    if (color != Color.Transparent)
                    {
                        using var fill = new SolidBrush(color);

                        graphics.FillPath(fill, path);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Replaces any earlier collection, loads the embedded font data into a fresh one, and builds a
    /// regular-style font from its first family. Segoe UI is used when no family was loaded or
    /// loading threw.
    /// </summary>
    private async Task<Font?> LoadFont(Assembly? assembly, string resourceName, float size, CancellationToken cancellationToken = default)
    {
        Font? result = null;

        try
        {
            if (!cancellationToken.IsCancellationRequested)
            {
                DisposePrivateFontCollection();

                _PrivateFontCollection = new();

                Stream? stream = null;

                try
                {
                    stream = assembly?.GetManifestResourceStream(resourceName);
                }
                catch
                {
                    stream = null;
                }

                if (stream is not null)
                {
                    using (stream)
                    {
                        // The whole resource is read into a buffer sized from the stream length.
                        var fontData = new byte[stream.Length];

                        try
                        {
                            await stream.ReadAsync(fontData, 0, fontData.Length, cancellationToken).ConfigureAwait(false);

                            // AddMemoryFont takes an unmanaged pointer, so the bytes are copied
                            // into CoTaskMem memory, which is freed right after the call.
                            var unmanagedPointer = Marshal.AllocCoTaskMem(fontData.Length);

                            try
                            {
                                Marshal.Copy(fontData, 0, unmanagedPointer, fontData.Length);

                                _PrivateFontCollection.AddMemoryFont(unmanagedPointer, fontData.Length);
                            }
                            finally
                            {
                                Marshal.FreeCoTaskMem(unmanagedPointer);
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }

                result = _PrivateFontCollection.Families.Length == 0 ? new("Segoe UI", size, FontStyle.Regular) : new(_PrivateFontCollection.Families[0], size, FontStyle.Regular);
            }
        }
        catch
        {
            DisposePrivateFontCollection();

            result = new("Segoe UI", size, FontStyle.Regular);
        }

        return result;
    }

    /// <summary>
    /// Plays 21 frames (i from 0 to 20) with a delay of duration/20 between them. For example, 500
    /// ms gives 25 ms per step, about 525 ms in total. A duration under 20 ms still waits 1 ms per
    /// step.
    /// </summary>
    private async Task Animate(nint hwnd, nint hBitmap, Size sz, bool fadeIn, int duration, CancellationToken cancellationToken = default)
    {
        var steps = 20;
        var sleep = Math.Max(1, duration / steps);

        for (var i = 0; i <= steps; i++)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Alpha rises in integer steps of 255/20: i = 1 gives 12, i = 10 gives 127 and i = 20
            // gives 255. A fade-out mirrors this down to 0.
            var a = (byte)(fadeIn ? i * 255 / steps : 255 - i * 255 / steps);

            SetBitmap(hwnd, hBitmap, sz, a);

            try
            {
                await Task.Delay(sleep, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // Cancellation during a delay stops the animation at the current opacity.
                return;
            }
        }
    }

    private nint CreateSplashWindow(int w, int h, bool isTopMost)
    {
        const int wsPopup = unchecked((int)0x80000000);

        var hinst = NativeMethods.GetModuleHandle((string?)null);

        // Animations without WS_EX_LAYERED shows flickering on startup
        var exStyle = 134742144; // WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_LAYERED

        // A popup of the system STATIC class is created at zero size; CenterWindow then sets its
        // real position and size.
        var hwnd = NativeMethods.CreateWindowEx(exStyle, "STATIC", (string?)null, wsPopup, 0, 0, 0, 0,
                                                IntPtr.Zero, IntPtr.Zero, hinst, IntPtr.Zero);

        CenterWindow(hwnd, w, h, isTopMost);

        // Don't use 'ShowWindow(hwnd, ShowWindowCommands.Show)' as it can cause glitches / window sometimes unclickable
        NativeMethods.ShowWindow(hwnd, ShowWindowCommands.ShowNoActivate);

        return hwnd;
    }

    /// <summary>
    /// Redraws the layered window from the GDI bitmap, centred on the primary screen. Per-pixel
    /// alpha comes from the bitmap, and alpha scales the whole image on top of that.
    /// </summary>
    private void SetBitmap(nint hwnd, nint hBitmap, Size sz, byte alpha)
    {
        nint hdcScreen = IntPtr.Zero;
        nint hdcMem    = IntPtr.Zero;
        nint oldBmp    = IntPtr.Zero;

        try
        {
            hdcScreen = NativeMethods.GetDC(IntPtr.Zero);

            if (hdcScreen == IntPtr.Zero)
            {
                return;
            }

            hdcMem = NativeMethods.CreateCompatibleDC(hdcScreen);

            if (hdcMem == IntPtr.Zero)
            {
                return;
            }

            if (hBitmap != IntPtr.Zero)
            {
                // The previous object is kept so it can be selected back before the memory DC is
                // deleted.
                oldBmp = NativeMethods.SelectObject(hdcMem, hBitmap);
            }

            var ptSrc = new POINT(0, 0);
            var size  = new SIZE(sz.Width, sz.Height);
            // The position is recomputed on each call, so every frame is centred even if the
            // window was never moved.
            var ptPos = new POINT((NativeMethods.GetSystemMetrics(0) - sz.Width) / 2, (NativeMethods.GetSystemMetrics(1) - sz.Height) / 2);

            var blend = new BLENDFUNCTION
            {
                BlendOp             = NativeMethods.AC_SRC_OVER,
                BlendFlags          = 0,
                SourceConstantAlpha = alpha,
                AlphaFormat         = NativeMethods.AC_SRC_ALPHA
            };

            NativeMethods.UpdateLayeredWindow(hwnd, hdcScreen, ref ptPos, ref size, hdcMem, ref ptSrc, 0, ref blend, NativeMethods.ULW_ALPHA);
        }
        finally
        {
            try
            {
                // The cleanup order restores the original object, deletes the memory DC and
                // releases the screen DC. Each step has its own try so that one failure does not
                // skip the rest.
                if ((oldBmp != IntPtr.Zero) && (hdcMem != IntPtr.Zero))
                {
                    NativeMethods.SelectObject(hdcMem, oldBmp);
                }
            }
            catch
            {
                // ignored
            }

            try
            {
                if (hdcMem != IntPtr.Zero)
                {
                    NativeMethods.DeleteDC(hdcMem);
                }

                hdcMem = IntPtr.Zero;
            }
            catch
            {
                // ignored
            }

            try
            {
                if (hdcScreen != IntPtr.Zero)
                {
                    NativeMethods.ReleaseDC(IntPtr.Zero, hdcScreen);
                }

                hdcScreen = IntPtr.Zero;
            }
            catch
            {
                // ignored
            }
        }
    }

    private void CenterWindow(nint hwnd, int w, int h, bool isTopMost)
    {
        // Centres the window on the primary screen, computed from screen width and height minus
        // the window size.
        var x        = (NativeMethods.GetSystemMetrics(0) - w) / 2;
        var y        = (NativeMethods.GetSystemMetrics(1) - h) / 2;
        // The Z-order handle decides whether the splash stays above other windows. SWP_NOACTIVATE
        // keeps focus with the current window.
        var zorder   = new IntPtr((long)(isTopMost ? HWND.HWND_TOPMOST : HWND.HWND_NOTOPMOST));
        var swpFlags = (uint)NativeMethods.SWP.SWP_NOACTIVATE | (uint)NativeMethods.SWP.SWP_SHOWWINDOW;

        NativeMethods.SetWindowPos(hwnd, zorder, x, y, w, h, swpFlags);
    }

    /// <summary>
    /// The window is destroyed before its bitmap handle is deleted, and managed bitmaps are
    /// disposed in reverse order of creation. Fields are reset afterwards, so a second call does
    /// nothing.
    /// </summary>
    private void ReleaseDisplayResources()
    {
        if (_Hwnd != IntPtr.Zero)
        {
            try
            {
                NativeMethods.DestroyWindow(_Hwnd);
            }
            catch
            {
                // ignored
            }
            finally
            {
                _Hwnd = IntPtr.Zero;
            }
        }

        if (_Hbitmap != IntPtr.Zero)
        {
            try
            {
                NativeMethods.DeleteObject(_Hbitmap);
            }
            catch
            {
                // ignored
            }
            finally
            {
                _Hbitmap = IntPtr.Zero;
            }
        }

        _ArgbBitmap?.Dispose();
        _ArgbBitmap = null;

        _ScaledBitmap?.Dispose();
        _ScaledBitmap = null;

        _OriginalBitmap?.Dispose();
        _OriginalBitmap = null;
    }

    /// <summary>
    /// Frees the display resources and the font collection; Show calls this itself when it
    /// finishes.
    /// </summary>
    public void Dispose()
    {
        ReleaseDisplayResources();

        DisposePrivateFontCollection();
    }

    private void DisposePrivateFontCollection()
    {
        if (_PrivateFontCollection is not null)
        {
            try
            {
                // Each FontFamily is disposed before the collection that produced it.
                foreach (var family in _PrivateFontCollection.Families)
                {
                    family.Dispose();
                }

                _PrivateFontCollection.Dispose();
            }
            catch
            {
                // ignored
            }

            _PrivateFontCollection = null;
        }
    }

    #endregion
}
