/*
 * A WPF BlazorWebView whose file provider checks disk files under SubPath first, then resources
 * embedded in this assembly under its wwwroot namespace. SubPath is a dependency property, so it
 * can be set from XAML or a binding before the view asks for its provider.
 */
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.FileProviders;
using System.IO.Compression;
using System.Reflection;
using System.Web;
using System.Windows;

namespace CyveZo.Fuse3.WebHost.BlazorExtensions
{
    public class BlazorWebViewCustom : BlazorWebView
    {
        public static readonly DependencyProperty SubPathProperty = DependencyProperty.Register("SubPath",
                                                                                                typeof(string),
                                                                                                typeof(BlazorWebViewCustom),
                                                                                                new PropertyMetadata());
        public string SubPath
        {
            set
            {
                SetValue(SubPathProperty, value);
            }
            get => (string)GetValue(SubPathProperty);
        }

        public override IFileProvider CreateFileProvider(string contentRootDir)
        {
            var assembly = typeof(BlazorWebViewCustom).Assembly;
            // CompositeFileProvider returns the first provider's file that exists, so a disk file
            // hides an embedded file with the same path. An empty SubPath makes the physical
            // provider fall back to the drive root of the current directory.
            return new CompositeFileProvider(
                new IFileProvider[]
                {
                    new CustomPhysicalFileProvider(SubPath),
                    new CustomEmbeddedFileProvider(assembly, assembly.GetName().Name + ".wwwroot")
                });
        }
    }

}
