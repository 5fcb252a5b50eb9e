using CefSharp;
using System;
using System.IO;

namespace CyveZo.Fuse3.OpenTok.CefSharp
{
    public class EmbededResourceSchemeHandler : ResourceHandler
    {
        public override CefReturnValue ProcessRequestAsync(IRequest request, ICallback callback)
        {
            CefReturnValue returnValue = CefReturnValue.Cancel;
            if (request != null)
            {
                Uri uri = new Uri(request.Url);
                var path = uri.AbsolutePath;
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // Path.Combine with one argument returns it unchanged, and slashes become dots
                    // because manifest resource names use dots: /js/app.js becomes .js.app.js, so
                    // for an assembly named App the lookup is App.js.app.js. The host part of the
                    // URL is never consulted.
                    var embeddedResourcePath = Path.Combine(path).Replace("/", ".");
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    Stream = assembly.GetManifestResourceStream($"{assembly.GetName().Name}{embeddedResourcePath}");
                    if (Stream != null)
                    {
                        SetMimeType(Path.GetExtension(embeddedResourcePath));
                        // ContinueAsync together with callback.Continue tells CEF that the Stream
                        // set above is ready. A missing resource leaves Cancel, and the callback
                        // is cancelled below.
                        returnValue = CefReturnValue.ContinueAsync;
                        if (callback != null)
                            callback.Continue();
                    }
                }
            }
            if (returnValue == CefReturnValue.Cancel && callback != null)
                callback.Cancel();
            return returnValue;
        }

        private void SetMimeType(string extention)
        {
            // Matching is case-sensitive and covers only three extensions; any other, such as .PNG
            // or .svg, leaves MimeType unchanged.
            switch (extention)
            {
                case ".html":
                    MimeType = "text/html";
                    break;
                case ".css":
                    MimeType = "text/css";
                    break;
                case ".js":
                    MimeType = "text/javascript";
                    break;
                default:
                    break;
            }
        }
    }

    public class EmbededResourceSchemeHandlerFactory : ISchemeHandlerFactory
    {
        public static string DomainName => "cefsharp";

        public static string SchemeName => "resource";

        public static string GetUrl(string url) => $"{SchemeName}://{DomainName}/{url}";



        public IResourceHandler? Create(IBrowser? browser, IFrame? frame, string? schemeName, IRequest? request)
        {
            return new EmbededResourceSchemeHandler();
        }
    }

}
