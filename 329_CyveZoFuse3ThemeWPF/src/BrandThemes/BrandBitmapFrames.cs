using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using CyveZo.Fuse3.Theme.WPF.Extensions;

#if (DEBUG)
using System;
using System.Diagnostics;
#endif

namespace CyveZo.Fuse3.Theme.WPF.BrandThemes;

public static class BrandBitmapFrames
{
    public static BitmapFrame AccessoryIconBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.AccessoryIconString);
    public static BitmapFrame ApplicationIconBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.ApplicationIconString);
    public static BitmapFrame TitleIconBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.TitleIconString);
    public static BitmapFrame TransparentIconBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.TansparentIconString);
    public static BitmapFrame LogoImageBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.LogoImageString);
    public static BitmapFrame NoahImageBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.NoahImageString);
    public static BitmapFrame SplashScreenImageBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.SplashScreenImageString);
    public static BitmapFrame TaglineImageBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.TaglineImageString);
    public static BitmapFrame BackgroundImageBitmapFrame { get; internal set; } = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.BackgroundImageString, false);
    public static void Initialize(bool isSafe = true)
    {
        Refresh();

        List<FieldInfo>? fields = typeof(BrandBitmapFrames).GetRuntimeFields()?.Where(x => x.IsPublic || x.IsStatic).ToList();
        if (fields != null)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                FieldInfo? field = fields[i];
                if (field != null)
                {
                    object? source = field.GetValue(null);
                    string name = field.Name.Replace("<", string.Empty).Replace(">k__BackingField", string.Empty);
                    string controlTemplateName = name.Replace("BitmapFrame", "ControlTemplate");

                    object? controlTemplateResource = Application.Current.TryFindResource(controlTemplateName);
                    if (controlTemplateResource != null)
                    {
                        if (controlTemplateResource.GetType() == typeof(ControlTemplate))
                        {
                            FrameworkElementFactory frameworkElementFactory = new(typeof(Image));
                            frameworkElementFactory.SetValue(Image.SourceProperty, source);
                            object? imageStyleResource = Application.Current.TryFindResource("HighQualityImageStyle");
                            if (imageStyleResource != null)
                            {
                                if (imageStyleResource.GetType() == typeof(Style))
                                {
                                    frameworkElementFactory.SetValue(Image.StyleProperty, imageStyleResource);
                                }
                            }

                            ControlTemplate controlTemplate = new(typeof(ContentControl))
                            {
                                VisualTree = frameworkElementFactory
                            };

                            controlTemplateName.AddValueToResourceDictionary(controlTemplate);

                            if (name == nameof(ApplicationIconBitmapFrame))
                            {
                                if (Application.Current?.Windows != null)
                                {
                                    foreach (Window? window in Application.Current.Windows)
                                    {
                                        if (window != null)
                                        {
                                            window.Icon = source as BitmapFrame;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private static string GetFullPath(params string[] path)
    {
        string fullPath = ".";
        for (int i = 0; i < path.Length; i++)
        {
            string entry = path[i];
            if (!string.IsNullOrWhiteSpace(entry))
            {
                fullPath += $"{entry}.";
            }
        }
        return fullPath;
    }

    private static string GetStreamName(string assemblyName, string image, params string[] path)
    {
        return $"{assemblyName}{GetFullPath(path)}{image}";
    }

    private static BitmapFrame? CreateBitmapFrameFromEmbeddedResource(string path, string image, bool branded = true)
    {
        BitmapFrame? result = null;
        if (BrandStringImages.Assembly != null)
        {
            string? assemblyName = BrandStringImages.Assembly.GetName().Name;
            string streamName = GetStreamName(assemblyName, image, branded ? BrandStringImages.Brand : string.Empty, path);
            try
            {
                using (Stream? stream = BrandStringImages.Assembly.GetManifestResourceStream(streamName))
                {
                    if (stream != null)
                    {
                        result = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    }
                }
            }
#if (DEBUG)
            catch (Exception ex)
#else
            catch
#endif
            {
#if (DEBUG)
                    Debug.WriteLine($"Exception: {ex.Message}");
#endif
            }
        }

        return result;
    }

    private static void Refresh()
    {
        AccessoryIconBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.AccessoryIconString);
        ApplicationIconBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.ApplicationIconString);
        TitleIconBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.TitleIconString);
        TransparentIconBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.IconPathString, ThemeImages.TansparentIconString);
        LogoImageBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.LogoImageString);
        NoahImageBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.NoahImageString);
        SplashScreenImageBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.SplashScreenImageString);
        TaglineImageBitmapFrame = CreateBitmapFrameFromEmbeddedResource(ThemeImages.ImagePathString, ThemeImages.TaglineImageString);
    }
}
