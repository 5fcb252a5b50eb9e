/*
 * Serves files from disk. It first tries the request path relative to the process's current
 * directory, then falls back to a PhysicalFileProvider rooted at a given folder. Directory listing
 * and watching go only to the rooted provider, whose Sensitive filter leaves out dot-prefixed,
 * hidden and system entries.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Primitives;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;

namespace CyveZo.Fuse3.WebHost.BlazorExtensions
{
    public class CustomPhysicalFileProvider : IFileProvider
    {
        private PhysicalFileProvider _PhysicalFileProvider;

        public CustomPhysicalFileProvider(string? root)
        {
            if (string.IsNullOrWhiteSpace(root))
            {
                // With no root given, the drive root of the current directory is used, e.g. C:\
                // when running in C:\app.
                root = Path.GetPathRoot(Environment.CurrentDirectory);
            }
            _PhysicalFileProvider = new PhysicalFileProvider(root, ExclusionFilters.Sensitive);
        }

        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            return _PhysicalFileProvider.GetDirectoryContents(subpath);
        }

        public IFileInfo GetFileInfo(string subpath)
        {
            subpath = HttpUtility.UrlDecode(subpath);
            // Leading dots and both separator kinds are stripped one character at a time, so
            // "/./img/a.png" becomes "img/a.png", a relative path.
            while ((subpath.StartsWith(".") || subpath.StartsWith(Path.DirectorySeparatorChar) || subpath.StartsWith(Path.AltDirectorySeparatorChar)))
            {
                subpath = subpath.Substring(1);
            }


            // A file found relative to the current directory is used only if its full path stays
            // inside that directory.
            if (File.Exists(subpath) && IsUnderCurrentDirectory(subpath))
            {
                var fileInfo = new FileInfo(subpath);

                return new PhysicalFileInfo(fileInfo);
            }

            // Otherwise the same stripped path is resolved against the root given to the
            // constructor.
            return _PhysicalFileProvider.GetFileInfo(subpath);
        }

        public IChangeToken Watch(string filter)
        {
            return _PhysicalFileProvider.Watch(filter);
        }

        private static bool IsUnderCurrentDirectory(string path)
        {
            // A trailing separator is added before the prefix check, so C:\app2 does not count as
            // inside C:\app. The comparison ignores case.
            string baseDir = Path.GetFullPath(Environment.CurrentDirectory);
            if (!Path.EndsInDirectorySeparator(baseDir))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        public void Dispose()
        {
            _PhysicalFileProvider.Dispose();
        }
    }
}
